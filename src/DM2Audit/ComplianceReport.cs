/*
 * Records search activity in a compliance-audit data source and sets up how that data source is
 * searched and shared. The class keeps one shared instance, and its constructor fills in the
 * base-class settings that name the module, collection, data source and global parameter key.
 * UpdateHandler looks up the data source's handler named "search". When that handler is missing or
 * older than version 2, UpdateSearchHandler saves a new definition. With a positive handler id,
 * UpdateHandler then adds the "Search Activity Dashboard" view and grants the master user group
 * permissions on the data source and the handler. The handler limits results to Search operations
 * and returns a fixed field list.
 */
using AppMsg;
using System;
using System.Collections.Generic;
using com.pelvevel.biz.sea;
using com.pelvevel.biz.sea.DCubeDataContract;
using DM2WebLib;
using DM2WebLib.Utils;
using DM2ContentIndexingMsg;
using System.Text;
using CvEntitiesMsg;
using DM2WebDB;
using DM2WebDB.CommServ;
using System.Linq;

namespace com.pelvevel.biz.DM2Audit
{
    public class ComplianceReport : BaseDCAuditReport
    {
        /// <summary>
        /// Created lazily by Instance under objlock, using double-checked locking.
        /// </summary>
        private static ComplianceReport instance = null;
        private static readonly object objlock = new object();

        /// <summary>
        /// The constructor overwrites this initial key, so once Instance has been created the
        /// parameter read by IsComplianceReportEnabled is "EnableComplianceAuditReport".
        /// </summary>
        private static string gxGlobalDisableReport = "DisableComplianceAuditReport";

        public static ComplianceReport Instance
        {
            get
            {
                // This first check skips the lock on every read after creation. The second check
                // inside the lock stops two threads that both saw null from each building an
                // instance.
                if (instance == null)
                {
                    lock (objlock)
                    {
                        if (instance == null)
                        {
                            instance = new ComplianceReport();
                        }
                    }
                }
                return instance;
            }
        }
        
        /// <summary>
        /// Private so that Instance is the only way to get an object; each assignment sets a field
        /// inherited from BaseDCAuditReport.
        /// </summary>
        private ComplianceReport()
        {
            moduleName = "ComplianceAudit";
            collectionName = "complianceaudit";
            datasourceName = "ComplianceAudit";
            gxGlobalDCAuditReport = "ComplainceAuditDatasourceId";
            gxGlobalDisableReport = "EnableComplianceAuditReport";
            dsType = SEDSType.ComplianceAudit;
        }

        public bool IsComplianceReportEnabled()
        {
            // True is passed as the fallback, so reporting counts as enabled unless the global
            // parameter says otherwise.
            return new dmGlobalParam().GetGlobalParamAsBoolean(gxGlobalDisableReport, true);
        }

        /// <summary>
        /// UpdateHandler compares a stored handler's version with this number, so raising it makes
        /// existing handlers below the new value get saved again on the next call.
        /// </summary>
        protected int GetSearchHandlerVersion()
        {
            return 2;
        }
        protected string GetSearchHandlerName()
        {
            return "search";
        }

        /// <summary>
        /// Returns a single element holding the whole comma-separated list, which becomes the
        /// handler's invariant "fl" value so that queries return exactly these fields.
        /// </summary>
        protected List<string> GetFieldListForHandler()
        {
            return new List<string>()
                {
                    new StringBuilder("")
                        .Append("ReportIndexTime,ProcessName,ProcessId,MachineName,")
                        .Append("ThreadId,LoggedInUser,LoggedInUserGuid,LoggedInUserId,LoggedInEmail,ClientAddress,")
                        .Append("UserName,UserGuid,SearchSourceType,JobId,SearchTime,")
                        .Append("Keyword,TotalHits,QueryTimeInSeconds,FromOffSet,Rows,")
                        .Append("SearchRequestId,QuerySessionID,QueryUrl,SearchRequest,")
                        .Append("RawQuery,TO,From,BCC,CC,Recipient,Subject,AttachmentName,")
                        .Append("EmailFolder,FileFolder,FileName,ClientName,EngineName,")
                        .Append("DataSourceId,HandlerId,DataSourceName,HandlerName,HttpStatusCode,FederatedDataSources,FederatedHandlers")
                        .ToString()
                };
        }

