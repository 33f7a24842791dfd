/*
 * Collects the federated search sources that the current user may use for an eDiscovery task,
 * expands them into child datasources, and builds the search handlers and review sets that go with
 * them. It also saves task requests to the database with auditing, caches task permissions and
 * owners, checks task permissions, sends notification email and removes federated datasources.
 * RetrieveFederatedDatasourceInfo starts the source lookup, calling GetProjectListOfLoggedInUser,
 * GetFederatedSourceForOneProject and GetFederatedIdForClient in turn. As a side effect it refills
 * the shared fields projectOwnerIdList and projectIdToStore. ProcessTaskRequest clears
 * AuditTrailDic, reshapes the first task and hands it to SaveTaskToDatabase, which audits the
 * operation and caches the creator's permission. Errors mostly surface as CreateTaskException
 * carrying a CVWebSvcErrors code.
 */
using com.pelvevel.biz.container;
using com.pelvevel.biz.container.type;
using com.pelvevel.biz.customMsg;
using com.pelvevel.biz.DM2Audit;
using com.pelvevel.biz.Ediscovery.Webreports.SummaryReport;
using com.pelvevel.biz.EventViewerAudit;
using com.pelvevel.biz.sea;
using com.pelvevel.biz.sea.customobjects;
using com.pelvevel.biz.sea.DCubeDataContract;
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebDB.sea;
using DM2WebDB.WebReports;
using DM2WebLib;
using DM2WebLib.DM2Cache;
using EDiscoveryEmail;

using SevenZip;
using ReportLogger;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using WebReportMsg;
using XmlManagedMsg;
using static com.pelvevel.biz.EmailHandler.EmailMessage;
using static com.pelvevel.biz.Ediscovery.Webreports.SummaryReport.LoadSummaryReport;
using Object = System.Object;

namespace com.pelvevel.biz.Ediscovery
{
    using EDiscoveryEmail = global::EDiscoveryEmail.EDiscoveryEmail;

    public partial class TaskManager
    {
        /// <summary>
        /// Maps a project id to permitted federated datasource ids: 0 means every project of the
        /// logged-in user, a positive id means that one project, and a negative id is rejected.
        /// Every error, including an empty result, ends as a CreateTaskException, so callers never
        /// get an empty list back.
        /// </summary>
        private List<int> RetrieveFederatedDatasourceInfo(int clientId)
        {
            int errCode = 0;
            string erroMsg = string.Empty;
            // Cleared first because GetFederatedSourceForOneProject only appends, so owners from
            // an earlier call would otherwise carry over.
            projectOwnerIdList.Clear();
            List<int> FederatedIdList = new List<int>();
            if (clientId == 0)  //Create WorkFlow
            {
                // GetProjectListOfLoggedInUser throws on its own failures; only an empty list is
                // turned into an error here.
                List<int> projectList = GetProjectListOfLoggedInUser();
                if (projectList == null || projectList.Count == 0)
                {
                    errCode = (int)CVWebSvcErrors.ErrInvalidArg;
                    erroMsg = string.Format("There is no project associated with current user");
                }
                else
                {
                    // Each id is wrapped in commas, so projects 3 and 7 give ",3,7,", which lets a
                    // single id be found as ",3," without matching 13 or 37.
                    projectIdToStore = ",";
                    projectList.ForEach(projectId =>
                    {
                        // Projects without datasources, or whose federated source the user lacks
                        // permission on, add nothing to the lists, yet their ids still go into
                        // projectIdToStore.
                        GetFederatedSourceForOneProject(FederatedIdList, projectOwnerIdList, projectId);
                        projectIdToStore += $"{projectId},";
                    });
                }
            }
            else if (clientId > 0)    //Edit Workflow
            {
                GetFederatedSourceForOneProject(FederatedIdList, projectOwnerIdList, clientId);
                // Same comma-wrapped format as the create path, so a single project 5 gives ",5,".
                projectIdToStore = $",{clientId},"; //,1,2,
            }
            else
            {
                errCode = (int)CVWebSvcErrors.ErrInvalidArg;
                erroMsg = string.Format("Negative project Id received: [{0}]", clientId);
            }

            // Checked only when no earlier error was set, so a specific message from above is not
            // replaced by this generic one.
            if (errCode == 0 && FederatedIdList.Count == 0)
            {
                errCode = (int)CVWebSvcErrors.ErrNoFound;
                erroMsg = string.Format("Failed to get source to configure. User may not have permission on any datasources");
            }

            if (errCode != 0) //Error
            {
                // The single throw point for the errors gathered above; the helper calls can still
                // throw their own exceptions before reaching it.
                throw new CreateTaskException(errCode, erroMsg);
            }
            return FederatedIdList;
        }

