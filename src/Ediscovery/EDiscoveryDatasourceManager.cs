/*
 * Dispatches eDiscovery datasource creation, browsing and crawl-job operations to a service chosen
 * by datasource type, for one validated user and locale. Each factory builds the type-specific
 * service and forwards that service's events to this manager's events of the same kind. A caller
 * that subscribes once to the manager therefore handles the file system, SharePoint and cloud
 * storage browses, the subclient and backup set requests, the plan lookups and the generic
 * cloud-app browses for every type. AddEDiscoveryResources creates every requested datasource,
 * gathers the successes into one collection and collects the failures. Browse and DoJobOperation
 * each resolve a single service and delegate to it.
 */
using DM2ContentIndexingMsg;
using System;
using System.Collections.Generic;
using DM2WebLib;
using CvEntitiesMsg;
using com.pelvevel.biz.sea;
using com.pelvevel.biz.sea.DCubeDataContract;

namespace com.pelvevel.biz.Ediscovery
{
    internal class EDiscoveryDatasourceManager
    {
        #region FIELDS
        /// <summary>
        /// Filled on first read of the logger property and reused after that.
        /// </summary>
        private EvDebugDM2Wrapper _logger;
        /// <summary>
        /// The constructor guarantees this is non-null with a positive userId. It is passed to
        /// every service built here and scopes the datasource lookup for job operations.
        /// </summary>
        private UserEntity _currentLoggedInUser;
        private int _localeId;
        #endregion

        #region PROPERTIES
        public EvDebugDM2Wrapper logger
        {
            get
            {
                if (_logger == null)
                {
                    _logger = DM2WebLib.Utils.LogUtil.getLogger();
                }

                return _logger;
            }
        }

        // Stamp followcrawl pass from datasource manager
        public bool FollowScheduleCrawl { get; set; }
        #endregion

        #region EVENT
        /// <summary>
        /// Forwarding targets for the inner services. Each forwarding lambda reads the event when
        /// the inner service raises it, so handlers added after a service is built still receive
        /// the call. If nothing is subscribed, the raise does nothing.
        /// </summary>
        public event BrowseFSClientEventHandler BrowseFSClient;
        public event DoBrowseEventHandler DoBrowse;
        public event SharepointV2EventHandler SharepointV2Browse;
        public event CreateSubclientEventHandler CreateSubclient;
        public event DeleteSubclientEventHandler DeleteSubclient;
        public event CreateBackupSetEventHandler CreateBackupSet;
        public event GetPlanDetailEventHandler GetPlanDetail;
        public event MachineBrowseEventHandler BrowseCloudStorage;
        #endregion

        #region CONSTRUCTOR
        #region public
        /// <summary>
        /// Rejects a null user or a user whose id is not positive (for example userId 0) with
        /// UNKNOWN_USER, so no manager exists without a usable user.
        /// </summary>
        public EDiscoveryDatasourceManager(UserEntity currentLoggedinUser, int localeId)
        {
            if (currentLoggedinUser == null || currentLoggedinUser.userId <= 0)
            {
                throw new EDiscoveryCreationException((int)ErrorCode.UNKNOWN_USER, "Failed to get current logged in user");
            }

            _currentLoggedInUser = currentLoggedinUser;
            _localeId = localeId;
        }
        #endregion
        #endregion

