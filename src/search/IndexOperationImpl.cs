/*
 * Runs an index operation, such as delete, over the subclients that a search request matches,
 * either directly or by queuing a job for bulk requests. PerformIndexOperation stores the request,
 * resolves the user, and then either submits a task or narrows the request's app ids to those the
 * user may act on. It then fans out to each subclient in parallel, merges the per-subclient
 * responses and reports the excluded subclients. Subclasses supply the operation type, the
 * capability subclients and the audit step. Request, response, user, job id and the audit flag are
 * instance fields read by the later steps, so PerformIndexOperation must set them before the other
 * methods run.
 */
using CVEncryptionUtilsCore;
using CVEncryptionUtilsImpl;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib;
using DM2WebLib.CustomGen;
using DM2WebLib.Exceptions;
using DM2WebLib.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using XmlManagedMsg;
using TMMsgMsg;
using CvEntitiesMsg;
using com.pelvevel.biz.common;
using com.pelvevel.biz.security;
using IndexOperationType = AppMsg.IndexOperationType;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Extends SearchImpl, whose prepareForSearch, GetSearchCriteria, GetCIServer,
    /// GetCustomException and solrRole are used below.
    /// </summary>
    public abstract class IndexOperationImpl:SearchImpl
    {
        protected CVIndexOperationReq operationRequest;
        protected CVIndexOperationResp operationResponse;
        /// <summary>
        /// True when running inside the queued bulk job; then the login session is not read and no
        /// further job is submitted.
        /// </summary>
        protected bool inBulkJobContext;
        protected UserEntity user;
        /// <summary>
        /// Copied from the request's jobId and passed to the log calls to tag their messages.
        /// </summary>
        protected ulong jobId;
        
        /// <summary>
        /// Set when any subclient reports its operation complete; PostProcessSubclients calls
        /// AuditOperation only when it is true.
        /// </summary>
        protected bool audit;
        protected abstract IndexOperationType GetTaskIndexOperationType();
        
        /// <summary>
        /// Never lets an exception escape: on failure the returned response holds an errList entry
        /// built from it, alongside any results gathered before the failure.
        /// </summary>
        public CVIndexOperationResp PerformIndexOperation(CVIndexOperationReq opReq, bool bulkJobContext = false)
        {
            operationRequest = opReq;
            inBulkJobContext = bulkJobContext;
            try
            {
                // Error 1001 for a null request or searchReq; the catch below turns it into a
                // response error.
                if (operationRequest?.searchReq == null)
                {
                    throw new CustomException(1001, "IndexOperation req is null or searchReq is null");
                }
                LogUtil.LogXMLObject("IndexOperationImpl:PerformIndexOperation", "Request received", operationRequest, jobId);
                jobId = (ulong)operationRequest.jobId; 
                FillUserInformation();
                // Bulk requests from outside a job are not processed here: a task is submitted and
                // the response carries only its job id.
                if (!inBulkJobContext && operationRequest.bulkMode)
                {
                    LogUtil.getLogger().DebugLvl("IndexOperationImpl:PerformIndexOperation", 2, jobId, "This is the bulk request, hence submitting index operation job");
                    CreateTaskResp response = SubmitIndexOperationJob();
                    operationResponse = operationResponse ?? new CVIndexOperationResp();
                    // Uses the first job id returned, or 0 when the task response is null or has
                    // none, so jobIds always has exactly one element.
                    operationResponse.jobIds = new List<long> { response?.jobIds?.Count > 0 ? Convert.ToInt64(response?.jobIds[0]): 0 };
                    LogUtil.getLogger().DebugLvl("IndexOperationImpl:PerformIndexOperation", 2, jobId, string.Format("Index operation job [{0}] is submitted to perform bulk index operation", operationResponse.jobIds[0]));
                }
                else
                {
                    // Non-bulk path. A null capability list (the base class default) means no
                    // restriction; permitted app ids are processed and the rest reported as error
                    // 15404.
                    List<int> capabilitySubclients = GetCapabilitySubclients();
                    var finalSubclients = GetFinalSubclientsToProcess(capabilitySubclients);
                    List<int> appIds = finalSubclients.Item1;
                    List<int> nopermissionapids = finalSubclients.Item2;
                    ProcessSubclients(appIds);
                    PostProcessSubclients(nopermissionapids);
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException("IndexOperationImpl:PerformIndexOperation", ex);
                LogUtil.getLogger().DebugLvl("IndexOperationImpl:PerformIndexOperation", 1, jobId, "Exception in processing delete request " + ex.Message);
                // GetCustomException converts any exception so that its ErrorCode and Message can
                // fill the error entry.
                CustomException customEx = GetCustomException(ex);
                // The response may already hold merged results if the failure came late, so it is
                // reused and the error is appended.
                operationResponse = operationResponse ?? new CVIndexOperationResp();
                operationResponse.errList = operationResponse.errList ?? new List<Error>();
                operationResponse.errList.Add(new Error
                {
                    errLogMessage = customEx.Message,
                    errorCode = customEx.ErrorCode
                });
            }
            LogUtil.LogXMLObject("IndexOperationImpl:PerformIndexOperation", "Response returned", operationResponse, jobId);
            return operationResponse;
        }
      
        /// <summary>
        /// Outside a bulk job the user comes from the login session and is copied into the
        /// request's userInformation, so it is included when the request is encoded into a job. If
        /// no GUID is found that way, the GUID in the request is resolved through dmSecurity.
        /// Throws 1006 if there is still no GUID.
        /// </summary>
        protected void FillUserInformation()
        {
            if (!inBulkJobContext)
            {
                LogInInfo.GetLoggedInUserInfo(out user);
                if (!string.IsNullOrEmpty(user.userGUID))
                {
                    operationRequest.searchReq.userInformation = new UserInfo { userName = user.userName, userGuid = user.userGUID };
                }
            }
            // In bulk job context the session is not read, so this branch relies on the GUID
            // stored in the request when the job was submitted.
            if (string.IsNullOrEmpty(user?.userGUID))
            {
                LogUtil.getLogger().DebugLvl("IndexOperationImpl:GetUserInformation", 2, jobId,
                    "The call is either made from bulk job context / webservercore. so we get user information from request object ");
                int userId = 0;
                string userName = string.Empty;
                string userGUID = operationRequest?.searchReq?.userInformation?.userGuid;
                // Starts from the request's GUID with userId 0 and an empty name; the results are
                // read back from the three ref variables.
                dmSecurity.GetUserInfo(ref userId, ref userGUID, ref userName);
                user = new CvEntitiesMsg.UserEntity { userGUID = userGUID, userId = userId, userName = userName };
            }
            if (string.IsNullOrEmpty(user?.userGUID))
                throw new CustomException(1006, "user information is missing");
        }
        /// <summary>
        /// The base version returns null, which GetFinalSubclientsToProcess treats as no capability
        /// filter; the delete subclass overrides it.
        /// </summary>
        protected virtual List<int> GetCapabilitySubclients()
        {
            return null;
        }
        /// <summary>
        /// Returns the app ids to process and the app ids the user lacks capability on. Example:
        /// appIdList [5,7,9], facet counts positive for all three and capability [5,9] give
        /// ([5,9],[7]), and appIdList is rewritten to [5,9].
        /// </summary>
        protected Tuple<List<int>, List<int>> GetFinalSubclientsToProcess(List<int> capabilitySubclients)
        {
            // Error 3008 if preparation fails; the app ids are read from the request only after
            // this step.
            if (!prepareForSearch(operationRequest.searchReq))
                throw new CustomException(3008, "Failed to prepare the search request");
            // A single app id is used as given; with several, a facet search keeps only those that
            // have matching items.
            List<int> appIds = operationRequest?.searchReq?.advSearchGrp?.galaxyFilter[0].appIdList;
            if (appIds?.Count > 1)
            {
                LogUtil.getLogger().DebugLvl("IndexOperationImpl:GetFinalSubclientsToProcess", 2, jobId,
                    "More than 1 subclientid found in the request. We will fire facet query to get distinct subclients");
                appIds = GetApplicableAppIds(operationRequest.searchReq);
            }
            // Error 3005 when neither the request nor the facet search yields any app id,
            // including when GetApplicableAppIds failed and returned null.
            if (appIds == null || appIds.Count == 0)
            {
                throw new CustomException(3005, "Cannot find any applicable appids for given request");
            }
            List<int> applicableAppIds = appIds;
            List<int> nopermissionappids = null;
            // A null or empty capability list leaves every app id applicable and the no-permission
            // list null.
            if (capabilitySubclients?.Count > 0)
            {
                applicableAppIds = appIds.Intersect(capabilitySubclients).ToList();
                nopermissionappids = appIds.Except(capabilitySubclients).ToList();
                // Rewritten only when the request listed more than one app id, so the
                // per-subclient operations search just the permitted ones.
                if (operationRequest?.searchReq?.advSearchGrp?.galaxyFilter.Count > 0 && operationRequest?.searchReq?.advSearchGrp?.galaxyFilter[0].appIdList?.Count > 1)
                    operationRequest.searchReq.advSearchGrp.galaxyFilter[0].appIdList = applicableAppIds;
            }
            // Error 15403 when the intersection is empty, for example capability [3] against app
            // ids [5,7].
            if (applicableAppIds == null || applicableAppIds.Count() == 0)
                throw new CustomException(15403, "user doesnt have required capability on subclients to perform this operation");
            return Tuple.Create(applicableAppIds, nopermissionappids);
        }
        protected void ProcessSubclients(List<int> apids)
        {
            PerformIndexOperation(apids);
        }
        /// <summary>
        /// All excluded subclients become a single error 15404 listing them comma-joined, added to
        /// the merged response; the audit runs afterwards.
        /// </summary>
        protected void PostProcessSubclients(List<int> nopermissionapids)
        {
            if (nopermissionapids != null && nopermissionapids.Count() > 0)
            {
                operationResponse = operationResponse ?? new CVIndexOperationResp();
                operationResponse.errList = operationResponse.errList ?? new List<Error>();
                operationResponse.errList.Add(new Error
                {
                    errorCode = 15404,
                    errLogMessage = "user doesnt have permission on subclients " + StringUtil.JoinValues<int>(",", nopermissionapids)
                });
            }
            if(audit)
                AuditOperation();
        }

        /// <summary>
        /// Up to five subclients run at once. Results are keyed by app id string in a concurrent
        /// dictionary and merged by CombineResponse, which replaces operationResponse. audit is
        /// reset first and only ever set to true by the workers.
        /// </summary>
        protected void PerformIndexOperation(List<int> appIds)
        {
            ConcurrentDictionary<string, CVIndexOperationResp> respList = new ConcurrentDictionary<string, CVIndexOperationResp>();
            audit = false;
            Parallel.ForEach(appIds, new ParallelOptions { MaxDegreeOfParallelism = 5 }, apid =>
            {
                if (PerformIndexOperationPerSubclient(apid, respList))
                    audit = true;
            });
            operationResponse = CustomExtensionCommon.CombineResponse(respList);
        }
        /// <summary>
        /// Does not throw: a failure becomes an error entry in that subclient's response, and the
        /// finally block stores the response under the app id in either case. Returns the first
        /// tuple item, which stays false after a failure.
        /// </summary>
        protected bool PerformIndexOperationPerSubclient(int apid, ConcurrentDictionary<string, CVIndexOperationResp> respList)
        {
            CVIndexOperationResp response = null;
            bool operationComplete = false;
            try
            {
                // Builds search criteria for this app id and its index servers, then runs the
                // operation with the shared request.
                var tuple = CentralIndexSearchCriteria.Create(apid, GetServersForIndexOperation(apid))
                    .PerformIndexOperation(operationRequest);
                operationComplete = tuple.Item1;
                response = tuple.Item2;
                LogUtil.LogXMLObject("IndexOperationImpl:PerformIndexOperationPerSubclient", string.Format("IndexOperation Response for subclient [{0}]",apid), response, jobId);
                
            }
            catch (Exception ex)
            {
                CustomException customEx = GetCustomException(ex);
                response = response ?? new CVIndexOperationResp();
                response.errList = response.errList ?? new List<Error>();
                response.errList.Add(new Error { errorCode = customEx.ErrorCode, errLogMessage = customEx.Message });
                LogUtil.getLogger().DebugLvl("IndexOperationImpl:PerformIndexOperationPerSubclient", 1, jobId,
                    string.Format("Exception in performing indexoperation for subclient [{0}] : {1}",apid, ex.Message));
                LogUtil.getLogger().logException("IndexOperationImpl:PerformIndexOperationPerSubclient", ex);
            }
            finally
            {
                respList[apid.ToString()] = response;
            }
            return operationComplete;
        }

        /// <summary>
        /// Temporarily adds an APPID facet (count -1, offset 0), runs a facet search and returns
        /// the app ids whose count is above zero. For example, counts {"5":12,"7":0} give [5]. On
        /// any error it logs and returns null. The finally block removes the added facet so that it
        /// is not sent with the later operations on this request.
        /// </summary>
        protected List<int> GetApplicableAppIds(CVSearchReq req)
        {
            List<int> appIds = null;
            try
            {
                req.facetRequests = req.facetRequests ?? new databrowseMsg.FacetRequests();
                req.facetRequests.facetRequest = req.facetRequests.facetRequest ?? new List<databrowseMsg.FacetInfo>();
                req.facetRequests.facetRequest.Add(new databrowseMsg.FacetInfo
                {
                    name = "APPID",
                    count = -1,
                    offset = 0,
                    stringParameter = new List<databrowseMsg.StringParameter> { new databrowseMsg.StringParameter() }
                });

                // Criteria are chosen by the request's mode and initialized with req, which here
                // is the same searchReq object.
                var search = GetSearchCriteria(operationRequest.searchReq.mode);
                search.init(req); 
                Dictionary<string, int> facetResponseCount = search.InitiateSearchEx(SearchType.Facet) as Dictionary<string, int>;
                if (LogUtil.getLogger().IsVerbose && facetResponseCount != null)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach(var item in facetResponseCount)
                    {
                        sb.Append(string.Format("[{0}-{1}];", item.Key, item.Value));
                    }
                    LogUtil.getLogger().DebugLvl("IndexOperationImpl:GetApplicableAppIds", 5, jobId, "AppIds - count facet results ["+sb.ToString()+"]");
                }
                // Facet keys are parsed as integers; a non-numeric key throws inside the try, so
                // appIds stays null.
                appIds = facetResponseCount?.Where(v => v.Value > 0)?.Select(k => Convert.ToInt32(k.Key))?.ToList();
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException("IndexOperationImpl:GetApplicableAppIds", ex);
            }
            finally
            {
                // FindLastIndex targets the facet appended above, in case the request already
                // carried an APPID facet of its own.
                int i = req?.facetRequests?.facetRequest?.FindLastIndex(f => f.name == "APPID") ?? -1;
                if (i != -1)
                {
                    req?.facetRequests?.facetRequest?.RemoveAt(i);
                }
            }
            LogUtil.getLogger().DebugLvl("IndexOperationImpl:GetApplicableAppIds", 4, jobId, "AppIds applicable for this request: [ " + StringUtil.JoinValues(",", appIds) + "]");
            return appIds;
        }
        
        /// <summary>
        /// The base class does nothing; the delete subclass overrides this to write an audit
        /// record.
        /// </summary>
        protected virtual void AuditOperation()
        {
            
        }
        /// <summary>
        /// When solrRole is set, the servers listed in the request are used as they are. Otherwise
        /// GetCIServer looks them up for the app id; in user mode it is also given a user-entity
        /// server whose GUID has dashes replaced by 'X'.
        /// </summary>
        protected List<CIServer> GetServersForIndexOperation(int apid)
        {
            List<CIServer> servers = null;
            if (solrRole != Pelvevel.InfoRetrieval.Constants.CIEngineRole.None)
            {
                servers = operationRequest.searchReq.listOfCIServer;
            }
            else
            {
                CIServers myServers = null;
                if (operationRequest.searchReq.mode == SiteMode.user)
                {
                    myServers = new CIServers {  listOfCIServer = new List<CIServer>
                    {
                        new CIServer
                        {
                            entityType=CvEntitiesMsg.EntityType.CVEntityUser,
                            entityGUID=operationRequest.searchReq.userInformation.userGuid?.Replace('-','X'),
                        }
                    } };
                }
                servers = GetCIServer(apid, 0, myServers);
            }
            return servers;
        }
        /// <summary>
        /// Associates the job with a subclient only when the request names exactly one app id;
        /// otherwise returns null.
        /// </summary>
        protected GenericEntity GetIndexOpJobAssociation()
        {
            GenericEntity generic = null;
            if (operationRequest?.searchReq?.advSearchGrp?.galaxyFilter?.Count > 0 &&
                operationRequest?.searchReq?.advSearchGrp?.galaxyFilter[0]?.appIdList?.Count==1)
            {
                generic = new GenericEntity
                {
                    subclientId = operationRequest.searchReq.advSearchGrp.galaxyFilter[0].appIdList[0],
                    entityType = (int)EntityType.CVEntitySubclient
                };
            }
            return generic;
        }
        /// <summary>
        /// Looks up this server's own client id by its configured name and returns it as the media
        /// agent only if the CV_EDISCOVERY_AGENT package is installed there; otherwise returns
        /// null.
        /// </summary>
        protected MediaAgentEntity GetMediaAgentEntity()
        {
            int clientId = 0;
            dmClient client = new dmClient();
            client.GetClientID(dmConf.getClientName(), ref clientId);
            bool installed = client.IsPackageInstalled(clientId, (int)DM2ClientCoreMsg.CvGxpackageType.CV_EDISCOVERY_AGENT);
            LogUtil.getLogger().DebugLvl("IndexOperationImpl:GetMediaAgentEntity", 5, string.Format("Exchange package installed on Webserver: [{0}] ", installed));
            if (!installed)
            {
                return null;
            }
            return new MediaAgentEntity
            {
                mediaAgentId = clientId
            };
        }
        /// <summary>
        /// Builds an immediate admin task owned by the current user. Its single subtask carries the
        /// subclass's operation type and the whole request XML-encoded, including the user
        /// information filled in earlier.
        /// </summary>
        protected CreateTaskResp SubmitIndexOperationJob()
        {
            CreateTaskReq createTaskReq = new CreateTaskReq
            {
                taskInfo = new TaskInfo
                {
                    associations = new List<CvEntitiesMsg.GenericEntity> { GetIndexOpJobAssociation() },
                    subTasks = new List<SubTaskInfo> {
                        new SubTaskInfo {
                            // The subtask name is the operation type's enum name, for example
                            // DELETE for the delete subclass.
                            subTask = new SubTask {
                                operationType = TaskOperationType.CV_ADMIN_OPERATION,
                                subTaskName=GetTaskIndexOperationType().ToString(),
                                subTaskType=SubTaskType.CV_UNKNOWN_SUBTASK_TYPE
                            },
                            options = new JobOption
                            {
                                adminOpts=new AdminOption
                                {
                                    indexOpOptions=new IndexOperationOption
                                    {
                                        indexOpType=GetTaskIndexOperationType(),
                                        searchReqXml=XMLEncoder.encode(operationRequest)
                                    },
                                    caseMgrOptions=new CaseManagerOptions
                                    {
                                        mediaAgent=GetMediaAgentEntity()
                                    },
                                }
                            }
                        }
                    },
                    task = new TMMsgMsg.Task
                    {
                        ownerId = (uint)user.userId,
                        taskType = TaskType.IMMEDIATE,
                        policyType = PolicyType.UNKNOWN_POLICY
                    }
                }
            };
            // Depends on FillUserInformation having run, since user.userId sets both the task
            // owner and the submitting user.
            return common.utils.SubmitJob((uint)user.userId, createTaskReq, "IndexOperationImpl:SubmitIndexOperationJob");
        }
    }
}