        //Return list of ClientId where this current logged in user is having permission on
        private List<int> GetProjectListOfLoggedInUser()
        {
            // Asks the eDiscovery service for the Project associations of the current user and
            // turns the XML reply into a list of client ids.
            List<int> projectList = null;
            try
            {
                eDiscovery eDisc = new eDiscovery();
                AppMsg.GetEDiscoveryClientPropertiesRequest propertyRequest = eDisc.getEDiscoveryClientRequest(AppMsg.ListPropertyLevels.ListAssociations, _localeId, CurrentLoggedInUser.userId, 0, AppMsg.EDiscoverySubType.Project);


                string strResponse = eDisc.getEDiscoveryClient(propertyRequest, _localeId, CurrentLoggedInUser.userId);

                if (!string.IsNullOrEmpty(strResponse))
                {
                    AppMsg.GetEDiscoveryClientPropertiesResponse eDiscoveryClientPropertiesResponse = new AppMsg.GetEDiscoveryClientPropertiesResponse();
                    XMLDecoder.ReadXml(strResponse, eDiscoveryClientPropertiesResponse);

                    if (eDiscoveryClientPropertiesResponse == null || eDiscoveryClientPropertiesResponse.eDiscoveryClientProp == null || eDiscoveryClientPropertiesResponse.eDiscoveryClientProp.Count == 0)
                    {
                        // An empty or unparsed property list counts as failure, though the catch
                        // below replaces this message.
                        throw new Exception("There is no project associated with current user");
                    }

                    // Entries with no client or with an id of 0 or less are dropped, so the list
                    // can still come back empty; RetrieveFederatedDatasourceInfo treats that as
                    // having no project.
                    projectList = new List<int>();
                    eDiscoveryClientPropertiesResponse.eDiscoveryClientProp.ForEach(project =>
                    {
                        if (project.eDiscoveryClient != null && project.eDiscoveryClient.clientId > 0)
                        {
                            projectList.Add(project.eDiscoveryClient.clientId);
                        }
                    });
                }
                else
                {
                    // An empty string from the service is treated as a failure instead of as zero
                    // projects.
                    throw new Exception("No response from database");
                }
            }
            catch (Exception e)
            {
                // Every failure, including the two thrown above, is logged and then replaced by
                // one GetProjectFailed error, so callers see only that code and message.
                this.logger.logException("TaskManager:GetProjectListOfLoggedInUser", e);
                throw new CreateTaskException((int)CVWebSvcErrors.GetProjectFailed, "Failed to get projectlist for logged in user");
            }
            return projectList;
        }

        private void GetFederatedSourceForOneProject(List<int> FederatedIdList, List<string> projectUsers, int projectId)
        {
            // Adds to both lists passed in, and only when the project has a federated source and
            // the user holds FederatedUserSearch permission on it; otherwise the project is
            // skipped without error.
            if (projectId > 0)
            {
                logger.DebugLvl("TaskManager:GetFederatedSourceForOneProject", 10, "Received request to get federated search for this project Id [{0}]", projectId);
                // Throws when the project has no federated source at all, and that exception ends
                // the whole project loop in RetrieveFederatedDatasourceInfo.
                var Tuple_federatedIdAndUsersInProject = GetFederatedIdForClient(projectId);
                int federatedId = Tuple_federatedIdAndUsersInProject.Item1;
                // -1 marks a project that has a federated source but no datasources; the
                // permission check is skipped for it.
                if (federatedId != -1 && new dmSecurity().CheckPermissionOnEntity(CurrentLoggedInUser.userId, (int)LOPRFeature.FederatedUserSearch, CvEntitiesMsg.EntityType.FEDERATED_ENTITY, federatedId))
                {
                    FederatedIdList.Add(federatedId);
                    // Owner and executive names are appended without de-duplication, so a user in
                    // several projects appears once for each.
                    if (Tuple_federatedIdAndUsersInProject.Item2 != null && Tuple_federatedIdAndUsersInProject.Item2.Count > 0)
                        projectUsers.AddRange(Tuple_federatedIdAndUsersInProject.Item2);
                    logger.DebugLvl("TaskManager:GetFederatedSourceForOneProject", 10, "Found federated search [{0}], projectOwner [{1}] to get federated search for this project Id [{2}]", federatedId, Tuple_federatedIdAndUsersInProject.Item2, projectId);
                }
            }
            else
            {
                // Ids of 0 or less are rejected here, though both current callers already pass
                // only positive ids.
                throw new CreateTaskException((int)CVWebSvcErrors.ErrInvalidArg, string.Format("Invalid project Id: [{0}]", projectId));
            }
        }