        #region PUBLIC FUNCTION
        /// <summary>
		/// Add all eDiscovery collections and crawl them
		/// </summary>
        public EDiscoveryAddDatasourceResp AddEDiscoveryResources(EDiscoveryAddDatasourceReq req)
        {
            // Used only as the label for this method's log calls.
            string methodName = "TaskManager:ExportByTaskId";
            // Starts with errorCode 0 and an empty message so that per-datasource failures below
            // can be appended with +=.
            EDiscoveryAddDatasourceResp resp = new EDiscoveryAddDatasourceResp()
            {
                statusResp = new GetCollectionsResp()
                {
                    error = new Error()
                    {
                        errorCode = 0,
                        errLogMessage = string.Empty
                    }
                }
            };

            try
            {
                logger.DebugLvl(methodName, ComponentId.MAIN_COMPONENT_ID, "Start processing crawling eDiscovery resource");
                // An empty request throws here, but the catch below turns it into an
                // UNKNOWN_REQUEST error in the response. The caller gets a response, not an
                // exception.
                if (req == null || req.datasourceDetail == null || req.datasourceDetail.datasources == null || req.datasourceDetail.datasources.Count <= 0)
                {
                    throw new EDiscoveryCreationException((int)ErrorCode.UNKNOWN_REQUEST, "Request is empty");
                }

                List<SEDataSource> seDatasources = new List<SEDataSource>();
                for (int i = 0; i < req.datasourceDetail.datasources.Count; i++)
                {
                    // Throws for an unknown datasource type. That ends the whole loop, and the
                    // catch then replaces the error, so datasources created in earlier iterations
                    // never reach the response's collections.
                    EDiscoveryDatasourceService dsService = CreateEdiscoveryDatasourceService(req, i);
                    // Stamp followcrawl pass from datasource manager
                    dsService.IsFollowScheduleCrawl = FollowScheduleCrawl;
                    // Item2 being non-null marks success; otherwise Item1 is read as the error.
                    Tuple<Error, EdiscoveryDatasource> tuple = dsService.CreateDatasource();
                    if (tuple.Item2 != null)
                    {                   
                        seDatasources.Add(new SEDataSource()
                        {
                            datasourceId = tuple.Item2.datasourceId,
                            datasourceName = tuple.Item2.givenName,
                            infoMsg = tuple.Item2.InfoMsg
                        });
                    }
                    else
                    {
                        // Each failure overwrites the code, so the last failure's code wins, while
                        // messages are joined with no separator. For example, failures (5, "A")
                        // then (7, "B") give errorCode 7 and message "AB".
                        resp.statusResp.error.errorCode = tuple.Item1.errorCode;
                        resp.statusResp.error.errLogMessage += tuple.Item1.errLogMessage;
                    }
                }

                // All successful datasources go into one SECollectionInfo. When none succeed,
                // collections is left unset and only the error fields carry information.
                if (seDatasources.Count > 0)
                {
                    resp.statusResp.collections = new List<SECollectionInfo>()
                    {
                        new SECollectionInfo()
                        {
                            datasources = seDatasources
                        }
                    };
                }

                logger.DebugLvl(methodName, ComponentId.MAIN_COMPONENT_ID, "Done processing creating eDiscovery datasource");
            }
            catch (Exception ex)
            {
                logger.logException(methodName, ex);
                // Replaces the whole error object, discarding any messages gathered in the loop.
                // An EDiscoveryCreationException keeps its own code; any other exception maps to
                // INTERNAL_SERVER_ERROR.
                resp.statusResp.error = new Error()
                {
                    errorCode = ex is EDiscoveryCreationException ? ((EDiscoveryCreationException)ex).errorCode : (int)ErrorCode.INTERNAL_SERVER_ERROR,
                    errLogMessage = ex.Message
                };
            }

            return resp;
        }

