/*
 * Creates one eDiscovery datasource from an add-datasource request and then starts the job that
 * fills it, or reuses an existing datasource already tied to the same backed-up client. The
 * constructor checks the request and picks one entry of its datasource list. CreateDatasource then
 * builds a unique internal name, assembles properties (crawl type, client or client group),
 * resolves backed-up subclients and permissions, sends the create request, lets the subclass
 * configure the result, creates handlers, associates clients or subclients, and finally picks a
 * job launcher by crawl type. The steps pass state through protected fields that each step fills
 * for the next, so their order matters. Failures become an error code in the returned tuple, and a
 * datasource created during the call is deleted again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DM2WebDB;
using DM2WebLib;
using DM2WebLib.Utils;
using CvXmlMessageAPI;
using CvXmlMessageAPI.IndexingJobTask;
using DM2ContentIndexingMsg;
using com.pelvevel.biz.common;
using com.pelvevel.biz.sea;
using com.pelvevel.biz.Interfaces;
using com.pelvevel.biz.Dao;

namespace com.pelvevel.biz.Ediscovery
{
    /// <summary>
    /// Base for type-specific eDiscovery datasource creation. Each instance handles one entry of
    /// the request's datasource list, and subclasses supply configuration, the live crawl launch
    /// and the browse agent.
    /// </summary>
    internal abstract class EDiscoveryDatasourceService
    {
        /// <summary>
        /// Called by CreateDatasource right after the new id is known and createdDatasource is set.
        /// Returning false makes CreateDatasource throw 10633 and delete the new datasource.
        /// </summary>
        protected abstract bool ConfigureDatasource();

        /// <summary>
        /// Called by PrepareIndex when crawlType is LIVE_CRAWL, which is also the default when the
        /// request has no usable crawltype property.
        /// </summary>
        protected abstract void LaunchLiveCrawl();

        /// <summary>
        /// Used by BrowseBackedupSubclients to list backed-up subclients. A fresh agent is
        /// requested on each browse.
        /// </summary>
        protected abstract IEDiscoveryBrowseService GetBrowseAgent();

        #region Protected Properties
            /// <summary>
            /// The entry at the constructor's index in the request's datasource list. Its name,
            /// type and properties drive every later step.
            /// </summary>
            public DM2ContentIndexingMsg.SEDataSource RequestedDatasource { get; protected set; }
            public int ProjectId { get; protected set; }
            public bool IsImported { get; protected set; } = false;
            public string ProjectName { get; protected set; }
            public int ISCloudId { get; protected set; }
            public int ISClientId { get; protected set; }
            /// <summary>
            /// 0 means not yet resolved. StoreCrawlTypeProperties writes a client or client group
            /// id here directly, bypassing the lazy getter below.
            /// </summary>
            private int _datasourceEntityId = 0;
            public int DatasourceEntityId
            {
                get
                {
                    // With no explicit client or group, the id falls back to the client that owns
                    // the first associated subclient and is cached. For example, subclients [42,
                    // 43] give the client of 42. With no subclients it stays 0 and the lookup is
                    // retried on the next read.
                    if (_datasourceEntityId <= 0)
                    {
                        if (associatedSubClientIdList?.Count > 0)
                        {
                            _datasourceEntityId = new dmClient().GetClientIdBySubclient(associatedSubClientIdList[0],true);
                        }
                    }
                    return _datasourceEntityId;
                }
            }

            /// <summary>
            /// Stays UNKNOWNENTITY until StoreCrawlTypeProperties sets client or client group, or
            /// the getter below infers subclient.
            /// </summary>
            private CvEntitiesMsg.EntityType _dataSourceEntityType = CvEntitiesMsg.EntityType.UNKNOWNENTITY;
            public CvEntitiesMsg.EntityType DatasourceEntityType
            {
                get
                {
                    // An explicit client or client group type is kept. Only an unresolved type
                    // becomes SUBCLIENTENTITY, and only once subclients are known.
                    if (_dataSourceEntityType == CvEntitiesMsg.EntityType.UNKNOWNENTITY)
                    {
                        if (associatedSubClientIdList?.Count > 0)
                        {
                            _dataSourceEntityType = CvEntitiesMsg.EntityType.SUBCLIENTENTITY;
                        }
                    }
                    return _dataSourceEntityType;
                }
            }
            /// <summary>
            /// Checked to be positive in the constructor and passed to the helper when valid
            /// properties are built.
            /// </summary>
            public int InventoryDsId { get; protected set; }
            public int ContentAnalyzerCloudId { get; protected set; }
            /// <summary>
            /// When true, CreateDatasource skips PrepareIndex, so no crawl or indexing job is
            /// launched at creation. It must be set before CreateDatasource runs.
            /// </summary>
            public bool IsFollowScheduleCrawl { get; set; } = false;
        #endregion

        #region Private/Protected variables
            protected DM2ContentIndexingMsg.SEDSType dsType { get; private set; }
            protected int LocaleId { get; private set; }
            /// <summary>
            /// Fetched on first use and cached in _logger.
            /// </summary>
            protected DM2WebLib.EvDebugDM2Wrapper logger {
                get {
                    if (_logger == null)
                    {
                        _logger = LogUtil.getLogger();
                    }
                    return _logger;
                }
            }
            protected EdiscoveryHelper eHelper { get; private set; }
            protected global::com.pelvevel.biz.sea.DatasourceHandler dsHandler { get; private set; }
            protected string actualDatasourceName { get; private set; }
            /// <summary>
            /// Built by BuildDatasourceProperties, then extended with crawltype, pseudoclientid or
            /// clientgroupid entries before SendCreateDataSourceReq sends it.
            /// </summary>
            protected List<DM2ContentIndexingMsg.SEProperty> currentDatasourceProperties = null;
            /// <summary>
            /// Holds either the datasource created here or an existing one chosen for reuse. It is
            /// reset to null when CreateDatasource fails and is returned to the caller.
            /// </summary>
            protected EdiscoveryDatasource createdDatasource = null;
            /// <summary>
            /// Defaults to LIVE_CRAWL. A valid crawltype request property overwrites it, and its
            /// value decides both PostProcess associations and the job PrepareIndex launches.
            /// </summary>
            protected DM2ContentIndexingMsg.DCubeCrawlType crawlType = DM2ContentIndexingMsg.DCubeCrawlType.LIVE_CRAWL;
            /// <summary>
            /// Taken from the first collection of the create response, and left at 0 when no
            /// datasource id came back.
            /// </summary>
            protected int coreId = 0;
            /// <summary>
            /// Copied into the type of every EdiscoveryDatasource built here.
            /// </summary>
            protected CvEntitiesMsg.EntityType entityType;
            protected CvEntitiesMsg.UserEntity currentLoggedInUser = null;
            /// <summary>
            /// Filled by PrepareBackedupSubclientIdList. It feeds the DatasourceEntityId fallback,
            /// the subclient associations in PostProcess and the job managers.
            /// </summary>
            protected List<int> associatedSubClientIdList = null;
            private DM2WebLib.EvDebugDM2Wrapper _logger = null;
            /// <summary>
            /// Set only after an existing datasource passes ProcessExistingDatasource. When true,
            /// CreateDatasource skips creation and PostProcess, and rollback never deletes that
            /// datasource.
            /// </summary>
            protected bool isDatasourceAlready = false;
            protected List<int> appTypeIdList = null;
            /// <summary>
            /// Must be set by SetSourceTypeAndSubSourceType before SendCreateDataSourceReq reads
            /// Item1 and Item2 from it.
            /// </summary>
            protected Tuple<DM2ContentIndexingMsg.CloudSourceType, DM2ContentIndexingMsg.CloudSubSourceType> sourceAndSubSourceType;

        #endregion

        #region Constructor
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="req"></param>
        /// 
        public EDiscoveryDatasourceService(DM2ContentIndexingMsg.EDiscoveryAddDatasourceReq req, CvEntitiesMsg.UserEntity currentUser, int localeId, int index)
        {
            // The null-conditional makes a null user compare as false, so both a null user and a
            // userId of 0 or less are rejected with 1006.
            if (!(currentUser?.userId > 0))
            {
                throw new EDiscoveryCreationException(1006, "Invalid user");
            }

            // Zero is accepted as a locale; only negative values are rejected.
            if (localeId < 0)
            {
                throw new EDiscoveryCreationException(1001, String.Format("Invalid localeId: [{0}]", localeId));
            }

            currentLoggedInUser = currentUser;
            LocaleId = localeId;

            // The index must name an existing entry. With two datasources, index 2 is rejected
            // with 1001.
            if (req.datasourceDetail.datasources.Count <= index)
            {
                throw new EDiscoveryCreationException(1001, "Invalid datasource detail info received");
            }

            // The message lists the other ids only for diagnosis; the only thing checked is a
            // positive inventory datasource id.
            if (req.inventoryDsId <= 0)
            {
                throw new EDiscoveryCreationException(1001, String.Format("Invalid configuration information received. Inventory DsId: [{0}]. Project Id: [{1}], Index Server Cloud Id: [{2}], Index Server Cloud Id: [{3}], Content Analyzer Id: [{4}]", req.inventoryDsId, req.projectId, req.cloudId, req.indexServerClientId, req.caCloudId));
            }

            RequestedDatasource = req.datasourceDetail.datasources[index];
            ProjectId = req.projectId;
            ProjectName = req.projectName;
            dsType = RequestedDatasource.datasourceType;
            ISClientId = req.indexServerClientId;
            // A cloud id of 0 means none was given, so it is looked up from the index server
            // client id.
            ISCloudId = req.cloudId == 0 ? AnalyticsEngineImpl.GetCloudIdByIndexServerClientId(ISClientId) : req.cloudId;
            InventoryDsId = req.inventoryDsId;
            ContentAnalyzerCloudId = req.caCloudId;
            // The helper is bound to this user and locale, and its ProjectClientId is set to the
            // project id.
            eHelper = new EdiscoveryHelper(currentLoggedInUser.userId, LocaleId) { ProjectClientId = this.ProjectId };
            dsHandler = new DatasourceHandler();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// This method will create e-discovery datasource, it calls/uses create datasource API and FC API (for live crawl)
        /// and IM API
        /// </summary>
        /// <returns></returns>
        public virtual Tuple<DM2ContentIndexingMsg.Error, EdiscoveryDatasource> CreateDatasource()
        {
            // Error code 0 means success and is changed only in the catch block, so callers read
            // failure from the code, not from an exception.
            DM2ContentIndexingMsg.Error err = new DM2ContentIndexingMsg.Error { errorCode = 0 };
            try{

                if (String.IsNullOrEmpty(RequestedDatasource.datasourceName))
                {
                    throw new EDiscoveryCreationException(1001, "Empty datasource name");
                }

                // The internal name joins the display name, "_P", the project id and the current
                // Unix time, then passes through the helper's type-specific modifier. For example,
                // "Mail" in project 7 at time T becomes "Mail_P7_T" before the modifier is
                // applied.
                actualDatasourceName = eHelper.GetNameUsingModifier(RequestedDatasource.datasourceType, String.Empty, String.Format("{0}_P{1}_{2}", RequestedDatasource.datasourceName, ProjectId, Utilities.getUnixTimeFromDateTime(DateTime.Now)));


                // check if the datasource exist already
                if (CheckIfDatasourceExist(actualDatasourceName))
                {
                    // A name already taken by an eDiscovery datasource fails with 10631. The
                    // message shows the display name, not the internal one.
                    throw new EDiscoveryCreationException(10631, RequestedDatasource.datasourceName + " already exists. Please use a different name.");
                }
                logger.DebugLvl("EDiscoveryDatasourceService:CreateDatasource", 4, "Actual [" + actualDatasourceName + "], Displayname: [" + RequestedDatasource.datasourceName + "]");
                
                // Besides properties, this may find an existing datasource to reuse and set
                // isDatasourceAlready and createdDatasource, so it must run before the creation
                // check below.
                BuildDatasourceProperties();
                // Must run before SendCreateDataSourceReq, which reads the source and subsource
                // types it sets.
                SetSourceTypeAndSubSourceType();

                // now create the datasource using datasource handler
                if (!isDatasourceAlready || createdDatasource == null)
                {
                    // Only this branch creates a datasource; it is skipped when an existing
                    // datasource has been accepted for reuse.
                    int dsId = this.SendCreateDataSourceReq(actualDatasourceName, RequestedDatasource.datasourceName);
                    // SendCreateDataSourceReq returns -1 when the response holds no datasource,
                    // which becomes error 10627 here.
                    if (dsId <= 0)
                    {
                        throw new EDiscoveryCreationException(10627, " Someting went wrong. Failed to create " + RequestedDatasource.datasourceName + " datasource. Please try again");
                    }
                    // Set before ConfigureDatasource so the subclass and the catch block can see
                    // the new id. Any failure from here on deletes the datasource.
                    createdDatasource = new EdiscoveryDatasource { datasourceId = dsId, dsName = actualDatasourceName, givenName = RequestedDatasource.datasourceName, type = entityType };
                    if (!ConfigureDatasource())
                    {
                         throw new EDiscoveryCreationException(10633, "Unable to configure this datasource : [" + RequestedDatasource.datasourceName + "]");
                    }
                    // create datasource handler
                    CreateDatasourceHandlers();

                    // do post processes
                    this.PostProcess();
                }

                // This also runs for a reused datasource, so a job is launched against the
                // existing id unless scheduled crawls are followed.
                if (!this.IsFollowScheduleCrawl)
                {
                    //launch the datasource indexing job
                    PrepareIndex();
                }

            }
            catch (System.Exception e)
            {
                // Rollback deletes only a datasource created in this call; a reused one is left
                // untouched.
                if (createdDatasource?.datasourceId > 0 && !isDatasourceAlready)
                {
                    logger.DebugLvl("EDiscoveryDatasourceService:CreateDatasource", EvLogLevels.INFO_1, "Error happened when adding this datasource :[" + createdDatasource.dsName + "]. Deleting it");
                    this.DeleteDatasource(createdDatasource.datasourceId);
                }
                logger.logException("EDiscoveryDatasourceService:CreateDatasource", e);
                // The error code comes from EDiscoveryCreationException or CustomException when
                // the exception is one of those, and is 1003 otherwise.
                err.errorCode = e is EDiscoveryCreationException ? ((EDiscoveryCreationException)e).errorCode : (e is CustomException ? ((CustomException)e).ErrorCode : 1003);
                err.errLogMessage += "Error returned: [" + e.Message + "]";
                // On failure the tuple carries the error and a null datasource.
                createdDatasource = null;
            }

            return new Tuple<DM2ContentIndexingMsg.Error, EdiscoveryDatasource>(err, createdDatasource);
        }

        
        #endregion

        #region Protected Methods

        /// <summary>
        /// This method is used to call API (live crawl API, content indexing API) to prepare data
        /// for eDiscovery.
        /// </summary>
        protected virtual void PrepareIndex()
        {
            try
            {
                logger.DebugLvl("EDiscoveryDatasourceService:PrepareIndex", EvLogLevels.DEBUG_10, "Crawl Type: [" + crawlType.ToString() + "]");

                // Each crawl type maps to one launcher: live crawl to the subclass, import to
                // ImportContentIndexedContent, and content indexing (v1 or v2) and file analytics
                // to their job managers.
                switch (crawlType)
                {
                    case DM2ContentIndexingMsg.DCubeCrawlType.LIVE_CRAWL:
                        this.LaunchLiveCrawl();
                        break;
                    case DM2ContentIndexingMsg.DCubeCrawlType.IMPORT_CONTENT_INDEXING_RESULTS:
                        this.ImportContentIndexedContent();
                        break;
                    case DM2ContentIndexingMsg.DCubeCrawlType.CONTENT_INDEXING:
                        this.LauchContentIndexingJob();
                        break;
                    case DM2ContentIndexingMsg.DCubeCrawlType.CONTENT_INDEXING_V2:
                        this.LauchContentIndexingV2Job();
                        break;
                    case DM2ContentIndexingMsg.DCubeCrawlType.FILE_ANALYTICS:
                        this.LauchFileAnalyticsJob();
                        break;

                    // This also catches integer values that StoreCrawlTypeProperties cast to the
                    // enum but that have no case here.
                    default:
                        throw new EDiscoveryCreationException(1001, "This crawl operation has not been implemented: " + crawlType.ToString());
                }
            }
            catch (Exception ex)
            {
                logger.logException("EDiscoveryDatasourceService:PrepareIndex", ex);
                // The exception is passed on so that CreateDatasource can report it and roll back
                // a datasource it created.
                throw ex;
            }
        }

        protected virtual void LauchContentIndexingJob()
        {
            string funcName = "EDiscoveryDatasourceService:LauchContentIndexingJob";
            // Exceptions from job submission propagate. The log shows the first job id, or an
            // empty string when the response has none.
            TMMsgMsg.CreateTaskResp resp = this.GetCIInstance().LauchJob();
            logger.DebugLvl(funcName, EvLogLevels.INFO_5, "Content Indexing Job Submit JobId: [" + (resp?.jobIds?.Count > 0 ? resp.jobIds[0] : string.Empty) + "]");
        }

        protected virtual void LauchContentIndexingV2Job()
        {
            string funcName = "EDiscoveryDatasourceService:LauchContentIndexingV2Job";
            // Same as the v1 launch, but uses the v2 job manager returned by GetCIV2Instance.
            TMMsgMsg.CreateTaskResp resp = this.GetCIV2Instance().LauchJob();
            logger.DebugLvl(funcName, EvLogLevels.INFO_5, "Content Indexing Job Submit JobId: [" + (resp?.jobIds?.Count > 0 ? resp.jobIds[0] : string.Empty) + "]");
        }

        protected virtual void LauchFileAnalyticsJob()
        {
            string funcName = "EDiscoveryDatasourceService:LauchFileAnalyticsJob";
            // Submits a file analytics job through the manager from GetFLAInstance and logs the
            // first job id, if any.
            TMMsgMsg.CreateTaskResp resp = this.GetFLAInstance().LauchJob();
            logger.DebugLvl(funcName, EvLogLevels.INFO_5, "File Analytics Job Submit JobId: [" + (resp?.jobIds?.Count > 0 ? resp.jobIds[0] : string.Empty) + "]");
        }

        protected virtual BaseDatasourceCrawlJobManager GetCIV2Instance()
        {
            // Both content indexing managers get PlanConfig.Unknown, while file analytics uses
            // IgnoreCheck. Reading DatasourceEntityId here may trigger its lazy client lookup.
            return new BackedUpV2DatasourceCrawlJobManager(this.currentLoggedInUser.userId, this.createdDatasource.datasourceId, this.LocaleId, PlanConfig.Unknown, this.DatasourceEntityId, this.DatasourceEntityType, this.associatedSubClientIdList);
        }

        protected virtual BaseDatasourceCrawlJobManager GetCIInstance()
        {
            return new BackedUpDatasourceCrawlJobManager(this.currentLoggedInUser.userId, this.createdDatasource.datasourceId, this.LocaleId, PlanConfig.Unknown, this.DatasourceEntityId, this.DatasourceEntityType, this.associatedSubClientIdList);
        }

        protected virtual FileAnalyticsJobManager GetFLAInstance()
        {
            // Needs createdDatasource to be set, so it is only valid after creation or reuse.
            return new FileAnalyticsJobManager(this.currentLoggedInUser.userId, createdDatasource.datasourceId, LocaleId, PlanConfig.IgnoreCheck, DatasourceEntityId, DatasourceEntityType, associatedSubClientIdList);
        }

        /// <summary>
        /// This method is used after the datasource is created to associate the client or the backed up subclients
        /// with the datasource.
        /// </summary>
        protected virtual void PostProcess()
        {
            dmArchiving archAgent;
            var function = "EDiscoveryDatasourceService:PostProcess";

            // Runs only for a newly created datasource; a reused one keeps the associations it
            // already has.
            if (!isDatasourceAlready)
            {
                archAgent = new dmArchiving();
                // For the four backed-up crawl types, the whole client or client group entity is
                // associated with subclient 0 and code 2. Other types, such as live crawl,
                // associate each subclient with code 4.
                switch (this.crawlType)
                {
                    case DM2ContentIndexingMsg.DCubeCrawlType.CONTENT_INDEXING:
                    case DM2ContentIndexingMsg.DCubeCrawlType.IMPORT_CONTENT_INDEXING_RESULTS:
                    case DM2ContentIndexingMsg.DCubeCrawlType.FILE_ANALYTICS:
                    case DM2ContentIndexingMsg.DCubeCrawlType.CONTENT_INDEXING_V2:
                        if (!archAgent.SetPsedoClientProperties(this.DatasourceEntityId, createdDatasource.datasourceId, createdDatasource.givenName, 0, 2))
                        {
                            logger.DebugLvl(function, EvLogLevels.INFO_1, string.Format("Failed to associate client: [{0}] to this datasource: [{1}]", DatasourceEntityId, createdDatasource.datasourceId));
                            // A failed association throws 15114, which makes CreateDatasource
                            // delete the new datasource.
                            throw new EDiscoveryCreationException(15114, "Failed to associate client to the datasource");
                        }
                        break;
                    default:
                        // A null list associates nothing. The first failed subclient throws 15108
                        // and stops the rest, and CreateDatasource then deletes the datasource.
                        this.associatedSubClientIdList?.ForEach(t => {
                            if (!archAgent.SetPsedoClientProperties(this.DatasourceEntityId, createdDatasource.datasourceId, createdDatasource.givenName, t, 4))
                            {
                                logger.DebugLvl(function, EvLogLevels.INFO_1, "Failed to associate subclient: " + string.Format("[{0}] to this datasource: [{1}]", t, createdDatasource.datasourceId));
                                throw new EDiscoveryCreationException(15108, "Failed to associate subclient to the datasource");
                            }
                        });
                        break;
                }
            }
        }

        /// <summary>
        /// This method will build the datasource properties
        /// </summary>
        protected virtual void BuildDatasourceProperties()
        {
            // The helper needs the internal name and type before it can build the valid property
            // list.
            this.eHelper.datasourceName = actualDatasourceName;
            this.eHelper.datasourceType = dsType;

            // Forwards the helper's plan-detail requests to this service's GetPlanDetail
            // subscribers.
            this.eHelper.GetPlanDetail += (object s, PlanEventArgs a) => { this.GetPlanDetail?.Invoke(s, a); };
            currentDatasourceProperties = eHelper.GetFSValidProperties(InventoryDsId, RequestedDatasource, ISCloudId, ProjectId, false);
            // The content analyzer URL is added into the same list by reference.
            this.eHelper.AddCAUrlInProperties(this.ContentAnalyzerCloudId, ref currentDatasourceProperties);

            // Must come after the list exists, because the crawl-type step appends to it and may
            // resolve subclients or an existing datasource.
            this.StoreCrawlTypeProperties();
        }

        
        protected virtual void StoreCrawlTypeProperties()
        {
            // Keeps only crawltype, ClientId and ClientGroupId entries with non-empty values,
            // keyed by name. ToDictionary throws if one of these names appears twice with values.
            var properties = RequestedDatasource.properties.Where(x => { return (x.propertyName == "crawltype" || x.propertyName == "ClientId" || x.propertyName == "ClientGroupId") && !String.IsNullOrEmpty(x.propertyValue); }).ToDictionary(t => t.propertyName, t => t);

            DM2ContentIndexingMsg.SEProperty crawlTypeProperty = null;
            if (properties?.ContainsKey("crawltype") == true)
            {
                crawlTypeProperty = properties["crawltype"];
                int ict;
                // The value must parse as a positive integer, so "0", "-1" and "abc" are all
                // rejected with 1001. The cast below does not check that the number is a defined
                // crawl type.
                if (!int.TryParse(crawlTypeProperty.propertyValue, out ict) || ict <= 0)
                {
                    throw new EDiscoveryCreationException(1001, "Invalid crawl type recevied: [" + crawlTypeProperty.propertyValue + "]");
                }
                crawlType = (DM2ContentIndexingMsg.DCubeCrawlType)ict;
            }
            else
            {
                logger.DebugLvl("", EvLogLevels.DEBUG_10, "No valid crawl type is provided, get default crawl type as [" + this.crawlType.ToString() + "]");
                // When no crawl type is given, a property holding the current default's integer
                // value is created so that a crawltype entry is always stored.
                crawlTypeProperty = new DM2ContentIndexingMsg.SEProperty() { propertyName = "crawltype", propertyNameSEA = "crawltype", propertyValue = ((int)crawlType).ToString() };
            }

            currentDatasourceProperties.Add(crawlTypeProperty);
            this.logger.DebugLvl("EDiscoveryDatasourceService:StoreCrawlTypeProperties", DM2WebLib.EvLogLevels.DEBUG_10, "Crawl type: [" + crawlType.ToString() + "] ");
            int clientId;
            // A positive ClientId fixes the entity as a client and adds a pseudoclientid property.
            if (properties?.ContainsKey("ClientId") == true && int.TryParse(properties["ClientId"].propertyValue, out clientId) && clientId > 0)
            {
                this._datasourceEntityId = clientId;
                this._dataSourceEntityType = CvEntitiesMsg.EntityType.CLIENTENTITY;

                this.AddClientInfo();
            }

            int clientGroupId;
            // ClientGroupId is handled after ClientId, so when both are given the client group
            // wins for entity id and type, though pseudoclientid was already added.
            if (properties?.ContainsKey("ClientGroupId") == true && int.TryParse(properties["ClientGroupId"].propertyValue, out clientGroupId) && clientGroupId > 0)
            {
                this._datasourceEntityId = clientGroupId;
                this._dataSourceEntityType = CvEntitiesMsg.EntityType.CLIENTGROUPENTITY;

                this.AddClientGroupInfo();
            }

            // Non-live crawls that are not client groups resolve backed-up subclients. With
            // neither a client nor a group, the entity id reads 0 and
            // PrepareBackedupSubclientIdList throws "No backed up info".
            if (crawlType != DM2ContentIndexingMsg.DCubeCrawlType.LIVE_CRAWL && this._dataSourceEntityType != CvEntitiesMsg.EntityType.CLIENTGROUPENTITY)
            {
                PrepareBackedupSubclientIdList();
            }
            else if (crawlType != DM2ContentIndexingMsg.DCubeCrawlType.LIVE_CRAWL)
            {
                // A client group still needs one of the browse or search rights on that group.
                var groupPermsToCheck = new List<int>{
                        (int)CvSecurity.PseudoClientAssociationSecurity.Browse,
                        (int)CvSecurity.PseudoClientAssociationSecurity.ArchiverBrowse,
                        (int)CvSecurity.PseudoClientAssociationSecurity.ArchiverSearch
                };
                // Failing the group rights check rejects the request with 1006. Live crawls skip
                // both this check and the subclient lookup.
                if (!new dmSecurity().CheckPermissionOnEntity(this.currentLoggedInUser.userId, groupPermsToCheck, this._dataSourceEntityType, this._datasourceEntityId))
                {
                    throw new EDiscoveryCreationException(1006, "User does not have permission to browse this client/client group");
                }
            }
        }

        /// <summary>
        /// This method is used to check if this datasource construct with the very same name exists already
        /// </summary>
        /// <returns></returns>
        protected virtual bool CheckIfDatasourceExist(string dsName)
        {
            var ret = false;
            int id = 0;
            // Only eDiscovery-type datasources are searched; a positive result from the helper
            // counts as existing.
            var found = eHelper.CheckIfExists(dsName, DM2ContentIndexingMsg.SEDSType.DTYPE_EDISCOVERY, ref id);

            if (found > 0) ret = true;

            return ret;
        }

        /// <summary>
        /// This method will create the filesystem datasource handler
        /// </summary>
        protected virtual void CreateDatasourceHandlers()
        {
            // Handlers are keyed by the new id and the internal name, not the display name.
            eHelper.CreateFSHandlers(createdDatasource.datasourceId, createdDatasource.dsName, null);
        }

        /// <summary>
        /// This method is used to delete the datasource if somthing went wrong (just to rollback the datasource create)
        /// </summary>
        /// <param name="datasourceId"></param>
        protected virtual void DeleteDatasource(int datasourceId)
        {
            try{
                // Errors are logged and swallowed, so a failed rollback never replaces the error
                // CreateDatasource is already reporting.
                eHelper.DeleteDatasource(datasourceId);
            }
            catch(Exception e){
                this.logger.logException("EDiscoveryDatasourceService:DeleteDatasource", e);
            }
        }

        /// <summary>
        /// This method will create the datasource (for SE)
        /// </summary>
        /// <returns></returns>
        protected virtual int SendCreateDataSourceReq(string actualName, string displayName)
        {
            string funcName = "EDiscoveryDatasourceService:CreateDataSource";
            int dsId = -1;
            try
            {
                // One request creates both the index server collection, under the internal name,
                // and the datasource, which carries the display name. A null property list is sent
                // as an empty list.
                DM2ContentIndexingMsg.CreateDataSourceReq req = new DM2ContentIndexingMsg.CreateDataSourceReq
                {
                    collectionReq = new DM2ContentIndexingMsg.CreateCollectionReq
                    {
                        ciserver = new DM2ContentIndexingMsg.CIServer
                        {
                            cloudID = this.ISCloudId,
                            indexServerClientId = this.ISClientId
                        },
                        collectionName = actualName,
                        sourceType = this.sourceAndSubSourceType.Item1,
                        subsourceType = this.sourceAndSubSourceType.Item2
                    },
                    dataSource = new DM2ContentIndexingMsg.SEDataSource
                    {
                        datasourceName = actualName,
                        displayName = displayName,
                        attribute = 0,
                        datasourceType = this.dsType,
                        properties = this.currentDatasourceProperties ?? new List<DM2ContentIndexingMsg.SEProperty>()
                    }
                };

                DM2ContentIndexingMsg.GetCollectionsResp resp = this.dsHandler.CreateDatasource(req, this.currentLoggedInUser.userId);

                // Any positive error code from the handler is rethrown with that same code.
                if (resp.error != null && resp.error.errorCode > 0)
                {
                    string msg = "Error while creating data source [" + this.RequestedDatasource.datasourceName + "], Error[" + resp.error.errLogMessage + "]";
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(funcName, DM2WebLib.EvLogLevels.INFO_1, msg);
                    throw new EDiscoveryCreationException(resp.error.errorCode, msg);
                }

                // The id comes from the first datasource of the first collection, or -1 when
                // either list is missing or empty.
                dsId = resp.collections?.Count > 0 && resp.collections[0].datasources?.Count > 0 ? resp.collections[0].datasources[0].datasourceId : -1;
                this.coreId = dsId > 0 ? resp.collections[0].coreId : 0;

                logger.DebugLvl(funcName, EvLogLevels.DEBUG_10, "Created data source[" + displayName + "] " + String.Format("with id [{0}] for eDiscovery", dsId));

            }catch(Exception e){
                DM2WebLib.Utils.LogUtil.getLogger().logException(funcName, e);
                // Every failure is rewrapped. EDiscoveryCreationException keeps its code and all
                // others become 1003, so a CustomException code does not reach CreateDatasource
                // from here.
                throw new EDiscoveryCreationException(e is EDiscoveryCreationException ? ((EDiscoveryCreationException)e).errorCode : 1003, e.Message);
            }
            return dsId;
        }

        /// <summary>
        /// This method is used to find/identify subclient list if this datasource is associated with backedup data
        /// </summary>
        /// <returns></returns>
        protected virtual void PrepareBackedupSubclientIdList()
        {
            var function = "EDiscoveryDatasourceService:PrepareSubclientIdList";
            // Reads the lazy entity id. Without a client, a group or known subclients it is 0, and
            // the request fails with 1001.
            if (DatasourceEntityId == 0)
            {
                throw new EDiscoveryCreationException(1001, "No backed up info is provided");
            }

            // The log labels every entity that is not a client as "Client Group".
            logger.DebugLvl(function, EvLogLevels.DEBUG_10, String.Format("{0} to run CI job: [{1}] ", (DatasourceEntityType == CvEntitiesMsg.EntityType.CLIENTENTITY ? "Client" : "Client Group"), DatasourceEntityId));

            var accessPermsToCheck = new List<int>{
                    (int)CvSecurity.PseudoClientAssociationSecurity.Browse,
                    (int)CvSecurity.PseudoClientAssociationSecurity.ArchiverBrowse,
                    (int)CvSecurity.PseudoClientAssociationSecurity.ArchiverSearch
            };

            // The user must pass the listed browse or search rights on the client or group, or the
            // request is rejected with 1006.
            if (!new dmSecurity().CheckPermissionOnEntity(this.currentLoggedInUser.userId, accessPermsToCheck, DatasourceEntityType, DatasourceEntityId))
            {
                throw new EDiscoveryCreationException(1006, "User does not have permission to browse this client/client group");
            }
            string associatedDs = null;
            if (DatasourceEntityType == CvEntitiesMsg.EntityType.CLIENTENTITY)
            {
                // This client or group property may record a datasource that already indexes the
                // entity.
                associatedDs = new dmClient().getClientPropertyValue(DatasourceEntityId, "Indexing datasource id");
            }
            else if (DatasourceEntityType == CvEntitiesMsg.EntityType.CLIENTGROUPENTITY)
            {
                associatedDs = new dmClient().getClientGroupPropertyValue(DatasourceEntityId, "Indexing datasource id");
            }

            int existingDsId;

            // Only a positive numeric id is followed. GetExistingDatasourceDetails may then throw
            // or mark that datasource for reuse.
            if (!string.IsNullOrEmpty(associatedDs) && int.TryParse(associatedDs, out existingDsId) && existingDsId > 0)
            {
                logger.DebugLvl(function, EvLogLevels.DEBUG_10, string.Format("Found this associated datasource: [{0}] ", existingDsId) + string.Format("for this client Id: [{0}] ", DatasourceEntityId));
                GetExistingDatasourceDetails(existingDsId);
            }

            if (DatasourceEntityType == CvEntitiesMsg.EntityType.CLIENTENTITY || DatasourceEntityType == CvEntitiesMsg.EntityType.CLIENTGROUPENTITY)
            {
                // Passes the client id or group id and 0 for the other; for example, client 12
                // gives (12, 0). This runs even when a datasource was marked for reuse.
                associatedSubClientIdList = BrowseBackedupSubclients(DatasourceEntityType == CvEntitiesMsg.EntityType.CLIENTENTITY ? DatasourceEntityId : 0, DatasourceEntityType == CvEntitiesMsg.EntityType.CLIENTGROUPENTITY ? DatasourceEntityId : 0);
                // An empty result fails with 1001 even when reuse was chosen. The reuse flag then
                // keeps the catch in CreateDatasource from deleting anything.
                if (!(associatedSubClientIdList?.Count > 0))
                {
                    throw new EDiscoveryCreationException(1001, String.Format("There is no backed up data found for this client: [{0}]", DatasourceEntityId));
                }
            }
        }

        /// <summary>
        /// This method is used to find the backed up subclient list of the given client or client group
        /// </summary>
        /// <param name="clientId"></param>
        /// <returns></returns>
        protected virtual List<int> BrowseBackedupSubclients(int clientId, int clientGroupId)
        {
            var archAgent = GetBrowseAgent();
            

            var req = new DM2ContentIndexingMsg.EDiscoveryBrowseReq
            {
                browseType = DM2ContentIndexingMsg.EDiscoveryBrowseType.BACKEDUP_SUBCLIENTS,
                datasourceType = RequestedDatasource.datasourceType,
                browseItem = new DM2ContentIndexingMsg.EDiscoveryBrowseDetailInput
                {
                    clientID = clientId,
                    clientGroupId = clientGroupId
                }
            };

            var resp = archAgent.Browse(req);
            // Any nonzero browse error is rethrown with the browse's own code and message.
            if (resp.error.errorCode != 0)
            {
                throw new EDiscoveryCreationException(resp.error.errorCode, resp.error.errLogMessage);
            }

            List<int> subclientIds = new List<int>();
            // Collects every subclient of every backup set in order without removing duplicates. A
            // missing level gives an empty list.
            resp?.itemDetail?.fsBackup?.backupSets?.ForEach(bs => {
                bs.subClients?.ForEach(sc => {
                    subclientIds.Add(sc.subclientId);
                    logger.DebugLvl("BrowseBackedupSubclients", EvLogLevels.DEBUG_10, String.Format("SubclientId: [{0}] found for this client : [{1}] ", sc.subclientId, clientId));
                });
            });

            return subclientIds;
        }

       
        /// <summary>
        /// This method is used to add client info in the datasource for eDiscovery
        /// </summary>
        protected virtual void AddClientInfo()
        {
            // Only adds the property when the entity type is client, which
            // StoreCrawlTypeProperties sets just before calling this.
            if(DatasourceEntityType == CvEntitiesMsg.EntityType.CLIENTENTITY){
                currentDatasourceProperties.Add(new DM2ContentIndexingMsg.SEProperty{
                        propertyName = "pseudoclientid",
                        propertyNameSEA = "pseudoclientid",
                        propertyValue = DatasourceEntityId.ToString()
                });
            }
        }

        protected virtual void AddClientGroupInfo()
        {
            // Adds clientgroupid only when the entity was resolved as a client group.
            if (DatasourceEntityType == CvEntitiesMsg.EntityType.CLIENTGROUPENTITY)
            {
                currentDatasourceProperties.Add(new DM2ContentIndexingMsg.SEProperty
                {
                    propertyName = "clientgroupid",
                    propertyNameSEA = "clientgroupid",
                    propertyValue = DatasourceEntityId.ToString()
                });
            }
        }

        protected virtual void ImportContentIndexedContent()
        {
            string funcName = "EmailEdiscoveryDatasourceService:ImportContentIndexedContent";
            // The import job needs only the user, the datasource and the locale; no plan or entity
            // details are passed.
            var creator = new ImportIndexJobManager(this.currentLoggedInUser.userId, this.createdDatasource.datasourceId, this.LocaleId);
            TMMsgMsg.CreateTaskResp resp = creator.LauchJob();
            logger.DebugLvl(funcName, EvLogLevels.INFO_5, "Crawl Job Submit JobId: [" + (resp?.jobIds?.Count > 0 ? resp.jobIds[0] : string.Empty) + "]");
        }

        /// <summary>
        /// This method will share the object with current login user
        /// </summary>
        /// <param name="ownerId"></param>
        /// <param name="datasourceId"></param>
        /// <returns></returns>
        protected virtual bool ShareDatasource(int ownerId, int datasourceId)
        {
            // Grants the current user two data analytics permission categories on the datasource
            // entity, as an ADD to its existing security associations.
            AppMsg.UpdateSecurityAssociationRequest req = new AppMsg.UpdateSecurityAssociationRequest
            {
                entityAssociated = new AppMsg.Associations { 
                    entity = new List<CvEntitiesMsg.GenericEntity>{
                        new CvEntitiesMsg.GenericEntity{ 
                            _type_ = CvEntitiesMsg.EntityType.SEADATASOURCE,
                            seaDataSourceId = datasourceId
                        } 
                    } 
                },
                securityAssociations = new AppMsg.SecurityAssociationForEntityList
                {
                    processHiddenPermission = 1,
                    associationsOperationType = AppMsg.ListOperationType.ADD,
                    associations = new List<AppMsg.SecurityAssociationForEntity>
                    {
                        new AppMsg.SecurityAssociationForEntity 
                        {
                            userOrGroup = new List<CvEntitiesMsg.GenericEntity>
                            {
                                new CvEntitiesMsg.GenericEntity 
                                {
                                    userId = currentLoggedInUser.userId
                                }
                            },
                            properties = new AppMsg.SecurityAssociationProperties
                            {
                                categoryPermission = new AppMsg.RoleCategoryPermission
                                {
                                    categoriesPermissionList = new List<CvEntitiesMsg.GenericEntity>
                                    {
                                        new CvEntitiesMsg.GenericEntity
                                        {
                                            permissionId = (uint)AddMAUtil.EDiscoveryPermission.SET_SCOPE_FOR_DATA_ANALYTICS_APP,
                                            _type_ = CvEntitiesMsg.EntityType.SECURITYCATEGORY
                                        },
                                        new CvEntitiesMsg.GenericEntity
                                        {
                                            permissionId = (uint)AddMAUtil.EDiscoveryPermission.CAN_USE_DATA_ANALYTICS_APP,
                                            _type_ = CvEntitiesMsg.EntityType.SECURITYCATEGORY
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            };

            // The request is sent on behalf of the datasource's owner.
            List<AppMsg.GenericEntityResponse> errorList = this.dsHandler.SharingDataSource(ownerId, req);
            
            // Success means a non-null list that is either empty or whose first entry has code 0.
            // Later entries are not examined, and a null list counts as failure.
            return errorList != null && (errorList.Count == 0 || errorList[0].errorCode == 0);
        }

        private string getProjectNameFromDatasourceId(int datasourceId)
        {
               // The returned project text is used only in the messages built by
               // ProcessExistingDatasource.
               return this.eHelper.getProjectInfoFromDatasource(datasourceId);
        }


        /// <summary>
        /// method to process existing datasource
        /// 1. if this IS an existing datasource associated to another project and the association need to be carried over to this datasource
        /// 2. if this IS an existing datasource associated to another project and a new association need to be created for a different
        /// naming convention in filter
        /// 3. if there is an existing datasource and no project is associated
        /// </summary>
        protected virtual string ProcessExistingDatasource(int ownerId, DM2ContentIndexingMsg.SEDataSource ds)
        {
            string projectName = this.getProjectNameFromDatasourceId(ds.datasourceId);
            // The reused datasource must carry a dcplanid. A missing or non-positive plan throws
            // 11209 here, while a non-numeric one leaves 0 and then fails the plan comparison
            // below with 11209.
            var existingPlanProperty = ds.properties.Find(p => { return p.propertyName == "dcplanid" && !string.IsNullOrEmpty(p.propertyValue); });
            int existingPlanId = 0;
            if (existingPlanProperty == null || (int.TryParse(existingPlanProperty.propertyValue, out existingPlanId) && existingPlanId <= 0))
            {
                throw new EDiscoveryCreationException(11209, "This backedup source is already associated with an existing datasource [" + ds.description + "] of project [" + projectName + "].However a valid data classification plan was not found for the datasource");
            }

            var reqPlanProperty = this.RequestedDatasource.properties.Find(p => { return p.propertyName == "dcplanid" && !string.IsNullOrEmpty(p.propertyValue); });
            int requestedPlanxId = 0;
            // The requested plan must be a positive integer; otherwise the request fails with
            // 1001.
            if (reqPlanProperty == null || !int.TryParse(reqPlanProperty.propertyValue, out requestedPlanxId) || requestedPlanxId <= 0)
            {
                throw new EDiscoveryCreationException(1001, "Invalid Data Classification Plan : [" + reqPlanProperty?.propertyValue + "]");
            }

            // Reuse is allowed only under the same data classification plan; for example, existing
            // plan 5 and requested plan 6 fail with 11209.
            if (existingPlanId != requestedPlanxId)
            {
                throw new EDiscoveryCreationException(11209, "This backedup source is already associated with an existing datasource [" + ds.displayName + "] of project [" + projectName + "].However it associates with a different data classification plan than current provided plan.");
            }

            // Lists the datasources already in this project, to refuse adding the same one twice.
            List<int> projectDs = new DM2WebDB.sea.dbDatasourceHandler().GetEdiscoveryDatasources(this.currentLoggedInUser.userId, String.Format("{0}", ProjectId));
            if (projectDs?.Count > 0 && projectDs.Any(t => { return t == ds.datasourceId; }))
            {
                throw new EDiscoveryCreationException(1001, "This backedup source is already associated with an existing datasource [" + ds.displayName + "] in this project)");
            }

            // now share or reuse the datasource
            if (!this.ShareDatasource(ownerId, ds.datasourceId))
            {
                throw new EDiscoveryCreationException(1013, "This backedup source is already associated with an existing datasource [" + ds.displayName + "] in another project [" + projectName + "].This datasource was supposed to be reused in this project but there was an error sharing it with current logged user.Please check log for more details.");
            }

            return "This backedup source is already associated with an existing datasource " + ds.displayName + " in another project [" + projectName + "].The datasource will be reused in this project";
        }

        protected virtual void GetExistingDatasourceDetails(int existingDsId)
        {
            // Looks up the owner first and reads the datasource as that owner.
            var dsOwnerId = this.dsHandler.GetDSOwnerInfo(existingDsId, this.currentLoggedInUser.userId);
            var resp = this.dsHandler.GetDataSources(dsOwnerId, existingDsId, 0, 0, 0, false, false, false, null);
            // If nothing is returned, no reuse happens and a new datasource is created as usual.
            if (resp?.collections?.Count > 0)
            {
                if (resp.collections[0].datasources?.Count > 0)
                {
                    var ds = resp.collections[0].datasources[0];

                    var msg = this.ProcessExistingDatasource(dsOwnerId, ds);
                    // The reuse flag is set only after every check in ProcessExistingDatasource
                    // has passed; if it throws, the flag stays false.
                    this.isDatasourceAlready = true;
                    this.createdDatasource = new EdiscoveryDatasource
                    {
                        datasourceId = existingDsId,
                        dsName = ds.datasourceName,
                        givenName = ds.displayName,
                        type = entityType,
                        InfoMsg = msg
                    };
                }
            }
        }
       

        protected virtual string OnCreateSubclientEvent(string xmlReq)
        {
            // Raises CreateSubclient synchronously and returns the response a handler placed in
            // the args. Without handlers, the args come back unchanged.
            CreateSubclientEventArgs args = new CreateSubclientEventArgs(xmlReq, this.currentLoggedInUser.userId, this.LocaleId);
            this.CreateSubclient?.Invoke(this, args);
            return args.CreateResponse;
        }

        protected virtual void OnGetPlanDetail(object sender, PlanEventArgs args)
        {
            // Forwards a plan request to the GetPlanDetail subscribers, with the original sender.
            this.GetPlanDetail?.Invoke(sender, args);
        }

        protected virtual string OnDeleteSubclientEvent(AppMsg.Associations associations)
        {
            // Raises DeleteSubclient synchronously with the user and locale, and returns whatever
            // response a handler stored.
            DeleteSubclientEventArgs args = new DeleteSubclientEventArgs(associations, this.currentLoggedInUser.userId, this.LocaleId);
            this.DeleteSubclient?.Invoke(this, args);
            return args.DeleteResponse;
        }

        protected virtual string OnCreateBackupSetEvent(string xmlReq)
        {
            // Raises CreateBackupSet synchronously and returns the handler's response from the
            // args.
            CreateBackupSetEventArgs args = new CreateBackupSetEventArgs(xmlReq, this.currentLoggedInUser.userId, this.LocaleId);
            this.CreateBackupSet?.Invoke(this, args);
            return args.CreateResponse;
        }

        protected virtual void SetSourceTypeAndSubSourceType()
        {
            // The base default is no source and no subsource. Subclasses override this to choose
            // the collection's source types.
            this.sourceAndSubSourceType = new Tuple<DM2ContentIndexingMsg.CloudSourceType, DM2ContentIndexingMsg.CloudSubSourceType>(DM2ContentIndexingMsg.CloudSourceType.NONE, DM2ContentIndexingMsg.CloudSubSourceType.SUBSOURCE_NONE);
        }

        #endregion

        #region Event

        /// <summary>
        /// These events let outside code create or delete subclients, create backup sets and supply
        /// plan details, with handlers writing their results into the event args.
        /// </summary>
        public event CreateSubclientEventHandler CreateSubclient;
        public event DeleteSubclientEventHandler DeleteSubclient;
        public event CreateBackupSetEventHandler CreateBackupSet;
        public event GetPlanDetailEventHandler GetPlanDetail;
        #endregion
    }
}