        private Tuple<int, List<string>> GetFederatedIdForClient(int clientId)
        {
            // Returns the federated datasource id of a project and the users tied to it, reading
            // only the first entry of the property response.
            string Function = "TaskManager:GetFederatedIdForClient";
            int federatedId = 0;
            List<string> projectUsers = new List<string>();
            Tuple<int, List<string>> federatedIdAndUsersInProject = null;
            AppMsg.GetEDiscoveryClientPropertiesResponse resClientProperties = new EDiscoverySvc(CurrentLoggedInUser, _localeId).GetEDiscoveryClientProperties(clientId);
            // A missing response, property list, client info or federated source, or a federated
            // id of 0 or less, all fall to the ErrNoFound throw at the end.
            if (resClientProperties != null && resClientProperties.eDiscoveryClientProp != null && resClientProperties.eDiscoveryClientProp.Count > 0 && resClientProperties.eDiscoveryClientProp[0].eDiscoveryClientInfo != null && resClientProperties.eDiscoveryClientProp[0].eDiscoveryClientInfo.federatedDataSource != null && resClientProperties.eDiscoveryClientProp[0].eDiscoveryClientInfo.federatedDataSource.seaDataSourceId > 0)
            {
                // A project whose federated source exists but has no datasources returns (-1,
                // null) instead of throwing, so callers can skip it.
                if (resClientProperties.eDiscoveryClientProp[0].eDiscoveryClientInfo.dataSources != null && resClientProperties.eDiscoveryClientProp[0].eDiscoveryClientInfo.dataSources.Count > 0)
                {
                    federatedId = resClientProperties.eDiscoveryClientProp[0].eDiscoveryClientInfo.federatedDataSource.seaDataSourceId;
                    //add clientOwners
                    List<string> owners = resClientProperties.eDiscoveryClientProp[0].eDiscoveryClientInfo.clientOwners?.owners?.Count > 0 ? resClientProperties.eDiscoveryClientProp[0].eDiscoveryClientInfo.clientOwners.owners.Select(owner => owner.userName).ToList() : null;
                    //add executives who have permission Datasource: Manage Access
                    List<string> projectExecutives = new List<string>();
                    // Flattens the userOrGroup lists of all security associations and keeps each
                    // member holding ManageAccess on this client; a user in several associations,
                    // or also an owner, is added more than once.
                    resClientProperties.eDiscoveryClientProp[0].eDiscoveryClientInfo.securityAssociations?.associations?.Where(a => a.userOrGroup?.Count > 0).Select(b => b.userOrGroup).ToList()?.ForEach(g =>
                    {
                        if (g?.Count > 0)
                        {
                            g.ForEach(v =>
                            {
                                // Each member costs one permission call, with a new dmSecurity
                                // made for every check.
                                if (new dmSecurity().CheckPermissionOnEntity(v.userId, (int)LOPRFeature.ManageAccess, CvEntitiesMsg.EntityType.CLIENT, clientId))
                                {
                                    projectExecutives.Add(v.userName);
                                }
                            });
                        }
                    });
                    if (owners?.Count > 0)
                    {
                        projectUsers.AddRange(owners);
                    }
                    if (projectExecutives?.Count > 0)
                    {
                        projectUsers.AddRange(projectExecutives);
                    }

                    logger.DebugLvl(Function, 10, "Found federatedId [{0}] for client [{1}]", federatedId, clientId);
                    // Owners come before executives in the returned list; an empty list is
                    // possible when neither group has members.
                    federatedIdAndUsersInProject = new Tuple<int, List<string>>(federatedId, projectUsers);
                }
                else
                {
                    logger.DebugLvl(Function, (int)debugLevels.MinVerbose,
                    $"This project is ignored because " +
                    $"there is no datasource available in this project {clientId}.");
                    federatedIdAndUsersInProject = new Tuple<int, List<string>>(-1, null);
                }
            }
            else
            {
                // Thrown instead of returning -1, so a project with no federated source stops the
                // caller's loop.
                throw new CreateTaskException((int)CVWebSvcErrors.ErrNoFound, string.Format("Failed to get client's properties for this clientId: {0}", clientId));
            }

            return federatedIdAndUsersInProject;
        }

