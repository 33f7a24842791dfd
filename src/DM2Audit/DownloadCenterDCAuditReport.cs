/*
 * Sets up the Download Center audit report as a search data source and then configures who may
 * query it. A single lazily created instance supplies the report's settings to the inherited
 * datasource logic. ConfigureAndFetchDataSource stops early if the report is turned off or no
 * Download Center search server exists. Otherwise it fetches and post-processes the datasource,
 * then hands the new id to a background task. That task creates or upgrades the "downloadcenter"
 * search handler and shares the datasource and handler with the master user group.
 * DownloadCenterPushData carries one Download Center record, and its property names match the
 * handler's field list.
 */
using com.pelvevel.biz.sea;
using com.pelvevel.biz.sea.DCubeDataContract;
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib;
using DM2WebLib.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CIServer = DM2ContentIndexingMsg.CIServer;
using SEDSType = DM2ContentIndexingMsg.SEDSType;
using CommServ = DM2WebDB.CommServ;

namespace com.pelvevel.biz.DM2Audit
{
    class DownloadCenterDCAuditReport : BaseDCAuditReport
    {
        /// <summary>
        /// The constructor is private, so the only way to get an instance is through Instance. It
        /// fills the base-class settings that identify this report's module, collection,
        /// datasource, global-parameter names and SEDS type.
        /// </summary>
        private DownloadCenterDCAuditReport()
        {
            moduleName = "DownloadCenterAudit";
            collectionName = "downloadcenteraudit";
            datasourceName = "DownloadCenterAudit";
            gxGlobalDCAuditReport = "DownloadCenterAuditDatasourceId";
            // agm holds the name of the global parameter that ConfigureAndFetchDataSource reads to
            // decide whether the report is disabled.
            agm = "DisableDownloadCenterAuditReport";
            dsType = SEDSType.DOWNLOAD_CENTER_AUDIT_REPORT;
        }

