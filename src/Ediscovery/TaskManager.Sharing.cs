/*
 * Sets up and shares the search resources behind an eDiscovery task. It removes a task's previous
 * federated search setup, builds one query handler for each email-type child datasource, and
 * groups the handlers into a new federated datasource. It then grants users access to the
 * handlers, the datasource, the task and the review set. Task properties live in the shared
 * _propDic dictionary, which these methods read, overwrite and copy back into the task's property
 * list, with AuditTrailDic updated alongside. Grants and removals made through ShareEntity and
 * UnshareEntity all go through UpdatePermissionOnEntity, which sends one XML security request per
 * call and turns every failure into CreateTaskException 1013.
 */
using AppMsg;
using com.pelvevel.biz.container;
using com.pelvevel.biz.sea;
using DCubeDataContract = com.pelvevel.biz.sea.DCubeDataContract;
using CvEntitiesMsg;
using CV_ENT = CvEntitiesMsg.EntityType;
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;
using DM2WebLib;
using EDiscoveryEmail;
using static DM2WebDB.sea.dbSearchHandler;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using DM2EntityType = DM2ContentIndexingDataContract.DM2EntityType;
using GenericResp = DM2ContentIndexingDataContract.GenericResp;
using SEDSType = DM2ContentIndexingMsg.SEDSType;