        //Returns list of datasource associated with this federated search
        private List<DataSourceInfo> GetChildDatasoucesList(int userId, List<int> federatedDsIdList)
        {
            // Returns null when no federated ids are given; otherwise it returns a list of child
            // datasources, each id appearing once, that the user may search.
            string function = "TaskManager:GetChildDatasoucesList";
            List<DataSourceInfo> datasourceList = null;
            SearchHandler searchHandler = new SearchHandler();
            string errorMsg = string.Empty;
            // Shared across every federated id, so a datasource reached from two federated
            // searches is kept once, from whichever adds it first.
            HashSet<int> datasourceIdHash = new HashSet<int>(); //To prevent duplicate datasource

            if (federatedDsIdList != null && federatedDsIdList.Count > 0)
            {
                datasourceList = new List<DataSourceInfo>();
                // Federated ids are processed one after another; an exception for one stops the
                // rest, and only the lookups inside each are parallel.
                federatedDsIdList.ForEach(federatedDsId =>
                {
                    FederatedSearchInfos federatedSearchInfos = searchHandler.getFederatedSearchInfos(userId, (int)federatedDsId, 0, ref errorMsg, true);
                    if (federatedSearchInfos == null || federatedSearchInfos.federatedSearchInfos == null || federatedSearchInfos.federatedSearchInfos.Count == 0)
                    {
                        // An error reported by the service passes on its own code and message; a
                        // null or empty result with no error becomes ErrNoSource.
                        if (federatedSearchInfos != null && federatedSearchInfos.error != null)
                        {
                            throw new CreateTaskException(federatedSearchInfos.error.errorCode, federatedSearchInfos.error.errLogMessage);
                        }
                        else
                        {
                            logger.DebugLvl(function, (int)debugLevels.MinVerbose, $"No datasource found for this federated :{federatedDsId}");
                            throw new CreateTaskException((int)CVWebSvcErrors.ErrNoSource, "No datasource found for this project");
                        }
                    }
                    logger.DebugLvl(function, (int)debugLevels.ThrottledVerbose, "[{0}] federatedSearchInfo found for this federatedDsId: [{1}]", federatedSearchInfos.federatedSearchInfos.Count, federatedDsId);

                    var sw = new Stopwatch();
                    sw.Start();
                    ConcurrentQueue<Exception> exceptions = new ConcurrentQueue<Exception>();
                    // The view lookups for each federated search info run in parallel and share
                    // one SearchHandler instance and the outer datasourceList and hash.
                    Parallel.ForEach(federatedSearchInfos.federatedSearchInfos, fs =>
                    {
                        try
                        {
                            string strErrMessage = string.Empty;
                            FederatedSearchInfo searchInfoEs = new FederatedSearchInfo();
                            CustomSearchViewGenericResp viewInfo = searchHandler.GetFederatedSearchViewInfos(userId, fs.federateSearchId, fs.federateSearchName, ref strErrMessage, ref searchInfoEs);

                            // Three cases fail the search info: a null reply, an error code above
                            // 0, or an empty view list.
                            if (viewInfo == null)
                            {
                                throw new CreateTaskException((int)CVWebSvcErrors.ErrNoResource, $"Couldn't retrieve information for federated info [{fs.federateSearchId}], handlername [{fs.federateSearchName}] and user [{userId}] ");
                            }
                            else if (viewInfo.error != null && viewInfo.error.errorCode > 0)
                            {
                                throw new CreateTaskException(viewInfo.error.errorCode, viewInfo.error.errLogMessage);
                            }
                            else if (viewInfo.searchViewList == null || !viewInfo.searchViewList.Any())
                            {
                                throw new CreateTaskException((int)CVWebSvcErrors.ErrNoResource, $"Couldn't retrieve information for federated info [{fs.federateSearchId}], handlername [{fs.federateSearchName}] and user [{userId}] ");
                            }
                            else
                            {
                                // One security agent per search info, reused for each view it
                                // contains.
                                dmSecurity dmSecAgent = new dmSecurity();
                                viewInfo.searchViewList.ForEach(c =>
                                {
                                    //Get datasource associated with this federatedDsId

                                    if (c.datasourceInfo != null && c.datasourceInfo.dataSourceId > 0 && dmSecAgent.CheckPermissionOnEntity(userId, (int)LOPRFeature.FederatedUserSearch, CvEntitiesMsg.EntityType.FEDERATED_ENTITY, c.datasourceInfo.dataSourceId))
                                    {
                                        // List and HashSet are not thread-safe, and the Contains
                                        // and Add pair must run as one step, or two threads could
                                        // add the same datasource twice.
                                        lock (lockDatasourceList)
                                        {
                                            if (!datasourceIdHash.Contains(c.datasourceInfo.dataSourceId))
                                            {
                                                datasourceList.Add(c.datasourceInfo);
                                                datasourceIdHash.Add(c.datasourceInfo.dataSourceId);
                                            }
                                        }
                                        logger.DebugLvl(function, (int)debugLevels.ThrottledVerbose, "Found this datasource Id: [{0}] for this federatedId [{1}]", c.datasourceInfo.dataSourceId, federatedDsId);
                                    }
                                    else
                                    {
                                        // A view with no datasource, or one the user lacks
                                        // permission on, fails the whole search info; the throw
                                        // leaves ForEach, so the views after it are not examined.
                                        throw new CreateTaskException((int)CVWebSvcErrors.ErrNoResource, $"Couldn't retrieve information for resource info [{fs.federateSearchId}], handlername [{fs.federateSearchName}] and user [{userId}].");
                                    }
                                });
                            }
                        }
                        catch (Exception exception)
                        {

                            // Failures are queued instead of thrown, so every parallel iteration
                            // finishes and Parallel.ForEach does not wrap them in an
                            // AggregateException.
                            exceptions.Enqueue(exception);
                        }
                    });
                    sw.Stop();
                    logger.DebugLvl(function, (int)debugLevels.ThrottledVerbose, $"Took [{sw.ElapsedMilliseconds}] ms to get list of datasources of federated search [{federatedDsId}]");
                    // Rethrows the first queued exception, which is whichever thread failed first,
                    // so the one chosen can differ between runs.
                    if (exceptions.Count > 0) throw exceptions.ElementAt(0);

                });
            }

            return datasourceList;
        }