        /// <summary>
        /// Builds the creation service for datasources[index]. It throws UNKNOWN_REQUEST when the
        /// index is out of range, the entry is null or the type has no case.
        /// </summary>
        private EDiscoveryDatasourceService CreateEdiscoveryDatasourceService(EDiscoveryAddDatasourceReq req, int index)
        {
            EDiscoveryDatasourceService dsService = null;
            if (req.datasourceDetail.datasources.Count <= index || req.datasourceDetail.datasources[index] == null)
            {
                throw new EDiscoveryCreationException((int)ErrorCode.UNKNOWN_REQUEST, $"Invalid index received. Total count: [{req.datasourceDetail.datasources.Count}]. " +
                    $"Index: [{index}] or empty datasource info");
            }

            // USER_MAILBOX and ARCHIVE_MAILBOX both get the Gmail service here, while browsing
            // maps them to the OneDrive browse service.
            switch (req.datasourceDetail.datasources[index].datasourceType)
            {
                case SEDSType.SE_CV_DS_TYPE_NTFS_FILE_SYSTEM:
                    FileSystemEdiscoveryDatasourceService fsSerive = new FileSystemEdiscoveryDatasourceService(req, _currentLoggedInUser, _localeId, index);
                    fsSerive.BrowseFSClient += (s, a) =>
                    {
                        BrowseFSClient?.Invoke(s, a);
                    };
                    dsService = fsSerive;
                    break;
                case SEDSType.SE_CV_DS_TYPE_SHAREPOINT:
                    SharePointEdiscoveryDatasourceService spService = new SharePointEdiscoveryDatasourceService(req, _currentLoggedInUser, _localeId, index);
                    // The SharePoint service's BrowseSPAccessNodes is surfaced as the manager's
                    // SharepointV2Browse.
                    spService.BrowseSPAccessNodes += (s, a) =>
                    {
                        SharepointV2Browse?.Invoke(s, a);
                    };

                    dsService = spService;
                    break;
                case SEDSType.SE_CV_DS_TYPE_EMAIL:
                    dsService = new EmailEdiscoveryDatasourceService(req, _currentLoggedInUser, _localeId, index);
                    break;
                case SEDSType.SE_CV_DS_TYPE_USER_MAILBOX:
                case SEDSType.SE_CV_DS_TYPE_ARCHIVE_MAILBOX:
                    dsService = new GmailEdiscoveryDatasourceService(req, _currentLoggedInUser, _localeId, index);
                    break;
                case SEDSType.SE_CV_DS_TYPE_USER_ONEDRIVE:
                    dsService = new OnedriveEdiscoveryDatasourceService(req, _currentLoggedInUser, _localeId, index);
                    break;
                case SEDSType.SE_CV_DS_TYPE_APP_DATA_ANALYTICS:
                    dsService = new DataAnalyticsEdiscoveryDatasourceService(req, _currentLoggedInUser, _localeId, index);
                    break;
                case SEDSType.SE_CV_DS_TYPE_CLOUD_STORAGE:
                    CloudStorageEdiscoveryDatasourceService csService = new CloudStorageEdiscoveryDatasourceService(req, _currentLoggedInUser, _localeId, index);
                    csService.BrowseCloudStorage += (s, a) =>
                    {
                        BrowseCloudStorage?.Invoke(s, a);
                    };
                    dsService = csService;
                    break;
                default:
                    throw new EDiscoveryCreationException((int)ErrorCode.UNKNOWN_REQUEST, $"Undefined datasource type: [{req.datasourceDetail.datasources[index].datasourceType}]");
            }

            // These four events are wired on every service regardless of type, because they are
            // declared on the common EDiscoveryDatasourceService.
            dsService.CreateBackupSet += (s, a) =>
            {
                CreateBackupSet?.Invoke(s, a);
            };

            dsService.CreateSubclient += (s, a) =>
            {
                CreateSubclient?.Invoke(s, a);
            };

            dsService.DeleteSubclient += (s, a) =>
            {
                DeleteSubclient?.Invoke(s, a);
            };
            
            dsService.GetPlanDetail += (s, a) =>
            {
                GetPlanDetail?.Invoke(s, a);
            };      
            
            // Only services that are CloudAppsEdiscoveryDatasourceService instances get DoBrowse
            // forwarding. For every other type the cast yields null and the step is skipped.
            CloudAppsEdiscoveryDatasourceService caService = dsService as CloudAppsEdiscoveryDatasourceService;
            if (caService != null)
            {
                caService.DoBrowse += (s, a) =>
                {
                    DoBrowse?.Invoke(s, a);
                };
            }

            return dsService;
        }