        protected override int ConfigureAndFetchDataSource()
        {
            return -1;
        }
        protected void UpdateHandler(int datasourceId, int userId)
        {
            string methodName = "ComplianceReport:UpdateHandler";
            try
            {
                int handlerId = 0; int currentVersion = 0;
                // Both lookups and every later step use userId as the acting user.
                SearchHandlerInfoResp handlers = new SearchHandler().GetHandlers(userId, datasourceId);
                if(handlers !=null && handlers.handlerInfos != null && handlers.handlerInfos.Count > 0)
                {
                    // The loop has no break, so if several handlers share the name, the last match
                    // decides handlerId and currentVersion.
                    foreach(SearchHandlerInfo sh in handlers.handlerInfos)
                    {
                        if(sh.handlerName.Equals(GetSearchHandlerName()))
                        {
                            // A handler with no handlerInfo counts as version 0, which always
                            // falls below GetSearchHandlerVersion and forces a save.
                            currentVersion = sh.handlerInfo == null ? 0 : sh.handlerInfo.version;
                            handlerId = sh.handlerId;
                        }
                    }
                }
                // For example, a stored "search" handler at version 1 gets re-saved as version 2
                // under its existing id, and with no match handlerId stays 0 so a definition is
                // saved with id 0.
                if(handlerId == 0 || currentVersion < GetSearchHandlerVersion())
                {
                    handlerId = UpdateSearchHandler(userId, datasourceId, handlerId);
                }
                // UpdateSearchHandler returns 0 on failure, so the dashboard and permissions are
                // only set up for a handler that exists. An exception from UpdateDefaultDashBoard
                // skips UpdateSecurity, because both sit inside this one try.
                if(handlerId > 0)
                {
                    UpdateDefaultDashBoard(userId, datasourceId, handlerId);
                    UpdateSecurity(userId, datasourceId, handlerId);
                }
                
            }
            catch(Exception e)
            {
                // Failures are logged and swallowed, so callers get no error signal.
                LogUtil.getLogger().logException(methodName, e);
            }
        }
        private int UpdateSearchHandler(int userId, int datasourceId, int handlerId)
        {
            string methodName = "ComplianceReport:UpdateSearchHandler";
            int updatedHandlerId = 0;
            // Produces "OperationType:Search", which matches the operation type that
            // SearchPushData passes to its base class.
            string extraFilter = string.Format("OperationType:{0}", ReportInfoOperationType.Search.ToString());
            // handlerId is the existing id, or 0 when none was found. Default params q=*:* and
            // wt=json apply when a request omits them, and the appended fq filter restricts every
            // query to search records.
            SearchHandlerInfo searchHandlerInfoRequest = new SearchHandlerInfo()
            {
                handlerId = handlerId,
                dataSourceId = datasourceId,
                handlerName = GetSearchHandlerName(),
                attribute = 8,
                handlerInfo = new HandlerInfo
                {
                    version = GetSearchHandlerVersion(),
                    defaultParams = new Dictionary<string, List<string>>()
                    {
                        {"q", new List<string>{"*:*"} },
                        {"wt", new List<string>{"json"} }
                    },
                    appendParams = new Dictionary<string, List<string>>()
                    {
                        {"fq", new List<string>{extraFilter} }
                    },
                    invariantParams = new Dictionary<string, List<string>>()
                    {
                        {"fl",  GetFieldListForHandler()}
                    }
                }
            };
            SearchHandlerInfoResp searchHandlerInfoRes = new SearchHandler().saveHandlerInfo(userId, searchHandlerInfoRequest);
            // On success, the id of the first returned handler is taken as the saved handler's id.
            if(searchHandlerInfoRes != null && searchHandlerInfoRes.handlerInfos.Count > 0)
            {
                updatedHandlerId = searchHandlerInfoRes.handlerInfos[0].handlerId;
                LogUtil.getLogger().DebugLvl(methodName, 1, "Saving handler {0} with version {1} for datasourceId [{2}] returned handlerId {3}", GetSearchHandlerName(), GetSearchHandlerVersion(), datasourceId, updatedHandlerId);
            }
            else
            {
                LogUtil.getLogger().DebugLvl(methodName, 1, "Failed to update handler {0} for version {1} with datasourceId [{2}]", GetSearchHandlerName(), GetSearchHandlerVersion(), datasourceId);
            }
            // Returns 0 when the save produced no handler.
            return updatedHandlerId;
        }
        private void UpdateDefaultDashBoard(int userId, int datasourceId, int handlerId)
        {
            string methodName = "ComplianceReport:UpdateSearchHandler";
            // The dashboard is matched only by its exact name; if a view with that name already
            // exists, it is left unchanged even if it points at another handler.
            SESearchViewGenericResp reportsViews = new SearchHandler().GetReportsViews(userId, datasourceId);
            bool viewExits = reportsViews != null && reportsViews.searchViewList != null
                && reportsViews.searchViewList.Exists(item => item.searchViewName == "Search Activity Dashboard");
            if(!viewExits)
            {
                SESearchView SearchViewEntity = new SESearchView();
                SearchViewEntity.dataSourceId = datasourceId;
                SearchViewEntity.referenceId = handlerId;
                SearchViewEntity.attribute = 2;
                SearchViewEntity.searchViewName = "Search Activity Dashboard";
                // The doubled braces in the format string produce literal braces, giving
                // {"handlerName":"search"}.
                SearchViewEntity.viewInfo = string.Format("{{\"handlerName\":\"{0}\"}}",GetSearchHandlerName());
                // This method has no try/catch of its own, so exceptions go to UpdateHandler's
                // handler.
                SESearchViewGenericResp reportViewRes = new SearchHandler().UpdateReportView(userId, SearchViewEntity);
                if(reportViewRes != null && reportViewRes.searchViewList != null && reportViewRes.searchViewList.Count > 0)
                {
                    int reportId = reportViewRes.searchViewList[0].searchViewId;
                    LogUtil.getLogger().DebugLvl(methodName, 1, "Saving report {0} for datasourceId [{1}] , handlerId [{2}] returned reportId {3}", "Search Activity Dashboard", datasourceId, handlerId, reportId);
                }
                else
                {
                    LogUtil.getLogger().DebugLvl(methodName, 1, "Failed to update report {0} for datasourceId [{1}] , handlerId [{2}] ","Search Activity Dashboard", datasourceId, handlerId);
                }
            }
            
        }
        private void UpdateSecurity(int creatorUserId, int datasourceId, int handlerId)
        {
            // Both grants below go to this one master group; each runs in its own try/catch, so a
            // failure on the data source does not stop the handler grant.
            int masterGroupId = new dmSecurity().GetMasterGroupID();
            // Gives the master group permission 201 and permission 202 on the data source itself.
            ShareEntityForMasterGroup(creatorUserId, masterGroupId, 
                new GenericEntity()
                {
                    _type_ = EntityType.seaDataSource,
                    seaDataSourceId = datasourceId
                },new List<PermissionEntity>
                {
                    new PermissionEntity
                    {
                        permissionId = 201,// View
                        _type_ = EntityType.permission
                    },
                    new PermissionEntity
                    {
                        permissionId = 202,// Use
                        _type_ = EntityType.permission
                    }
                });
            // The handler is addressed by entity type plus entityId rather than by a typed id
            // field, and it gets permission 201 and permission 204.
            ShareEntityForMasterGroup(creatorUserId, masterGroupId,
                new GenericEntity()
                {
                    entityType = (int)EntityType.seaHandler,
                    _type_ = EntityType.requestResponseResult,
                    entityId = handlerId
                }, new List<PermissionEntity>
                {
                    new PermissionEntity
                    {
                        permissionId = 201,// View
                        _type_ = EntityType.permission
                    },
                    new PermissionEntity
                    {
                        permissionId = 204,//Push Content
                        _type_ = EntityType.permission
                    }
                });
        }