        private SearchHandlerInfo GenerateHandlerForChildDatasource(int datasourceId, int userId, string filterQuery, int taskId, EdiscoveryQueryBuilder queryBuilder)
        {
            // Names the handler after the datasource and task, so datasource "Mail" and task 42
            // give "Mail_42".
            dbDatasourceHandler dbDSHanlder = new dbDatasourceHandler();
            string dsName = dbDSHanlder.GetDataSourceName(datasourceId);
            var dsHanlder = new DatasourceHandler();
            DataSourceInfo dsInfo = dsHanlder.GetDataSourceInfo(userId, datasourceId);

            string handlerName = $"{dsName}_{taskId}";

            // The handler gets the helper's base field list plus the default searchable fields for
            // the datasource type.
            List<string> field_list = helper.FileServerHandlerFieldList();

            //Add searchable fields into handler creation so that they will be searchable
            field_list.AddRange(new EdiscoveryQueryBuilder().GetDefaultFieldNames(dsInfo.dataSourceType));  //Default field names

            SearchHandlerInfo handlerInfo = null;
            // Without the enableRelevantDoc flag, filterQuery goes straight to the handler; with
            // it, the filter is placed inside a graph query.
            if (enableRelevantDoc == false)
            {
                handlerInfo = helper.CreateHandler(datasourceId, dsName, handlerName, field_list, filterQuery);
            }
            else
            {
                //[Send Query after handler created]
                int defaultGraphDepth = dmSetting.GetSettingIntValue("EDISCOVERY_TASK_SEARCH_MAX_DEPTH", 1);
                // ANDs a CISTATE clause and an entities_extracted clause, each built with the same
                // builder, into the query given to the graph setup.
                string graphAndQuery = queryBuilder.BuildQuery(new List<string>() { //Build query to skip those Unstructured data
							queryBuilder.BuildQuery("CISTATE",new List<string>(){ "1" }, false), queryBuilder.BuildQuery("entities_extracted",new List<string>(){ "*" }, false)}
                , DM2ContentIndexingMsg.IRBooleanOperator.AND);
                // The graph runs over the entities field in both directions of the call, with the
                // depth from EDISCOVERY_TASK_SEARCH_MAX_DEPTH, which is 1 when the setting is
                // absent.
                queryBuilder.InitializeGraphQuery("entities", "entities", true, graphAndQuery, filterQuery, defaultGraphDepth);
                string graph = queryBuilder.BuildGraphQuery(SearchHandler.PredefinedParams.ParamName.FQ);
                // The rendered graph query is passed in place of filterQuery, which is sent as
                // null on this path.
                handlerInfo = helper.CreateHandler(datasourceId, dsName, handlerName, field_list, null, graph);
            }
            return handlerInfo;
        }

        private ReviewSetInfo GenerateRS(int FederatedDsId, string FederatedDsName, int Hanlderid, string HandlerName)
        {
            //Create new reviewSet
            DM2ContentIndexingDataContract.ContainerOperationReq request = new DM2ContentIndexingDataContract.ContainerOperationReq();
            // Builds a CREATE request for a review set owned by a handler, named handler name plus
            // handler id, so "Mail_42" with id 15 gives "Mail_42_15".
            request.userGuid = CurrentLoggedInUser.userGUID;
            request.operationType = CommonDataContract.OperationType.CREATE;
            request.fromSite = DM2ContentIndexingDataContract.SiteMode.SEARCH;
            request.entityType = DM2ContentIndexingDataContract.DM2EntityType.REVIEW_SET_ENTITY;
            request.container = new DM2ContentIndexingDataContract.Container();
            request.container.containerName = string.Format("{0}_{1}", HandlerName, Hanlderid);
            request.container.containerOwnerType = DM2ContentIndexingDataContract.DM2OwnerType.HANDLER;
            request.container.containerType = DM2ContentIndexingDataContract.DM2EntityType.REVIEW_SET_ENTITY;
            // The container records the datasource id passed in and the handler id, and the
            // returned ReviewSetInfo carries the same pair.
            request.container.dataSourceId = FederatedDsId;
            request.container.handlerId = Hanlderid;

            var container = new ReviewSet();
            // The cast throws InvalidCastException if create returns any other response type.
            DM2ContentIndexingDataContract.ContainerOperationResp operationResult = (DM2ContentIndexingDataContract.ContainerOperationResp)container.create(request);
            // A null reply, a missing container or a container id of 0 or less all count as
            // failure.
            if (operationResult == null || operationResult.container == null || operationResult.container.containerId <= 0)
            {
                throw new CreateTaskException((int)CVWebSvcErrors.ErrFailToCreateReviewset, "Failed to create new review set");
            }

            return new ReviewSetInfo(FederatedDsId, Hanlderid, HandlerName, operationResult.container.containerId);
        }

        private void DeleteReviewSet(string userGUID, string userName, int reviewsetId, int taskId)
        {
            // Looks up the review set first and does nothing, without error, when it is missing or
            // has no GUID.
            DM2ContentIndexingDataContract.ContainerDeleteRequest deleteRequest = new DM2ContentIndexingDataContract.ContainerDeleteRequest();
            deleteRequest.entityType = DM2ContentIndexingDataContract.DM2EntityType.REVIEW_SET_ENTITY;
            DM2ContentIndexingDataContract.Container reviewSet = new dmContainer().GetContainer(reviewsetId, string.Empty);
            if (reviewSet != null && !string.IsNullOrEmpty(reviewSet.containerGuid))
            {
                deleteRequest.userInfo = new DM2ContentIndexingDataContract.UserInfo();
                // The delete runs as CurrentLoggedInUser, whatever user values the caller passes
                // in.
                deleteRequest.userInfo.userGuid = CurrentLoggedInUser.userGUID;
                deleteRequest.userInfo.userName = CurrentLoggedInUser.userName;
                deleteRequest.containers = new List<DM2ContentIndexingDataContract.Container>();
                deleteRequest.containers.Add(reviewSet);

                ContainerManagement containerManagement = new ContainerManagement();
                DM2ContentIndexingDataContract.GenericResp deleteResponse = containerManagement.deleteContainers(deleteRequest);
                // A null response or an empty error list counts as success; only the first error
                // entry's code is checked.
                if (deleteResponse != null && deleteResponse.errList != null && deleteResponse.errList.Count > 0 && deleteResponse.errList[0].errorCode != 0)
                {
                    throw new CreateTaskException((int)CVWebSvcErrors.ErrFailToProcessTask, string.Format("Failed to update review set id {0} for this task {1}", reviewsetId, taskId));
                }
                logger.DebugLvl("TaskManager:DeleteReviewSet", 10, "ReviewSet has been deleted [{0}], TaskId [{1}]", reviewsetId, taskId);
            }
        }