        /// <summary>
        /// Picks the browse service for a datasource type, wiring its type-specific browse event.
        /// Unknown types throw UNKNOWN_REQUEST.
        /// </summary>
        private IEDiscoveryBrowseService GetEDiscoveryBrowseInstance(SEDSType datasourceType)
        {
            IEDiscoveryBrowseService browseService = null;
            switch (datasourceType)
            {
                case SEDSType.SE_CV_DS_TYPE_NTFS_FILE_SYSTEM:                                        
                    EDiscoveryFileSystemBrowseService fsSerive = new EDiscoveryFileSystemBrowseService(_currentLoggedInUser, _localeId);
                    fsSerive.BrowseFSClient += (s, a) =>
                    {
                        BrowseFSClient?.Invoke(s, a);
                    };
                    browseService = fsSerive;
                    break;
                case SEDSType.SE_CV_DS_TYPE_SHAREPOINT:
                    EDiscoverySharepointBrowseService spSerivce = new EDiscoverySharepointBrowseService(_currentLoggedInUser, _localeId);
                    spSerivce.SharepointV2Browse += (s, a) =>
                    {
                        SharepointV2Browse?.Invoke(s, a);
                    };
                    browseService = spSerivce;
                    break;
                case SEDSType.SE_CV_DS_TYPE_EMAIL:
                    browseService = new EDiscoveryEmailBrowseService(_currentLoggedInUser, _localeId);
                    break;
                // OneDrive and both mailbox types share the OneDrive browse service.
                case SEDSType.SE_CV_DS_TYPE_USER_ONEDRIVE:
                case SEDSType.SE_CV_DS_TYPE_USER_MAILBOX:
                case SEDSType.SE_CV_DS_TYPE_ARCHIVE_MAILBOX:
                    browseService = new EDiscoveryOneDriveBrowseService(_currentLoggedInUser, _localeId);
                    break;
                case SEDSType.SE_CV_DS_TYPE_APP_DATA_ANALYTICS:
                    browseService = new EDiscoveryDBAnalyticsBrowseService(_currentLoggedInUser, _localeId);
                    break;
                case SEDSType.SE_CV_DS_TYPE_CLOUD_STORAGE:
                    EdiscoveryCloudStorageBrowseService csSerivce = new EdiscoveryCloudStorageBrowseService(_currentLoggedInUser, _localeId);
                    // The cloud storage service's BrowseCloudStorageClient is forwarded to the
                    // manager's BrowseCloudStorage, the same target the creation and job services
                    // use.
                    csSerivce.BrowseCloudStorageClient += (s, a) =>
                    {
                        BrowseCloudStorage?.Invoke(s, a);
                    };
                    browseService = csSerivce;
                    break;
                default:
                    throw new EDiscoveryCreationException((int)ErrorCode.UNKNOWN_REQUEST, $"Undefined datasource type: [{datasourceType}]");
            }

            // EDiscoveryCAppsBrowseService subclasses, which include the OneDrive and cloud
            // storage browse services, also get DoBrowse forwarded.
            EDiscoveryCAppsBrowseService caService = browseService as EDiscoveryCAppsBrowseService;
            if (caService != null)
            {
                caService.DoBrowse += (s, a) =>
                {
                    DoBrowse?.Invoke(s, a);
                };
            }

            return browseService;
        }

        /// <summary>
        /// Never throws to the caller. Validation and service failures are logged and returned in
        /// resp.error, with the same code mapping as AddEDiscoveryResources.
        /// </summary>
        public EDiscoveryBrowseResp Browse(EDiscoveryBrowseReq req)
        {
            string methodName = "EDiscoveryBrowseService:Browse";
            EDiscoveryBrowseResp resp = new EDiscoveryBrowseResp()
            {
                error = new Error()
                {
                    errorCode = 0
                }
            };

            try
            {
                if (req == null || req.browseItem == null)
                {
                    throw new EDiscoveryCreationException((int)ErrorCode.UNKNOWN_REQUEST, "Invalid request received");
                }

                // The service is chosen by req.datasourceType, and its returned response replaces
                // the default one. If the service throws, resp stays the default object, and the
                // catch fills its error.
                resp = GetEDiscoveryBrowseInstance(req.datasourceType).Browse(req);
            }
            catch (Exception ex)
            {
                logger.logException(methodName, ex);
                resp.error.errorCode = ex is EDiscoveryCreationException ? ((EDiscoveryCreationException)ex).errorCode : (int)ErrorCode.INTERNAL_SERVER_ERROR;
                resp.error.errLogMessage = ex.Message;
            }

            return resp;
        }

        /// <summary>
        /// Unlike Browse, this has no try/catch, so an invalid id, a missing datasource or an
        /// unsupported type reaches the caller as an EDiscoveryCreationException.
        /// </summary>
        public AppMsg.GenericResp DoJobOperation(int dsId, StartCrawlOption oType)
        {
            return GetEDiscoveryJobServiceInstance(dsId).PerformCrawlOperation(oType);
        }