namespace com.pelvevel.biz.Ediscovery
{
    public partial class TaskManager
    {
        /// <summary>
        /// Builds the federated datasource for a task and returns its info. Removal of the previous
        /// configuration runs on a background task while the client's federated datasource ids
        /// load, and both finish before child datasources are listed. Handlers are created in
        /// parallel, shared with ListShareUsers plus project owners, and then grouped under a
        /// datasource named summary_taskId. ListShareUsers is modified in place. Any failure
        /// deletes the handlers made so far and surfaces as a CreateTaskException.
        /// </summary>
        private DCubeDataContract.FederatedSearchInfo HandleFederatedSearchInfo(WebReportMsg.CommcellProfileTask sourceTask, int userId, int clientId, HashSet<string> ListShareUsers)
        {
            // The background cleanup task writes this through the closure. It is checked only
            // after the new federated datasource is created, so a cleanup failure still fails the
            // whole call.
            int errorCode = 0; // Default is success
            string errorMsg = string.Empty;
            DCubeDataContract.FederatedSearchInfo fsInfo = null;

            // Collects the handlers made by the parallel loop. On failure the catch blocks use it
            // to delete everything created so far.
            List<DCubeDataContract.SearchHandlerInfo> handlerIdList = new List<DCubeDataContract.SearchHandlerInfo>();
            try
            {
                int taskId = sourceTask.taskInfo.taskId;
                string summary = sourceTask.taskInfo.summary;

                // Starting background task to delete last configuration if there is any
                Task removeLastConfig = Task.Run(() =>
                {
                    try
                    {
                        // Check if this task has last configuration or not
                        int lastFederatedSearchId = 0;
                        // A previous configuration counts only when both taskHandlerId and
                        // taskHandlerName are stored and the id parses as an integer. Otherwise
                        // the cleanup does nothing.
                        if (_propDic.ContainsKey("taskHandlerId") && _propDic.ContainsKey("taskHandlerName")
                            && int.TryParse(_propDic["taskHandlerId"], out lastFederatedSearchId))
                        {
                            logger.DebugLvl("TaskManager::HandleFederatedSearchInfo",
                                10, $"There is already FederatedSearch Id [{lastFederatedSearchId}] for TaskId [{taskId}]");

                            logger.DebugLvl("TaskManager::HandleFederatedSearchInfo",
                                10, $"TaskId [{taskId}] has been configured before");

                            //delete old configuration
                            SearchHandler handler = new SearchHandler();
                            string errorMsgStr = string.Empty;
                            int searchViewStatus = 0;
                            // Looks up the previous federated datasource by its stored name. A
                            // result of zero or less sends control to the branch that marks the
                            // search view deletion completed.
                            int dataSourceId = this.helper.CheckIfExists(_propDic["taskHandlerName"], SEDSType.EXTENDED_CLASS_EDiscoveryFederatedDataSource, ref searchViewStatus);
                            if (dataSourceId > 0)
                            {
                                logger.DebugLvl("TaskManager::HandleFederatedSearchInfo", 10, $"Datasource Id retrieved: {dataSourceId} for Federated Search Id", lastFederatedSearchId);
                                DCubeDataContract.FederatedSearchInfos lastfsInfo = handler.getFederatedSearchInfos(userId, dataSourceId, 0, ref errorMsgStr, false);
                                // Exactly one federated search entry is expected for the old
                                // datasource. Any other count, or a null response, records an
                                // error instead of deleting anything.
                                if (lastfsInfo == null || lastfsInfo.federatedSearchInfos == null || lastfsInfo.federatedSearchInfos.Count != 1)
                                {
                                    // Prefers the server's own error code and message when the
                                    // response carries one, and falls back to 11204 otherwise.
                                    if (lastfsInfo != null && lastfsInfo.error != null)
                                    {
                                        errorCode = lastfsInfo.error.errorCode;
                                        errorMsg = lastfsInfo.error.errLogMessage;
                                    }
                                    else
                                    {
                                        errorCode = 11204;
                                        errorMsg = $"Failed to retrieve information for this resource: {lastFederatedSearchId}";
                                    }
                                }
                                else
                                {
                                    // Delete last review set associated with this project
                                    int reviewSetIdLast = 0;
                                    // The old review set is removed only when a reviewSetId
                                    // property is stored and parses. The removal uses the
                                    // logged-in user's GUID and name rather than userId.
                                    if (_propDic.ContainsKey("reviewSetId")
                                        && int.TryParse(_propDic["reviewSetId"], out reviewSetIdLast))
                                    {
                                        DeleteReviewSet(CurrentLoggedInUser.userGUID, CurrentLoggedInUser.userName, reviewSetIdLast, taskId);
                                    }

                                    // Remove Federated Datasource and actual DataSource
                                    // (This will also delete all handler associated with it)
                                    CleanEDiscoveryFederatedDatasource(userId, lastfsInfo.federatedSearchInfos[0]);
                                }
                            }
                            else
                            {
                                // Datasource has been deleted, but searchview status is still SearchViewDeleteionInProgress
                                handler.DeleteSESearchView(userId, SESearchViewStatusTypes.SearchViewDeleteionCompleted, lastFederatedSearchId);
                                logger.DebugLvl("TaskManager::HandleFederatedSearchInfo",
                                            10, $"Federated datasource for task {taskId} is unavailable. Proceed to create new once");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are caught inside the background task, so Wait below does not
                        // throw. They are recorded as error 1003 and raised only after the new
                        // datasource is built.
                        errorCode = 1003;
                        errorMsg = $"Failed to remove last configuration [{ex.Message}]";
                    }
                }); // End of background task.

                Stopwatch watch = new Stopwatch();
                watch.Start();
                // Runs while the cleanup task is still working, so the two calls overlap. A null
                // list would throw at Count in the next log line and end in the generic 1003 path.
                List<int> federatedDsIdList = RetrieveFederatedDatasourceInfo(clientId);
                logger.DebugLvl("TaskManager::HandleFederatedSearchInfo",
                    10, $"Retrieved federated datasource id numbers as: [{federatedDsIdList.Count}] for this client [{clientId}]. TaskId [{taskId}]");

                // Ensure last configuration has been removed before continuing
                removeLastConfig.Wait();
                // The stopwatch is never reset, so each later elapsed value also includes the time
                // of the earlier phases.
                watch.Stop();
                logger.DebugLvl("TaskManager::HandleFederatedSearchInfo",
                    10, $"Took [{watch.ElapsedMilliseconds}] ms to load project(s) for client [{clientId}]");
                watch.Start();

                // Get information about each actual datasource associated with this federated datasource.
                List<DCubeDataContract.DataSourceInfo> actualDataSourcesList = GetChildDatasoucesList(userId, federatedDsIdList);
                watch.Stop();
                logger.DebugLvl("TaskManager::HandleFederatedSearchInfo",
                    10, $"Number of actual datasource: [{actualDataSourcesList.Count}] for this federated datasource [{federatedDsIdList}]. TaskId [{taskId}]");
                logger.DebugLvl("TaskManager::HandleFederatedSearchInfo",
                    10, $"Took [{watch.ElapsedMilliseconds}] ms to get all actual datasources for client [{clientId}]");

                List<PermissionEntity> permissions = new List<PermissionEntity>();
                permissions.Add(new PermissionEntity()
                {
                    permissionId = (ushort)PermissionTypeFlags.READ_UIBASED /* 0x00c9*/ // UI Based Read
                });
                permissions.Add(new PermissionEntity()
                {
                    permissionId = (ushort)PermissionTypeFlags.SEAR_VIEW           /* 0x00cc*/ // UI Based Read
                });

                // Project owners are merged into the caller's set, which also changes
                // ListShareUsers for the caller. The field may be null or empty, and in that case
                // nothing is added.
                if (projectOwnerIdList != null && projectOwnerIdList.Count > 0)
                {
                    projectOwnerIdList.ForEach(t =>
                    {
                        if (!ListShareUsers.Contains(t))
                            ListShareUsers.Add(t);
                    });
                }
                
                // _shareToUsers takes a list copy of the merged set, and that list is what
                // ShareHandlerWithUser receives below.
                _shareToUsers = ListShareUsers.Select(t => t).ToList();

                watch.Start();
                ConcurrentQueue<Exception> exceptions = new ConcurrentQueue<Exception>();
                // Each child datasource is processed concurrently. An exception in one iteration
                // is queued rather than thrown, so the other iterations still run.
                Parallel.ForEach(actualDataSourcesList, ds =>
                {
                    try
                    {
                        // Only SMTP-schema user datasources and cloud app email datasources get a
                        // handler. Datasources of any other type are skipped without error.
                        if (ds.dataSourceType == SEDSType.USER_WITH_SMTP_SCHEMA || ds.dataSourceType == SEDSType.CloudApp_Email)
                        {
                            // Each iteration creates its own query builder, so parallel iterations
                            // do not share builder state.
                            EdiscoveryQueryBuilder temp = new EdiscoveryQueryBuilder(userId, ds.dataSourceId);

                            // Queries are generated for each of them and store them in handler
                            Stopwatch st = new Stopwatch();
                            st.Start();

                            string handlerQuery = BuildFinalHandlerQuery(ds, temp);
                            // Creates a handler that holds the built query for this one child
                            // datasource. A null result becomes error 10855 for that datasource.
                            DCubeDataContract.SearchHandlerInfo newHandlerResp = GenerateHandlerForChildDatasource(ds.dataSourceId,
                                userId, handlerQuery, taskId, temp);

                            if (newHandlerResp != null)
                            {
                                logger.DebugLvl("TaskManager::HandleFederatedSearchInfo",
                                    10, $"Handler: [{newHandlerResp.handlerId}], name: [{newHandlerResp.handlerName}], has been created for this datasource Id: [{newHandlerResp.dataSourceId}], name: [{newHandlerResp.dataSourceName}]");
                                // List<T> is not thread-safe, so additions from the parallel
                                // iterations are serialized on lockHandlerList.
                                lock (lockHandlerList)
                                {
                                    handlerIdList.Add(newHandlerResp);
                                }
                            }
                            else
                            {
                                logger.DebugLvl("TaskManager::HandleFederatedSearchInfo",
                                   1, $"Failed to generate query for this resource: {ds.dataSourceId}");
                                throw new CreateTaskException(10855,
                                   $"Failed to generate query for this resource: {ds.dataSourceId}");
                            }
                            st.Stop();

                            logger.DebugLvl("TaskManager::HandleFederatedSearchInfo",
                                10, $"Took [{st.ElapsedMilliseconds}] ms to generate one handler");
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.logException("TaskManager::HandleFederatedSearchInfo", ex);
                        // Collected and dealt with after the loop, where only the first queued
                        // exception is rethrown.
                        exceptions.Enqueue(ex);
                    }
                }
                );

                watch.Stop();
                logger.DebugLvl("TaskManager::HandleFederatedSearchInfo",
                    10, $"Took [{watch.ElapsedMilliseconds}] ms to generate all handlers for client [{clientId}]");

                // Handlers from iterations that succeeded stay in handlerIdList, so the catch
                // blocks below delete them when this throws.
                if (!exceptions.IsEmpty)
                {
                    throw exceptions.ElementAt(0);
                }

                // Fails when no datasource of a supported email type produced a handler, for
                // example a client with only non-email datasources.
                if (!(handlerIdList?.Count > 0))
                {
                    throw new CreateTaskException(10855, "Failed to generate queries for this request");
                }

                // Handlers are shared before the federated datasource exists. A sharing failure
                // throws 1013, which triggers handler cleanup.
                if (_shareToUsers?.Count > 0)
                    ShareHandlerWithUser(handlerIdList, _shareToUsers, userId);

                // The name joins summary and task id. For example, summary "Review" and taskId 42
                // give "Review_42".
                fsInfo = helper.CreateFederatedDatasourceInfo($"{summary}_{taskId}", null, handlerIdList, null);
                if (fsInfo == null)
                {
                    throw new CreateTaskException(10633, $"Failed to generate federated datasource for task {taskId}");
                }
                logger.DebugLvl("TaskManager::HandleFederatedSearchInfo", 10,
                            $"New Federated Datasource Id [{fsInfo.dataSourceId}], federatedSearchId [{fsInfo.federateSearchId}] has been created for Task Id [{taskId}]");

                // Raises any error recorded by the background cleanup. It goes through the
                // CreateTaskException handler, which deletes the new handlers.
                if (!(errorCode == 0))
                {
                    throw new CreateTaskException(errorCode, errorMsg);
                }
                logger.DebugLvl("TaskManager::HandleFederatedSearchInfo",
                    10, "End processing configuring task with no clientId provided. TaskId: {0}", taskId);

                return fsInfo;
            }
            catch (CreateTaskException ex)
            {
                //delete all handlers
                if (handlerIdList?.Count > 0)
                {
                    // Deletes the handlers created during this call, then passes the error on with
                    // its original code and message.
                    CleanEDiscoveryTaskHandlers(userId, handlerIdList);
                }

                logger.DebugLvl("TaskManager::HandleFederatedSearchInfo", 1, $"Failed to handle federated datasourceInfo: [{ex.errorMessage}]");
                logger.logException("TaskManager::HandleFederatedSearchInfo", ex);
                throw new CreateTaskException(ex.errorCode, ex.errorMessage);
            }
            catch (Exception ex)
            {
                //delete all handlers
                if (handlerIdList?.Count > 0)
                {
                    // Any other exception is logged and, after the same handler cleanup, replaced
                    // with the generic code 1003.
                    CleanEDiscoveryTaskHandlers(userId, handlerIdList);
                }

                logger.logException("TaskManager::HandleFederatedSearchInfo", ex);
                throw new CreateTaskException(1003, "Internal error. Failed to edit existing task. Please check log for more information");
            }
        }

        /// <summary>
        /// Grants each named user UI-based read and search view permission on every handler in
        /// handlerInfos, in a single request. A null handler list produces a null entity list,
        /// which is passed on to ShareEntity.
        /// </summary>
        private void ShareHandlerWithUser(List<DCubeDataContract.SearchHandlerInfo> handlerInfos, List<string> UserNames, int ownerId)
        {
            List<PermissionEntity> permissions = new List<PermissionEntity>()
            {
                new PermissionEntity()
                {
                    permissionId = (ushort)PermissionTypeFlags.READ_UIBASED /* 0x00c9*/ // UI Based Read
                },
                 new PermissionEntity()
                 {
                     permissionId = (ushort)PermissionTypeFlags.SEAR_VIEW           /* 0x00cc*/ // UI Based Read
                 }
            };

            // Users are addressed by user name, not by id.
            List<GenericEntity> shareToUserList = GetUserEntityListFromUserList(UserNames);

            List<GenericEntity> entities = handlerInfos?.Select(h =>
            {
                return new GenericEntity()
                {
                    _type_ = CV_ENT.ENTITY_EXTENDED_CLASS,
                    entityType = (int)EntityExtendedClass.EE_DataClassifier_SE_Federated_HANDLER_INFO,
                    entityId = h.handlerId
                };
            }).ToList();

            ShareEntity(ownerId, shareToUserList, entities, permissions);
        }

        /// <summary>
        /// Maps each user name to a user entity, keeping order and duplicates as given. Returns
        /// null for a null list.
        /// </summary>
        private List<GenericEntity> GetUserEntityListFromUserList(List<string> usernameList)
        {
            if (usernameList == null)
                return null;

            return usernameList.Select(u =>
            {
                return new GenericEntity()
                {
                    _type_ = CV_ENT.ENTITY_USER,
                    userName = u
                };
            }).ToList();
        }

        /// <summary>
        /// Returns the user names stored as a JSON Investigator list under the property
        /// InvestigatorName, and normalizes that property. When no names are found and the property
        /// is Approvers, the task owner becomes the sole approver and is written back; for taskId 0
        /// or less the current user is used instead. For other property names, the result is null
        /// when the key is missing or empty, and an empty list when entries exist but every name is
        /// empty.
        /// </summary>
        private List<string> LoadInvestigator(int taskId, string InvestigatorName, bool enableAudit = true)
        {
            List<string> InvestigatorList = null;
            string method = "TaskManager:LoadInvestigator";
            if (_propDic.ContainsKey(InvestigatorName) && !string.IsNullOrEmpty(_propDic[InvestigatorName]))
            {
                var investigators = JsonConvert.DeserializeObject<List<Investigator>>(_propDic[InvestigatorName]);
                // Entries with a null or empty Name are left out of the returned names. They are
                // kept when the property is written back below, because the whole deserialized
                // list is serialized again.
                InvestigatorList = investigators.Where(t => !string.IsNullOrEmpty(t.Name)).Select(c => c.Name).ToList();

                if (InvestigatorList?.Count > 0)
                {
                    // Writes to _propDic here take _lockTaskProp, the same lock the approver
                    // fallback below uses.
                    lock (_lockTaskProp)
                    {
                        _propDic[InvestigatorName] = JsonConvert.SerializeObject(investigators);
                    }
                }
            }

            if (!(InvestigatorList?.Count > 0))
            {
                if (InvestigatorName == "Approvers")
                {
                    logger.DebugLvl(method, 10, "Empty Approvers list received. {0}", taskId);
                    // For a task without a positive id, the current logged-in user stands in for
                    // the task owner.
                    int taskOwnerId = taskId > 0 ? GetTaskOwnerId(taskId) : CurrentLoggedInUser.userId;
                    logger.DebugLvl(method, 10, $"Approver user Id {taskOwnerId}");
                    string approverUsername = DM2WebDB.dmSecurity.getUserNameFromUserId(taskOwnerId);
                    string approverDisplayname = DM2WebDB.dmSecurity.GetUserDisplayNameFromUserId(taskOwnerId);

                    // Setting up approver list
                    List<Investigator> approverList = new List<Investigator>()
                    {
                        new Investigator()
                        {
                            Name = approverUsername,
                            Id = taskOwnerId,
                            Text = approverDisplayname,
                            HashKey = string.Empty
                        }
                    };
                    // The returned list holds only the owner's user name. The stored JSON also
                    // keeps the id and display name, with an empty HashKey.
                    InvestigatorList = new List<string>() { approverUsername };

                    logger.DebugLvl(method, 10, "Added taskOwner as approver [{0}] for this task [{1}]", approverUsername, taskId);
                    lock (_lockTaskProp)
                    {
                        _propDic[InvestigatorName] = JsonConvert.SerializeObject(approverList);
                    }
                }
            }

            // Adding Audittrail, because information about Approvers is not controlled by end user
            if (InvestigatorList != null && enableAudit && AuditTrailDic.ContainsKey(InvestigatorName))
            {
                // Appends the JSON name list in brackets to the existing audit entry. For example,
                // an old value X with names a and b becomes X[["a","b"]]. Nothing is added when
                // AuditTrailDic has no key for this property or enableAudit is false.
                string investigatorStr = JsonConvert.SerializeObject(InvestigatorList);
                AuditTrailDic[InvestigatorName] = $"{AuditTrailDic[InvestigatorName]}[{investigatorStr}]";
            }

            return InvestigatorList;
        }

        /// <summary>
        /// Grants users access to a task's resources in up to three separate requests: read and
        /// search view on the federated datasource, view on the task, and share permission on the
        /// review set. Nothing happens for a null or empty userList. Each step is skipped when its
        /// id is not positive. A failing request throws 1013, so the later steps are not attempted.
        /// </summary>
        private void ShareWithUser(List<string> userList, int ownerId, DCubeDataContract.FederatedSearchInfo fsInfo, int taskId, int reviewSetId, long reviewsetCap)
        {
            List<PermissionEntity> permissions = new List<PermissionEntity>()
            {
                new PermissionEntity()
                {
                    permissionId = (ushort)PermissionTypeFlags.READ_UIBASED /* 0x00c9*/ // UI Based Read
                },
                 new PermissionEntity()
                 {
                     permissionId = (ushort)PermissionTypeFlags.SEAR_VIEW           /* 0x00cc*/ // UI Based Read
                 }
            };

            if (userList != null && userList.Count > 0)
            {
                // First, Convert Users in userList as list of GenericEntity
                List<GenericEntity> shareToUserList = GetUserEntityListFromUserList(userList);

                // then for each entity
                // 1. Share federated datasource
                List<GenericEntity> entities = new List<GenericEntity>();
                // Only an existing federated datasource is shared. With fsInfo null or its id not
                // positive, the first request is skipped.
                if (fsInfo != null && fsInfo.dataSourceId > 0)
                {
                    entities.Add(new GenericEntity()
                    {
                        _type_ = CV_ENT.ENTITY_SAMPLEING_DATASOURCE,
                        seaDataSourceId = fsInfo.dataSourceId
                    });
                }

                if (entities?.Count > 0)
                    ShareEntity(ownerId, shareToUserList, entities, permissions);

                // 2. Share task
                if (taskId > 0)
                    ShareEntity(ownerId, shareToUserList, new List<GenericEntity>()
                   {
                       new GenericEntity()
                       {
                           _type_ = CV_ENT.ENTITY_EXTENDED_CLASS,
                           entityType = (int)EntityExtendedClass.EE_EDiscovery_TASK_PROFILE,
                           entityId = taskId
                       }
                   }, new List<PermissionEntity>()
                   {
                       new PermissionEntity()
                       {
                           permissionId = (ushort)PermissionTypeFlags.VIEW_ED_TASK     /* 0x00df*/ // UI Based Read
                       }
                   }
                    );

                // The review set step runs only when reviewSetId is positive and either the
                // federated search id or the task id is positive. The two ifs nest without braces,
                // so the inner if is the whole body of the outer one.
                if ((fsInfo != null && fsInfo.federateSearchId > 0) || taskId > 0)
                    // 3. Calculate review set sharing capabilities and update ReviewSet
                    if(reviewSetId > 0)
                    ShareEntity(ownerId, shareToUserList, new List<GenericEntity>()
                        {
                        new GenericEntity()
                        {
                            _type_ = CV_ENT.ENTITY_R_SET, // DM2ContentIndexingMsg.DM2EntityType enum
                            reviewSetId = reviewSetId
                        }
                    }, new List<PermissionEntity>()
                        {
                        new PermissionEntity()
                        {
                            permissionId = (ushort)PermissionTypeFlags.SHARE_OBJECT /* 0x001f*/ // Share review set
                        }
                    }
                        );
            }
        }

        /// <summary>
        /// Removes the task view permission from the named users through a remove operation,
        /// mirroring step 2 of ShareWithUser. A null userList is passed through as a null user
        /// list.
        /// </summary>
        private void UnShareTaskWithUser(List<string> userList, int ownerId, int taskId)
        {
            List<PermissionEntity> permissions = new List<PermissionEntity>()
            {
                new PermissionEntity()
                {
                    permissionId = (ushort)PermissionTypeFlags.VIEW_ED_TASK     /* 0x00df*/ // UI Based Read
                }
            };

            // First, Convert Users in userList as list of GenericEntity
            List<GenericEntity> shareToUserList = GetUserEntityListFromUserList(userList);

            List<GenericEntity> entities = new List<GenericEntity>()
                   {
                       new GenericEntity()
                       {
                           _type_ = CV_ENT.ENTITY_EXTENDED_CLASS,
                           entityType = (int)EntityExtendedClass.EE_EDiscovery_TASK_PROFILE,
                           entityId = taskId
                       }
                   };

            UnshareEntity(ownerId, shareToUserList, entities, permissions);

        }

        /// <summary>
        /// Records the review set id, the federated datasource id and name, and the client in both
        /// the audit trail and _propDic. It then rebuilds sourceTask.taskProps from the whole
        /// dictionary. An existing key is overwritten, and a missing one is added.
        /// </summary>
        private void AddingProperties(
            WebReportMsg.CommcellProfileTask sourceTask,
            int reviewSetId, int federatedDsId, string federatedName, string clientInfo)
        {
            // Update Audit TrailDic
            AddOneAuditFromDic("reviewSetId", reviewSetId.ToString());
            // The federated datasource id is stored under taskHandlerId. HandleFederatedSearchInfo
            // later reads this key together with taskHandlerName to find and remove this
            // configuration.
            AddOneAuditFromDic("taskHandlerId", federatedDsId.ToString());
            AddOneAuditFromDic("taskHandlerName", federatedName);
            AddOneAuditFromDic("clientId", clientInfo); // Client information has been validated in this point

            if (_propDic.ContainsKey("reviewSetId"))
                _propDic["reviewSetId"] = reviewSetId.ToString();
            else
                _propDic.Add("reviewSetId", reviewSetId.ToString());

            if (_propDic.ContainsKey("taskHandlerId"))
                _propDic["taskHandlerId"] = federatedDsId.ToString();
            else
                _propDic.Add("taskHandlerId", federatedDsId.ToString());

            if (_propDic.ContainsKey("taskHandlerName"))
                _propDic["taskHandlerName"] = federatedName;
            else
                _propDic.Add("taskHandlerName", federatedName);

            if (_propDic.ContainsKey("clientId"))
                _propDic["clientId"] = clientInfo; // Client information has been validated in this point
            else
                _propDic.Add("clientId", clientInfo);

            // Add all properties
            sourceTask.taskProps.Clear();
            // These keys are removed from _propDic itself, not just skipped, so later readers of
            // the dictionary no longer see them.
            _propDic.Remove("startDate"); // Remove "startDate" since it has been stored already in 
            _propDic.Remove("internalTask");
            _propDic.Remove("statusChangedReason");
            // The property list was cleared above because AddOneProperty only appends. Without the
            // Clear, each key would appear twice.
            foreach (var prop in _propDic)
            {
                AddOneProperty(prop.Key, prop.Value, sourceTask);
            }
        }

        /// <summary>
        /// Appends a new name/value pair without checking for an existing entry of the same name.
        /// Both callers here clear taskProps before calling it in a loop.
        /// </summary>
        private void AddOneProperty(string Name, string Value, WebReportMsg.CommcellProfileTask sourceTask)
        {
            //Update properties for this task
            WebReportMsg.ProfileTaskProp prop = new WebReportMsg.ProfileTaskProp();
            prop.attrName = Name;
            prop.attrVal = Value;
            sourceTask.taskProps.Add(prop);
            logger.DebugLvl("TaskManager:AddOneProperty", 10, "Attribute: [{0}] is updated with this Value [{1}]", Name, Value);
        }

        /// <summary>
        /// Loads one task by id for userId through the wr_GetCommCellProfileData stored procedure,
        /// using an XML-encoded request that holds only the user and task ids. Throws
        /// CreateTaskException 1001 unless exactly one task comes back.
        /// </summary>
        private WebReportMsg.CommcellProfileTask GetTask(int userId, int taskId)
        {
            // First make a request to retrieve task
            WebReportMsg.GetCommcellProfileReq req = new WebReportMsg.GetCommcellProfileReq();
            req.userId = userId;
            req.taskBasicprop = new WebReportMsg.CommcellProfileTask();
            req.taskBasicprop.taskInfo = new WebReportMsg.ProfileTaskInfo();
            req.taskBasicprop.taskInfo.taskId = taskId;

            string xmlReq = XmlManagedMsg.XMLEncoder.encode(req);
            WebReportMsg.CommcellProfileResp resp = DM2WebDB.WebReports.DBLayer.CommServ.GetMsgObjectFromStoredProc<WebReportMsg.CommcellProfileResp>("wr_GetCommCellProfileData", xmlReq);
            if (resp == null || resp.tasks == null || resp.tasks.Count != 1)
            {
                throw new CreateTaskException(1001, $"Could not find task with this taskID: {taskId}");
            }

            return resp.tasks[0];
        }

        /// <summary>
        /// Merges a stored task's properties into _propDic and the audit trail, and reports whether
        /// the task already existed, judged by whether it has a progress property. For an existing
        /// task only progress and WorkFlowId are kept from the stored list, so those two values
        /// overwrite whatever _propDic held, and the property list is rebuilt from the dictionary.
        /// A task without progress is treated as new: progress becomes Created, all stored
        /// properties are merged, and taskProps is left as is.
        /// </summary>
        private bool AdjustExistingInfo(WebReportMsg.CommcellProfileTask requestedTask, WebReportMsg.CommcellProfileTask sourceTask)
        {
            //Remove those old properties and insert new ones back
            sourceTask.taskProps = sourceTask.taskProps ?? new List<WebReportMsg.ProfileTaskProp>();
            WebReportMsg.ProfileTaskProp progressProp = sourceTask.taskProps.Where(t => t.attrName == "progress").FirstOrDefault();
            if (progressProp != null)
            {
                // Remove old properties and replace with new information
                sourceTask.taskProps.RemoveAll(t => t.attrName != "progress" && t.attrName != "WorkFlowId");
                AddOneAuditFromDic("progress", progressProp.attrVal);

                if (_propDic.ContainsKey("progress"))
                    _propDic["progress"] = progressProp.attrVal;
                else
                    _propDic.Add("progress", progressProp.attrVal);
            }
            else
            {//initial stage
                AddOneAuditFromDic("progress", WebReportMsg.EDiscoveryTaskProgress.Created.ToString());
                if (_propDic.ContainsKey("progress"))
                    _propDic["progress"] = WebReportMsg.EDiscoveryTaskProgress.Created.ToString();
                else
                    _propDic.Add("progress", WebReportMsg.EDiscoveryTaskProgress.Created.ToString());
            }

            // Update existing properties
            sourceTask.taskProps.ForEach(t =>
            {
                // AuditTrailDic has to be updated in this step
                AddOneAuditFromDic(t.attrName, t.attrVal);

                // _propDic has to be updated in this step
                if (_propDic.ContainsKey(t.attrName))
                    _propDic[t.attrName] = t.attrVal;
                else
                    _propDic.Add(t.attrName, t.attrVal);

                if (t.attrName != "entities") //To avoid adding extra information to NET log
                    logger.DebugLvl("TaskManager:AdjustExistingInfo",
                        10, $"Attribute: [{t.attrName}], Value [{t.attrVal}]");
            });

            if (progressProp != null)
            {
                // Rebuilds the stored property list from the merged dictionary, leaving out the
                // same three keys as AddingProperties. When progress is then Completed, a
                // review-completed notice goes to the task owner. The progress key is always
                // present there, because both branches above set it.
                sourceTask.taskProps.Clear();
                _propDic.Remove("startDate"); // Remove "startDate" since it has been stored already in 
                _propDic.Remove("internalTask");
                _propDic.Remove("statusChangedReason");
                foreach (var prop in _propDic)
                {
                    AddOneProperty(prop.Key, prop.Value, sourceTask);
                }

                // Send Email for Review Completed Notice 
                if (_propDic["progress"] == WebReportMsg.EDiscoveryTaskProgress.Completed.ToString())
                    SendEDiscoveryEmail(sourceTask.taskInfo.taskId, sourceTask.taskInfo.summary, new List<EDiscoveryEmailSet>()
                    {  new EDiscoveryEmailSet() {emailType = EDiscoveryEmailType.ReviewCompletedNotice, sendToUserId = GetTaskOwnerId(sourceTask.taskInfo.taskId) } });
            }

            // True means the task already had a progress property and its property list was
            // rebuilt.
            return progressProp != null;
        }

        /// <summary>
        /// Adds the permissions through an add operation. Any failure surfaces as
        /// CreateTaskException 1013 from UpdatePermissionOnEntity.
        /// </summary>
        private void ShareEntity(int ownerId, List<GenericEntity> shareToUserlist, List<GenericEntity> entities, List<PermissionEntity> permissions)
        {
            UpdatePermissionOnEntity(ownerId, shareToUserlist, entities, ListOperationType.LOTYPE_ADD, permissions);
        }

        /// <summary>
        /// Sends one security-association update on behalf of ownerId. It applies the same user
        /// list and permission set to every entity in entities, adding or removing according to
        /// operationType. A nonzero return from the XML handler, or a first response entry with a
        /// nonzero errorCode, is an error. Every failure, including encoding or parsing errors, is
        /// logged and rethrown as CreateTaskException 1013 carrying the inner message.
        /// </summary>
        private void UpdatePermissionOnEntity(int ownerId, List<GenericEntity> shareToUserlist, List<GenericEntity> entities, ListOperationType operationType, List<PermissionEntity> permissions)
        {
            // Removals use the same log tag, so unshare operations also log under ShareEntity.
            string method = "TaskManager:ShareEntity";
            try
            {
                List<SecurityAssociationForEntity> associations = new List<SecurityAssociationForEntity>()
                {
                    new SecurityAssociationForEntity()
                    {
                        // One association covers all users, so each user receives the identical
                        // permission list.
                        userOrGroup = shareToUserlist,
                        properties = new SecurityAssociationProperties()
                        {
                            permissions = permissions
                        }
                    }
                };

                UpdateSecurityAssociationRequest shareReq = new UpdateSecurityAssociationRequest()
                {
                    processinginstructioninfo = new ProcessingInstructionInfo()
                    {
                        user = new UserEntity()
                        {
                            userId = ownerId
                        }
                    },
                    entityAssociated = new Associations()
                    {
                        entity = entities
                    },
                    securityAssociations = new SecurityAssociationForEntityList()
                    {
                        associationsOperationType = operationType,
                        processHiddenPermission = 1,
                        associations = associations
                    }
                };

                string reqStr = XMLHelper.encode(shareReq);

                using (DebugTimer t = new DebugTimer("TaskManager.ShareEntity.updateSecurity.", method))
                {
                    uint returnCode = 516140535;
                    string respStr = string.Empty;
                    int errorCode = 0;
                    uint apiProcessId = 0;
                    logger.DebugLvl(method, 5, $"Request to updateSecurity: {reqStr}");
                    // ownerId is cast to uint for the handler. A nonzero return means the call
                    // itself failed, and respStr is reported as the error.
                    errorCode = DM2WebDB.CommServ.XMLHandler.HandleXMLReq((uint)ownerId, apiProcessId, returnCode, ref reqStr, ref respStr);
                    logger.DebugLvl(method, 5, $"Response to updateSecurity: {respStr}");
                    if (errorCode != 0)
                        throw new CreateTaskException(errorCode, $"Failed to share entity with error: [{respStr}]");

                    // An empty response is accepted as success. Otherwise only the first response
                    // entry's errorCode is checked.
                    if (!string.IsNullOrEmpty(respStr))
                    {
                        GenericResponse resp = new GenericResponse();
                        XMLHelper.ReadXml(respStr, resp);
                        if (resp != null && resp.response?.Count > 0 && resp.response[0].errorCode != 0)
                            throw new CreateTaskException(errorCode, $"Failed to share entity with error: [{resp.response[0].errorString}]");
                    }
                    logger.DebugLvl(method, 10, "Response [{0}], errorCode: [{1}], errorMsg [{2}] ", reqStr, errorCode, respStr);
                }
            }
            catch (Exception ex)
            {
                string errMsg = ex.Message;
                // For a CreateTaskException the inner text comes from errorMessage rather than
                // Message, so the 1013 message keeps the original detail.
                if (ex is CreateTaskException)
                {
                    errMsg = ((CreateTaskException)ex).errorMessage;
                }
                logger.logException(method, ex);
                throw new CreateTaskException(1013, $"Failed to share permissions: [{errMsg}]");
            }
        }

        /// <summary>
        /// Removes the given permissions through the same request path as ShareEntity, using a
        /// remove operation.
        /// </summary>
        private void UnshareEntity(int ownerId, List<GenericEntity> shareToUserlist, List<GenericEntity> entities, List<PermissionEntity> permissions)
        {
            UpdatePermissionOnEntity(ownerId, shareToUserlist, entities, ListOperationType.LOTYPE_REMOVE, permissions);
        }


        /// <summary>
        /// Sets sharing capabilities on a review set for a list of user ids, with the logged-in
        /// user's GUID. Each user gets the same capabilities value. Any failure, including an error
        /// in the response, is logged and rethrown as CreateTaskException 1013 with a generic
        /// message that names only the review set id.
        /// </summary>
        private void ShareReviewSet(List<int> userIds, int entityId, long capabilities)
        {
            string method = "TaskManager:ShareEntity";

            try
            {
                UpdateShareCapabilitiesOperationReq req_Share = new UpdateShareCapabilitiesOperationReq()
                {
                    entityId = entityId,
                    entityType = DM2EntityType.EXTENDED_CLASS_EDiscoveryREVIEWSET,
                    userGuid = CurrentLoggedInUser.userGUID,
                    shareUserAndGroupCapabilityList = new ShareUserAndGroupCapabilityList()
                    {
                        userDetailsAndCapabilities = userIds?.Select(id =>
                        {
                            return new UserDetailsAndCapabilities()
                            {
                                userId = id,
                                capabilities = capabilities
                            };
                        }).ToList()
                    }
                };

                ContainerManagement container = new ContainerManagement();
                GenericResp sharedResp = container.setSharedObjectsOnEntity(req_Share);
                // A null response, or a first error entry with a nonzero code, counts as failure.
                // An empty or missing error list counts as success.
                if (sharedResp == null || (sharedResp.errList != null && sharedResp.errList.Count > 0
                    && sharedResp.errList[0].errorCode != 0))
                {
                    throw new CreateTaskException(1013,
                      $"Failed to share this reviewset: [{entityId}], error message: [{sharedResp.errList[0].errLogMessage}]");
                }
            }
            catch (Exception ex)
            {
                logger.logException(method, ex);
                // The original error text goes only to the log. The caller receives the generic
                // review set message.
                throw new CreateTaskException(1013, $"Failed to share this reviewset: [{entityId}]");
            }
        }
    }
}