        public WebReportMsg.CommcellProfileResp ProcessTaskRequest(WebReportMsg.EDiscoveryCreateTaskReq ValidRequest, GdprRequestType type, bool cleanAudit = true)
        {
            // Validates the request, sets entity and operation, prepares the first task and saves
            // it; each exception is logged and thrown again to the caller.
            string function = "CVWebSvc::CreateEDiscoveryTask";
            WebReportMsg.CommcellProfileResp response = null;
            try
            {
                if (cleanAudit)
                {
                    // Cleared by default so audit entries from an earlier request on this
                    // TaskManager don't mix in; passing false keeps them.
                    AuditTrailDic.Clear();
                }
                if (ValidRequest == null)
                {
                    throw new CreateTaskException((int)CVWebSvcErrors.ErrInvalidArg, "Request is incorrect");
                }
                if (ValidRequest.taskReq == null || ValidRequest.taskReq.tasks == null || ValidRequest.taskReq.tasks.Count == 0)
                {
                    throw new CreateTaskException((int)CVWebSvcErrors.ErrInvalidArg, "Task information is missing");
                }

                //Generate common messages before sending to database
                ValidRequest.taskReq.entity = WebReportMsg.ProfileEntity.EDISCOVERY;
                // Create and CreateAndConfigure map to OP_CREATE, and every other type to
                // OP_UPDATE.
                ValidRequest.taskReq.operation = (type == GdprRequestType.Create || type == GdprRequestType.CreateAndConfigure) ? CommonMsg.OperationType.OP_CREATE : CommonMsg.OperationType.OP_UPDATE;
                // Only the first task is transformed; any further tasks in the list are sent as
                // received.
                ValidRequest.taskReq.tasks[0] = GenerateTaskOperationRequest(ValidRequest.taskReq.tasks[0], type, ValidRequest.clientId);

                //Save to database
                response = SaveTaskToDatabase(CurrentLoggedInUser.userId, ValidRequest.taskReq, type);
            }
            catch (CreateTaskException ex)
            {
                // CreateTaskException is caught on its own so its errorMessage gets a debug line
                // before the general exception log.
                logger.DebugLvl(function, (int)debugLevels.MinVerbose, "Failed to ProcessTaskRequest: [{0}]", ex.errorMessage);
                this.logger.logException(function, ex);
                throw ex;
            }
            catch (Exception e1)
            {
                this.logger.logException(function, e1);
                throw e1;
            }
            return response;
        }