        private void ShareEntityForMasterGroup(int creatorUserId, int masterGroupId, GenericEntity entityRequest
            , List<PermissionEntity> permissionEntities
            )
        {
            string methodName = "ComplianceReport:UpdateSecurity";
            try
            {
                dmSecurity dms = new dmSecurity();
                // Stays true unless an existing association for the entity already includes the
                // master group.
                bool toCreateSecurityAssociation = true;
                GetSecurityAssociationRequest getSecAssRequest = new GetSecurityAssociationRequest();
                // Asks for hidden permissions too, so that an existing grant is found even when it
                // is hidden.
                getSecAssRequest.processHiddenPermission = 1;//show all permissions 
                getSecAssRequest.entityAssociated = new Associations()
                {
                    entity = new List<GenericEntity>
                    {
                        entityRequest
                    }
                };
                var res = dms.GetSecurityAssociationForEntities(creatorUserId, getSecAssRequest);
                if (res != null && res.securityAssociations != null && res.securityAssociations.Count > 0)
                {
                    foreach (var securityAssos in res.securityAssociations)
                    {
                        if (securityAssos.securityAssociations!=null && securityAssos.securityAssociations.associations != null)
                        {
                            // Only a userOrGroup entry whose userGroupId equals masterGroupId and
                            // whose type is userGroup counts as an existing grant. Any other
                            // association for the entity does not stop the update.
                            if (securityAssos.securityAssociations.associations.Exists(item =>
                                item.userOrGroup != null && item.userOrGroup.Exists(uGrp => uGrp.userGroupId == masterGroupId 
                                    && uGrp._type_ == EntityType.userGroup)
                                ))
                            {
                                toCreateSecurityAssociation = false;
                                break;
                            }
                        }
                    }
                }
                // Because of this check, calling the method again is a no-op once the group is
                // associated, even if that association holds different permissions.
                if (toCreateSecurityAssociation)
                {
                    UpdateSecurityAssociationRequest updateSecAssRequest = new UpdateSecurityAssociationRequest();
                    updateSecAssRequest.processinginstructioninfo = new ProcessingInstructionInfo()
                    {
                        user = new UserEntity
                        {
                            userId = creatorUserId
                        }
                    };
                    updateSecAssRequest.entityAssociated = new Associations
                    {
                        entity = new List<GenericEntity>
                        {
                            entityRequest
                        }
                    };
                    // Merge is the list operation requested, and the update adds one association:
                    // the master group with the permissions passed in.
                    updateSecAssRequest.securityAssociations = new SecurityAssociationForEntityList
                    {
                        associationsOperationType = ListOperationType.Merge,
                        processHiddenPermission = 1,
                        associations = new List<SecurityAssociationForEntity>
                        {
                            new SecurityAssociationForEntity
                            {
                            userOrGroup=new List<GenericEntity>
                                {
                                new GenericEntity
                                {
                                    groupId = masterGroupId,
                                    _type_ = EntityType.userGroup
                                }
                                },
                                properties = new SecurityAssociationProperties
                                {
                                    permissions = permissionEntities
                                }
                            }
                        }
                    };
                    // The request is serialized to XML and sent through the generic XML handler
                    // with user role 0 and a fixed request-type constant.
                    string xmlReq = XMLHelper.encode(updateSecAssRequest);
                    string errorMsg = string.Empty;
                    int errorCode = 0;
                    uint userRole = 0;
                    LogUtil.getLogger().DebugLvl(methodName, 2, "Request to updateSecurity: " + xmlReq);
                    // xmlReq is passed by ref and is replaced by the response, which is why the
                    // next line logs it as the response. The error code and message are only
                    // logged.
                    errorCode = XMLHandler.HandleXMLReq((uint)creatorUserId, userRole, 516140535u, ref xmlReq, ref errorMsg);
                    LogUtil.getLogger().DebugLvl(methodName, 2, "Response [{0}], errorCode: [{1}], errorMsg [{2}] ", xmlReq, errorCode, errorMsg);
                }
            }
            catch(Exception e)
            {
                LogUtil.getLogger().logException(methodName, e);
            }
        }
    }
}