        /// <summary>
        /// Resolves a stored datasource by id, scoped to the current user, and builds the crawl-job
        /// service for its stored type. Ids that are zero or negative are rejected before any
        /// database call.
        /// </summary>
        private IEDiscoveryJobService GetEDiscoveryJobServiceInstance(int datasourceId)
        {
            IEDiscoveryJobService eJobService = null;
            string methodName = $"GetEDiscoveryJobServiceInstance";
            if (datasourceId <= 0)
            {
                throw new EDiscoveryCreationException((int)ErrorCode.UNKNOWN_REQUEST, $"Invalid datasource id received: [{datasourceId}]");
            }

            DatasourceHandler dsDbService = new DatasourceHandler();

            DataSourceInfo dsEntity = dsDbService.GetDataSourceInfo(_currentLoggedInUser.userId, datasourceId);
            // A null result, meaning no datasource with this id for this user, is reported as
            // NO_EDISCOVERY_FOUND_WITH_ID.
            if (dsEntity == null)
            {
                throw new EDiscoveryCreationException((int)ErrorCode.NO_EDISCOVERY_FOUND_WITH_ID, $"Unable to find the datasource which has this id: [{datasourceId}]");
            }
            
            logger.DebugLvl(methodName, ComponentId.MAIN_COMPONENT_ID, $"Datasource Id: [{datasourceId}], " +
                $"Datasource type: [{dsEntity.dataSourceType}]");
            // Initilize the job service
            switch (dsEntity.dataSourceType)
            {
                case SEDSType.SE_CV_DS_TYPE_NTFS_FILE_SYSTEM:
                    EDiscoveryFileSystemJobService fsJob = new EDiscoveryFileSystemJobService(dsEntity, _currentLoggedInUser, _localeId);
                    fsJob.BrowseFSClient += (s, a) =>
                    {
                        BrowseFSClient?.Invoke(s, a);
                    };
                    eJobService = fsJob;
                    break;
                case SEDSType.SE_CV_DS_TYPE_SHAREPOINT:
                    // No browse event is wired for the SharePoint job service, unlike the
                    // SharePoint creation and browse services.
                    eJobService = new SharepointEJobService(dsEntity, _currentLoggedInUser, _localeId);
                    break;
                case SEDSType.SE_CV_DS_TYPE_EMAIL:
                    eJobService = new EmailEJobService(dsEntity, _currentLoggedInUser, _localeId);
                    break;
                case SEDSType.SE_CV_DS_TYPE_USER_ONEDRIVE:
                case SEDSType.SE_CV_DS_TYPE_USER_MAILBOX:
                case SEDSType.SE_CV_DS_TYPE_ARCHIVE_MAILBOX:
                    eJobService = new OnedriveEJobService(dsEntity, _currentLoggedInUser, _localeId);
                    break;
                case SEDSType.SE_CV_DS_TYPE_APP_DATA_ANALYTICS:
                    eJobService = new DBAnalyticsEJobService(dsEntity, _currentLoggedInUser, _localeId);
                    break;
                case SEDSType.SE_CV_DS_TYPE_CLOUD_STORAGE:
                    CloudStorageEJobService cJob = new CloudStorageEJobService(dsEntity, _currentLoggedInUser, _localeId);
                    cJob.BrowseCloudStorage += (s, a) =>
                    {
                        BrowseCloudStorage?.Invoke(s, a);
                    };
                    eJobService = cJob;
                    break;
                default:
                    // This factory uses the literal code 10629 for an unsupported type rather than
                    // UNKNOWN_REQUEST.
                    throw new EDiscoveryCreationException(10629, $"This datasource type [{dsEntity.dataSourceType}] is not supported");
            }

            // Cloud-app job services additionally forward DoBrowse, mirroring the other two
            // factories.
            CloudAppsEDiscoveryJobService caService = eJobService as CloudAppsEDiscoveryJobService;
            if (caService != null)
            {
                caService.DoBrowse += (s, a) =>
                {
                    DoBrowse?.Invoke(s, a);
                };
            }

            return eJobService;
        }
        #endregion
    }
}