        private CommcellProfileResp SaveTaskToDatabase(int userId, CommcellProfileReq taskReq, GdprRequestType type, bool enableAudit = true)
        {
            // Sends the task request as XML and reads the reply; success means msg is present with
            // errorCode 0, and a nonzero code throws.
            CommcellProfileResp response = new CommcellProfileResp();
            if (taskReq == null || taskReq.tasks == null || taskReq.tasks.Count == 0 || taskReq.tasks[0].taskInfo == null)
            {
                throw new CreateTaskException((int)CVWebSvcErrors.ErrInvalidArg, "Invalid object passed to SaveTaskToDatabase for CommcellProfileReq");
            }

            // The request's user is always replaced with the userId argument before encoding.
            taskReq.tasks[0].taskInfo.user = new CvEntitiesMsg.UserEntity();
            taskReq.tasks[0].taskInfo.user.userId = userId;

            string requestMsg = XMLEncoder.encode(taskReq);
            logger.DebugLvl("CVWebSvc::SaveTaskToDatabase", (int)debugLevels.ThrottledVerbose, "Start sending task request to database.");
            string strResponse = new dbEdiscovery().SaveRequestManagerTask(requestMsg);

            if (string.IsNullOrEmpty(strResponse))
            {
                throw new CreateTaskException((int)CVWebSvcErrors.ErrFailToProcessTask, "Failed to execute task operation. Response is empty.");
            }

            XMLHelper.ReadXml(strResponse, response);
            if (response == null)
            {
                throw new CreateTaskException((int)CVWebSvcErrors.ErrFailToProcessTask, "Failed to execute task operation. Response is empty.");
            }
            else if (response != null && response.msg != null && response.msg.errorCode == 0)
            {

                // Creation audit and permission caching need the task id from the reply, since a
                // new task has none in the request.
                if (response.tasks != null && response.tasks.Count > 0)
                {
                    if (type == GdprRequestType.Create || type == GdprRequestType.CreateAndConfigure)
                    {
                        AuditTaskCreation(userId, response.tasks[0].taskInfo.taskId, taskReq.tasks[0].taskInfo.summary, taskReq.tasks[0].taskProps);
                        // Caches permission for the current user on the new task under
                        // "Task_{user}_{task}", so user 5 and task 42 give "Task_5_42".
                        AddPermissionToCache(CurrentLoggedInUser.userId, response.tasks[0].taskInfo.taskId, 255);
                    }
                }
                if (enableAudit)
                {
                    switch (type)
                    {
                        // Create adds no further audit here, since the creation audit above
                        // already covers it.
                        case GdprRequestType.Create:
                            break;
                        case GdprRequestType.Configure:
                            {
                                // A Configure request carrying a progress property equal to
                                // TASK_WIZARD_COMPLETE is audited as Configure; any other
                                // Configure is audited as Execute.
                                var eDiscoveryOperationType = taskReq.tasks[0].taskProps.Any(t => t.attrName == "progress" && t.attrVal == WebReportMsg.EDiscoveryTaskProgress.TASK_WIZARD_COMPLETE.ToString()) ? global::com.pelvevel.biz.DM2Audit.EDiscoveryAudit.EDiscoveryOperationType.Configure : global::com.pelvevel.biz.DM2Audit.EDiscoveryAudit.EDiscoveryOperationType.Execute;
                                AuditEDiscovery(userId, (int)CvEntitiesMsg.EntityType.EDISCOVERY_TASK_ENTITY, taskReq.tasks[0].taskInfo.taskId, taskReq.tasks[0].taskInfo.summary, eDiscoveryOperationType);
                            }
                            break;
                        // Update and Delete audit with the task id and summary from the request,
                        // not from the reply.
                        case GdprRequestType.Update: AuditEDiscovery(userId, (int)CvEntitiesMsg.EntityType.EDISCOVERY_TASK_ENTITY, taskReq.tasks[0].taskInfo.taskId, taskReq.tasks[0].taskInfo.summary, global::com.pelvevel.biz.DM2Audit.EDiscoveryAudit.EDiscoveryOperationType.Update); break;
                        case GdprRequestType.Delete: AuditEDiscovery(userId, (int)CvEntitiesMsg.EntityType.EDISCOVERY_TASK_ENTITY, taskReq.tasks[0].taskInfo.taskId, taskReq.tasks[0].taskInfo.summary, global::com.pelvevel.biz.DM2Audit.EDiscoveryAudit.EDiscoveryOperationType.Delete); break;
                        // CreateAndConfigure, and any other type not listed, lands here and only
                        // writes a log line.
                        default: logger.DebugLvl("CVWebSvc::SaveTaskToDatabase", (int)debugLevels.MinVerbose, "Failed to execute task operation. Response is empty."); break;


                    }
                }
            }
            else if (response.msg != null && response.msg.errorCode != (int)CVWebSvcErrors.ErrNone)
            {
                // Reached when msg is null or its code is nonzero; only the nonzero case throws,
                // so a reply with no msg returns without error or audit.
                throw new CreateTaskException(response.msg.errorCode, response.msg.errorMessage);
            }

            return response;
        }

        #region Cache
        private void AddPermissionToCache(int userId, int taskId, int permission)
        {
            // The value is cached under the profile-tab entity with 300 as its expiry argument,
            // keyed by user and task.
            CacheImpl.AddWithExpiry(string.Format("Task_{0}_{1}", userId, taskId), permission, CacheImpl.CacheEntity.PROFILE_TAB_ID, 300, 0);
        }
        #endregion

        #region EDiscovery Task permission
        public Tuple<int, string> LoadEntities(int taskId)
        {
            int errorCode = (int)CVWebSvcErrors.ErrNone;
            string errorMessage = string.Empty;
            try
            {
                // When EntityNameList is already stored, it is used as is; otherwise entity info
                // is built from the task and saved back.
                string entityNameList = _propDic.ContainsKey("EntityNameList") ? _propDic["EntityNameList"] : string.Empty;
                if (string.IsNullOrEmpty(entityNameList))
                {
                    appendEntityInfo(_propDic, taskId);
                    dbEdiscovery dbAgent = new dbEdiscovery();
                    // Writes _propDic, as it stands after appendEntityInfo, to the task record
                    // through initTaskRequest.
                    dbAgent.UpdateEDiscoveryTask(XMLEncoder.encode(initTaskRequest(_propDic)));
                }
                else
                {
                    appendEntityInfo(entityNameList);
                }
            }
            catch (Exception e)
            {
                // Never throws: failures become ErrInvalid with the exception message, and success
                // returns ErrNone with an empty message.
                this.logger.logException("TaskManager::LoadEntities", e);
                errorCode = (int)CVWebSvcErrors.ErrInvalid;
                errorMessage = e.Message;
            }
            return new Tuple<int, string>(errorCode, errorMessage);
        }

