/*
 * Serves the eDiscovery HTTP operations for projects (eDiscovery clients), inventories and their
 * datasources, for one logged-in user and locale. The actual work is passed to an
 * EdiscoveryHelper, an EDiscoveryDatasourceManager, an EDiscoveryArchiveClients instance and
 * several backend handlers. The constructor checks the user, builds those three collaborators and
 * relays their events through this class's public events, so a host that attaches handlers here
 * answers requests raised inside them, such as plan lookups or subclient creation. Most public
 * methods catch every exception and report it as an error code in the returned object, or as an
 * HTTP status through SetStatus for the project-property calls, so callers must inspect results.
 * GetEDiscoveryClientProperties_wpr is the strict project lookup: it throws when no project info
 * comes back, and the inventory, crawl, sharing and delete flows call it inside their try blocks.
 */
using AppDataContract;
using AppMsg;
using ApiMsg;
using com.pelvevel.biz.http;
using com.pelvevel.biz.dataService;
using com.pelvevel.biz.sea;
using com.pelvevel.biz.startup;
using CVAppMgrCppSharp;
using CvEntitiesMsg;
using CVSEViewMaker;
using CvXmlManagedAS;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebDB.CommServ;
using DM2WebLib;
using DM2WebDB.sea;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Text;
using WebReportMsg;
using CVInfoRetrievalMgr = CVInfoRetrievalManager.CVInfoRetrievalMgr;
using static com.pelvevel.biz.Ediscovery.EDiscoveryConstants;
using com.pelvevel.biz.legacy;
using DM2WebLib.Utils;
using TMMsgMsg;
using CPManager;
using com.pelvevel.biz.common.JobManagerInterface.Utils;
using com.pelvevel.biz.externalapps.CloudApps.datacontract;
using ISearchEngineWrapper;
using CvXmlManagedMsgMgr;
using System.Collections.Concurrent;
using XmlManagedMsg;
using com.pelvevel.biz.sea.DCubeDataContract;
using com.pelvevel.biz.common.execution.DCProvider;
using AnalyticsEngineImpl = com.pelvevel.biz.common.AnalyticsEngineImpl;
using BaseDataProvider = com.pelvevel.biz.com.pelvevel.biz.sea.BaseDataProvider;

namespace com.pelvevel.biz.Ediscovery
{
    using DocumentType = DM2ContentIndexingMsg.DocumentType;
    using Constants = global::com.pelvevel.biz.sea.cctags.Constants;

    public partial class EDiscoverySvc : HttpBaseModule
    {
        /// <summary>
        /// Logger used by most methods here; some methods obtain a separate instance from LogUtil
        /// or GlobalInitializer for the same purpose.
        /// </summary>
        private DM2WebLib.EvDebugDM2Wrapper _logger = LogUtil.getLogger();
        /// <summary>
        /// Set only by the constructor, after the positive-userId check, so methods read
        /// _currentLoggedinUser.userId without a null test. That id is the caller identity for the
        /// backend calls, the security updates and the job-status lookups.
        /// </summary>
        private CvEntitiesMsg.UserEntity _currentLoggedinUser;
        private int _localeId;
        /// <summary>
        /// The three collaborators are created once per service instance with the same user and
        /// locale and are never replaced. Values pushed into them, such as SetCloudId on the helper
        /// or FollowScheduleCrawl on the datasource manager, land on these shared instances before
        /// each operation that depends on them.
        /// </summary>
        private EdiscoveryHelper _ediscoveryHelper;
        private EDiscoveryDatasourceManager _datasourceMgr;
        private EDiscoveryArchiveClients _eDiscArchiveClient;
        /// <summary>
        /// DeleteBackupSet and DeleteUser are raised directly by EDiscoveryDeleteClient; the other
        /// events are re-raised from the collaborators through the Initialize methods. Each relay
        /// lambda reads the public event at the moment it fires, so handlers attached after
        /// construction still receive the forwarded events.
        /// </summary>
        public event DeleteEdiscoveryBackupSetEventHandler DeleteBackupSet;
        public event DeleteUserEventHandler DeleteUser;
		public event ConfigureEdgeDriveEventHandler ConfigureEdge;
		public event CreatePseudoClientEventHandler SubmitCreatePseudoClient;
		public event GetPlanDetailEventHandler GetPlanDetail;
		public event CreateUserEventHandler SubmitCreateUser;
		public event BrowseFSClientEventHandler BrowseFSClient;
        public event DoBrowseEventHandler DoBrowse;
        public event SharepointV2EventHandler SharepointV2Browse;
        public event CreateSubclientEventHandler CreateSubclient;
        public event DeleteSubclientEventHandler DeleteSubclient;
        public event CreateBackupSetEventHandler CreateBackupSet;
		public event SendWorkQueueEventHandler SubmitWorkQueue;
		public event MachineBrowseEventHandler BrowseCloudStorage;
        /// <summary>
        /// Public delegate field, not an event. The helper reads it through a lambda at call time,
        /// so assigning it after construction still takes effect; while it is unassigned, the
        /// helper receives the delegate's default result.
        /// </summary>
        public GetWebServerRoleNameDelegate GetWebServerRoleName;

        /// <summary>
        /// Throws EDiscoveryCreationException 1006 instead of returning an error, so a service is
        /// never built for a missing user or a non-positive userId. No other method in the class
        /// checks the user again.
        /// </summary>
        public EDiscoverySvc(CvEntitiesMsg.UserEntity currentLoggedinUser, int localeId)
        {
            // The lifted comparison null > 0 is false, so a null user and a userId of 0 or below
            // both reach the throw.
            if (!(currentLoggedinUser?.userId > 0))
            {
                throw new EDiscoveryCreationException(1006, "Invalid user");
            }
            _currentLoggedinUser = currentLoggedinUser;
            _localeId = localeId;
            // Each collaborator is created and then wired to the relays at once: helper first,
            // then datasource manager, then archive client. An event raised by any of them reaches
            // this service's handlers only through that wiring.
            _ediscoveryHelper = new EdiscoveryHelper(_currentLoggedinUser.userId, _localeId);
            InitializeEdiscoveryHelper();
            _datasourceMgr = new EDiscoveryDatasourceManager(currentLoggedinUser, localeId);
            InitializeDatasourceManager();
            _eDiscArchiveClient = new EDiscoveryArchiveClients(currentLoggedinUser.userId, localeId);
            InitializeEDiscArchiveClientObj();
            // Starts the module in the OK state. Methods that report through SetStatus overwrite
            // it only when they fail; most other methods leave it alone and put errors in their
            // response bodies.
            this.SetStatus(HttpStatusCode.OK);
        }

        private void InitializeEdiscoveryHelper()
        {
            // Wraps the public delegate in a lambda instead of copying it, so the current value of
            // GetWebServerRoleName is read each time the helper asks.
            _ediscoveryHelper.GetWebServerRoleName = () => GetWebServerRoleName?.Invoke();
            // Each relay re-raises the helper's event with the original sender and argument
            // object. Because that same reference is passed on, anything a handler writes into the
            // arguments is visible to the helper that raised the event.
            _ediscoveryHelper.ConfigureEdge += (object s, EdgeDriveEventArgs a) => { ConfigureEdge?.Invoke(s,a); };
            _ediscoveryHelper.GetPlanDetail += (object s, PlanEventArgs a) => { GetPlanDetail?.Invoke(s, a); };
            _ediscoveryHelper.SubmitCreatePseudoClient += (object s, CreateClientEventArgs a) => { SubmitCreatePseudoClient?.Invoke(s, a); };
            _ediscoveryHelper.SubmitCreateUser += (object s, UserEventArgs a) => { SubmitCreateUser?.Invoke(s, a); };
            _ediscoveryHelper.SubmitWorkQueue += (object s, WorkQueueEventArgs a) => { SubmitWorkQueue?.Invoke(s, a); };
        }
        /// <summary>
        /// The datasource manager's browse, backup-set, subclient, plan and cloud-storage requests
        /// are relayed the same way. GetPlanDetail here and in the other two initializers feeds one
        /// public event, so a single handler answers plan lookups from all three collaborators.
        /// </summary>
        private void InitializeDatasourceManager()
        {
            _datasourceMgr.BrowseFSClient += (object s, BrowseFSClientEventArgs a) => { BrowseFSClient?.Invoke(s, a); };
            _datasourceMgr.DoBrowse += (object s, BrowseCloudAppsEventArgs a) => { DoBrowse?.Invoke(s, a); };
            _datasourceMgr.SharepointV2Browse += (object s, SharepointV2EventArgs a) => { SharepointV2Browse?.Invoke(s, a); };
            _datasourceMgr.CreateBackupSet += (object s, CreateBackupSetEventArgs a) => { CreateBackupSet?.Invoke(s, a); };
            _datasourceMgr.CreateSubclient += (object s, CreateSubclientEventArgs a) => { CreateSubclient?.Invoke(s,a); };
            _datasourceMgr.DeleteSubclient += (object s, DeleteSubclientEventArgs a) => { DeleteSubclient?.Invoke(s, a); };
            _datasourceMgr.GetPlanDetail += (object s, PlanEventArgs a) => { GetPlanDetail?.Invoke(s, a); };
            _datasourceMgr.BrowseCloudStorage += (object s, MachineBrowseEventArgs a) => { BrowseCloudStorage?.Invoke(s, a); };
        }
        private void InitializeEDiscArchiveClientObj()
        {
            // Only plan-detail requests are relayed from the archive client.
            _eDiscArchiveClient.GetPlanDetail += (object s, PlanEventArgs a) => { GetPlanDetail?.Invoke(s, a); };
		}

		/// <summary>
		/// Requests every property level of all projects of the given subtype for this user, with 0
		/// in the project-id position, and returns the backend's serialized reply unchanged. On
		/// failure it logs, sets HTTP 500 with code 1013 and returns an empty string, so an empty
		/// result signals the failure.
		/// </summary>
		public string GetEDiscoveryClients(AppMsg.EDiscoverySubType subType)
        {
            eDiscovery _eDiscoveryObj = new eDiscovery();
            string result = String.Empty;

            try
            {
                AppMsg.GetEDiscoveryClientPropertiesRequest getRequest = _eDiscoveryObj.getEDiscoveryClientRequest(AppMsg.ListPropertyLevels.LIST_PROP_ALL, _localeId, _currentLoggedinUser.userId, 0, subType);
                result = _eDiscoveryObj.getEDiscoveryClient(getRequest, _localeId, _currentLoggedinUser.userId);
            }
            catch (Exception ex)
            {
                _logger.logException("EDiscoverySvc::GetEDiscoveryClients", ex);
                SetStatus(System.Net.HttpStatusCode.InternalServerError, 1013, ex.Message);
            }

            return result;
        }

        public AppMsg.GetEDiscoveryClientPropertiesResponse GetEDiscoveryClientProperties(int clientId)
        {
            // Defaults to the detailed form, which also runs the datasource upgrade and the
            // permission filtering.
            return GetEDiscoveryClientProperties(clientId, true);
        }


        /// <summary>
        /// Fetches one project's generic-level properties as serialized XML and reads them into the
        /// response object. When detailedInfo is set, it also upgrades the project's inventory
        /// datasource and hides one capability from its security associations. Errors never escape:
        /// a non-positive id becomes HTTP 400 through GetHttpCodeFromErrorCode, other failures
        /// become HTTP 500 with code 1013, and the caller gets whatever response object existed at
        /// that point. A project with no info comes back as an empty or partial object rather than
        /// an error; GetEDiscoveryClientProperties_wpr checks for that case.
        /// </summary>
        public AppMsg.GetEDiscoveryClientPropertiesResponse GetEDiscoveryClientProperties(int clientId, bool detailedInfo)
        {
            eDiscovery _eDiscoveryObj = new eDiscovery();
            AppMsg.GetEDiscoveryClientPropertiesResponse objGetEDiscoveryClientPropertiesResponse = new AppMsg.GetEDiscoveryClientPropertiesResponse();

            try
            {
                if (clientId <= 0)
                {
                    // Thrown inside the try so the shared catch turns it into a 400 status. The
                    // caller then receives an object without project info, which
                    // GetEDiscoveryClientProperties_wpr turns into an exception.
                    throw new CustomException(ErrorCodes.InvalidRequest, $"Invalid project Id: [{clientId}]");
                }

                AppMsg.GetEDiscoveryClientPropertiesRequest reqXml = _eDiscoveryObj.getEDiscoveryClientRequest(AppMsg.ListPropertyLevels.LIST_PROP_GENERIC, _localeId, _currentLoggedinUser.userId, clientId);
                string result = _eDiscoveryObj.getEDiscoveryClient(reqXml, _localeId, _currentLoggedinUser.userId);
                _logger.DebugLvl("EDiscoverySvc::GetEDiscoveryClientProperties", 10, "Client Properties from database {0}", result);

                objGetEDiscoveryClientPropertiesResponse = new AppMsg.GetEDiscoveryClientPropertiesResponse();
                // ReadXml fills the object in place. If the XML holds no project,
                // eDiscoveryClientProp stays null or empty and only the else branch's log runs.
                DM2WebLib.XMLHelper.ReadXml(result, objGetEDiscoveryClientPropertiesResponse);
                // Every later access uses eDiscoveryClientProp[0], so the chain checks the list,
                // its first element and that element's info before any indexing.
                if (objGetEDiscoveryClientPropertiesResponse != null && objGetEDiscoveryClientPropertiesResponse.eDiscoveryClientProp != null &&
                    objGetEDiscoveryClientPropertiesResponse.eDiscoveryClientProp.Count > 0 && objGetEDiscoveryClientPropertiesResponse.eDiscoveryClientProp[0] != null &&
                   objGetEDiscoveryClientPropertiesResponse.eDiscoveryClientProp[0].eDiscoveryClientInfo != null)
                {
                    if (detailedInfo)
                    {
                        // Only a positive inventory datasource id triggers the helper's upgrade.
                        // Callers of the detailed form can therefore change stored datasource
                        // state as a side effect of a read.
                        if (objGetEDiscoveryClientPropertiesResponse.eDiscoveryClientProp[0].eDiscoveryClientInfo?.inventoryDataSource?.seaDataSourceId > 0)
                        {
                            _ediscoveryHelper.Upgrade(objGetEDiscoveryClientPropertiesResponse.eDiscoveryClientProp[0].eDiscoveryClientInfo.inventoryDataSource.seaDataSourceId);
                        }

                        if (objGetEDiscoveryClientPropertiesResponse?.eDiscoveryClientProp[0]?.eDiscoveryClientInfo?.securityAssociations?.associations != null)
                        {
                            // DP_RESTORE_TO_CLIENT_PROXY is the capability
                            // AddDataProtectionToClient appends when a project is shared. Removing
                            // it here keeps it out of the permission lists returned to callers.
                            List<uint> defaultFields = new List<uint>()
                            {
                                (uint)Capabilities.DP_RESTORE_TO_CLIENT_PROXY
                            };
                            foreach (var item in objGetEDiscoveryClientPropertiesResponse.eDiscoveryClientProp[0].eDiscoveryClientInfo.securityAssociations.associations)
                            {
                                // RemoveAll drops every matching entry in each association;
                                // associations without a permission list are skipped by the
                                // null-conditional chain. The removal changes only this response
                                // object.
                                item?.properties?.categoryPermission?.categoriesPermissionList?.RemoveAll(x => defaultFields.Contains(x.permissionId));
                            }
                        }
                    }
                }
                else
                {
                    _logger.DebugLvl("EDiscoverySvc::GetEDiscoveryClientProperties", 1, $"Found no info for this project: [{clientId}], userId: [{_currentLoggedinUser.userId}]");
                }
            }
            catch (System.Exception ex)
            {
                _logger.logException("EDiscoverySvc::GetEDiscoveryClientProperties", ex);
                // A CustomException keeps its own code and is mapped to an HTTP status; any other
                // exception is reported as 500 with code 1013.
                if (ex is CustomException exception)
                {
                    SetStatus(GetHttpCodeFromErrorCode(exception.ErrorCode), exception.ErrorCode, exception.Message);
                }
                else
                {
                    SetStatus(System.Net.HttpStatusCode.InternalServerError, 1013, ex.Message);
                }
            }

            return objGetEDiscoveryClientPropertiesResponse;
        }

        /// <summary>
        /// Maps internal error codes to HTTP statuses: InvalidRequest gives 400 Bad Request, while
        /// 1013 and every other code give 500.
        /// </summary>
        private HttpStatusCode GetHttpCodeFromErrorCode(int errorCode)
        {
            switch (errorCode)
            {
                case ErrorCodes.InvalidRequest:
                    return HttpStatusCode.BadRequest;

                case 1013:
                    return HttpStatusCode.InternalServerError;
            }

            return HttpStatusCode.InternalServerError;
        }