        /// <summary>
        /// instance is the shared singleton, and objlock serialises its first creation across
        /// threads.
        /// </summary>
        private static DownloadCenterDCAuditReport instance = null;
        private static readonly object objlock = new object();
        public static DownloadCenterDCAuditReport Instance
        {
            get
            {
                // This is double-checked locking. The outer check skips the lock once the instance
                // exists, and the inner check stops two threads that both saw null from each
                // building an instance.
                if (instance == null)
                {
                    lock (objlock)
                    {
                        if (instance == null)
                        {
                            instance = new DownloadCenterDCAuditReport();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Returns the datasource id, or 0 when the report is disabled, no server is found, or
        /// setup fails. Handler and security setup run afterwards on a background task, so they may
        /// still be running when this method returns.
        /// </summary>
        protected override int ConfigureAndFetchDataSource()
        {
            string function = "DownloadCenterDCAuditReport:ConfigureAndFetchDataSource";
            int returnDatasourceId = 0;

            try
            {
                dmGlobalParam objGlobalParam = new dmGlobalParam();

                object gParam = objGlobalParam.GetGlobalParam(agm);
                // The report is skipped only when the parameter's text equals "true", ignoring
                // case. For example, "True" or "TRUE" disables it, but "1" or "yes" leaves it
                // enabled.
                if (gParam != null && bool.TrueString.Equals(gParam.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    LogUtil.getLogger().DebugLvl(function, 2, "DownloadCenter audit report is currently disabled");
                    return returnDatasourceId;
                }

                int auditOwnerUserId = 0;
                int lastElapsedTime = 0;
                bool bnewDataSource = false;
                bool bmoduleEnabled = false;

                // The admin user's id is filled in by ref and is used as the owner of the
                // datasource, the handler and the security changes.
                DM2WebDB.dmSecurity.getAdminUserId(ref auditOwnerUserId);

                DM2WebDB.dmFastServer objFastServerTask = new DM2WebDB.dmFastServer();

                CIServer datasourceServer = objFastServerTask.getDownloadCenterSearchServer();

                // Without a Download Center search server there is no cloud id to attach the
                // datasource to, so the method returns 0.
                if (datasourceServer == null)
                {
                    LogUtil.getLogger().DebugLvl(function, 2, "DownloadCenter server retrieved no rows");
                    return returnDatasourceId;
                }

                int cloudId = datasourceServer.cloudID;

                // lastElapsedTime is always passed as 0. The two flags are filled by
                // FetchDatasource and then handed to PostProcessFetchDatasource, which may replace
                // the id.
                returnDatasourceId = FetchDatasource(lastElapsedTime, auditOwnerUserId, cloudId, ref bnewDataSource, ref bmoduleEnabled);
                returnDatasourceId = PostProcessFetchDatasource(returnDatasourceId, auditOwnerUserId, cloudId, bnewDataSource, bmoduleEnabled);

                // A zero or negative id means no usable datasource, so handler setup is skipped.
                if (returnDatasourceId > 0)
                {
                    // The task is fire-and-forget and nothing waits on it. Any exception inside
                    // UpdateHandler is caught and logged there, not here.
                    var _ = Task.Factory.StartNew(() =>
                    {
                        UpdateHandler(returnDatasourceId, auditOwnerUserId);
                    });
                }
            }
            catch (System.Exception exp)
            {
                // If an exception happens after an id was assigned, that id is still returned;
                // otherwise the return value stays 0.
                LogUtil.getLogger().logException(function, exp);
            }
            return returnDatasourceId;
        }

        /// <summary>
        /// UpdateHandler compares the stored handler version against this number. Raising it makes
        /// existing handlers be saved again with the current settings on the next run.
        /// </summary>
        protected int GetSearchHandlerVersion()
        {
            return 1;
        }
        /// <summary>
        /// UpdateHandler matches existing handlers by this exact name, using a case-sensitive
        /// comparison.
        /// </summary>
        protected string GetSearchHandlerName()
        {
            return "downloadcenter";
        }
        /// <summary>
        /// Returns a list holding one string of 26 comma-joined field names. Every Append fragment
        /// except the last must end with a comma, or two field names would run together.
        /// </summary>
        protected List<string> GetFieldListForHandler()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append($"ReportIndexTime,ProcessName,ProcessId,MachineName,")
                .Append($"ThreadId,LoggedInUser,LoggedInUserGuid,LoggedInUserId,LoggedInEmail,ClientAddress,")
                .Append($"PackageName,PackageDescription,CategoryName,SubCategoryName,")
                .Append($"PlatformName,PlatformId,DownloadType,ProductVersionName,")
                .Append($"CreateTime,ModifiedTime,PackageId,PackageLocation,FileName,SourceType,")
                .Append($"PackageSize,PackagePlatformMappingId");

            return new List<string> { stringBuilder.ToString() };
        }
        /// <summary>
        /// Finds the handler with this report's name among the datasource's handlers. It creates or
        /// upgrades the handler when it is missing or older than the current version. Whenever a
        /// valid handler id results, it also grants the master group its permissions.
        /// </summary>
        protected void UpdateHandler(int datasourceId, int userId)
        {
            string function = "DownloadCenterDCAuditReport:UpdateHandler";
            try
            {
                int existingHandlerId = 0;
                int existingvVersion = 0;

                var existingHandler = new SearchHandler().GetHandlers(userId, datasourceId);
                if (existingHandler != null && existingHandler.handlerInfos != null && existingHandler.handlerInfos.Count > 0)
                {
                    foreach (var handlerInfo in existingHandler.handlerInfos)
                    {
                        // If several handlers share the name, the last one in the list wins.
                        if (handlerInfo.handlerName.Equals(GetSearchHandlerName()))
                        {
                            // A handler with no stored info counts as version 0, so it is always
                            // re-saved.
                            existingvVersion = handlerInfo.handlerInfo != null ? handlerInfo.handlerInfo.version : 0;
                            existingHandlerId = handlerInfo.handlerId;
                        }
                    }
                }

                // For example, a missing handler (id 0) or a stored version of 0 against a current
                // version of 1 triggers a save. A stored version of 1 or higher does not.
                if (existingHandlerId == 0 || existingvVersion < GetSearchHandlerVersion())
                {
                    existingHandlerId = UpdateSearchHandler(userId, datasourceId, existingHandlerId);
                }

                // Security is applied on every run that has a handler id, not only when the
                // handler was just saved. ShareEntityForMasterGroup skips entities that are
                // already shared.
                if (existingHandlerId > 0)
                {
                    UpdateSecurity(userId, datasourceId, existingHandlerId);
                }
            }
            catch (System.Exception exp)
            {
                LogUtil.getLogger().logException(function, exp);
            }
        }
        /// <summary>
        /// Saves the handler definition and returns the id from the first entry of the response, or
        /// 0 if the response is null or empty. existingHandlerId is the found id, or 0 when no
        /// handler was found.
        /// </summary>
        int UpdateSearchHandler(int userId, int datasourceId, int existingHandlerId)
        {
            string function = "DownloadCenterDCAuditReport:UpdateSearchHandler";
            int handlerId = 0;

            // The handler's default parameters match every document (q=*:*) and ask for JSON
            // output (wt=json). The field list (fl) is set as an invariant parameter.
            SearchHandlerInfo searchHandlerInfo = new SearchHandlerInfo()
            {
                handlerId = existingHandlerId,
                dataSourceId = datasourceId,
                handlerName = GetSearchHandlerName(),
                attribute = (int)SearchHandlerAttribtues.ALLOW_INCLUDED_NAMES,
                handlerInfo = new HandlerInfo()
                {
                    version = GetSearchHandlerVersion(),
                    defaultParams = new Dictionary<string, List<string>>
                    {
                        { SearchHandler.HandlerParams.DefaultParameters.q.ToString(), new List<string> { "*:*" } },
                        { SearchHandler.HandlerParams.DefaultParameters.wt.ToString(), new List<string> { "json" } }
                    },
                    invariantParams = new Dictionary<string, List<string>>
                    {
                        { SearchHandler.HandlerParams.DefaultParameters.fl.ToString(), GetFieldListForHandler()}
                    }
                }
            };

            var handlerResponse = new SearchHandler().saveHandlerInfo(userId, searchHandlerInfo);
            if (handlerResponse != null && handlerResponse.handlerInfos.Count > 0)
            {
                handlerId = handlerResponse.handlerInfos[0].handlerId;
                LogUtil.getLogger().DebugLvl(function, 1, "Saving handler {0} with version {1} for datasourceId [{2}] returned handlerId {3}",
                    GetSearchHandlerName(), GetSearchHandlerVersion(), datasourceId, handlerId);
            }
            else
            {
                LogUtil.getLogger().DebugLvl(function, 1
, "Failed to update handler {0} for version {1} with datasourceId [{2}]", GetSearchHandlerName(), GetSearchHandlerVersion(), datasourceId);
            }
            return handlerId;
        }

        /// <summary>
        /// Grants the master group VIEW_SEARCH and ENABLE_SEARCH on the datasource, then
        /// VIEW_SEARCH and VIEW_RESULTS on the handler entity. The two grants run independently, so
        /// a failure in the first does not stop the second.
        /// </summary>
        void UpdateSecurity(int creatorUserId, int datasourceId, int handlerId)
        {
            dmSecurity objSecurity = new dmSecurity();

            int masterGroupId = objSecurity.GetMasterGroupID();

            ShareEntityForMasterGroup(creatorUserId, masterGroupId,
                new CvEntitiesMsg.GenericEntity()
                {
                    _type_ = CvEntitiesMsg.EntityType.DM2INFOSTORE_ENTITY,
                    seaDataSourceId = datasourceId
                },
                new List<CvEntitiesMsg.PermissionEntity>
                {
                    new CvEntitiesMsg.PermissionEntity()
                    {
                        permissionId = Convert.ToUInt32(CvEntitiesMsg.SearchPermissionIDs.VIEW_SEARCH),
                        _type_ = CvEntitiesMsg.EntityType.PERMISSION_ENTITY
                    },
                    new CvEntitiesMsg.PermissionEntity()
                    {
                        permissionId = Convert.ToUInt32(CvEntitiesMsg.SearchPermissionIDs.ENABLE_SEARCH),
                        _type_ = CvEntitiesMsg.EntityType.PERMISSION_ENTITY
                    }
                }
            );

            ShareEntityForMasterGroup(creatorUserId, masterGroupId,
                new CvEntitiesMsg.GenericEntity()
                {
                    entityType = 157,
                    _type_ = CvEntitiesMsg.EntityType.SOLR_HANDLER_ENTITY,
                    entityId = handlerId
                },
                new List<CvEntitiesMsg.PermissionEntity>
                {
                    new CvEntitiesMsg.PermissionEntity()
                    {
                        permissionId = Convert.ToUInt32(CvEntitiesMsg.SearchPermissionIDs.VIEW_SEARCH),
                        _type_ = CvEntitiesMsg.EntityType.PERMISSION_ENTITY
                    },
                    new CvEntitiesMsg.PermissionEntity()
                    {
                        permissionId = Convert.ToUInt32(CvEntitiesMsg.SearchPermissionIDs.VIEW_RESULTS),
                        _type_ = CvEntitiesMsg.EntityType.PERMISSION_ENTITY
                    }
                }
            );
        }

        /// <summary>
        /// Looks up the entity's existing security associations. It adds a new association for the
        /// master group with the given permissions only if no existing association already names
        /// that group as a user group. Errors are logged, not thrown.
        /// </summary>
        void ShareEntityForMasterGroup(int creatorUserId, int masterGroupId, CvEntitiesMsg.GenericEntity entityRequest,
            List<CvEntitiesMsg.PermissionEntity> permissionEntities)
        {
            string function = "DownloadCenterDCAuditReport:UpdateSecurity";

            try
            {
                dmSecurity objSecurity = new dmSecurity();
                bool b_shareSecurity = true;

                AppMsg.GetSecurityAssociationRequest getSecurityAssociationRequest = new AppMsg.GetSecurityAssociationRequest()
                {
                    processHiddenPermission = (int)CvEntitiesMsg.ShowHideEnabled.ONLY_SHOW_NONHIDDEN_ENTITES,
                    entityAssociated = new AppMsg.Associations()
                    {
                        entity = new List<CvEntitiesMsg.GenericEntity>()
                        {
                            entityRequest
                        }
                    }
                };

                var getSecurityAssociationResponse = objSecurity.GetSecurityAssociationForEntities(creatorUserId, getSecurityAssociationRequest);
                if (getSecurityAssociationResponse != null && getSecurityAssociationResponse.securityAssociations != null && getSecurityAssociationResponse.securityAssociations.Count > 0)
                {
                    foreach (var securityAssociation in getSecurityAssociationResponse.securityAssociations)
                    {
                        if (securityAssociation.securityAssociations != null && securityAssociation.securityAssociations.associations != null)
                        {
                            // The check only looks at whether the group is present, not at which
                            // permissions it holds. An existing association with different
                            // permissions still causes the share to be skipped.
                            if (securityAssociation.securityAssociations.associations.Exists(item =>
                            item.userOrGroup != null &&
                            item.userOrGroup.Exists(uGrp => uGrp.userGroupId == masterGroupId && uGrp._type_ == CvEntitiesMsg.EntityType.USERGROUP_ENTITY)))
                            {
                                b_shareSecurity = false;
                                break;
                            }
                        }

                    }
                }

                // This block is reached when the lookup returned nothing, or when none of the
                // returned associations named the master group.
                if (b_shareSecurity)
                {
                    AppMsg.UpdateSecurityAssociationRequest updateSecurityAssociationRequest = new AppMsg.UpdateSecurityAssociationRequest();

                    updateSecurityAssociationRequest.processinginstructioninfo = new CvEntitiesMsg.ProcessingInstructionInfo()
                    {
                        user = new CvEntitiesMsg.UserEntity()
                        {
                            userId = creatorUserId
                        }
                    };
                    updateSecurityAssociationRequest.entityAssociated = new AppMsg.Associations()
                    {
                        entity = new List<CvEntitiesMsg.GenericEntity>()
                        {
                            entityRequest
                        }
                    };
                    // ASSOCIATIONS_ADD_NEW_ASSOCIATION adds this association for the entity
                    // through the update request.
                    updateSecurityAssociationRequest.securityAssociations = new AppMsg.SecurityAssociationForEntityList()
                    {
                        associationsOperationType = AppMsg.ListOperationType.ASSOCIATIONS_ADD_NEW_ASSOCIATION,
                        processHiddenPermission = (int)CvEntitiesMsg.ShowHideEnabled.ONLY_SHOW_NONHIDDEN_ENTITES,
                        associations = new List<AppMsg.SecurityAssociationForEntity>()
                {
                    new AppMsg.SecurityAssociationForEntity()
                    {
                        userOrGroup = new List<CvEntitiesMsg.GenericEntity>()
                        {
                            new CvEntitiesMsg.GenericEntity()
                            {
                                groupId = masterGroupId,
                                _type_ = CvEntitiesMsg.EntityType.USERGROUP_ENTITY
                            }
                        },
                        properties = new AppMsg.SecurityAssociationProperties()
                        {
                            permissions = permissionEntities
                        }
                    }
                }
                    };

                    // The request is sent as XML. The same strXMLPayload variable is passed by ref
                    // and holds the response text after the call.
                    String strXMLPayload = XMLHelper.encode(updateSecurityAssociationRequest);
                    string strErrMsg = String.Empty;
                    LogUtil.getLogger().DebugLvl(function, 2, "Request to updateSecurity: " + strXMLPayload);
                    // The return code and error message are only logged. The caller gets no
                    // indication of success or failure.
                    int rc = CommServ.XMLHandler.HandleXMLReq((uint)creatorUserId, 0, (uint)CvEntitiesMsg.QAPICommands.QCOMMAND_UPDATESECURITYASSOCIATON, ref strXMLPayload, ref strErrMsg);
                    LogUtil.getLogger().DebugLvl(function, 2, "Response [{0}], errorCode: [{1}], errorMsg [{2}] ", strXMLPayload, rc, strErrMsg);
                }
            }
            catch (System.Exception exp)
            {
                LogUtil.getLogger().logException(function, exp);
            }
        }
    }
    /// <summary>
    /// One Download Center record tagged with the DownloadCenter operation type. The nullable
    /// numeric properties can be left unset.
    /// </summary>
    public class DownloadCenterPushData : BaseReportPushData
    {
        public DownloadCenterPushData() : base(ReportInfoOperationType.DownloadCenter)
        {
        }
        public int? PlatformId { get; set; }
        public int? PackageId { get; set; }
        public int? PackagePlatformMappingId { get; set; }
        public string PackageName { get; set; }
        public string SourceType { get; set; }
        public string CategoryName { get; set; }
        public string SubCategoryName { get; set; }
        public string PlatformName { get; set; }
        public string DownloadType { get; set; }
        public string ProductVersionName { get; set; }
        public string CreateTime { get; set; }
        public string ModifiedTime { get; set; }
        public string FileName { get; set; }
        public string PackageLocation { get; set; }
        public long? PackageSize { get; set; }
    }
}