        public PermissionJsonObject CheckUserPermissionAgainstTask(int userId, int taskId)
        {
            // Each of the four flags is its own permission call on the task entity, so one task
            // costs four calls.
            PermissionJsonObject permissionObj = new PermissionJsonObject();
            dmSecurity dmSecAgent = new dmSecurity();
            permissionObj.Create = dmSecAgent.CheckPermissionOnEntity(userId, (int)LOPRFeature.EDiscoveryTaskCreate, CvEntitiesMsg.EntityType.EDISCOVERY_TASK_ENTITY, taskId);
            permissionObj.Edit = dmSecAgent.CheckPermissionOnEntity(userId, (int)LOPRFeature.EDiscoveryTaskEdit, CvEntitiesMsg.EntityType.EDISCOVERY_TASK_ENTITY, taskId);
            permissionObj.View = dmSecAgent.CheckPermissionOnEntity(userId, (int)LOPRFeature.EDiscoveryTaskView, CvEntitiesMsg.EntityType.EDISCOVERY_TASK_ENTITY, taskId);
            permissionObj.Delete = dmSecAgent.CheckPermissionOnEntity(userId, (int)LOPRFeature.EDiscoveryTaskDelete, CvEntitiesMsg.EntityType.EDISCOVERY_TASK_ENTITY, taskId);
            return permissionObj;
        }

        //Returns task owner Id
        public int GetTaskOwnerId(int taskId)
        {
            // Looks in the cache before the database; a hit is cast straight to int.
            int usrId = 0;

            string cacheKey = $"TaskOwnerId_{taskId}";
            object cachedobject = CacheImpl.Get(cacheKey, CacheImpl.CacheEntity.PROFILE_TAB_ID);
            if (cachedobject != null)
            {
                usrId = (int)cachedobject;
            }
            else
            {
                usrId = new dmReportHandler().GetTaskOwnerId(taskId);
                // An id of 0 or less throws and is not cached, so the next call queries the
                // database again.
                if (usrId <= 0)
                {
                    throw new CreateTaskException((int)CVWebSvcErrors.ErrTaskOwnerNotFound, $"User doesn't have privilege to execute this action. TaskId [{taskId}]");
                }

                // Only valid owner ids are cached, with 180 as the expiry argument.
                CacheImpl.AddWithExpiry(cacheKey, usrId, CacheImpl.CacheEntity.PROFILE_TAB_ID, 180, 0);
            }

            return usrId;
        }
        #endregion

        #region Email Notification
        private void SendEDiscoveryEmail(int taskId, string taskName, List<EDiscoveryEmailSet> emailList)
        {
            string function = "TaskManager:SendEmail";
            try
            {
                int userId = CurrentLoggedInUser.userId;
                EDiscoveryEmail EdEmail = new EDiscoveryEmail();
                // A null request from the email builder means no template could be formed; it is
                // logged and nothing is sent.
                ApiMsg.GetProfileNotifierEmailReq req = EdEmail.BuildSendingEmailRequest(taskId, taskName, emailList);

                if (req != null)
                {
                    // A processing-instruction user is added only when the builder left none, so
                    // one it set is kept.
                    if (req.processinginstructioninfo == null)
                    {
                        req.processinginstructioninfo = new CvEntitiesMsg.ProcessingInstructionInfo();
                        req.processinginstructioninfo.user = new CvEntitiesMsg.UserEntity();
                        req.processinginstructioninfo.user.userId = userId;
                    }
                    // Encoded on the calling thread, so the background send works from a fixed
                    // string and not the request object.
                    var xmlReq = XMLHelper.encode(req);

                    // The send runs in the background without being awaited, so its failures never
                    // reach this method's catch and the caller does not wait.
                    Task.Run(() =>
                    {
                        global::com.pelvevel.biz.EmailHandler.EmailMessage.SendAlertsEmailNotification(xmlReq);
                    });
                }
                else
                {
                    logger.DebugLvl(function, 2, "Failed to form email template");
                }
            }
            catch (Exception ex)
            {
                // Failures while building the request are logged and swallowed, so email problems
                // never fail the caller.
                logger.logException(function, ex);
            }
        }
        #endregion

        private void CleanEDiscoveryFederatedDatasource(int userId, FederatedSearchInfo cleanFS)
        {
            string function = "TaskManager:CleanEDiscoveryFederatedDatasource";

            try
            {
                // Removes handlers first, then the search view, then the datasource; a null
                // cleanFS does nothing.
                SearchHandler searchHandler = new SearchHandler();

                if (cleanFS != null)
                {
                    //Clean up handlers, dstarts and jobs
                    CleanEDiscoveryTaskHandlers(userId, cleanFS.handlerInfos);

                    //delete dblink and sp
                    searchHandler.DeleteSESearchView(userId, dbSearchHandler.SESearchViewStatusTypes.DELETE, cleanFS.federateSearchId);
                    // Marks the federated search view for deletion using the DELETE status before
                    // the datasource itself is removed.
                    logger.DebugLvl(function, (int)debugLevels.ThrottledVerbose, "Deleted federated search id [{0}]", cleanFS.federateSearchId);

                    //delete datasource
                    helper.DeleteDatasource(cleanFS.dataSourceId);
                    logger.DebugLvl(function, (int)debugLevels.ThrottledVerbose, "FederatedDatasource Id [{0}] has been deleted", cleanFS.dataSourceId);
                }
            }
            catch (Exception e)
            {
                // Any exception is logged and swallowed, so a failure part way leaves the later
                // cleanup steps undone without telling the caller.
                logger.logException(function, e);
            }
        }
    }
}