        /// <summary>
        /// Returns one page of a project's or inventory's datasource collections, chosen by
        /// strType. For GDPR it collects the project's datasource ids, loads their collections from
        /// the database, sorts them newest first, filters by search, pages them and adds live job
        /// status and counts. For INVENTORY it pages the helper's associated-datasource list. Any
        /// other strType returns the empty response with a zero error code. strStart is the number
        /// of items to skip, strCount the page size (0 means all), and totalCount the filtered
        /// count before paging.
        /// </summary>
        public GDPRDatasourceStatsResp GetEDiscoveryDatasourceStats(int strId, int strType, int strStart, int strCount, string search)
        {
            GDPRDatasourceStatsResp gdprResp = new GDPRDatasourceStatsResp();
            // The status response and its Error are created up front so the GDPR error branches
            // and the catch can write into them directly.
            gdprResp.statusResp = new GetCollectionsResp() { error = new Error() };
            try
            {
                eDiscovery _eDiscoveryObj = new eDiscovery();
                if (strType == (int)EDiscoveryAppType.GDPR)
                {
                    _logger.DebugLvl("EDiscoverySvc::GetEDiscoveryDatasourceStats", 4, "Id [{0}]. Type [{1}]", strId, EDiscoveryAppType.GDPR);
                    // The strict wrapper throws when the project has no info; that exception ends
                    // in the catch with ExceptionThrown.
                    AppMsg.GetEDiscoveryClientPropertiesResponse objGetEDiscoveryClientPropertiesResponse = GetEDiscoveryClientProperties_wpr(strId, true);
                    if (objGetEDiscoveryClientPropertiesResponse.eDiscoveryClientProp[0].eDiscoveryClientInfo.dataSources != null)
                    {
                        List<CvEntitiesMsg.SEADataSourceEntity> datasources = objGetEDiscoveryClientPropertiesResponse.eDiscoveryClientProp[0].eDiscoveryClientInfo.dataSources;
                        if (datasources != null && datasources.Count > 0)
                        {
                            // Builds a comma-separated id list for the database query, skipping
                            // non-positive ids. Example: ids 5, 0, 7 give "5,7". The 5 gets a
                            // comma because it is not the last element, the 0 is skipped, and the
                            // 7 is last so nothing follows it.
                            StringBuilder sb = new StringBuilder();
                            foreach (SEADataSourceEntity dItem in datasources)
                            {
                                if (dItem.seaDataSourceId > 0)
                                {
                                    sb.Append(dItem.seaDataSourceId);
                                    // Last() is compared by entity reference, so the comma rule
                                    // depends on the object's position in the list, not on its id
                                    // value.
                                    if (datasources.Last() != dItem)
                                        sb.Append(",");
                                }
                            }
                            _logger.DebugLvl("EDiscoverySvc::GetEDiscoveryDatasourceStats", 10, "Calling DB to get the datasource list");
                            GetCollectionsResp dbResult = _ediscoveryHelper.GetDatasourceDetailFromDB(sb.ToString());
                            _logger.DebugLvl("EDiscoverySvc::GetEDiscoveryDatasourceStats", 10, $"Received db list {XMLEncoder.encode(dbResult)}");
                            if (dbResult != null && dbResult.collections != null && dbResult.collections.Count > 0)
                            {
                                // Newest collections come first, so the first page holds the most
                                // recently created ones.
                                List<SECollectionInfo> resultList = dbResult.collections.OrderByDescending(x => x.createUTCTime).ToList();
                                // strCount 0 takes the whole list. Example: 25 collections,
                                // strStart 10 and strCount 0 give take 25, and Skip(10).Take(25)
                                // returns the last 15.
                                var take = strCount == 0 ? resultList.Count : strCount;
                                _logger.DebugLvl("EDiscoverySvc::GetEDiscoveryDatasourceStats", 4, string.Format("Getting status of dblist for id[{0}] start {1}, take {2} , searchtext {3}", strId, strStart, take, search));
                                if (!string.IsNullOrWhiteSpace(search))
                                {
                                    // Special characters are stripped from the search text before
                                    // matching. The match is a case-insensitive substring test
                                    // against the displayName of each collection's first
                                    // datasource only, so collections without datasources never
                                    // match.
                                    string modifiedSearchText = EDiscoveryUtilities.RemoveSpecialCharacter(search.ToString());
                                    resultList = resultList.FindAll(ds => {
                                        if (ds.datasources != null && ds.datasources.Count > 0)
                                        {
                                            string displayName = ds.datasources[0].displayName;
                                            if (!string.IsNullOrWhiteSpace(displayName) && displayName.IndexOf(modifiedSearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                                            {
                                                return true;
                                            }
                                        }
                                        return false;
                                    });
                                }

                                // Paging happens after search filtering. An strStart beyond the
                                // end of the list gives an empty page, not an error.
                                List<SECollectionInfo> resultPage = resultList.Skip(strStart).Take(take)?.ToList();
                                DatasourceAnalyticsJobStatus statusAgent = new DatasourceAnalyticsJobStatus();
                                // Only the datasources on the returned page get job status and
                                // counts, so status is fetched for one page rather than the whole
                                // result.
                                resultPage?.ForEach(t =>
                                {
                                    if (t.datasources != null)
                                    {
                                        // Datasources of one collection are processed in parallel
                                        // with a single shared statusAgent; each iteration writes
                                        // only to its own datasource object.
                                        Parallel.ForEach(t.datasources, ds =>
                                        {
                                            if (ds?.datasourceId > 0)
                                            {
                                                // The job status overwrites state and endUTCTime
                                                // only when it reports a value; otherwise the
                                                // database values stay. Datasources with
                                                // non-positive ids are left untouched and only
                                                // logged.
                                                ds.status = ds.status ?? new SEDSStatus();
                                                SEJobResp jobStatus = statusAgent.GetAnalyticsJobStatus(_currentLoggedinUser.userId, ds.datasourceId, _localeId);
                                                ds.status.state = jobStatus?.status?.state ?? ds.status.state;
                                                ds.status.endUTCTime = jobStatus?.status?.endUTCTime ?? ds.status.endUTCTime;
                                                if (ds.datasourceType == SEDSType.DATASOURCE_TYPE_COMPLIANCE_AIR_TABLET)
                                                {
                                                    // Tablet datasources count only documents whose
                                                    // document-type tag equals the IPADBACKUPINFO value,
                                                    // written as "tag:number". Always-on datasources
                                                    // count all documents, and other types keep their
                                                    // database count.
                                                    string param = string.Format("{0}:{1}", Constants.TAG_DOCUMENT_TYPE, (int)DocumentType.IPADBACKUPINFO);
                                                    ds.status.totalcount = _ediscoveryHelper.GetTotalDocumentCount(ds.datasourceId, param);
                                                }

                                                if (ds.datasourceType == SEDSType.DATASOURCE_TYPE_ALWAYS_ON)
                                                {
                                                    ds.status.totalcount = _ediscoveryHelper.GetTotalDocumentCount(ds.datasourceId);
                                                }
                                            }
                                            else
                                            {
                                                _logger.DebugLvl("EDiscoverySvc::GetEDiscoveryDatasourceStats", 2, "Invalid datasource in the list");
                                            }
                                        });
                                    }
                                });
                                // totalCount is the filtered size before paging, not the number of
                                // items returned, so clients can navigate pages.
                                gdprResp.totalCount = resultList == null ? 0 : resultList.Count;
                                gdprResp.statusResp.collections = resultPage;
                                // Only database error 10635 is copied into the response, and the
                                // page and totalCount are still returned with it. Other database
                                // error codes are not passed on in this branch.
                                if (dbResult.error != null && dbResult.error.errorCode > 0 && dbResult.error.errorCode == 10635)
                                {
                                    Error err = new Error();
                                    err.errorCode = 10635;
                                    err.errLogMessage = dbResult.error.errLogMessage;
                                    gdprResp.statusResp.error = err;
                                    _logger.DebugLvl("EDiscoverySvc::GetEDiscoveryDatasourceStats", 1, "Error [{0}].", err.errLogMessage);
                                }
                                _logger.DebugLvl("EDiscoverySvc::GetEDiscoveryDatasourceStats", 10, "Status done");
                            }
                            else
                            {
                                // An empty database result is reported as InvalidRequest, with the
                                // same message as a project without datasources.
                                gdprResp.statusResp.error.errorCode = ErrorCodes.InvalidRequest;
                                gdprResp.statusResp.error.errLogMessage = "No datasource details found in GetEDiscoveryClientPropertiesResponse";
                                _logger.DebugLvl("EDiscoverySvc::GetEDiscoveryDatasourceStats", 1, "Error [{0}].", dbResult.error.errLogMessage);
                            }
                        }
                        else
                        {
                            gdprResp.statusResp.error.errorCode = ErrorCodes.InvalidRequest;
                            gdprResp.statusResp.error.errLogMessage = "No datasource details found in GetEDiscoveryClientPropertiesResponse";
                            _logger.DebugLvl("EDiscoverySvc::GetEDiscoveryDatasourceStats", 4, "[{0}].", gdprResp?.statusResp?.error?.errLogMessage);
                        }
                    }
                }
                else if (strType == (int)EDiscoveryAppType.INVENTORY)
                {
                    _logger.DebugLvl("EDiscoverySvc::GetEDiscoveryDatasourceStats", 4, "Id [{0}]. Type [{1}]", strId, EDiscoveryAppType.INVENTORY);
                    // The helper's response replaces the pre-built status response, including its
                    // error object.
                    gdprResp.statusResp = _ediscoveryHelper.GetInventoryAssociatedDatasourceStats(strId);
                    if (gdprResp != null && gdprResp.statusResp?.collections?.Count > 0)
                    {
                        // Same rule as the GDPR branch: strCount 0 returns every collection left
                        // after filtering.
                        var take = strCount == 0 ? gdprResp.statusResp.collections.Count : strCount;
                        _logger.DebugLvl("EDiscoverySvc::GetEDiscoveryDatasourceStats", 4, string.Format("Preparing datasource list for id[{0}] Skip {1}, take {2} , search {3}", strId, strStart, take, search));
                        List<SECollectionInfo> resultList = null;
                        if (string.IsNullOrWhiteSpace(search))
                        {
                            resultList = gdprResp?.statusResp?.collections;
                        }
                        else
                        {
                            // Unlike the GDPR branch, the raw search text is matched
                            // case-insensitively against datasourceName of each collection's first
                            // datasource, with no special-character removal.
                            resultList = gdprResp?.statusResp?.collections.FindAll(s =>
                            { if ((s?.datasources != null) && (s?.datasources.Count > 0)) if ((!string.IsNullOrWhiteSpace(s.datasources[0]?.datasourceName)) && (s.datasources[0].datasourceName.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0)) { return true; } return false; })?.ToList();
                        }
                        // totalCount counts the filtered list; the collections list is then
                        // replaced by the requested page, so the full list is not returned.
                        gdprResp.totalCount = resultList == null ? 0 : resultList.Count;
                        var resultPage = resultList?.Skip(strStart).Take(take);
                        gdprResp.statusResp.collections = resultPage?.ToList();
                    }
                }
            }
            catch (System.Exception ex)
            {
                _logger.logException("EDiscoverySvc::GetEDiscoveryDatasourceStats", ex);
                // Exceptions are reported inside the status response, not through SetStatus, so
                // the HTTP status stays as it was.
                gdprResp.statusResp.error.errorCode = ErrorCodes.ExceptionThrown;
                gdprResp.statusResp.error.errLogMessage = ex.Message;
            }
            return gdprResp;
        }

        /// <summary>
        /// XML-encodes the request, hands the string to the backend and returns the backend's
        /// serialized reply. A null request becomes HTTP 400 and other failures become 500 with
        /// code 1013; in both cases the method returns an empty string.
        /// </summary>
        public string SetEDiscoveryClientProperties(AppMsg.SetEDiscoveryClientPropertiesRequest req)
        {
            eDiscovery _eDiscoveryObj = new eDiscovery();
            string result = string.Empty;

            try
            {
                if (req == null)
                {
                    throw new CustomException(ErrorCodes.InvalidRequest, $"Empty request");
                }

                string inputClientData = DM2WebLib.XMLHelper.encode(req);

                result = _eDiscoveryObj.SetEDiscoveryClientProperties(inputClientData, _currentLoggedinUser.userId, _localeId);
            }
            catch (Exception ex)
            {
                _logger.logException("EDiscoverySvc:SetEDiscoveryClientProperties", ex);
                if (ex is CustomException exception)
                {
                    SetStatus(GetHttpCodeFromErrorCode(exception.ErrorCode), exception.ErrorCode, exception.Message);
                }
                else
                {
                    SetStatus(System.Net.HttpStatusCode.InternalServerError, 1013, ex.Message);
                }
            }

            return result;
        }

        /// <summary>
        /// Creates an inventory in a fixed order: inventory datasource, client datasource, users
        /// datasource, then metadata linking the cloud and both datasources, and finally a crawl of
        /// the two datasources. The request needs a non-blank name and an analytics-engine cloud;
        /// without them nothing is created. Each failed step stops the sequence and sets
        /// InvalidRequest with a message naming that step. CreateInventoryV2 follows the same order
        /// and also deletes the datasources created before a failed step.
        /// </summary>
        public InventoryResponse CreateInventory(InventoryInfo request)
        {
            InventoryResponse response = new InventoryResponse() { inventoryList = new List<InventoryInfo>(), errorResp = new ApiMsg.GenericResp() };
            try
            {
                if (request != null
                    && (!string.IsNullOrWhiteSpace(request.inventoryName))
                    && (request.analyticsEngineCloud != null))
                {
                    // The guard above makes analyticsEngineCloud non-null, so GetCloudId returns
                    // the request's cloud id here and never reads the stored property.
                    _ediscoveryHelper.SetCloudId(GetCloudId(request));
                    int inventory_Id = _ediscoveryHelper.CreateInventory(request);
                    if (inventory_Id > 0)
                    {
                        InventoryInfo inventory = new InventoryInfo() { inventoryId = inventory_Id, inventoryName = request.inventoryName };
                        // Runs after the inventory id exists and before the child datasources are
                        // created, the same order used in CreateInventoryV2 and EditInventory.
                        _ediscoveryHelper.SetCloudClientIdFromInventoryId(inventory_Id);
                        EdiscoveryDatasource clientDatasource = _ediscoveryHelper.CreateClientDataSource(inventory_Id, request);
                        if (clientDatasource.datasourceId > 0)
                        {
                            _logger.DebugLvl("EDiscoverySvc::CreateInventory", 4, "Created client datasource id[{0}]", clientDatasource.datasourceId);
                            EdiscoveryDatasource userDatasource = _ediscoveryHelper.CreateUsersDataSource(inventory_Id, request);
                            if (userDatasource.datasourceId > 0)
                            {
                                _logger.DebugLvl("EDiscoverySvc::CreateInventory", 4, "Created users datasource id[{0}]", userDatasource.datasourceId);

                                // associatedDatasource is the metadata field that EDiscoveryCrawl
                                // reads back through GetDataSourceEdiscoveryProperty to find the
                                // datasources to crawl for an inventory.
                                ediscoveryMetadata prop = new ediscoveryMetadata()
                                {
                                    cloudId = request.analyticsEngineCloud.cloudId,
                                    cloudDisplayName = request.analyticsEngineCloud.cloudDisplayName,
                                    associatedDatasource = new List<EdiscoveryDatasource>() { clientDatasource, userDatasource }
                                };

                                _ediscoveryHelper.UpdateInventoryProperties(inventory.inventoryId, prop);
                                // The crawl of both child datasources starts only after the
                                // metadata update.
                                _ediscoveryHelper.StartCrawl(new List<int>() { clientDatasource.datasourceId, userDatasource.datasourceId }); ;
                                response.inventoryList.Add(inventory);
                            }
                            else
                            {
                                response.errorResp.errorCode = ErrorCodes.InvalidRequest;
                                response.errorResp.errorMessage = "Error while creating users datasource ";
                                _logger.DebugLvl("EDiscoverySvc::CreateInventory", 1, response.errorResp.errorMessage);
                            }
                        }
                        else
                        {
                            response.errorResp.errorCode = ErrorCodes.InvalidRequest;
                            response.errorResp.errorMessage = "Error while creating client data source";
                            _logger.DebugLvl("EDiscoverySvc::CreateInventory", 1, response.errorResp.errorMessage);
                        }
                    }
                    else
                    {
                        response.errorResp.errorCode = ErrorCodes.InvalidRequest;
                        response.errorResp.errorMessage = "Error while creating Inventory data source";
                        _logger.DebugLvl("EDiscoverySvc::CreateInventory", 1, response.errorResp.errorMessage);
                    }
                }
                else
                {
                    response.errorResp.errorCode = ErrorCodes.InvalidRequest;
                    response.errorResp.errorMessage = "Invalid request passed";
                    _logger.DebugLvl("EDiscoverySvc::CreateInventory", 1, response.errorResp.errorMessage);
                }
            }
            catch (Exception ex)
            {
                _logger.logException("EDiscoverySvc::CreateInventory", ex);
                response.errorResp.errorCode = ErrorCodes.ExceptionThrown;
                response.errorResp.errorMessage = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Second-generation inventory creation. It differs from CreateInventory in several ways:
        /// it uses the V2 datasource creators and stamps an inventory version. It creates a default
        /// schedule unless noDefaultSchedule is set, and hands the crawl to the web server through
        /// data providers. When the client or users datasource fails, it deletes what was already
        /// created. After a successful creation, any assets in the request are added through
        /// AddInventoryAssets.
        /// </summary>
        public InventoryResponse CreateInventoryV2(InventoryInfo request)
        {
            // Set once a child datasource fails and its rollback has run. It blocks asset
            // processing and selects the final error message.
            bool isFailed = false;
            InventoryResponse response = new InventoryResponse() { inventoryList = new List<InventoryInfo>(), errorResp = new ApiMsg.GenericResp() };
            try
            {
                if (request != null
                    && (!string.IsNullOrWhiteSpace(request.inventoryName))
                    && (request.analyticsEngineCloud != null))
                {
                    _ediscoveryHelper.SetCloudId(GetCloudId(request));
                    int inventory_Id = _ediscoveryHelper.CreateInventory(request);
                    if (inventory_Id > 0)
                    {
                        InventoryInfo inventory = new InventoryInfo() { inventoryId = inventory_Id, inventoryName = request.inventoryName };
                        _ediscoveryHelper.SetCloudClientIdFromInventoryId(inventory_Id);
                        EdiscoveryDatasource clientDatasource = _ediscoveryHelper.CreateClientDataSourceV2(inventory_Id, request);
                        if (clientDatasource.datasourceId > 0)
                        {
                            _logger.DebugLvl("EDiscoverySvc::CreateInventory", 4, "Created client datasource id[{0}]", clientDatasource.datasourceId);
                            EdiscoveryDatasource userDatasource = _ediscoveryHelper.CreateUsersDataSourceV2(inventory_Id, request);
                            if (userDatasource.datasourceId > 0)
                            {
                                _logger.DebugLvl("EDiscoverySvc::CreateInventory", 4, "Created users datasource id[{0}]", userDatasource.datasourceId);

                                // inventoryVersion "5.1" is written only by this creator;
                                // CreateInventory stores no version.
                                ediscoveryMetadata prop = new ediscoveryMetadata()
                                {
                                    cloudId = request.analyticsEngineCloud.cloudId,
                                    cloudDisplayName = request.analyticsEngineCloud.cloudDisplayName,
                                    associatedDatasource = new List<EdiscoveryDatasource>() { clientDatasource, userDatasource },
                                    inventoryVersion = "5.1"
                                };

                                _ediscoveryHelper.UpdateInventoryProperties(inventory.inventoryId, prop);
                                // Each provider carries its datasource id and the helper's user id
                                // as the caller parameter for the crawl.
                                EDiscoveryClientsDataProvider clientProvider = new EDiscoveryClientsDataProvider() { DataSourceId = clientDatasource.datasourceId, parameters = new Dictionary<string, object>() { { Constants.DCQUERY_PARAM_CALLER_ID, _ediscoveryHelper.UserId } } };
                                EDiscoveryUsersDataProvider userProvider = new EDiscoveryUsersDataProvider()  { DataSourceId = userDatasource.datasourceId, parameters = new Dictionary<string, object>() { { Constants.DCQUERY_PARAM_CALLER_ID, _ediscoveryHelper.UserId } } };

                                // Schedule creation is best effort. A missing task id or an
                                // exception is only logged, and the inventory is still reported as
                                // created.
                                if (!request.noDefaultSchedule)
                                {
                                    try
                                    {
                                        if (new InventoryDefaultScheduleJobManager(_currentLoggedinUser.userId, inventory.inventoryId, inventory.inventoryName, _localeId).GenerateInventoryDefaultSchedule()?.taskId > 0)
                                        {
                                            _logger.DebugLvl("EDiscoverySvc::CreateInventory", 4, "Successfully generated default schedule for inventory " + inventory.inventoryName);
                                        }
                                        else
                                        {
                                            _logger.DebugLvl("EDiscoverySvc::CreateInventory", 1, "Failed to generate default schedule for inventory " + inventory.inventoryName);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        _logger.logException("EDiscoverySvc::CreateInventory", ex);
                                    }
                                }
                                // The crawl of the client and users datasources goes to the web
                                // server through the two providers instead of StartCrawl.
                                _ediscoveryHelper.StartWebServerCrawlAsync(inventory_Id, new List<BaseDataProvider> { clientProvider, userProvider });
                                response.inventoryList.Add(inventory);
                            }
                            else
                            {
                                response.errorResp.errorCode = ErrorCodes.InvalidRequest;
                                response.errorResp.errorMessage = "Error while creating users datasource ";
                                _logger.DebugLvl("EDiscoverySvc::CreateInventory", 1, response.errorResp.errorMessage);
                                // Rollback deletes the client datasource first and then the
                                // inventory datasource, so no half-built inventory remains when
                                // the users datasource fails.
                                _logger.DebugLvl("EDiscoverySvc::CreateInventory", 1, $"Deleting client datasource [{clientDatasource.datasourceId}] that got created while creating inventory, as users datasource creation failed !");
                                _ediscoveryHelper.DeleteDatasource(clientDatasource.datasourceId);
                                _logger.DebugLvl("EDiscoverySvc::CreateInventory", 1, $"Deleting blank datasource [{inventory_Id}] that got created while creating inventory, as client datasource creation failed ! ");
                                _ediscoveryHelper.DeleteDatasource(inventory_Id);
                                isFailed = true;
                            }
                        }
                        else
                        {
                            response.errorResp.errorCode = ErrorCodes.InvalidRequest;
                            response.errorResp.errorMessage = "Error while creating client data source";
                            _logger.DebugLvl("EDiscoverySvc::CreateInventory", 1, response.errorResp.errorMessage);
                            _logger.DebugLvl("EDiscoverySvc::CreateInventory", 1, $"Deleting blank datasource [{inventory_Id}] that got created while creating inventory, as client datasource creation failed ! ");
                            // Only the inventory datasource exists at this point, so it is the one
                            // deleted.
                            _ediscoveryHelper.DeleteDatasource(inventory_Id);
                            isFailed = true;
                        }

                        if (!isFailed)
                        {
                            // Assets are processed only after the inventory is complete. The
                            // startCrawl argument is true only when followScheduleCrawl is false,
                            // and isInventoryCreated true makes AddInventoryAssets crawl new
                            // datasources with StartCrawl.
                            if (request.assets?.Count > 0)
                            {
                                // When an asset fails, AddInventoryAssets throws a
                                // CustomException. The inventory was already added to
                                // inventoryList, so the response then carries both the new
                                // inventory and the asset error.
                                AddInventoryAssets(inventory_Id, request.inventoryName, request.assets, request.followScheduleCrawl == false, true);
                            }
                            else
                            {
                                _logger.DebugLvl("EDiscoverySvc::CreateInventory", 10, "Inventory creation request does not include assets");
                            }
                        }
                        else
                        {
                            // The step-specific message set during rollback is replaced here by
                            // the generic inventory message; the log lines above keep the detail.
                            response.errorResp.errorCode = ErrorCodes.InvalidRequest;
                            response.errorResp.errorMessage = "Error while creating Inventory data source";
                            _logger.DebugLvl("EDiscoverySvc::CreateInventory", 1, response.errorResp.errorMessage);
                        }
                    }
                    else
                    {
                        response.errorResp.errorCode = ErrorCodes.InvalidRequest;
                        response.errorResp.errorMessage = "Error while creating Inventory data source";
                        _logger.DebugLvl("EDiscoverySvc::CreateInventory", 1, response.errorResp.errorMessage);
                    }
                }
                else
                {
                    response.errorResp.errorCode = ErrorCodes.InvalidRequest;
                    response.errorResp.errorMessage = "Invalid request passed";
                    _logger.DebugLvl("EDiscoverySvc::CreateInventory", 1, response.errorResp.errorMessage);
                }
            }
            catch (CustomException c)
            {
                // A CustomException keeps its own code, such as 1015 from a partly processed asset
                // list; any other exception becomes ExceptionThrown.
                _logger.logException("EDiscoverySvc::CreateInventory", c);
                response.errorResp.errorCode = c.ErrorCode;
                response.errorResp.errorMessage = c.Message;
            }
            catch (Exception ex)
            {
                _logger.logException("EDiscoverySvc::CreateInventory", ex);
                response.errorResp.errorCode = ErrorCodes.ExceptionThrown;
                response.errorResp.errorMessage = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Passes 0 to the helper, whereas InventoryDetails passes one positive inventory id.
        /// </summary>
        public InventoryResponse ListInventories()
        {
            InventoryResponse response = new InventoryResponse() { errorResp = new ApiMsg.GenericResp() };
            try
            {
                response.inventoryList = _ediscoveryHelper.ListInventories(0);
            }
            catch (Exception ex)
            {
                _logger.logException("EDiscoverySvc::ListInventories", ex);
                response.errorResp.errorCode = ErrorCodes.ExceptionThrown;
                response.errorResp.errorMessage = ex.Message;
            }
            return response;
        }

        public InventoryResponse InventoryDetails(int InventoryId)
        {
            InventoryResponse response = new InventoryResponse() { errorResp = new ApiMsg.GenericResp() };
            try
            {
                eDiscovery _eDiscoveryObj = new eDiscovery();
                // A non-positive id returns InvalidRequest without calling the helper.
                if (InventoryId > 0)
                {
                    response.inventoryList = _ediscoveryHelper.ListInventories(InventoryId);
                }
                else
                {
                    response.errorResp.errorCode = ErrorCodes.InvalidRequest;
                    response.errorResp.errorMessage = "Invalid request passed";
                    _logger.DebugLvl("EDiscoverySvc::InventoryDetails", 1, "Invalid input passed");
                }
            }
            catch (Exception ex)
            {
                _logger.logException("EDiscoverySvc::InventoryDetails", ex);
                response.errorResp.errorCode = ErrorCodes.ExceptionThrown;
                response.errorResp.errorMessage = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Grants each user or group named in the input the "View" role, id 3, on the plan through
        /// an OP_ADD security association request. The permissions and roles in the input are
        /// ignored; only the userOrGroup entries are used. Nothing is sent when the input has no
        /// associations or its first association has no userOrGroup, and that case returns a result
        /// with no error set. EditSecurity ignores this result, so a failed plan share does not
        /// fail a project share.
        /// </summary>
        public AppDataContract.GenericEntityResponse EDiscoverySharePlan(int planId, UpdateSecurityAssociationRequest inputSecurity)
        {
            AppDataContract.GenericEntityResponse result = new AppDataContract.GenericEntityResponse();
            try
            {
                if (inputSecurity?.securityAssociations?.associations != null && inputSecurity != null)
                {
                    if (inputSecurity.securityAssociations?.associations.Count > 0)
                    {
                        if (inputSecurity.securityAssociations.associations[0].userOrGroup != null)
                        {
                            _logger.DebugLvl("EDiscoverySvc::EDiscoverySharePlan", 10, $"Sharing plan[{planId}] ");
                            AppMsg.SecurityAssociationForEntityList security = new AppMsg.SecurityAssociationForEntityList()
                            {
                                associationsOperationType = AppMsg.ListOperationType.OP_ADD,
                                associations = new List<AppMsg.SecurityAssociationForEntity>()
                            };
                            // Later associations without a userOrGroup are skipped, so the
                            // outgoing list can be shorter than the input.
                            foreach (var sharedWithItem in inputSecurity?.securityAssociations?.associations)
                            {
                                if (sharedWithItem?.userOrGroup != null)
                                {
                                    AppMsg.SecurityAssociationForEntity association = new AppMsg.SecurityAssociationForEntity()
                                    {
                                        userOrGroup = sharedWithItem?.userOrGroup,
                                        properties = new AppMsg.SecurityAssociationProperties()
                                        {
                                            role = new RoleEntity()
                                            {
                                                _type_ = EntityType.EntityType_ROLE,
                                                roleId = 3,
                                                roleName = "View",
                                            },
                                        },
                                    };
                                    security.associations.Add(association);
                                }
                            }
                            UpdateSecurityAssociationRequest updateSecurity = new UpdateSecurityAssociationRequest()
                            {
                                securityAssociations = security
                            };
                            // The plan is the only associated entity, identified by both the plan
                            // entity type and the plan _type_.
                            updateSecurity.entityAssociated = new AppMsg.Associations()
                            {
                                entity = new List<CvEntitiesMsg.GenericEntity>() {
                                    new CvEntitiesMsg.GenericEntity()
                                    {
                                        entityType=(int)AppMsg.PlanEntityType.PLAN_ENTITY_TYPE,
                                        _type_=CvEntitiesMsg.EntityType.EntityType_PLAN,
                                        entityId=planId
                                        }}};

                            string request = string.Empty;
                            string response = string.Empty;
                            request = XMLHelper.encode(updateSecurity);
                            _logger.DebugLvl("EDiscoverySvc::EDiscoverySharePlan", 10, "Request to updateSecurity: " + request);
                            // Uses the same message code as UpdateClientSecurity. Request and
                            // response travel by reference, and any non-zero return code is copied
                            // into the result together with the response text.
                            int rc = XMLHandler.HandleXMLReq((uint)_currentLoggedinUser.userId, (uint)_localeId, 516140535u, ref request, ref response);
                            _logger.DebugLvl("EDiscoverySvc::EDiscoverySharePlan", 10, "Response from updateSecurity: " + response);
                            if (rc != 0)
                            {
                                result.errorCode = rc;
                                result.errorString = response;
                                _logger.DebugLvl("EDiscoverySvc::EDiscoverySharePlan", 1, "Error from updateSecurity: " + response);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.logException("EDiscoverySvc::EDiscoverySharePlan", ex);
                result.errorString = ex.Message;
                result.errorCode = ErrorCodes.ExceptionThrown;
            }

            return result;
        }

        /// <summary>
        /// Changes the request in place before a project's security is updated. For every
        /// association whose permission list contains GENERIC_VIEW, it appends
        /// DP_RESTORE_TO_CLIENT_PROXY and DP_OUT_OF_BAND_RESTORE_SUBCLIENT. Nothing happens unless
        /// the first association has a non-empty permission list. The two permission objects are
        /// shared by all associations, and entries already in a list are appended again because the
        /// list is not checked for them.
        /// </summary>
        private void AddDataProtectionToClient(UpdateSecurityAssociationRequest requestBody)
        {
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            if (requestBody?.securityAssociations?.associations != null && requestBody != null)
            {
                if (requestBody.securityAssociations?.associations.Count > 0)
                {
                    if (requestBody?.securityAssociations?.associations[0].properties?.categoryPermission?.categoriesPermissionList != null && requestBody != null)
                    {
                        if (requestBody.securityAssociations?.associations[0].properties?.categoryPermission?.categoriesPermissionList.Count > 0)
                        {
                            log.DebugLvl("EDiscoverySvc::AddDataProtectionToClient", 10, $"Adding dataprotection permission");
                            GenericEntity dataprotectionClient = new GenericEntity();
                            dataprotectionClient.permissionId = (uint)Capabilities.DP_RESTORE_TO_CLIENT_PROXY;
                            dataprotectionClient.permissionName = (Capabilities.DP_RESTORE_TO_CLIENT_PROXY).GetStringValue();
                            dataprotectionClient._type_ = EntityType.EntityType_CATEGORY;

                            GenericEntity dataprotectionOutOfBand = new GenericEntity();
                            dataprotectionOutOfBand.permissionId = (uint)Capabilities.DP_OUT_OF_BAND_RESTORE_SUBCLIENT;
                            dataprotectionOutOfBand.permissionName = (Capabilities.DP_OUT_OF_BAND_RESTORE_SUBCLIENT).GetStringValue();
                            dataprotectionOutOfBand._type_ = EntityType.EntityType_CATEGORY;

                            foreach (var inputRequestItem in requestBody?.securityAssociations?.associations)
                            {
                                var permissionList = inputRequestItem?.properties?.categoryPermission?.categoriesPermissionList;
                                if (permissionList != null)
                                {
                                    // Only a GENERIC_VIEW entry triggers the additions;
                                    // associations without one keep their list unchanged.
                                    var viewPermission = permissionList.Find(x => x.permissionId == (uint)Capabilities.GENERIC_VIEW);
                                    if (viewPermission != null)
                                    {
                                        permissionList.Add(dataprotectionClient);
                                        permissionList.Add(dataprotectionOutOfBand);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Shares a project or datasource and what belongs to it. With appType GDPR the project
        /// comes from archive nodes: the user needs SHARE on it, then browse permission is added,
        /// the project's security updated, and its plans and child datasources shared. Otherwise
        /// the first associated entity decides. A datasource is shared directly; a client gets
        /// data-protection permissions, a security update and, on success, its plan and datasources
        /// shared. Each outcome is appended to response.response, and an exception adds one more
        /// entry, so callers must scan the whole list.
        /// </summary>
        public AppMsg.GenericResponse EditSecurity(UpdateSecurityAssociationRequest requestBody, int appType = 0)
        {
            AppMsg.GenericResponse response = new AppMsg.GenericResponse() { response = new List<AppMsg.GenericEntityResponse>() };
            AppMsg.GenericEntityResponse result = new AppMsg.GenericEntityResponse();
            try
            {
                if (appType > 0 && appType == (int)EDiscoveryAppType.GDPR)
                {
                    // Only the first associated entity is used as the project. An empty entity
                    // list makes the index throw, which ends as an ExceptionThrown entry.
                    CvEntitiesMsg.GenericEntity clientEntity = requestBody?.entityAssociated?.entity?[0];
                    if (clientEntity != null)
                    {
                        int clientId = clientEntity.clientId;
                        if (_ediscoveryHelper.CheckPermissionOnEntity(_currentLoggedinUser.userId, clientId, CvEntitiesMsg.EntityType.EntityType_CLIENT, (int)Capabilities.SHARE))
                        {
                            // Loads the project's nodes with details but without document counts.
                            // A project with no node throws InvalidRequest, so nothing is shared.
                            EDiscoveryNodeInfoList clientInfo = _eDiscArchiveClient.ProcessNodes(clientId, true, 0, "");
                            if (!(clientInfo?.nodeList?.Count > 0))
                            {
                                throw new CustomException(ErrorCodes.InvalidRequest, $"No information found for this client [{clientId}]");

                            }
                            // AddBrowsePermission changes requestBody itself, so the browse
                            // permission also goes with the plan and datasource shares built from
                            // this request below.
                            AddBrowsePermission(requestBody, clientId);
                            result = UpdateClientSecurity(requestBody);
                            // A failed project update stops the flow through CustomException,
                            // before any plan or datasource is touched.
                            if (result.errorCode > 0)
                            {
                                throw new CustomException((int)result.errorCode, result.errorString);
                            }
                            response.response.Add(result);
                            LogUtil.getLogger().DebugLvl("EDiscoverySvc::EditSecurity", 2, $"Done sharing the client [{clientId}]");

                            //Share plan
                            List<DM2ContentIndexingMsg.NameValueMap> planItem = clientInfo.nodeList[0].childs?.Where(c => c.customProperties?.nameValues?.Count > 0)?.Select(u => u.customProperties.nameValues)?.Select(t => t.Find(n => n.name == "planId"))?.ToList();
                            // Each child node's custom name-values are searched for a "planId"
                            // entry. Values that parse to a positive int are shared, and a plan id
                            // that appears under several children is shared once per child.
                            planItem?.ForEach(p =>
                            {
                                if (planItem != null && !string.IsNullOrEmpty(p.value) && int.TryParse(p.value, out int planId) && planId>0)
                                {
                                    EDiscoverySharePlan(planId, requestBody);
                                }
                            });

                            //Share datasources
                            List<int> dbDataSourceIds = clientInfo.nodeList[0].childs?.Where(c => c.dsEntity?.seaDataSourceId>0)?.Select(d=>d.dsEntity.seaDataSourceId)?.ToList();
                            // A project without datasource children ends in CustomException 10627,
                            // after the project and its plans have already been shared.
                            if (!(dbDataSourceIds?.Count > 0))
                            {
                                    throw new CustomException(10627, $"No datasources found for this client: [{clientId}]");
                            }
                            // Datasource entities are appended after the project entity, so the
                            // list sent to ShareEDiscoveryDatasources still starts with the client
                            // entity.
                            dbDataSourceIds.ForEach(d =>
                            {
                                CvEntitiesMsg.GenericEntity entity = new CvEntitiesMsg.GenericEntity() { _type_ = CvEntitiesMsg.EntityType.EntityType_DATASOURCE, seaDataSourceId = d };
                                requestBody.entityAssociated.entity.Add(entity);
                            });
                            response.response.AddRange(_ediscoveryHelper.ShareEDiscoveryDatasources(requestBody));
                            LogUtil.getLogger().DebugLvl("EDiscoverySvc::EditSecurity", 2, $"Done sharing datasources for the client [{clientId}]");
                        }
                        else
                        {
                            // Without SHARE permission the response holds one ExceptionThrown
                            // entry and no change is made.
                            LogUtil.getLogger().DebugLvl("EDiscoverySvc::EditSecurity", 1, $"User doesnot have permission to change security !");
                            result.errorCode = ErrorCodes.ExceptionThrown;
                            result.errorString = "User doesnot have permission to change security";
                            response.response.Add(result);
                            LogUtil.getLogger().DebugLvl("EDiscoverySvc::EditSecurity", 1, $"Failed to set Browse permission for FSO client - {clientId}");
                        }
                    }
                    else
                    {
                        _logger.DebugLvl("EDiscoverySvc::EditSecurity", 1, "Invalid entityType passed.");
                        response.response.Add(new AppMsg.GenericEntityResponse() { errorString = "Invalid entityType passed.", errorCode = ErrorCodes.InvalidRequest });
                    }
                }
                else
                {
                    if (requestBody?.entityAssociated?.entity?[0] != null)
                    {
                        // Either entityType or _type_ may carry the type; a match on either field
                        // selects the branch.
                        if (requestBody.entityAssociated.entity[0].entityType == (int)EntityType.EntityType_DATASOURCE || (int)requestBody.entityAssociated.entity[0]._type_ == (int)EntityType.EntityType_DATASOURCE)
                        {
                            response.response = _ediscoveryHelper.ShareEDiscoveryDatasources(requestBody);
                        }
                        else if (requestBody.entityAssociated.entity[0].entityType == (int)EntityType.EntityType_CLIENT || requestBody.entityAssociated.entity[0]._type_ == EntityType.EntityType_CLIENT)
                        {
                            // Data-protection capabilities are added before the update. The same
                            // changed request is later passed to EDiscoverySharePlan, which reads
                            // only its userOrGroup entries.
                            AddDataProtectionToClient(requestBody);
                            result = UpdateClientSecurity(requestBody);
                            response.response.Add(result);
                            // Plans and datasources are shared only after the project update
                            // returns code 0.
                            if (result?.errorCode == 0)
                            {
                                //Share plan
                                AppMsg.GetEDiscoveryClientPropertiesResponse clientDetails = GetEDiscoveryClientProperties_wpr(requestBody.entityAssociated.entity[0].clientId, true);
                                // The strict wrapper throws for a project without info. That ends
                                // as an ExceptionThrown entry after the project update has already
                                // been applied.
                                if (clientDetails?.eDiscoveryClientProp?[0]?.eDiscoveryClientInfo?.plan != null)
                                {
                                    int planId = clientDetails.eDiscoveryClientProp[0].eDiscoveryClientInfo.plan.planId;
                                    EDiscoverySharePlan(planId, requestBody);
                                }
                                
                                //Share datasources
                                if (clientDetails?.eDiscoveryClientProp?[0]?.eDiscoveryClientInfo?.inventoryDataSource!= null)
                                {
                                    // The entity list is replaced so the datasource share sees
                                    // only datasources: the inventory datasource, the federated
                                    // one if present, and each listed project datasource. The
                                    // client entity is dropped.
                                    requestBody.entityAssociated.entity = new List<CvEntitiesMsg.GenericEntity>();
                                    CvEntitiesMsg.GenericEntity ds1 = new CvEntitiesMsg.GenericEntity() { _type_ = CvEntitiesMsg.EntityType.EntityType_DATASOURCE, seaDataSourceId = clientDetails.eDiscoveryClientProp[0].eDiscoveryClientInfo.inventoryDataSource.seaDataSourceId };
                                    requestBody.entityAssociated.entity.Add(ds1);

                                    if (clientDetails?.eDiscoveryClientProp?[0]?.eDiscoveryClientInfo?.federatedDataSource != null)
                                    {
                                        CvEntitiesMsg.GenericEntity ds2 = new CvEntitiesMsg.GenericEntity() { _type_ = CvEntitiesMsg.EntityType.EntityType_DATASOURCE, seaDataSourceId = clientDetails.eDiscoveryClientProp[0].eDiscoveryClientInfo.federatedDataSource.seaDataSourceId };
                                        requestBody.entityAssociated.entity.Add(ds2);
                                    }

                                    foreach (var dItem in clientDetails.eDiscoveryClientProp[0].eDiscoveryClientInfo?.dataSources)
                                    {
                                        CvEntitiesMsg.GenericEntity dItem1 = new CvEntitiesMsg.GenericEntity() { _type_ = CvEntitiesMsg.EntityType.EntityType_DATASOURCE, seaDataSourceId = dItem.seaDataSourceId };
                                        requestBody.entityAssociated.entity.Add(dItem1);
                                    }
                                    response.response.AddRange(_ediscoveryHelper.ShareEDiscoveryDatasources(requestBody));
                                }
                            }
                        }

                        else
                        {
                            _logger.DebugLvl("EDiscoverySvc::EditSecurity", 1, "Invalid entityType passed.");
                            response.response.Add(new AppMsg.GenericEntityResponse() { errorString = "Invalid entityType passed.", errorCode = ErrorCodes.InvalidRequest });
                        }
                    }
                }
            }
            catch (CustomException ce)
            {
                // A CustomException entry keeps its own code and message; entries added before it
                // stay in the list.
                _logger.logException("EDiscoverySvc::EditSecurity", ce);
                response.response.Add(new AppMsg.GenericEntityResponse() { errorString = ce.Message, errorCode = ce.ErrorCode });

            }
            catch (Exception ex)
            {
                _logger.logException("EDiscoverySvc::EditSecurity", ex);
                response.response.Add(new AppMsg.GenericEntityResponse() { errorString = ex.Message, errorCode = ErrorCodes.ExceptionThrown });
            }
            return response;
        }

        /// <summary>
        /// Appends GENERIC_BROWSE to every association that has a permission list, but only when
        /// the first association's list holds DP_OUT_OF_BAND_RESTORE_SUBCLIENT or GENERIC_VIEW; the
        /// other associations are not checked. Like AddDataProtectionToClient, it changes the
        /// request in place and adds one shared permission object to each list.
        /// </summary>
        private void AddBrowsePermission(UpdateSecurityAssociationRequest requestBody, int clientId)
        {
            LogUtil.getLogger();
            if (requestBody?.securityAssociations?.associations != null && requestBody != null)
            {
                if (requestBody.securityAssociations?.associations.Count > 0)
                {
                    if (requestBody?.securityAssociations?.associations[0].properties?.categoryPermission?.categoriesPermissionList != null && requestBody != null)
                    {
                        if (requestBody.securityAssociations?.associations[0].properties?.categoryPermission?.categoriesPermissionList.Count > 0)
                        {
                            if (requestBody?.securityAssociations?.associations[0]?.properties?.categoryPermission?.categoriesPermissionList.Any(item => item.permissionId == (uint)Capabilities.DP_OUT_OF_BAND_RESTORE_SUBCLIENT || item.permissionId == (uint)Capabilities.GENERIC_VIEW) == true)
                            {
                                LogUtil.getLogger().DebugLvl("EDiscoverySvc::AddBrowsePermission", 10, $"Adding browse permission");
                                GenericEntity browse = new GenericEntity();
                                browse.permissionId = (uint)Capabilities.GENERIC_BROWSE;
                                browse.permissionName = (Capabilities.GENERIC_BROWSE).GetStringValue();
                                browse._type_ = EntityType.EntityType_CATEGORY;
                                foreach (var inputRequestItem in requestBody?.securityAssociations?.associations)
                                {
                                    var permissionList = inputRequestItem?.properties?.categoryPermission?.categoriesPermissionList;
                                    if (permissionList != null)
                                    {
                                        permissionList.Add(browse);
                                    }
                                }
                            }
                            else
                            {
                                _logger.DebugLvl("EDiscoverySvc::AddBrowsePermission", 1, $"As permission list does not have a View permission, Browse permission will not be set on FSO client - {clientId}");
                            }
                            // Returns here whether or not browse was added. The closing log line
                            // is reached only when the request has no associations or the first
                            // one has no permissions.
                            return;
                        }
                    }
                }
            }
            _logger.DebugLvl("EDiscoverySvc::AddBrowsePermission", 1, $"Browse permission not set on FSO client as request has no permissions!");

        }

        /// <summary>
        /// Sends the XML-encoded request to the backend and turns a non-zero return code into the
        /// result, with the backend response text as the message. Any non-empty response text is
        /// logged at error level even when the code is 0. Exceptions give ExceptionThrown; the
        /// method never throws.
        /// </summary>
        private AppMsg.GenericEntityResponse UpdateClientSecurity(UpdateSecurityAssociationRequest req)
        {
            AppMsg.GenericEntityResponse result = new AppMsg.GenericEntityResponse();
            try
            {
                string request = XMLHelper.encode(req);
                string response = string.Empty;
                _logger.DebugLvl("EDiscoverySvc::UpdateClientSecurity", 10, "Request to updateSecurity:{0}", request);
                int rc = XMLHandler.HandleXMLReq((uint)_currentLoggedinUser.userId, (uint)_localeId, 516140535u, ref request, ref response);
                _logger.DebugLvl("EDiscoverySvc::UpdateClientSecurity", 10, "Response from updateSecurity: {0}", response);
                if (!string.IsNullOrWhiteSpace(response))
                {
                    _logger.DebugLvl("EDiscoverySvc::UpdateClientSecurity", 1, "Error from updateSecurity {0}", response);
                }
                if (rc != 0)
                {
                    result.errorCode = rc;
                    result.errorString = response;
                }

            }
            catch (Exception ex)
            {
                _logger.logException("EDiscoverySvc::UpdateClientSecurity", ex);
                result.errorCode = ErrorCodes.ExceptionThrown;
                result.errorString = ex.Message;

            }
            return result;
        }

        /// <summary>
        /// Removes assets through the helper. A non-positive InventoryId returns an empty response
        /// with no error set, and a null request or asset list gives InvalidRequest. The helper
        /// receives only the request, and any non-zero return from it becomes ExceptionThrown.
        /// </summary>
        public InventoryResponse RemoveAssets(int InventoryId, InventoryInfo request)
        {
            InventoryResponse response = new InventoryResponse() { errorResp = new ApiMsg.GenericResp() };
            try
            {
                eDiscovery _eDiscoveryObj = new eDiscovery();
                if (InventoryId > 0)
                {
                    if (request != null && request.assets != null)
                    {
                        if (_ediscoveryHelper.RemoveAssets(request) != 0)
                        {
                            response.errorResp.errorCode = ErrorCodes.ExceptionThrown;
                            response.errorResp.errorMessage = "Unable to removed asset";
                            _logger.DebugLvl("EDiscoverySvc::RemoveAssets", 1, response.errorResp.errorMessage);
                        }
                    }
                    else
                    {
                        response.errorResp.errorCode = ErrorCodes.InvalidRequest;
                        response.errorResp.errorMessage = "Invalid request passed";
                        _logger.DebugLvl("EDiscoverySvc::RemoveAssets", 1, "Invalid input passed");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.logException("EDiscoverySvc::RemoveAssets", ex);
                response.errorResp.errorCode = ErrorCodes.ExceptionThrown;
                response.errorResp.errorMessage = ex.Message;
            }
            return response;
        }

        public SearchHandlerInfoResp GetSupportedServers()
        {
            string functionTag = "EDiscoverySvc:GetSupportedServers";
            SearchHandlerInfoResp response = null;
            try
            {
                response = _ediscoveryHelper.GetSupportedServers();
            }
            catch (Exception ex)
            {
                // On failure the method returns a response holding only the error, built with
                // AddMsgError under the function tag.
                if (response == null)
                {
                    response = new SearchHandlerInfoResp();
                }
                response.error = global::com.pelvevel.biz.common.utils.AddMsgError((int)ErrorCodes.ExceptionThrown, ex.Message, functionTag);
                _logger.logException(functionTag, ex);
            }
            return response;
        }

        /// <summary>
        /// Adds assets to an existing inventory. The cloud id comes from the request or, when
        /// analyticsEngineCloud is missing, from the inventory's stored property (see GetCloudId).
        /// Assets are validated and then added with isInventoryCreated false, so new datasources
        /// are crawled with StartInventoryCrawlV2 when a crawl is requested. A request without an
        /// asset list is rejected before anything is read.
        /// </summary>
        public InventoryResponse EditInventory(InventoryInfo request)
        {
            InventoryResponse response = new InventoryResponse() { errorResp = new ApiMsg.GenericResp() };
            try
            {
                if (request != null && request.assets != null)
                {
                    _ediscoveryHelper.SetCloudId(GetCloudId(request));
                    _ediscoveryHelper.validateInventoryAssets(request);
                    _ediscoveryHelper.SetCloudClientIdFromInventoryId(request.inventoryId);
                    AddInventoryAssets(request.inventoryId, request.inventoryName, request.assets, request.followScheduleCrawl == false, false);
                }
                else
                {
                    response.errorResp.errorCode = ErrorCodes.InvalidRequest;
                    response.errorResp.errorMessage = "Invalid request passed";
                    _logger.DebugLvl("EDiscoverySvc::EditInventory", 1, "Invalid input passed");
                }

            }
            catch (InvalidOperationException c)
            {
                // InvalidOperationException is reported as 10631. It is caught before the broader
                // handlers, which map CustomException to its own code and everything else to
                // ExceptionThrown.
                _logger.logException("EDiscoverySvc::EditInventory", c);
                response.errorResp.errorCode = 10631;
                response.errorResp.errorMessage = c.Message;
            }
            catch (CustomException c)
            {
                _logger.logException("EDiscoverySvc::EditInventory", c);
                response.errorResp.errorCode = c.ErrorCode;
                response.errorResp.errorMessage = c.Message;
            }
            catch (Exception ex)
            {
                _logger.logException("EDiscoverySvc::EditInventory", ex);
                response.errorResp.errorCode = ErrorCodes.ExceptionThrown;
                response.errorResp.errorMessage = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Adds each asset to the inventory. A datasource asset whose properties form a host record
        /// is posted as JSON into the inventory datasource; other datasource assets become custom
        /// database datasources. LDAP assets become LDAP datasources, and other asset types are
        /// ignored. Created datasources get the inventory's security, are written to the inventory
        /// metadata and, when startCrawl is true, are crawled. The first failure throws
        /// CustomException, so later assets are not processed.
        /// </summary>
        private void AddInventoryAssets(int InventoryId, string InventoryName, List<InventoryAsset> InventoryAssets, bool startCrawl, bool isInventoryCreated)
        {
            string tag = "EDiscoverySvc::ProcessInventoryAssets";
            // Becomes true once this call has created a datasource, so a later creation failure
            // throws 1015 instead of ExceptionThrown. Example: an LDAP datasource created, then a
            // failing custom database datasource, gives 1015; a failure on the first asset gives
            // ExceptionThrown. A failed JSON post always throws InvalidRequest, and a posted
            // record does not set this flag.
            bool isAsset = false;
            List<int> updatedDsIds = new List<int>();
            List<EdiscoveryDatasource> datasources = new List<EdiscoveryDatasource>();
            foreach (InventoryAsset asset in InventoryAssets)
            {
                if ((int)asset.type == (int)CvEntitiesMsg.EntityType.EntityType_DATASOURCE)
                {
                    _logger.DebugLvl(tag, 4, "Creating database datasource [{0}].", asset.name);
                    // An empty string from GetJsonFromDS, whether from a missing host name or a
                    // failure while building the JSON, sends the asset down the custom database
                    // datasource path.
                    string jsonString = GetJsonFromDS(asset);
                    if (!string.IsNullOrWhiteSpace(jsonString))
                    {
                        // The record is posted into the inventory datasource with the task
                        // manager's commit parameter. A non-OK HTTP status aborts the whole asset
                        // loop.
                        PostDataResp postResponse = new PostDataHandler().PostJSONData(_ediscoveryHelper.UserId, InventoryId, jsonString, TaskManager.GetCommitParam());
                        if (postResponse.httpStatus == (int)HttpStatusCode.OK)
                        {
                            _logger.DebugLvl(tag, 4, "Successfully updated asset [{0}] to inventory [{1}].", asset.name, InventoryName);
                        }
                        else
                        {
                            throw new CustomException(ErrorCodes.InvalidRequest, "Failed while updating to inventory " + postResponse.error.errLogMessage);
                        }
                    }
                    else
                    {
                        EdiscoveryDatasource dblistDataSource = _ediscoveryHelper.CreateCustomDBDatasource(InventoryId, asset);
                        if (dblistDataSource.datasourceId > 0)
                        {
                            isAsset = true;
                            updatedDsIds.Add(dblistDataSource.datasourceId);
                            datasources.Add(dblistDataSource);
                            _logger.DebugLvl(tag, 4, "Successfully created customdatasource [{0}] id [{1}].", asset.name, dblistDataSource.datasourceId);
                            // Security is applied right after each creation, so a datasource
                            // created before a later failure keeps the inventory's security.
                            _ediscoveryHelper.ApplySecurityFromDatasource(dblistDataSource.datasourceId, InventoryId);
                        }
                        else
                        {
                            //Failed while creating datasource
                            _logger.DebugLvl(tag, 1, "Failed while creating custom db datasource [{0}].", asset.name);
                            throw new CustomException(isAsset ? 1015 : ErrorCodes.ExceptionThrown, "Datasource creation failed.[" + asset.name + "]");
                        }
                    }
                }
                else if (asset.type == CvEntitiesMsg.EntityType.EntityType_LDAP)
                {
                    _logger.DebugLvl(tag, 4, "Creating ldap datasource [{0}].", asset.name);
                    EdiscoveryDatasource dblistDataSource = _ediscoveryHelper.CreateLDAPDataSource(InventoryId, asset.name, InventoryName);
                    if (dblistDataSource.datasourceId > 0)
                    {
                        isAsset = true;
                        updatedDsIds.Add(dblistDataSource.datasourceId);
                        datasources.Add(dblistDataSource);
                        _logger.DebugLvl(tag, 4, "Successfully created ldapdatasource [{0}] id [{1}].", asset.name, dblistDataSource?.datasourceId);
                        _ediscoveryHelper.ApplySecurityFromDatasource(dblistDataSource.datasourceId, InventoryId);
                    }
                    else
                    {
                        //Failed while creating datasource
                        _logger.DebugLvl(tag, 1, "Failed while creating ldapdatasource [{0}].", asset.name);
                        throw new CustomException(isAsset ? 1015 : ErrorCodes.ExceptionThrown, "Datasource creation failed.[" + asset.name + "]");
                    }
                }
            }
            // Metadata is written only after the loop and holds only the datasources created in
            // this call. When an asset throws, datasources created earlier in the same call are
            // not added to it. Posted JSON records never appear in this list.
            if (datasources.Count > 0)
            {
                ediscoveryMetadata prop = new ediscoveryMetadata() { associatedDatasource = datasources };
                _ediscoveryHelper.UpdateInventoryProperties(InventoryId, prop);
                if (startCrawl == true)
                {
                    // Newly created inventories crawl the ids with StartCrawl; existing ones use
                    // StartInventoryCrawlV2 with the inventory id.
                    if (!isInventoryCreated)
                    {
                        _ediscoveryHelper.StartInventoryCrawlV2(InventoryId, updatedDsIds);
                    }
                    else
                    {
                        _ediscoveryHelper.StartCrawl(updatedDsIds);
                    }
                }
            }
            else
            {
                _logger.DebugLvl(tag, 2, "There are no assets added");
            }
        }

        /// <summary>
        /// Deletes an inventory unless a project uses it. When the metadata lists using clients,
        /// only the first client is checked; if its entity exists, the method throws with the
        /// client's name and nothing is deleted. Otherwise the inventory schedule is deleted first,
        /// and the inventory only if its datasource info can still be read. A non-positive id gives
        /// InvalidRequest.
        /// </summary>
        public InventoryResponse DeleteInventory(int InventoryId)
        {
            InventoryResponse response = new InventoryResponse() { errorResp = new ApiMsg.GenericResp() };
            try
            {
                eDiscovery _eDiscoveryObj = new eDiscovery();
                if (InventoryId > 0)
                {
                    ediscoveryMetadata inventoryMetaData = _ediscoveryHelper.GetDataSourceEdiscoveryProperty(InventoryId);
                    if (inventoryMetaData != null && inventoryMetaData.usedByClients != null && inventoryMetaData.usedByClients.Count > 0)
                    {
                        // If the first client has no eDiscoveryClient entry, neither branch
                        // deletes anything and the response carries no error.
                        AppMsg.GetEDiscoveryClientPropertiesResponse objGetEDiscoveryClientPropertiesResponse = GetEDiscoveryClientProperties_wpr(inventoryMetaData.usedByClients[0], true);
                        if (objGetEDiscoveryClientPropertiesResponse.eDiscoveryClientProp[0].eDiscoveryClient != null)
                        {
                            string clientName = objGetEDiscoveryClientPropertiesResponse.eDiscoveryClientProp[0].eDiscoveryClient.clientName;
                            throw new System.Exception($"Inventory is getting used by the client[{clientName}]");
                        }
                    }
                    else
                    {
                        // The schedule is removed even when the info lookup that follows finds no
                        // datasource.
                        DeleteSchedule(CvEntitiesMsg.EntityType.EntityType_DATASOURCE, InventoryId);
                        // Fetch inventory DS info and proceed with delete operation only if its present
                        if (_ediscoveryHelper.GetDatasourceInfo(InventoryId) != null)
                        {
                            _ediscoveryHelper.DeleteInventory(InventoryId);
                        }
                    }
                }
                else
                {
                    response.errorResp.errorCode = ErrorCodes.InvalidRequest;
                    response.errorResp.errorMessage = "Invalid request passed";
                    _logger.DebugLvl("EDiscoverySvc::DeleteInventory", 1, "Invalid input passed");
                }
            }
            catch (Exception ex)
            {
                _logger.logException("EDiscoverySvc::DeleteInventory", ex);
                response.errorResp.errorCode = ErrorCodes.ExceptionThrown;
                response.errorResp.errorMessage = ex.Message;
            }
            return response;
        }
        /// <summary>
        /// Lists analytics engines carrying the given package id for the target app, with null as
        /// the second argument. On failure the response holds one error in ErrList and no server
        /// list.
        /// </summary>
        public GetCIServerResp GetAllAnalyticsEngineWithSimPackageInstalledType(int simPackageId, ContentIndexing_Target_App appType = ContentIndexing_Target_App.ANY)
        {
            string functionTag = "EDiscoverySvc::GetAllAnalyticsEngineWithSimPackageInstalledType";
            GetCIServerResp resp = new GetCIServerResp();
            try
            {
                resp.listOfCIServer = CIServerImpl.getAnalyticsEngineOfSimPackageType(simPackageId, null, appType);
            }
            catch (Exception ex)
            {
                resp.ErrList = new List<Error>();
                resp.ErrList.Add(global::com.pelvevel.biz.common.utils.AddMsgError((int)ErrorCodes.ExceptionThrown, ex.Message, functionTag));
                _logger.logException(functionTag, ex);
            }
            return resp;
        }

        /// <summary>
        /// Creates a project through the helper. A request missing clientInfo or entity returns an
        /// empty response without an error. A helper response without an entity becomes
        /// InvalidRequest, with response.response created if needed.
        /// </summary>
        public CreatePseudoClientResponse CreateEdiscoveryClient(CreatePseudoClientRequest request)
        {
            CreatePseudoClientResponse response = new CreatePseudoClientResponse();
            try
            {
                if (request != null && request.clientInfo != null && request.entity != null)
                {
                    response = _ediscoveryHelper.CreateClient(request);
                    if (response != null && response.response != null && response.response.entity != null)
                    {
                        _logger.DebugLvl("EDiscoverySvc::CreateEdiscoveryClient", 10, "Successfully created client[{0}].", response.response.entity.clientName);
                    }
                    else
                    {
                        if (response.response == null)
                        {
                            response.response = new AppMsg.GenericEntityResponse();
                        }
                        response.response.errorCode = ErrorCodes.InvalidRequest;
                        response.response.errorString = "Error while creating client";
                        _logger.DebugLvl("EDiscoverySvc::CreateEdiscoveryClient", 1, "Error while creating client");
                    }
                }
            }
            catch (Exception ex)
            {
                if (response.response == null)
                {
                    response.response = new AppMsg.GenericEntityResponse();
                }
                response.response.errorCode = ErrorCodes.ExceptionThrown;
                response.response.errorString = ex.Message;
                _logger.logException("EDiscoverySvc::CreateEdiscoveryClient", ex);
            }
            return response;
        }

        /// <summary>
        /// Returns the request's analytics-engine cloud id when present; otherwise it reads the
        /// inventory's stored eDiscovery property JSON and takes its cloudId. Returns 0 for a null
        /// request, a missing or blank property, or any failure, which is logged and not thrown.
        /// </summary>
        private int GetCloudId(InventoryInfo info)
        {
            string functionTag = "EDiscoverySvc:GetCloudId";
            int cloudId = 0;
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            try
            {
                if (info != null)
                {
                    if (info.analyticsEngineCloud != null)
                    {
                        cloudId = info.analyticsEngineCloud.cloudId;
                    }
                    else
                    {
                        DatasourceHandler dshandler = new DatasourceHandler();
                        string ediscoveryPropStr = dshandler.GetDataSourceProperty(info.inventoryId, Constants.EDISCOVERY_PROPERTY);
                        if (!string.IsNullOrWhiteSpace(ediscoveryPropStr))
                        {
                            log.DebugLvl(functionTag, 4, $"{Constants.EDISCOVERY_PROPERTY} exists for the inventoryid [{info.inventoryId}]");
                            cloudId = Newtonsoft.Json.JsonConvert.DeserializeObject<ediscoveryMetadata>(ediscoveryPropStr).cloudId;
                        }
                    }
                }


            }
            catch (Exception exec)
            {
                log.logException(functionTag, exec);
            }
            log.DebugLvl(functionTag, 4, $"Getting cloud id [{cloudId}]");
            return cloudId;
        }

        /// <summary>
        /// Builds the JSON record that AddInventoryAssets posts into an inventory. Whitelisted
        /// name-value pairs are copied under their own names. A DNS host name also adds contentId
        /// in lower case and marks a host; an instance type marks a database and is stored as an
        /// int; an app id becomes a one-element list under the app-type-ids key. A record is
        /// produced only if a DNS host name was seen. It gets record type Database when an instance
        /// type was present and FileSystem otherwise. The result is a one-element JSON array, or an
        /// empty string.
        /// </summary>
        private string GetJsonFromDS(InventoryAsset asset)
        {
            string jsonString = string.Empty;
            try
            {
                JObject mainJobj = null;
                bool isFs = false;
                bool isDB = false;
                // A null property list or a repeated property name makes the code throw, since
                // JObject.Add rejects duplicate names. The catch then returns an empty string.
                foreach (AppMsg.NameValueMap pair in asset.propertyValues.nameValues)
                {
                    if (string.Compare(pair.name, EDiscoveryConstants.PROPERTY_NAME) == 0 ||
                       string.Compare(pair.name, EDiscoveryConstants.PROPERTY_DNSHOSTNAME) == 0 ||
                       string.Compare(pair.name, EDiscoveryConstants.PROPERTY_COUNTRYCODE) == 0 ||
                       string.Compare(pair.name, EDiscoveryConstants.PROPERTY_OS) == 0 ||
                       string.Compare(pair.name, EDiscoveryConstants.PROPERTY_DOMAINNAME) == 0 ||
                       string.Compare(pair.name, EDiscoveryConstants.PROPERTY_IP) == 0 ||
                       string.Compare(pair.name, EDiscoveryConstants.PROPERTY_CLIENTID) == 0)
                    {
                        if (mainJobj == null)
                        {
                            mainJobj = new JObject();
                        }
                        if (string.Compare(pair.name, EDiscoveryConstants.PROPERTY_DNSHOSTNAME) == 0)
                        {
                            isFs = true;
                            // Example: a host name of "Srv01" gives contentId "srv01", while the
                            // host-name property keeps "Srv01".
                            mainJobj.Add(new JProperty(Constants.contentId, pair.value.ToLower()));
                        }
                        mainJobj.Add(new JProperty(pair.name, pair.value));
                    }
                    else if (string.Compare(pair.name, Constants.PROPERTY_INSTANCETYPE) == 0)
                    {
                        isDB = true;
                        mainJobj = (mainJobj == null) ? new JObject() : mainJobj;
                        // Non-numeric or non-positive instance types are stored as 0 but still
                        // mark the record as a database. Example: "abc" stores 0 and gives record
                        // type Database.
                        var instanceType = int.TryParse(pair.value, out var val) && val>0 ? val : 0;
                        mainJobj.Add(new JProperty(Constants.PROPERTY_INSTANCETYPE, instanceType));
                    }
                    else if (string.Compare(pair.name, Constants.PROPERTY_APPID) == 0)
                    {
                        mainJobj = (mainJobj == null) ? new JObject() : mainJobj;
                        // The app id is stored as a one-element list, so a second app-id pair
                        // throws on the duplicate key and the record is lost.
                        mainJobj.Add(new JProperty(Constants.PROPERTY_APP_TYPEIDS, new List<string>() { pair.value }));
                    }
                }
                if (mainJobj != null && isFs)
                {
                    if (isDB)
                    {
                        mainJobj.Add(new JProperty(Constants.RECORD_TYPE, InventoryRecordType.Database));
                    }
                    else
                    {
                        mainJobj.Add(new JProperty(Constants.RECORD_TYPE, InventoryRecordType.FileSystem));
                    }
                    jsonString = new JArray { mainJobj }.ToString();
                    _logger.DebugLvl("EDiscoverySvc::GetJsonFromDSInventoryAsset", 10, "json post data for inventory.Data[{0}]", jsonString);
                }
                else
                {
                    _logger.DebugLvl("EDiscoverySvc::GetJsonFromDSInventoryAsset", 10, "json string is null or key is not present");
                }
            }
            catch (Exception ex)
            {
                _logger.logException("EDiscoverySvc::GetJsonFromDSInventoryAsset", ex);
            }
            return jsonString;
        }
        /// <summary>
        /// Variant for SEDataSource properties, used by ProcessCreatingEDiscoveryDatasource. It
        /// copies the same host fields except the client id and keeps contentId in its original
        /// case. It ignores instance-type and app-id properties, and sets record type FileSystem
        /// only for always-on datasources; other types are posted without a record type.
        /// </summary>
        private string GetJsonFromDS(SEDataSource ds)
        {
            string jsonString = string.Empty;
            try
            {
                JObject mainJobj = null;
                bool isFs = false;
                foreach (SEProperty pair in ds.properties)
                {
                    if (string.Compare(pair.propertyName, EDiscoveryConstants.PROPERTY_NAME) == 0 ||
                       string.Compare(pair.propertyName, EDiscoveryConstants.PROPERTY_DNSHOSTNAME) == 0 ||
                       string.Compare(pair.propertyName, EDiscoveryConstants.PROPERTY_COUNTRYCODE) == 0 ||
                       string.Compare(pair.propertyName, EDiscoveryConstants.PROPERTY_OS) == 0 ||
                       string.Compare(pair.propertyName, EDiscoveryConstants.PROPERTY_DOMAINNAME) == 0 ||
                       string.Compare(pair.propertyName, EDiscoveryConstants.PROPERTY_IP) == 0)
                    {
                        if (mainJobj == null)
                        {
                            mainJobj = new JObject();
                        }
                        if (string.Compare(pair.propertyName, EDiscoveryConstants.PROPERTY_DNSHOSTNAME) == 0)
                        {
                            isFs = true;
                            mainJobj.Add(new JProperty(Constants.contentId, pair.propertyValue));
                        }
                        mainJobj.Add(new JProperty(pair.propertyName, pair.propertyValue));
                    }
                }
                if (mainJobj != null && isFs)
                {
                    if (ds.datasourceType == SEDSType.DATASOURCE_TYPE_ALWAYS_ON)
                    {
                        mainJobj.Add(new JProperty(Constants.RECORD_TYPE, InventoryRecordType.FileSystem));
                    }
                    jsonString = new JArray { mainJobj }.ToString();
                    _logger.DebugLvl("EDiscoverySvc::GetJsonFromDS", 10, "json post data for inventory.Data[{0}]", jsonString);
                }
                else
                {
                    _logger.DebugLvl("EDiscoverySvc::GetJsonFromDS", 10, "json string is null or key is not present");
                }
            }
            catch (Exception ex)
            {
                _logger.logException("EDiscoverySvc::GetJsonFromDS", ex);
            }
            return jsonString;
        }

        /// <summary>
        /// Saves a project's datasource list through the backend as the given userId, which need
        /// not be the logged-in user. A positive return is an error code, and 0 or below counts as
        /// success. If the call throws, -1 is returned; the callers in this class check only for
        /// positive values.
        /// </summary>
        public int SaveDatasourcesToClient(int userId, AppMsg.SetEDiscoveryClientPropertiesRequest saveClientReq)
        {
            int result = -1;
            try
            {
                eDiscovery _eDiscoveryObj = new eDiscovery();
                result = _eDiscoveryObj.SetEDiscoveryClientProperties(saveClientReq, userId, _localeId);
                if (result > 0)
                {
                    _logger.DebugLvl("EDiscoverySvc::SaveDatasourcesToClient", 1, "Error while SetEDiscoveryClientProperties[{0}].", result);
                }
                else
                {
                    _logger.DebugLvl("EDiscoverySvc::SaveDatasourcesToClient", 4, "Successfully called SetEDiscoveryClientProperties to save the fileserver association.");
                }
            }
            catch (System.Exception ex)
            {
                _logger.logException("EDiscoverySvc::SaveDatasourcesToClient", ex);
            }
            return result;
        }

        /// <summary>
        /// Updates an existing datasource, taking the first datasource in the request. A crawl-type
        /// change is allowed only for always-on datasources moving from ACCESS_NODE_ONLY to
        /// FULL_ONLY or ACCESS_NODE_WITH_INDEX_VERIFY; that path writes only the external
        /// properties and then purges the datasource's data. Any other edit first fills an empty
        /// access-node property, then re-submits the datasource through CreateDatasource with the
        /// existing core id. After success, file-monitor properties are handled, and a full crawl
        /// starts if the caller chose not to follow the schedule.
        /// </summary>
        public GetCollectionsResp EditEDiscoveryDatasource(ClientDatasource request)
        {
            GetCollectionsResp response = new GetCollectionsResp() { error = new Error(), collections = new List<SECollectionInfo>() { new SECollectionInfo() { datasources = new List<SEDataSource>() } } };
            try
            {
                SEDataSource ds = request?.datasources?.FirstOrDefault();
                // A missing datasource or a non-positive id is rejected before any lookup.
                if (ds == null || ds?.datasourceId <= 0)
                {
                    _logger.DebugLvl("EDiscoverySvc::EditEDiscoveryDatasource", 1, $"Error while updating datasource, dsid[{ds?.datasourceId}], Error[Missing datasource or datasource id in request]");
                    response.error.errorCode = ErrorCodes.InvalidRequest;
                    response.error.errLogMessage = $"Error while updating datasource, Error[Invalid datasource]";
                }
                else
                {
                    DatasourceHandler dsHandler = new DatasourceHandler();
                    DataSourceInfo existingDS = dsHandler.GetDataSourceInfo(_currentLoggedinUser.userId, ds.datasourceId);
                    // A datasource whose info cannot be read, or that has no positive coreId,
                    // gives 1002; the update path below needs that core id.
                    if (existingDS == null || (existingDS != null && existingDS.coreId <= 0))
                    {
                        _logger.DebugLvl("EDiscoverySvc::EditEDiscoveryDatasource", 1, $"Error while updating datasource, dsid[{ds.datasourceId}], Error[Unable to retrieve datasource information]");
                        response.error.errorCode = 1002;
                        response.error.errLogMessage = $"Error while updating datasource, Error[Unable to retrieve datasource information]";
                    }
                    else
                    {
                        bool purgeData = false;

                        // The requested crawl type is found by a case-insensitive property name. A
                        // missing property or a null value counts as 0, meaning no change
                        // requested; a non-numeric value throws FormatException, which ends in the
                        // catch.
                        SEProperty existingCrawlTypeProp = ds.properties.Where(nv => nv.propertyName.Equals("crawlType", StringComparison.InvariantCultureIgnoreCase))?.FirstOrDefault();
                        int reqCrawlType = 0;
                        reqCrawlType = existingCrawlTypeProp == null ? 0 : Convert.ToInt32(existingCrawlTypeProp.propertyValue);

                        // The stored crawl type defaults to 1 when the property is missing or not
                        // numeric.
                        int datasourceCrawlType = int.TryParse(dsHandler.GetDataSourceProperty(ds.datasourceId, Constants.TAG_CRAWL_TYPE), out int result) ? result : 1;
                        // Example: a stored ACCESS_NODE_ONLY and a requested FULL_ONLY on an
                        // always-on datasource take the purge path. The same request on another
                        // datasource type, or any other pair of differing types, is refused. A
                        // requested type of 0, or one equal to the stored type, goes to the normal
                        // edit path.
                        if (reqCrawlType != 0 && datasourceCrawlType != reqCrawlType)
                        {
                            if (existingDS.dataSourceType == SEDSType.DATASOURCE_TYPE_ALWAYS_ON && datasourceCrawlType == (int)ReSynchOption.ACCESS_NODE_ONLY
                                && (reqCrawlType == (int)ReSynchOption.FULL_ONLY || reqCrawlType == (int)ReSynchOption.ACCESS_NODE_WITH_INDEX_VERIFY))
                            {
                                purgeData = true;
                                // On this path the datasource is not re-submitted; only the
                                // external properties are written. The Error from that call
                                // becomes the response error and decides whether the purge below
                                // runs.
                                Error error = dsHandler.UpdateDSExternalProperty(_currentLoggedinUser.userId, ds.datasourceId, ds.properties);
                                response.error = error;
                            }
                            else
                            {
                                // The final code in the response is InvalidRequest, set after the
                                // 1012 assignment.
                                _logger.DebugLvl("EDiscoverySvc::EditEDiscoveryDatasource", 1, $"Error while updating datasource, dsid[{ds.datasourceId}], Error[Data source crawl type not permitted]");
                                response.error.errorCode = 1012;
                                response.error.errLogMessage = $"Error while updating datasource, Error[Data source crawl type not permitted]";
                                response.error.errorCode = ErrorCodes.InvalidRequest;
                            }
                        }
                        else
                        {
                            //Fetch information and put it into the request and pass it to CreateDatasource, required for new updated FA flow to update roaming profiles to filescan module
                            if (ds != null && ds.properties != null)
                            {
                                // Only an access-node property that is present with a null value
                                // gets filled; an absent property, or one that already has a
                                // value, is kept as sent.
                                SEProperty accessNodeProp = ds.properties.Find(x => x.propertyName.CompareTo(Constants.TAG_ACCESS_NODE_CLIENTID) == 0);
                                int value = 0;
                                if (accessNodeProp != null && accessNodeProp.propertyValue == null)
                                {
                                    if (request.clientId == 0)
                                    {
                                        // Without a project, the plan named by the dc-plan-id
                                        // property can supply a cloud id taken from its analytics
                                        // index server.
                                        int planId = 0;
                                        List<SEProperty> planIdProp = ds.properties.Where(x => x.propertyName == EDiscoveryConstants.TAG_DC_PLAN_ID).ToList();
                                        if (planIdProp.Count() > 0)
                                        {
                                            int.TryParse(planIdProp[0].propertyValue, out planId);
                                            if (planId > 0)
                                            {
                                                PlanInfo planInfo = _eDiscArchiveClient.GetPlanDetails(planId);
                                                if (planInfo != null && planInfo.iseDiscoveryInfoSet)
                                                {
                                                    if (planInfo.eDiscoveryInfo.isanalyticsIndexServerSet)
                                                    {
                                                        value = AnalyticsEngineImpl.GetCloudIdByIndexServerClientId(planInfo.eDiscoveryInfo.analyticsIndexServer.clientId);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // The global default access node takes priority; the cloud's
                                    // server client id is used only when no default is configured.
                                    // If neither yields a positive id, the property stays null.
                                    int agentClientId = new dmGlobalParam().GetEdiscoveryDefaultAccessNode();
                                    int cloudId = value > 0 ? value : 0;
                                    if (agentClientId <= 0 && cloudId > 0)
                                    {
                                        CIServer ciServer = cloudId>0? SEACommonUtils.getSEAServer(cloudId):null;                                        
                                        agentClientId = ( ciServer != null && ciServer.clientId > 0) ? ciServer.clientId : 0;
                                    }
                                    if (agentClientId > 0)
                                    {
                                        accessNodeProp.propertyValue = agentClientId.ToString();
                                        LogUtil.getLogger().DebugLvl("EDiscoverySvc::EditEDiscoveryDatasource", 10, "Updating access node property [{0}] value [{1}]", Constants.TAG_ACCESS_NODE_CLIENTID, agentClientId);
                                    }
                                }
                            }

                            // CreateDatasource with the existing coreId acts as the update. Its
                            // response replaces the whole response object, including the error.
                            var request_data_resource = new CreateDataSourceReq()
                            {
                                dataSource = ds,
                                coreId = existingDS.coreId
                            };
                            response = dsHandler.CreateDatasource(request_data_resource, _currentLoggedinUser.userId);
                        }

                        // An error code above 0 means failure, and the follow-up steps are
                        // skipped.
                        if (response?.error?.errorCode > 0)
                        {
                            _logger.DebugLvl("EDiscoverySvc::EditEDiscoveryDatasource", 1, $"Error while updating datasource, dsid[{ds.datasourceId}], Error[{response?.error?.errLogMessage}]");
                        }
                        else
                        {
                            _logger.DebugLvl("EDiscoverySvc::EditEDiscoveryDatasource", 2, $"Successfully edited datasource[{ds.datasourceId}]");
                            _ediscoveryHelper.HandleFileMonitorProps(ds);
                            if (purgeData)
                            {
                                // Deletes all documents with the match-all query *:*. This runs
                                // only on the permitted crawl-type change path, after the property
                                // update returned no error.
                                dsHandler.DeleteDatasourceData(_currentLoggedinUser.userId, ds.datasourceId, "*:*", true, true);
                            }
                            if (request.isfollowScheduleCrawlSet && request.followScheduleCrawl == false)
                            {
                                // A full crawl starts at once only when the caller set
                                // followScheduleCrawl explicitly and set it to false.
                                _datasourceMgr.DoJobOperation(ds.datasourceId, StartCrawlOption.FULL_START);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.logException("EDiscoverySvc::EditEDiscoveryDatasource", ex);
                response.error.errorCode = ErrorCodes.ExceptionThrown;
                response.error.errLogMessage = ex.Message;
            }
            return response;
        }

        public GetCollectionsResp CreateEDiscoveryDatasource(ClientDatasource request)
        {
            GetCollectionsResp response = new GetCollectionsResp() { error = new Error(), collections = new List<SECollectionInfo>() { new SECollectionInfo() { datasources = new List<SEDataSource>() } } };
            try
            {
                // ProcessCreatingEDiscoveryDatasource has its own catch; this outer catch handles
                // anything that escapes it.
                response = ProcessCreatingEDiscoveryDatasource(request);
            }
            catch (System.Exception ex)
            {
                _logger.logException("EDiscoverySvc::CreateEDiscoveryDatasource", ex);
                response.error.errorCode = ErrorCodes.ExceptionThrown;
                response.error.errLogMessage = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Creates datasources under an inventory datasource (request.datasourceId) and attaches
        /// them to a project. The old flow handles each datasource on its own: it posts a host
        /// record into the inventory or uses the project name, then creates and crawls a
        /// file-system datasource. The new flow, chosen by IsEdiscoveryNewCodeEnabled, hands all
        /// datasources to the datasource manager at once. Both flows fill
        /// associatedClientDatasource, which is then added to the global federated datasource and a
        /// project-specific federated datasource; if the latter is created, the datasources are
        /// also saved to the project.
        /// </summary>
        private GetCollectionsResp ProcessCreatingEDiscoveryDatasource(ClientDatasource request)
        {
            GetCollectionsResp response = new GetCollectionsResp() { error = new Error(), collections = new List<SECollectionInfo>() { new SECollectionInfo() { datasources = new List<SEDataSource>() } } };
            try
            {
                if (request != null && request.datasourceId > 0 && request.datasources != null)
                {
                    int cloudId = 0;
                    int aeClientId = 0;
                    // The request's index server is the default; a plan found on a datasource can
                    // replace it.
                    int serverClientId = request.indexServerClientId;

                    string clientDisplayName = null;
                    if (request.clientId > 0)
                    {
                        // For a project, returns the content-analyzer cloud id and passes back the
                        // index-server cloud id and project name as out values. A project without
                        // a content-analyzer cloud gives -1 for both ids.
                        aeClientId = GetClientContentAnalyserId(request.clientId, out cloudId, out clientDisplayName);
                    }

                    List<SEADataSourceEntity> associatedClientDatasource = new List<SEADataSourceEntity>();

                    if (!DM2WebLib.dmConf.IsEdiscoveryNewCodeEnabled())
                    {
                        // Each datasource has its own try block, so one failure does not stop the
                        // others. Error fields are overwritten by each failing item, so the
                        // response shows only the last failure.
                        foreach (SEDataSource ds in request.datasources)
                        {
                            try
                            {
                                string json = null;
                                if (ds != null && ds.properties != null)
                                {
                                    // A host JSON record is built only when the datasource has no
                                    // content id yet; otherwise json stays null, and the
                                    // datasource can only take the user or client-id path.
                                    if (!ds.properties.Exists(x => x.propertyName == EDiscoveryConstants.TAG_CONTENT_ID))
                                    {
                                        json = GetJsonFromDS(ds);
                                    }

                                    // Without a project, the plan named by the "dcplanid" property
                                    // supplies the index server, its cloud and the
                                    // content-analyzer cloud. These variables are shared across
                                    // iterations, so one datasource's plan values remain for later
                                    // datasources that have no plan.
                                    if (request.clientId == 0)
                                    {
                                        int planId = 0;
                                        List<SEProperty> planIdProp = ds.properties.Where(x => x.propertyName == "dcplanid").ToList();
                                        if (planIdProp.Count() > 0)
                                        {
                                            int.TryParse(planIdProp[0].propertyValue, out planId);

                                            if (planId > 0)
                                            {
                                                PlanInfo planInfo = _eDiscArchiveClient.GetPlanDetails(planId);
                                                if (planInfo != null && planInfo.iseDiscoveryInfoSet)
                                                {
                                                    if (planInfo.eDiscoveryInfo.isanalyticsIndexServerSet)
                                                    {
                                                        serverClientId = planInfo.eDiscoveryInfo.analyticsIndexServer.clientId;
                                                        cloudId = AnalyticsEngineImpl.GetCloudIdByIndexServerClientId(serverClientId);
                                                    }

                                                    if (planInfo.eDiscoveryInfo.iscontentAnalyzerCloudSet)
                                                    {
                                                        aeClientId = planInfo.eDiscoveryInfo.contentAnalyzerCloud.cloudId;
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }

                                // Without an index server the datasource is skipped with
                                // InvalidRequest, and the loop continues.
                                if (serverClientId == 0)
                                {
                                    response.error.errLogMessage = $"Index server not found.";
                                    response.error.errorCode = ErrorCodes.InvalidRequest;
                                    _logger.DebugLvl("EDiscoverySvc::ProcessCreatingEDiscoveryDatasource", 1, "Index server not found.");

                                }
                                else
                                {
                                    // The helper's cloud and index-server ids are set before every
                                    // creation, because they may change between iterations.
                                    _ediscoveryHelper.SetCloudId(cloudId);
                                    _ediscoveryHelper.SetIndexServerClientId(serverClientId);
                                    if (!string.IsNullOrWhiteSpace(json))
                                    {
                                        // The host record is posted without a commit parameter,
                                        // unlike in AddInventoryAssets. The file-system datasource
                                        // is created only after an OK post and is named after the
                                        // inventory datasource.
                                        PostDataResp postResponse = new PostDataHandler().PostJSONData(_currentLoggedinUser.userId, request.datasourceId, json, null);
                                        if (postResponse.httpStatus == (int)HttpStatusCode.OK)
                                        {
                                            DataSourceInfo inventoryDsInfo = _ediscoveryHelper.GetDatasourceInfo(request.datasourceId);
                                            bool skipCrawl = false;
                                            // skipCrawl is passed by reference so the helper can
                                            // suppress the immediate crawl; the datasource is
                                            // still recorded for the project.
                                            EdiscoveryDatasource ediscoveryDs = _ediscoveryHelper.CreateFSDatasource(ds, request.datasourceId, aeClientId, cloudId, ref skipCrawl, inventoryDsInfo.dataSourceName);
                                            if (ediscoveryDs.datasourceId > 0)
                                            {
                                                if (!skipCrawl)
                                                {
                                                    _ediscoveryHelper.StartCrawl(new List<int>() { ediscoveryDs.datasourceId });
                                                }
                                                SEDataSource resultDS = new SEDataSource();
                                                resultDS.datasourceId = ediscoveryDs.datasourceId;
                                                response.collections[0].datasources.Add(resultDS);
                                                SEADataSourceEntity entity = new SEADataSourceEntity();
                                                entity.seaDataSourceId = ediscoveryDs.datasourceId;
                                                entity.seaDataSourceName = ds.datasourceName;
                                                entity._type_ = CvEntitiesMsg.EntityType.EntityType_DATASOURCE;
                                                associatedClientDatasource.Add(entity);
                                            }
                                        }
                                        else
                                        {
                                            //Failed while creating datasource
                                            response.error.errLogMessage = $"Unable to add fileserver details to inventory datasource.";
                                            response.error.errorCode = ErrorCodes.InvalidRequest;
                                            _logger.DebugLvl("EDiscoverySvc::ProcessCreatingEDiscoveryDatasource", 1, "Unable to add fileserver details to inventory datasource [{0}]", postResponse.responseString);
                                        }
                                    }
                                    else if (ds.properties.Exists(x => x.propertyName == EDiscoveryConstants.TAG_USER_NAME) || ds.properties.Exists(x => x.propertyName == EDiscoveryConstants.TAG_PROPERTY_CLIENTID))
                                    {
                                        // Datasources identified by a user name or client id are
                                        // named after the project. The strict wrapper throws if
                                        // the project has no info, and the per-item catch records
                                        // that.
                                        clientDisplayName = GetEDiscoveryClientProperties_wpr(request.clientId)?.eDiscoveryClientProp[0]?.eDiscoveryClient.clientName;
                                        _logger.DebugLvl("EDiscoverySvc::ProcessCreatingEDiscoveryDatasource", 4, $"using client name for the fsdatasource creation [{clientDisplayName}]");
                                        bool skipCrawl = false;
                                        EdiscoveryDatasource ediscoveryDs = _ediscoveryHelper.CreateFSDatasource(ds, request.datasourceId, aeClientId, cloudId, ref skipCrawl, clientDisplayName);
                                        if (ediscoveryDs.datasourceId > 0)
                                        {
                                            if (!skipCrawl)
                                            {
                                                _ediscoveryHelper.StartCrawl(new List<int>() { ediscoveryDs.datasourceId });
                                            }
                                            SEDataSource resultDS = new SEDataSource();
                                            resultDS.datasourceId = ediscoveryDs.datasourceId;
                                            response.collections[0].datasources.Add(resultDS);
                                            SEADataSourceEntity entity = new SEADataSourceEntity();
                                            entity.seaDataSourceId = ediscoveryDs.datasourceId;
                                            entity.seaDataSourceName = ds.datasourceName;
                                            entity._type_ = CvEntitiesMsg.EntityType.EntityType_DATASOURCE;

                                            associatedClientDatasource.Add(entity);

                                        }
                                        else
                                        {
                                            //Failed while creating datasource
                                            response.error.errLogMessage = "Failed while creating datasource :" + ds.datasourceName;
                                            response.error.errorCode = ErrorCodes.ExceptionThrown;
                                            _logger.DebugLvl("EDiscoverySvc::ProcessCreatingEDiscoveryDatasource", 1, "Failed while creating datasource [{0}]", ds.datasourceName);
                                        }
                                    }
                                    else
                                    {
                                        // A datasource with neither a host record nor a user name
                                        // or client id is refused with InvalidRequest.
                                        response.error.errLogMessage = "key [dnshostname] not found.";
                                        response.error.errorCode = ErrorCodes.InvalidRequest;
                                        _logger.DebugLvl("EDiscoverySvc::ProcessCreatingEDiscoveryDatasource", 1, "json string to insert in inventory is null.key [dnshostname] not found.");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // The per-item catch changes only the message and keeps the code
                                // of any earlier error.
                                response.error.errLogMessage = "Some datasource creation failed. Please check the log";
                                _logger.DebugLvl("EDiscoverySvc::ProcessCreatingEDiscoveryDatasource", 1, "Failed while creating ds[{0}] , continuing. Exception [{1}].", ds.datasourceName, ex.Message);
                            }
                        }
                    }
                    else //new FA
                    {
                        //Fetch information from plan information using the plan id and pass it to InventoryProvider, required for new FA flow to update cloudId, Ac clientId, IndexServerClientId
                        if (request.clientId == 0)
                        {
                            // In the new flow only the first datasource's plan property is read,
                            // and its values apply to every datasource in the request.
                            int planId = 0;
                            List<SEProperty> planIdProp = request.datasources[0].properties.Where(x => x.propertyName == EDiscoveryConstants.TAG_DC_PLAN_ID).ToList();
                            if (planIdProp.Count() > 0)
                            {
                                int.TryParse(planIdProp[0].propertyValue, out planId);

                                if (planId > 0)
                                {
                                    PlanInfo planInfo = _eDiscArchiveClient.GetPlanDetails(planId);
                                    if (planInfo != null && planInfo.iseDiscoveryInfoSet)
                                    {
                                        if (planInfo.eDiscoveryInfo.isanalyticsIndexServerSet)
                                        {
                                            serverClientId = planInfo.eDiscoveryInfo.analyticsIndexServer.clientId;
                                            cloudId = AnalyticsEngineImpl.GetCloudIdByIndexServerClientId(serverClientId);
                                        }

                                        if (planInfo.eDiscoveryInfo.iscontentAnalyzerCloudSet)
                                        {
                                            aeClientId = planInfo.eDiscoveryInfo.contentAnalyzerCloud.cloudId;
                                        }
                                    }
                                }

                            }
                        }

                        // A positive request.cloudId takes priority over the cloud derived from
                        // the project or plan.
                        var addDataSourceReq = new EDiscoveryAddDatasourceReq()
                        {
                            cloudId = request.cloudId > 0 ? request.cloudId : cloudId,
                            inventoryDsId = request.datasourceId,
                            indexServerClientId = serverClientId,
                            projectId = request.clientId,
                            projectName = clientDisplayName,
                            caCloudId = aeClientId,
                            datasourceDetail = new EDiscoveryGenericDatasource()
                            {
                                datasources = request.datasources,
                            }
                        };
                        // FollowScheduleCrawl is set on the shared datasource manager before the
                        // call and stays set afterwards.
                        _datasourceMgr.FollowScheduleCrawl = request.followScheduleCrawl;
                        var fsAddDatasourceResp = _datasourceMgr.AddEDiscoveryResources(addDataSourceReq);
                        // The manager's collections replace the pre-built ones in the response.
                        response.collections = fsAddDatasourceResp.statusResp?.collections;
                        if (fsAddDatasourceResp.statusResp?.collections?.Count > 0)
                        {
                            fsAddDatasourceResp.statusResp.collections.ForEach(t =>
                            {
                                t.datasources.ForEach(ds =>
                                {
                                    CvEntitiesMsg.SEADataSourceEntity resultDS = new CvEntitiesMsg.SEADataSourceEntity() { seaDataSourceId = ds.datasourceId, seaDataSourceName = ds.datasourceName, _type_ = CvEntitiesMsg.EntityType.EntityType_DATASOURCE };
                                    // Each created datasource receives the project's permissions
                                    // before it is recorded for the project.
                                    _ediscoveryHelper.ApplyClientPermissionToDatasource(request.clientId, ds.datasourceId, true, false);
                                    associatedClientDatasource.Add(resultDS);
                                });
                            });
                        }
                        else
                        {
                            // With no collections, the manager's error is returned as it is.
                            response.error = fsAddDatasourceResp.statusResp.error;
                        }
                    }

                    if (associatedClientDatasource.Count > 0)
                    {
                        //Create federated / always on datasource name
                        string globalServerDSName = string.Format(EdiscoveryConstants.NAME_GLOBAL_DS_PATTERN);
                        // The global federated datasource receives every new datasource. A failure
                        // here is only logged and does not stop the project-specific step.
                        _logger.DebugLvl("EDiscoverySvc::ProcessCreatingEDiscoveryDatasource", 4, "Creating global federated datasource name[{0}]", globalServerDSName);
                        int globalFederatedDS = _ediscoveryHelper.CreateFederatedDatasource(globalServerDSName, associatedClientDatasource);
                        if (globalFederatedDS > 0)
                        {
                            _logger.DebugLvl("EDiscoverySvc::ProcessCreatingEDiscoveryDatasource", 4, "Created global federated datasource name [{0}] , id [{1}]", globalServerDSName, globalFederatedDS);
                        }
                        // The project-specific federated datasource is named from
                        // clientDisplayName through NAME_SPECIFIC_DS_PATTERN. Only when it is
                        // created are the datasources saved to the project with OP_ADD.
                        string serverDSName = string.Format(EdiscoveryConstants.NAME_SPECIFIC_DS_PATTERN, clientDisplayName);
                        _logger.DebugLvl("EDiscoverySvc::ProcessCreatingEDiscoveryDatasource", 4, "Creating federated datasources name[{0}]", serverDSName);
                        if (_ediscoveryHelper.CreateFederatedDatasource(serverDSName, associatedClientDatasource) > 0)
                        {
                            _logger.DebugLvl("EDiscoverySvc::ProcessCreatingEDiscoveryDatasource", 4, "Adding datasources count[{0}] to client[{1}]", associatedClientDatasource.Count, request.clientId);
                            AppMsg.SetEDiscoveryClientPropertiesRequest saveClientReq = new AppMsg.SetEDiscoveryClientPropertiesRequest()
                            {
                                eDiscoveryClientProp = new AppMsg.EDiscoveryClientProperties()
                                {
                                    eDiscoveryClient = new ClientEntity() { clientId = request.clientId },
                                    eDiscoveryClientInfo = new AppMsg.EDiscoveryInfo()
                                    {
                                        dataSources = associatedClientDatasource,
                                        dataSourcesOperationType = AppMsg.ListOperationType.OP_ADD
                                    }
                                }
                            };

                            // Saved as the helper's user id. A positive return becomes the
                            // response error code, and the datasources created above remain in
                            // place.
                            int result = SaveDatasourcesToClient(_ediscoveryHelper.UserId, saveClientReq);
                            if (result > 0)
                            {
                                response.error.errorCode = result;
                                response.error.errLogMessage = $"Error while SetEDiscoveryClientProperties in datasource save";
                                _logger.DebugLvl("EDiscoverySvc::ProcessCreatingEDiscoveryDatasource", 1, "Error while SetEDiscoveryClientProperties for fileserver datasourceList[{0}].", result);
                            }
                            else
                            {
                                _logger.DebugLvl("EDiscoverySvc::ProcessCreatingEDiscoveryDatasource", 4, "Successfully called SetEDiscoveryClientProperties to save the fileserver association.");
                            }
                        }
                    }
                }
                else
                {
                    response.error.errorCode = ErrorCodes.InvalidRequest;
                    response.error.errLogMessage = "Invalid request passed.";
                    _logger.DebugLvl("EDiscoverySvc::ProcessCreatingEDiscoveryDatasource", 1, response.error.errLogMessage);
                }
            }
            catch (System.Exception ex)
            {
                _logger.logException("EDiscoverySvc::ProcessCreatingEDiscoveryDatasource", ex);
                response.error.errorCode = ErrorCodes.ExceptionThrown;
                response.error.errLogMessage = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Detaches a datasource from a project and deletes it, unless a job is running on it. The
        /// order is: job check, OP_REMOVE on the project's datasource list, removal from the global
        /// federated datasource, then the datasource delete. If the project update returns a
        /// positive code, the datasource is neither removed from the federated datasource nor
        /// deleted.
        /// </summary>
        public AppMsg.GenericResp DeleteEDiscoveryDatasource(int ClientId, int DatasourceId)
        {
            AppMsg.GenericResp result = new AppMsg.GenericResp();
            try
            {
                DatasourceAnalyticsJobStatus status =new DatasourceAnalyticsJobStatus();
                // Locale 0 is passed here instead of the service's locale.
                SEJobResp jobStatus = status.GetAnalyticsJobStatus(_currentLoggedinUser.userId, DatasourceId,0);
                if(jobStatus!=null && jobStatus.status!=null)
                {
                    // Any of these seven job states blocks deletion. All other states, and a
                    // missing job status, let the delete proceed.
                    if (jobStatus.status.state == SEJobState.SE_JOB_STATE_STARTED
                        || jobStatus.status.state == SEJobState.SE_JOB_STATE_ACTIVE
                       || jobStatus.status.state == SEJobState.SE_JOB_STATE_STOPPING
                       || jobStatus.status.state == SEJobState.SE_JOB_STATE_INFERRING
                       || jobStatus.status.state == SEJobState.SE_JOB_STATE_PREPP

                        || jobStatus.status.state == SEJobState.SE_JOB_STATE_VERIFY_INDEX

                        || jobStatus.status.state == SEJobState.SE_JOB_STATE_WAITING)
                    {
                        throw new Exception("Jobs are running for the datasource. Unable to delete.");
                    }
                }
                eDiscovery _eDiscoveryObj = new eDiscovery();
                AppMsg.SetEDiscoveryClientPropertiesRequest requestProp = new AppMsg.SetEDiscoveryClientPropertiesRequest();
                _logger.DebugLvl("EDiscoverySvc::DeleteEDiscoveryDatasource", 4, "Deleting datasourece[{0}] associated to client[{1}]", DatasourceId, ClientId);

                requestProp.eDiscoveryClientProp = new AppMsg.EDiscoveryClientProperties();
                requestProp.eDiscoveryClientProp.eDiscoveryClient = new ClientEntity();
                requestProp.eDiscoveryClientProp.eDiscoveryClient.clientId = ClientId;

                requestProp.eDiscoveryClientProp.eDiscoveryClientInfo = new AppMsg.EDiscoveryInfo();
                requestProp.eDiscoveryClientProp.eDiscoveryClientInfo.dataSources = new List<SEADataSourceEntity>();
                SEADataSourceEntity datasource = new SEADataSourceEntity();
                datasource.seaDataSourceId = DatasourceId;
                datasource._type_ = CvEntitiesMsg.EntityType.EntityType_DATASOURCE;
                requestProp.eDiscoveryClientProp.eDiscoveryClientInfo.dataSources.Add(datasource);
                requestProp.eDiscoveryClientProp.eDiscoveryClientInfo.dataSourcesOperationType = AppMsg.ListOperationType.OP_REMOVE;
                // OP_REMOVE with a single datasource entity removes only that association from the
                // project, with the helper's user id as the caller.
                int rc = _eDiscoveryObj.SetEDiscoveryClientProperties(requestProp, _ediscoveryHelper.UserId, this._localeId);
                if (rc > 0)
                {
                    result.errorCode = rc;
                    result.errorMessage = $"Error while SetEDiscoveryClientProperties";
                    _logger.DebugLvl("EDiscoverySvc::DeleteEDiscoveryDatasource", 1, "Error while SetEDiscoveryClientProperties[{0}].", rc);
                }
                else
                {
                    _logger.DebugLvl("EDiscoverySvc::DeleteEDiscoveryDatasource", 4, "Successfully called SetEDiscoveryClientProperties to save the fileserver association.");
                    // This name must match the one ProcessCreatingEDiscoveryDatasource builds from
                    // NAME_GLOBAL_DS_PATTERN; otherwise the datasource stays in the global
                    // federated datasource.
                    string globalServerDSName = EDiscoveryUtilities.RemoveSpecialCharacter("EDiscoveryGlobal_federated");
                    _ediscoveryHelper.RemoveDatasourcesFromFederated(globalServerDSName, DatasourceId);

                    _ediscoveryHelper.DeleteDatasource(DatasourceId);
                }
            }
            catch (System.Exception ex)
            {
                _logger.logException("EDiscoverySvc::DeleteEDiscoveryDatasource", ex);
                result.errorCode = ErrorCodes.ExceptionThrown;
                result.errorMessage = ex.Message;
            }
            return result;
        }

        public int GetBakupSetIdWithNoJobs(int datasourceId)
        {
            // No error handling; exceptions from the helper reach the caller.
            return _ediscoveryHelper.GetBakupSetIdWithNoJobs(datasourceId);
        }

        /// <summary>
        /// Reads the project through the strict wrapper and returns its content-analyzer cloud id,
        /// with the index-server cloud id and project name as out values. Without a
        /// content-analyzer cloud, the return value and projectISCloudId stay -1; with one but no
        /// index server, projectISCloudId is 0. Any failure is rethrown as a new Exception carrying
        /// the original message.
        /// </summary>
        private int GetClientContentAnalyserId(int id, out int projectISCloudId, out string projectName)
        {
            int result = -1;
            projectISCloudId = -1;
            projectName = string.Empty;
            try
            {
                AppMsg.GetEDiscoveryClientPropertiesResponse pResp = GetEDiscoveryClientProperties_wpr(id);
                projectName = pResp?.eDiscoveryClientProp?[0]?.eDiscoveryClient.clientName;
                if (pResp.eDiscoveryClientProp[0].eDiscoveryClientInfo.contentAnalyzerCloud != null)
                {
                    result = pResp.eDiscoveryClientProp[0].eDiscoveryClientInfo.contentAnalyzerCloud.cloudId;
                    // The is-pattern yields 0 when indexServer is null, so no cloud lookup is
                    // made.
                    projectISCloudId = pResp.eDiscoveryClientProp[0].eDiscoveryClientInfo.indexServer?.clientId is int i ? AnalyticsEngineImpl.GetCloudIdByIndexServerClientId(i) : 0;
                    _logger.DebugLvl("EDiscoverySvc::GetClientContentAnalyserId", 4, "Using cacloudid [{0}], aecloudId [{1}] for clientid[{2}]", result, projectISCloudId, id);
                }
                else
                {
                    _logger.DebugLvl("EDiscoverySvc::GetClientContentAnalyserId", 2, $"No CA cloud found for this project: [{id}]");
                }
            }
            catch (System.Exception ex)
            {
                _logger.logException("EDiscoverySvc::GetClientContentAnalyserId", ex);
                throw new System.Exception("Exception while getting GetClientContentAnalyserId.Exception: " + ex.Message);
            }
            return result;
        }

        public SEJobResp EDiscoveryStatus(int DatasourceId)
        {
            SEJobResp result = new SEJobResp();
            try
            {
                // On failure the empty SEJobResp is returned, with no error set.
                result = _ediscoveryHelper.GetJobResponse(DatasourceId);
            }
            catch (System.Exception ex)
            {
                _logger.logException("EDiscoverySvc::EDiscoveryStatus", ex);
            }
            return result;
        }

        public DataSourceHistoryResp EDiscoveryCrawlHistory(int DatasourceId)
        {
            DataSourceHistoryResp result = null;
            try
            {
                // Returns null for a non-positive id or a failure.
                if(DatasourceId >0)
                {
                    result = new DatasourceHandler().GetDataSourceHistory(_currentLoggedinUser.userId, DatasourceId);
                }
            }
            catch (Exception ex)
            {
                _logger.logException("EDiscoverySvc::EDiscoveryCrawlHistory", ex);
            }
            return result;
        }

        /// <summary>
        /// Returns true when the datasource's import-settings property names a positive fsClientId
        /// and an import between datasources has been requested; callers then leave that datasource
        /// out of the crawl. A missing property, bad JSON or any failure returns false, so the
        /// datasource is crawled instead.
        /// </summary>
        private bool ImportFSDatasource(int datasourceId, bool stopJob = false)
        {
            bool isRequest = false;
            try
            {
                string importSettingsPrpos = new DatasourceHandler().GetDataSourceProperty(datasourceId, EdiscoveryConstants.TAG_IMPORT_SETTINGS);
                if (!string.IsNullOrWhiteSpace(importSettingsPrpos))
                {
                    ComplianceAppImportSettings settings = Newtonsoft.Json.JsonConvert.DeserializeObject<ComplianceAppImportSettings>(importSettingsPrpos);
                    if (settings != null && settings.fsClientId > 0)
                    {
                        _ediscoveryHelper.ImportDataBetweenDatasource(datasourceId, settings.fsClientId, settings.properties, stopJob);
                        isRequest = true;
                    }
                }
            }
            catch (System.Exception ex)
            {
                _logger.logException("EDiscoverySvc::ImportFSDatasource", ex);
            }
            return isRequest;
        }

        /// <summary>
        /// Starts or stops jobs. For INVENTORY, a positive DatasourceId handles one datasource of
        /// inventory Id, and 0 handles every datasource in the inventory's metadata. For GDPR, a
        /// positive DatasourceId handles one datasource, and 0 handles all datasources of project
        /// Id, each upgraded first. Datasources with import settings are imported instead of
        /// crawled. Other Type values do nothing and return an empty result.
        /// </summary>
        public AppMsg.GenericResp EDiscoveryCrawl(int Id, int Type, int DatasourceId, StartCrawlOption Operation)
        {
            AppMsg.GenericResp result = new AppMsg.GenericResp();
            try
            {
                // STOP is passed to the import and crawl calls as stopJob, so the same paths both
                // start and stop jobs.
                bool stopJob = Operation == StartCrawlOption.STOP;
                //Type 0 = inventory 
                if (Type == (int)EDiscoveryAppType.INVENTORY)
                {
                    if (DatasourceId > 0)
                    {
                        if (_ediscoveryHelper.GetDatasourceInfo(DatasourceId) != null)
                        {
                            List<int> datasourceIds = null;
                            // When the import takes over, a null list goes to
                            // StartInventoryCrawlV2 instead of a list with the datasource id.
                            if (!ImportFSDatasource(DatasourceId, stopJob))
                            {
                                datasourceIds = new List<int>();
                                datasourceIds.Add(DatasourceId);
                            }
                            _ediscoveryHelper.StartInventoryCrawlV2(Id, datasourceIds, stopJob);
                        }
                    }
                    else
                    {
                        // Unknown inventory ids, or inventories without associated datasources in
                        // their metadata, start nothing and return no error.
                        _logger.DebugLvl("EDiscoverySvc::EDiscoveryCrawl", 4, "Starting  crawl [{0}] for Inventory", Id);
                        if (_ediscoveryHelper.GetDatasourceInfo(Id) != null)
                        {
                            ediscoveryMetadata prop = _ediscoveryHelper.GetDataSourceEdiscoveryProperty(Id);
                            if (prop != null && prop.associatedDatasource != null)
                            {
                                List<int> datasourceIds = new List<int>();
                                foreach (EdiscoveryDatasource dsId in prop.associatedDatasource)
                                {
                                    if (!ImportFSDatasource(dsId.datasourceId, stopJob))
                                    {
                                        datasourceIds.Add(dsId.datasourceId);
                                    }
                                }
                                // The list may be empty when every datasource was imported.
                                _ediscoveryHelper.StartCrawlV2(Id, datasourceIds, stopJob);
                            }
                        }
                    }
                }
                //Type 1 = Client
                else if (Type == (int)EDiscoveryAppType.GDPR)
                {
                    _logger.DebugLvl("EDiscoverySvc::EDiscoveryCrawl", 4, "Starting  crawl [{0}] for CaseManager or GDPR", Id);
                    // The upgrade object must exist and succeed for each datasource before any job
                    // runs; otherwise a plain Exception ends as ExceptionThrown.
                    AbstractEDiscoveryUpgrade upgrade = AbstractEDiscoveryUpgrade.GetUpgradeEntityType(UpgradeEntityType.FS_DATASOURCE, _ediscoveryHelper , _currentLoggedinUser.userId);
                    //Passed datasource id
                    if (DatasourceId > 0)
                    {
                        if (upgrade == null || !upgrade.Upgrade(DatasourceId))
                        {
                            throw new Exception($"Failed to perform Data source upgrade for [{DatasourceId}]");
                        }
                        if (DM2WebLib.dmConf.IsEdiscoveryNewCodeEnabled())
                        {
                            // With the new code enabled, the datasource manager's own result is
                            // returned for the operation, and import settings are not consulted.
                            result = _datasourceMgr.DoJobOperation(DatasourceId, Operation);
                        }
                        else
                        {
                            if (_ediscoveryHelper.GetDatasourceInfo(DatasourceId) != null)
                            {
                                if (!ImportFSDatasource(DatasourceId, stopJob))
                                {
                                    _ediscoveryHelper.StartCrawl(new List<int>() { DatasourceId }, Operation);
                                }
                            }
                        }
                    }
                    //Passed clientid
                    else
                    {
                        // The strict wrapper throws for an unknown project, so the else branch
                        // below is reached only when the project exists without a datasource list.
                        AppMsg.GetEDiscoveryClientPropertiesResponse objGetEDiscoveryClientPropertiesResponse = GetEDiscoveryClientProperties_wpr(Id, true);
                        if (objGetEDiscoveryClientPropertiesResponse.eDiscoveryClientProp[0].eDiscoveryClientInfo.dataSources != null)
                        {
                            List<CvEntitiesMsg.SEADataSourceEntity> datasources = objGetEDiscoveryClientPropertiesResponse.eDiscoveryClientProp[0].eDiscoveryClientInfo.dataSources;
                            if (datasources != null)
                            {
                                List<int> datasourceIds = new List<int>();
                                foreach (CvEntitiesMsg.SEADataSourceEntity dsId in datasources)
                                {
                                    // An upgrade failure stops the loop; imports already requested
                                    // for earlier datasources remain, and no crawl starts.
                                    if (upgrade == null || !upgrade.Upgrade(dsId.seaDataSourceId))
                                    {
                                        throw new Exception($"Failed to perform Data source upgrade for [{dsId.seaDataSourceId}]");
                                    }
                                    if (!ImportFSDatasource(dsId.seaDataSourceId, stopJob))
                                    {
                                        datasourceIds.Add(dsId.seaDataSourceId);
                                    }
                                }
                                
                                _ediscoveryHelper.StartCrawl(datasourceIds, stopJob);
                            }
                        }
                        else
                        {
                            result.errorCode = ErrorCodes.InvalidRequest;
                            result.errorMessage = "No client found for the id:" + Id.ToString();
                            _logger.DebugLvl("EDiscoverySvc::EDiscoveryCrawl", 1, result.errorMessage);
                        }
                    }
                }

            }
            catch (System.Exception ex)
            {
                _logger.logException("EDiscoverySvc::EDiscoveryCrawl", ex);
                result.errorCode = ErrorCodes.ExceptionThrown;
                result.errorMessage = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Strict form of GetEDiscoveryClientProperties: returns the response only when its first
        /// entry has client info, and throws otherwise. The inner call may already have set an HTTP
        /// status before this throw, for example 400 for a non-positive id.
        /// </summary>
        public AppMsg.GetEDiscoveryClientPropertiesResponse GetEDiscoveryClientProperties_wpr(int clientId, bool fullInfo = true)
        {
            AppMsg.GetEDiscoveryClientPropertiesResponse result = GetEDiscoveryClientProperties(clientId, fullInfo);
            if (result != null && result.eDiscoveryClientProp != null && result.eDiscoveryClientProp.Count > 0 && result.eDiscoveryClientProp[0] != null && result.eDiscoveryClientProp[0].eDiscoveryClientInfo != null)
            {
                return result;
            }
            else
            {
                throw new System.Exception("GetEDiscoveryClientPropertiesResponse or eDiscoveryClientProp.eDiscoveryClientInfo is null for the client:" + clientId.ToString());

            }
        }
        
        /// <summary>
        /// Removes the first occurrence of clientId from the inventory's usedByClients list and
        /// writes the metadata back only when something was removed. Failures are only logged.
        /// </summary>
        private void RemoveUsedClientIdFromInventory(int inventoryId, int clientId)
        {
            try
            {
                ediscoveryMetadata prop = _ediscoveryHelper.GetDataSourceEdiscoveryProperty(inventoryId);
                if (prop != null && prop.usedByClients != null && prop.usedByClients.Remove(clientId))
                {
                    _logger.DebugLvl("EDiscoverySvc::RemoveUsedClientIdFromInventory", 10, "Removed  client [{0}] from inventory[{1}] usedByClients federated datasource [{0}]", clientId, inventoryId);
                    _ediscoveryHelper.UpdateInventoryMetadata(inventoryId, prop);
                }
            }
            catch (System.Exception ex)
            {
                _logger.logException("EDiscoverySvc::RemoveUsedClientIdFromInventory", ex);
            }
        }
        /// <summary>
        /// True when any owner in the project's first entry has the given userId; missing data or
        /// an exception gives false.
        /// </summary>
        private bool IsUserOwnerOfClient(AppMsg.GetEDiscoveryClientPropertiesResponse clientProperty, int userId)
        {
            bool isOwner = false;
            try
            {
                if (clientProperty?.eDiscoveryClientProp[0]?.eDiscoveryClientInfo?.clientOwners?.owners != null)
                {
                    List<GenericEntity> clientOwners = clientProperty.eDiscoveryClientProp[0].eDiscoveryClientInfo.clientOwners.owners;
                    if (clientOwners != null && clientOwners.Find(x => x.userId == userId) != null)
                    {
                        isOwner = true;
                    }
                }
            }
            catch (System.Exception ex)
            {
                _logger.logException("EDiscoverySvc::IsUserOwnerOfClient", ex);
            }
            return isOwner;

        }



        /// <summary>
        /// Deletes a project the current user owns. It refuses projects referenced by a task
        /// profile, and projects the user does not own (code 1006). Deletion then runs in order:
        /// federated datasource, each project datasource, backup set and app user through the
        /// DeleteBackupSet and DeleteUser events, project schedule, the project itself through
        /// DcubeEventHandler, and finally the project's id in its inventory's usedByClients.
        /// Handler responses are only logged, so the method reports NoError once the sequence ends
        /// without an exception.
        /// </summary>
        public DeleteClientResponse EDiscoveryDeleteClient(int clientId)
        {
            DeleteClientResponse resp = new DeleteClientResponse() { response = new List<AppMsg.GenericEntityResponse>() };
            try
            {
                // Looks up task profiles whose clientId attribute equals this project id. The
                // first one found stops the delete, and its summary appears in the error text.
                GetCommcellProfileReq req = new GetCommcellProfileReq() { prop = new ProfileTaskProp() { attrName = "clientId", attrVal = clientId.ToString() } };
                CommcellProfileResp taskList = new dmClient().PerformGetCommCellProfileData(req);
                if(taskList!= null && taskList.tasks != null && taskList.tasks.Count>0 && taskList.tasks[0].taskInfo != null)
                {
                    throw new System.Exception("Project is used by Task[" + taskList.tasks[0].taskInfo.summary +"]");
                }
                AppMsg.GetEDiscoveryClientPropertiesResponse clientDetails = GetEDiscoveryClientProperties_wpr(clientId);
                if (IsUserOwnerOfClient(clientDetails, _currentLoggedinUser.userId))
                {
                    //Delete ArchiveAssociatedDS metadata / ds
                    CvEntitiesMsg.SEADataSourceEntity archiveAssociatedDS = clientDetails.eDiscoveryClientProp[0].eDiscoveryClientInfo.federatedDataSource;
                    if (archiveAssociatedDS != null)
                    {
                        // The federated datasource is deleted before the individual project
                        // datasources.
                        _logger.DebugLvl("EDiscoverySvc::EDiscoveryDeleteClient", 10, "Deleting federated datasource [{0}]", archiveAssociatedDS.seaDataSourceId);
                        _ediscoveryHelper.DeleteDatasource(archiveAssociatedDS.seaDataSourceId);
                    }

                    //Delete subclients associated datasources
                    if (clientDetails.eDiscoveryClientProp[0].eDiscoveryClientInfo.dataSources != null)
                    {
                        foreach (CvEntitiesMsg.SEADataSourceEntity dsItem in clientDetails.eDiscoveryClientProp[0].eDiscoveryClientInfo.dataSources)
                        {
                            _logger.DebugLvl("EDiscoverySvc::EDiscoveryDeleteClient", 10, "Deleting datasource [{0}]", dsItem.seaDataSourceId);
                            _ediscoveryHelper.DeleteDatasource(dsItem.seaDataSourceId);
                        }
                    }

                    //Delete backupsets
                    //Delete user
                    if (clientDetails.eDiscoveryClientProp[0].eDiscoveryClientInfo.userCapabilities != null)
                    {
                        string clientName = clientDetails.eDiscoveryClientProp[0].eDiscoveryClient.clientName;
                        foreach (AppMsg.UserCapability userItem in clientDetails.eDiscoveryClientProp[0].eDiscoveryClientInfo.userCapabilities)
                        {
                            // Only the first user whose name starts with CVD_APPUSER_NAME_PREFIX
                            // is handled; the break skips any later match. Without attached
                            // handlers the events do nothing, and the loop still breaks.
                            if (userItem != null && userItem.user != null && userItem.user.userName != null && userItem.user.userName.StartsWith(EdiscoveryConstants.CVD_APPUSER_NAME_PREFIX))
                            {
                                // The backup set is identified by the project name, the literal
                                // "File System" and the app user's name.
                                EdiscoveryBackupSetDeleteEventArgs backupSetDelArgs = new EdiscoveryBackupSetDeleteEventArgs(clientName, "File System", userItem.user.userName, _currentLoggedinUser.userId, _localeId);
                                DeleteBackupSet?.Invoke(this, backupSetDelArgs);

                                UserEntity taskOwner = new UserEntity() { userId = _currentLoggedinUser.userId, _type_ = EntityType.EntityType_USER };
                                _logger.DebugLvl("EDiscoverySvc::EDiscoveryDeleteClient", 10, "Starting delete user");
                                UserDeleteEventArgs userDelArgs = new UserDeleteEventArgs(userItem.user, taskOwner, null, _currentLoggedinUser.userId, _localeId);
                                DeleteUser?.Invoke(this, userDelArgs);
                                // DeleteResponse is read from the same argument object after the
                                // handler ran; it is logged but not checked.
                                string resDelUser = userDelArgs.DeleteResponse;
                                _logger.DebugLvl("EDiscoverySvc::EDiscoveryDeleteClient", 10, $"Delete user response [{resDelUser}] ");
                                break;
                            }
                        }
                    }

                    // The project schedule is removed, by entity type CLIENT and project id,
                    // before the project itself.
                    DeleteSchedule(CvEntitiesMsg.EntityType.EntityType_CLIENT, clientId);

                    _logger.DebugLvl("EDiscoverySvc::EDiscoveryDeleteClient", 2, $"Delete this client [{clientId}]");
                    ClientDeleteEventArgs args = new ClientDeleteEventArgs(EventType.DeleteClient, clientId, _currentLoggedinUser.userId, _localeId, true);
                    // Project deletion is requested through a static event; its DeleteResponse is
                    // only logged, and NoError is reported in any case.
                    StaticEventUtilities.DcubeEventHandler?.Invoke(this, args);

                    _logger.DebugLvl("EDiscoverySvc::EDiscoveryDeleteClient", 2, $"Deleted client [{clientId}], response: [{args.DeleteResponse}] ");

                    if (clientDetails.eDiscoveryClientProp[0].eDiscoveryClientInfo.inventoryDataSource != null)
                    {
                        // The inventory's usedByClients list must drop this id; otherwise
                        // DeleteInventory keeps treating the inventory as in use.
                        RemoveUsedClientIdFromInventory(clientDetails.eDiscoveryClientProp[0].eDiscoveryClientInfo.inventoryDataSource.seaDataSourceId, Convert.ToInt32(clientId));
                    }
                    resp.response.Add(new AppMsg.GenericEntityResponse() { errorCode = ErrorCodes.NoError, });
                }
                else
                {
                    resp.response.Add(new AppMsg.GenericEntityResponse() { errorCode = 1006, errorString = $"Logged-in user doesnt have permission to delete client." });
                }
            }
            catch (Exception ex)
            {
                resp.response.Add(new AppMsg.GenericEntityResponse() { errorCode = ErrorCodes.ExceptionThrown, errorString = ex.Message });
                _logger.logException("EDiscoverySvc::EDiscoveryDeleteClient", ex);
            }
            return resp;
        }

        public EDiscoveryBrowseResp BrowseAsset(EDiscoveryBrowseReq req)
        {
            string functionTag = "EDiscoverySvc:BrowseAsset";
            EDiscoveryBrowseResp response = new EDiscoveryBrowseResp();
            try
            {
                // Validates the request and, when a client id is given, checks that the client
                // still has a name before handing the browse to the datasource manager. Failures
                // are returned in response.error as ExceptionThrown.
                if (req == null)
                {
                    throw new Exception("Empty request received");
                }
                if (req.browseItem == null)
                {
                    throw new Exception("BowseItem is empty in the request received");
                }
                if (req.browseItem.clientID > 0)
                {
                    var clientName = new DM2WebDB.dmClient().GetClientName(req.browseItem.clientID);
                    if (string.IsNullOrEmpty(clientName))
                    {
                        throw new Exception($"Client is deleted. Please select a valid client to add as a data source");
                    }

                }

                response = _datasourceMgr.Browse(req);

            }
            catch (Exception ex)
            {
                _logger.logException(functionTag, ex);
                response.error = new DM2ContentIndexingMsg.Error
                {
                    errorCode = ErrorCodes.ExceptionThrown,
                    errLogMessage = ex.Message,
                };
            }
            return response;
        }

        public JobManagerDataContract.EDiscoveryArchClientInfoResponse GetArchivedClients()
        {
            JobManagerDataContract.EDiscoveryArchClientInfoResponse result = new JobManagerDataContract.EDiscoveryArchClientInfoResponse();
            try
            {
                result = _eDiscArchiveClient.GetArchivingClients();
            }
            catch (Exception ex)
            {
                _logger.logException("EDiscoverySvc:GetArchivedClients", ex);
                // On failure the error is XML-encoded into errorResp.genericRespObject with code
                // 1013 rather than set as separate fields.
                if (result.errorResp == null)
                {
                    result.errorResp = new JobManagerDataContract.GenericResp();
                }
                AppMsg.GenericResp resp = new AppMsg.GenericResp()
                {
                    errorCode = 1013,
                    errorMessage = $"Failed to GetArchivingClients Exception: [{ex.Message}]"
                };
                result.errorResp.genericRespObject = XmlManagedMsg.XMLEncoder.encode(resp);
            }
            return result;
        }

        public EDiscoveryNodeInfoList GetEdiscoveryClients(string datasourceType="", int clientGroup = 0, int offset = 0, int limit = 0, string clientNameFilter = "", int clientGroupFilter = 0, int sortBy = 0, int sortDir = 0)
        {
            EDiscoveryNodeInfoList retResult = new EDiscoveryNodeInfoList();
            try
            {
                // Lists projects: 0 and false select the list mode, and the filter and sort
                // arguments are passed straight through.
                retResult = _eDiscArchiveClient.ProcessNodes(0, false, 0, datasourceType, clientGroup, offset, limit, clientNameFilter, clientGroupFilter, "", "", "", sortBy, sortDir);
            }
            catch (System.Exception ex)
            {
                _logger.logException("EDiscoverySvc:GetEdiscoveryClients", ex);
                if (retResult.error == null)
                {
                    retResult.error = new Error();
                }
                retResult.error.errorCode = 1013;
                retResult.error.errLogMessage = $"Failed to GetArchivingClients Exception: [{ex.Message}]";
            }
            return retResult;
        }

        public EDiscoveryNodeInfoList GetEdiscoveryClientDetails(int clientId, int includeDocCount)
        {
            // Two-argument calls bind to this overload, since C# prefers a candidate that needs no
            // default values; it passes the same defaults as the longer form.
            return GetEdiscoveryClientDetails(clientId, includeDocCount, 0, 0, "", "", "", "", 0, 0);
        }
        public EDiscoveryNodeInfoList GetEdiscoveryClientDetails(int clientId, int includeDocCount, int offset = 0, int limit = 0, string datasourceType = "", string dsDisplayNameFilter = "", string planNameFilter = "", string crawlType = "", int sortBy =0, int sortDir=0)
        {
            EDiscoveryNodeInfoList retResult = new EDiscoveryNodeInfoList();
            try
            {
                // Only 0 is rejected; negative ids are passed on to ProcessNodes.
                if (clientId == 0)
                {
                    if (retResult.error == null)
                    {
                        retResult.error = new Error();
                    }
                    retResult.error.errorCode = ErrorCodes.InvalidRequest;
                    retResult.error.errLogMessage = $"Invalid client Id passed [{clientId}].";
                }
                else
                {
                    retResult = _eDiscArchiveClient.ProcessNodes(clientId, true, includeDocCount, datasourceType, 0, offset, limit, "", 0, dsDisplayNameFilter, planNameFilter, crawlType, sortBy, sortDir);
                }
            }
            catch (System.Exception ex)
            {
                GlobalInitializer.getLogger().logException("EDiscoverySvc:GetEdiscoveryClientDetails", ex);
                if (retResult.error == null)
                {
                    retResult.error = new Error();
                }
                retResult.error.errorCode = 1013;
                retResult.error.errLogMessage = $"Failed to GetArchivingClients Exception: [{ex.Message}]";
            }
            return retResult;
        }

        public EDiscoveryNodeInfoList GetEdiscoveryClientGroupDetails(int clientGroupId, int includeDocCount)
        {
            EDiscoveryNodeInfoList retResult = new EDiscoveryNodeInfoList();
            try
            {
                if (clientGroupId == 0)
                {
                    if (retResult.error == null)
                    {
                        retResult.error = new Error();
                    }
                    retResult.error.errorCode = ErrorCodes.InvalidRequest;
                    retResult.error.errLogMessage = $"Invalid client group Id passed [{clientGroupId}].";
                }
                else
                {
                    // Passes 1 in the position that GetEdiscoveryClients fills with clientGroup,
                    // so the id is handled as a client group.
                    retResult = _eDiscArchiveClient.ProcessNodes(clientGroupId, true, includeDocCount, String.Empty, 1);
                }
            }
            catch (System.Exception ex)
            {
                GlobalInitializer.getLogger().logException("EDiscoverySvc:GetEdiscoveryClientGroupDetails", ex);
                if (retResult.error == null)
                {
                    retResult.error = new Error();
                }
                retResult.error.errorCode = 1013;
                retResult.error.errLogMessage = $"Failed to GetArchivingClients Exception: [{ex.Message}]";
            }
            return retResult;
        }

        public ActivateSummaryResponse getCaseManagerSummary(string summaryType, AppMsg.GetEDiscoveryClientPropertiesResponse caseManagerList)
        {
            string functionTag = "EDiscoverySvc:getCaseManagerSummary";
            _logger.DebugLvl(functionTag, (int)CVInfoRetrievalMgr.DebugLevel.Debug_2, "Call to get Case Manager Summary");
            // summaryType is not read; the given project list is summarized into a single-item
            // list.
            GenericActivateSummary summary = _ediscoveryHelper.getCaseManagerSummary(caseManagerList, _currentLoggedinUser.userId);
            List<GenericActivateSummary> summaryList = new List<GenericActivateSummary>();
            summaryList.Add(summary);
            return new ActivateSummaryResponse() { genericActivateSummary = summaryList };
        }

        public ActivateSummaryResponse getEDiscoverySummary(string summaryType)
        {
            string functionTag = "EDiscoverySvc:getEDiscoverySummary";
            GenericActivateSummary summary = null;
            List<GenericActivateSummary> summaryList = null;
            // Parses summaryType as an ActivateSummaryType name; this Enum.TryParse overload is
            // case-sensitive and also accepts numeric strings. An unparseable value leaves
            // summaryList null in the response, a parsed value without a case gives an empty list,
            // and ALL gives three summaries.
            if (Enum.TryParse(summaryType, out ActivateSummaryType type))
            {
                summary = new GenericActivateSummary();
                summaryList = new List<GenericActivateSummary>();
                switch (type)
                {
                    case ActivateSummaryType.REQUEST_MANAGER:
                        _logger.DebugLvl(functionTag, (int)CVInfoRetrievalMgr.DebugLevel.Debug_2, "Call to get Request Manager Summary");
                        summary = _ediscoveryHelper.getRequestManagerSummary();
                        summaryList.Add(summary);
                        break;
                    case ActivateSummaryType.FSO:
                        _logger.DebugLvl(functionTag, (int)CVInfoRetrievalMgr.DebugLevel.Debug_2, "Call to get FSO Summary");
                        summary = _ediscoveryHelper.getFSOSummary();
                        summaryList.Add(summary);
                        break;
                    case ActivateSummaryType.CASE_MANAGER:
                        eDiscovery _eDiscoveryObj = new eDiscovery();
                        _logger.DebugLvl(functionTag, (int)CVInfoRetrievalMgr.DebugLevel.Debug_2, "Call to get GDPR Summary");
                        // The case-manager summary is built from a request for every property
                        // level of all GDPR-subtype projects of the user.
                        AppMsg.GetEDiscoveryClientPropertiesRequest getRequest = _eDiscoveryObj.getEDiscoveryClientRequest(AppMsg.ListPropertyLevels.LIST_PROP_ALL, _localeId, _currentLoggedinUser.userId, 0, AppMsg.EDiscoverySubType.GDPR);
                        summary = _ediscoveryHelper.getGDPRSummary(getRequest);
                        summaryList.Add(summary);
                        break;
                    case ActivateSummaryType.ALL:
                        summaryList = getActivareSummaryForALLTypes();
                        break;
                    default:
                        _logger.DebugLvl(functionTag, (int)CVInfoRetrievalMgr.DebugLevel.Debug_2, "Incorrect summary type passed !");
                        break;
                }
            }
            ActivateSummaryResponse resp = new ActivateSummaryResponse();
            resp.genericActivateSummary = summaryList;
            if (summaryList == null)
            {
                _logger.DebugLvl(functionTag, (int)CVInfoRetrievalMgr.DebugLevel.Debug_2, "Request has empty or incorrect summary type !");
            }
            return resp;
        }

        /// <summary>
        /// Collects the request-manager, FSO and GDPR summaries in that order. The list is filled
        /// only after all three calls succeed, so any exception returns an empty list.
        /// </summary>
        private List<GenericActivateSummary> getActivareSummaryForALLTypes()
        {
            string functionTag = "EDiscoverySvc:getActivareSummaryForALLTypes";
            eDiscovery _eDiscoveryObj = new eDiscovery();
            List<GenericActivateSummary> summaryList = new List<GenericActivateSummary>();
            try
            {
                _logger.DebugLvl(functionTag, (int)CVInfoRetrievalMgr.DebugLevel.Debug_2, "Call to get entire Activate Summary");
                GenericActivateSummary iaSummary = _ediscoveryHelper.getRequestManagerSummary();
                GenericActivateSummary fsoSummary = _ediscoveryHelper.getFSOSummary();
                AppMsg.GetEDiscoveryClientPropertiesRequest getRequest = _eDiscoveryObj.getEDiscoveryClientRequest(AppMsg.ListPropertyLevels.LIST_PROP_ALL, _localeId, _currentLoggedinUser.userId, 0, AppMsg.EDiscoverySubType.GDPR);
                GenericActivateSummary gdprSummary = _ediscoveryHelper.getGDPRSummary(getRequest);
                summaryList.Add(iaSummary);
                summaryList.Add(fsoSummary);
                summaryList.Add(gdprSummary);
            }
            catch (Exception ex)
            {
                _logger.logException(functionTag, ex);
            }
            return summaryList;
        }

        public CommcellProfileResp getRequestList(string statusType)
        {
            // No error handling; helper exceptions reach the caller.
            return _ediscoveryHelper.getRequestList(statusType);
        }

        /// <summary>
        /// Maps the user's datasources that have archiving subclients to basic info. An empty or
        /// null result gives error 11213; a failure gives the CustomException's code, or 1013 for
        /// any other exception.
        /// </summary>
        public DataSourceBasicInfo GetArchAssociatedDatasources()
        {
            DataSourceBasicInfo result = null;
            try
            {
                List<SEDataSource> archAssociatedDatasources = new dbEdiscovery().GetArchAssociatedDatasources(_currentLoggedinUser.userId);
                if (archAssociatedDatasources?.Count > 0)
                {
                    result = new DataSourceBasicInfo() { datasources = new List<DataSourceInfo>() };
                    archAssociatedDatasources.ForEach(
                        d =>
                        {
                            // Only the id, name and display name are copied.
                            result.datasources.Add(new DataSourceInfo() { dataSourceId = d.datasourceId, dataSourceName = d.datasourceName, displayName = d.displayName });
                        });
                }
                else
                {
                    result = new DataSourceBasicInfo()
                    {
                        error = new Error()
                        {
                            errorCode = 11213,
                            errLogMessage = "There are no datasources which have associated archiving subclients found for the current user."
                        }
                    };
                }
            }
            catch (System.Exception ex)
            {
                _logger.logException("EDiscoverySvc::GetArchAssociatedDatasources", ex);
                result = new DataSourceBasicInfo()
                {
                    error = new Error()
                    {
                        errorCode = ex is CustomException ce ? ce.ErrorCode : 1013,
                        errLogMessage = ex.Message
                    }
                };
            }
            return result;
        }

        /// <summary>
        /// Use only for archiving clients
        /// </summary>
        public AppMsg.GetSubClientPropertiesResponse GetArchivingSubclientsInfo(int datasourceId)
        {
            // On failure the response holds one error entry with code 1005.
            AppMsg.GetSubClientPropertiesResponse result = null;
            try
            {
                result = new dbEdiscovery().GetArchivingSubclientsInfo(_currentLoggedinUser.userId, datasourceId);
            }
            catch (System.Exception ex)
            {
                _logger.logException("EDiscoverySvc::GetArchAssociatedDatasources", ex);
                result = new AppMsg.GetSubClientPropertiesResponse()
                {
                    errors = new List<AppMsg.GenericEntityResponse>() {
                        new AppMsg.GenericEntityResponse()
                        {
                            errorCode = 1005,
                            errorString = ex.Message
                        } }
                };
            }

            return result;
        }
        /// <summary>
        /// Thin pass-throughs to the helper with no error handling; exceptions reach the caller,
        /// unlike in most methods here.
        /// </summary>
        public ProxyRoleResp getProxyRole(int clientId, string filerName, bool isPseudoClient)
        {
            return _ediscoveryHelper.getProxyRole(clientId, filerName, isPseudoClient);
        }

        public List<ArchivingSubclientInfo> getArchiveSubClients(int backupSetId, int clientId, string sourceSubClId)
        {
            return _ediscoveryHelper.getArchiveSubClients(backupSetId, clientId, sourceSubClId);
        }

        /// <summary>
        /// Uses the userId argument, not the logged-in user.
        /// </summary>
        public string buildSolrQueryFromSearchRequest(int userId, EDiscoveryActionReq actionRequest)
        {
            return _ediscoveryHelper.buildSolrQueryFromSearchRequest(userId, actionRequest);
        }

        public ArchivingSubclientInfo getArchiveRule(int subClientId)
        {
            return _ediscoveryHelper.getArchiveRule(subClientId);
        }

        /// <summary>
        /// Also takes the caller's userId instead of the logged-in user.
        /// </summary>
        public int getMailBoxCount(int datasourceId, int userId)
        {
            return _ediscoveryHelper.getMailBoxCount(datasourceId, userId);
        }

    }
}
