/*
 * Builds the content-indexing crawl job request for a datasource whose content is backed-up data,
 * after working out which client or client group and which subclients the job covers. Each
 * constructor records in _status what the caller supplied, checks it, and then calls Initialize.
 * Initialize reads the datasource properties and fills in whichever of _entityId and _subIds is
 * missing. For plan-based configs it also sets importingJobEnabled from the plan's policy
 * attributes, caching the result per plan, and it may look up an index server. The overrides below
 * read this shared state: FormCIJobTaskRequest builds a per-storage-policy request on the normal
 * path, or a single request tied to the index server when importing is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.pelvevel.constants;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using DM2ContentIndexingMsg;
using System.Threading.Tasks;
using CvEntityMgrMsg = CvEntitiesMsg;

namespace com.pelvevel.biz.sea
{/// <summary>
 /// this is for backedUp datasource
 /// </summary>
    public class BackedUpDatasourceCrawlJobManager : BaseDatasourceCrawlJobManager
    {        
        /// <summary>
        /// Records which identifiers the constructor received, so Initialize knows what to look up:
        /// None reads the client from properties and the subclients from the hierarchy,
        /// SubclientIdGiven derives the client, ClientIdGiven derives the subclients, and
        /// ClientIdAndSubClientIdGiven falls to the default case, where nothing is looked up.
        /// </summary>
        protected enum InputStatus
        {
            None,
            SubclientIdGiven,
            ClientIdGiven,
            ClientIdAndSubClientIdGiven
        }
        /// <summary>
        /// Datasource properties returned by GetAllProps during Initialize; only the pseudoclientid
        /// and dcplanid keys are read from it.
        /// </summary>
        private Dictionary<string, string> _propDic;
        /// <summary>
        /// Defaults to CLIENT and is changed only by the entity-and-subclients constructor.
        /// CLIENT_GROUP is the one type allowed to have no subclients, and it switches the request
        /// to clientGroupEntity.
        /// </summary>
        protected CvEntitiesMsg.EntityType _entityType = CvEntitiesMsg.EntityType.CLIENT;
        /// <summary>
        /// Set only by the constructor that takes no ids. The other constructors leave it null
        /// unless Initialize creates it for a PLAN_CONFIG plan, so GetPropNames can return null.
        /// </summary>
        protected List<string> _propNames;
        private PlanConfig _planConfig;
        /// <summary>
        /// Subclients the job covers. They are supplied by the caller or filled from the client
        /// hierarchy, and their storage policies drive the normal request path.
        /// </summary>
        protected List<int> _subIds;
        /// <summary>
        /// Client id, or client group id when _entityType is CLIENT_GROUP. It is supplied by the
        /// caller, parsed from pseudoclientid, or derived from the first subclient.
        /// </summary>
        protected int _entityId;
        protected InputStatus _status;
        /// <summary>
        /// Protected so that a value of DC_GENERAL_CRAWL makes Initialize look up an index server
        /// even when importing is disabled.
        /// </summary>
        protected DM2ContentIndexingMsg.DCubeCrawlType crawlType = DM2ContentIndexingMsg.DCubeCrawlType.DC_BACKED_UP;

        /// <summary>
        /// Set only on the PLAN_CONFIG path and otherwise stays false. It selects which branch
        /// FormCIJobTaskRequest builds.
        /// </summary>
        private bool importingJobEnabled;
        /// <summary>
        /// Filled only when importing is enabled or the crawl type is general. Its clientId becomes
        /// the mediaAgentId of the importing request.
        /// </summary>
        protected DM2ContentIndexingMsg.CIServer _indexServer;

        /// <summary>
        /// Leaves all fields at their defaults and skips Initialize.
        /// </summary>
        public BackedUpDatasourceCrawlJobManager() { }
        /// <summary>
        /// No ids given: the client comes from the pseudoclientid property. The subclients come
        /// from the hierarchy query rather than from backedupsubclientids, which is requested here
        /// but not read in Initialize.
        /// </summary>
        public BackedUpDatasourceCrawlJobManager(int userId, int datasourceId, int localeId, PlanConfig planConfig) : base(userId, datasourceId, localeId)
        {
            _status = InputStatus.None;
            _propNames = new List<string>() { "pseudoclientid", "backedupsubclientids" };
            Initialize(planConfig);
        }
        /// <summary>
        /// The client is later derived from the first subclient in the list.
        /// </summary>
        public BackedUpDatasourceCrawlJobManager(int userId, int datasourceId, int localeId, PlanConfig planConfig, List<int> subclientIdList) : base(userId, datasourceId, localeId)
        {

            // The lifted comparison null > 0 is false, so both a null list and an empty list reach
            // the throw.
            if (!(subclientIdList?.Count > 0))
            {
                throw new DM2WebLib.CustomException(11530, $"Empty subclient Ids input for this datasource: [{datasourceId}]");
            }
            _status = InputStatus.SubclientIdGiven;
            _subIds = subclientIdList;
            Initialize(planConfig);
        }
        /// <summary>
        /// Only the client is given; Initialize fetches its backed-up subclients from the
        /// hierarchy.
        /// </summary>
        public BackedUpDatasourceCrawlJobManager(int userId, int datasourceId, int localeId, PlanConfig planConfig, int clientId) : base(userId, datasourceId, localeId)
        {
            if (clientId <= 0)
            {
                throw new DM2WebLib.CustomException(10552, $"Invalid client Id input: [{clientId}] for this datasource: [{datasourceId}]");
            }
            _status = InputStatus.ClientIdGiven;
            _entityId = clientId;
            Initialize(planConfig);
        }
        /// <summary>
        /// Both the entity and its subclients are given, so Initialize's switch does no lookup and
        /// only the final validity check applies.
        /// </summary>
        public BackedUpDatasourceCrawlJobManager(int userId, int datasourceId, int localeId, PlanConfig planConfig, int entityId, CvEntitiesMsg.EntityType entityType, List<int> subclientIdList) : base(userId, datasourceId, localeId)
        {
            if (entityId <= 0)
            {
                throw new DM2WebLib.CustomException(10552, $"Invalid client Id input: [{entityId}] for this datasource: [{datasourceId}]");
            }

            // A client group may arrive with no subclients; any other entity type needs at least
            // one.
            if (entityType != CvEntitiesMsg.EntityType.CLIENT_GROUP)
            {
                if (!(subclientIdList?.Count > 0))
                {
                    throw new DM2WebLib.CustomException(11530, $"Empty subclient Ids input for this datasource: [{datasourceId}]");
                }
            }
            _status = InputStatus.ClientIdAndSubClientIdGiven;
            _entityId = entityId;
            _entityType = entityType;
            _subIds = subclientIdList;
            Initialize(planConfig);
        }

        /// <summary>
        /// Sets none of the constructor state and does not call Initialize: _status stays None and
        /// _propNames stays null.
        /// </summary>
        public BackedUpDatasourceCrawlJobManager(int userId, int datasourceId, int localeId) : base(userId, datasourceId, localeId) { }

        /// <summary>
        /// Runs once at the end of each id-taking constructor. In order, it resolves plan settings,
        /// resolves missing ids with a final check, and then resolves the index server. Each
        /// failure throws CustomException, so a half-initialised object is never returned.
        /// </summary>
        protected void Initialize(PlanConfig planConfig)
        {
            string logTag = nameof(BackedUpDatasourceCrawlJobManager) + ":" + nameof(Initialize);
            _planConfig = planConfig;

            //Attributes that we are looking for for possible overriden attributes.
            if (planConfig == PlanConfig.PLAN_CONFIG)
            {
                // The constructors that take ids leave _propNames null, so it is created here
                // before dcplanid is appended. The dcplanid lookup below relies on _propDic
                // containing that key.
                _propNames = _propNames ?? new List<string>();
                _propNames.Add("dcplanid");
            }
            // Read after _propNames is final, because the dcplanid and pseudoclientid values are
            // taken from this dictionary.
            _propDic = GetAllProps();
            if (planConfig == PlanConfig.PLAN_CONFIG)
            {

                // A missing key, a non-numeric value or a non-positive value all give 0, which the
                // check below rejects. For example, "42" gives 42 and "abc" gives 0.
                int planId = _propDic?.ContainsKey("dcplanid") == true && int.TryParse(_propDic["dcplanid"], out int temp) && temp > 0
                    ? temp
                    : 0;
                //If plan Id is valid, look for EE and CE enabled information associated with this rule.
                if (planId <= 0)
                {
                    throw new DM2WebLib.CustomException(11531, $"There is no valid plan Id for this datasource: [{datasourceId}]");
                }
                // One entry per plan; for plan 42 the key is Analytics_Plan_42_EE_CE. It stores
                // only the importing flag.
                string cacheKey = $"Analytics_Plan_{planId}_EE_CE";
                var res = DM2WebLib.DM2Cache.CacheImpl.Get(
                    cacheKey, DM2WebLib.DM2Cache.CacheImpl.CacheEntity.Analytics);
                if (res != null)
                {
                    // The cast relies on the cached value being the bool written by AddWithExpiry
                    // below under the same key.
                    importingJobEnabled = (bool)res;
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(
                        logTag, (byte)DebugMessageLevel.L3_FINE_LOGIC,
                        $"Reading plan [{planId}] ee and ce config from cache," +
                        $"importing metadata index enabled: [{importingJobEnabled}]");
                }
                else
                {
                    // Fetches the plan's data classification and content indexing policy
                    // attributes; their values decide the flag below.
                    var planAttributes = new DM2WebDB.dmClient()
                        .GetAttributeValueFromAPP_PlanProp(
                        planId,
                        new List<string>() { "Data classification policy", "Content Indexing Policy" });

                    // Importing is enabled when no attributes come back, or when none of them
                    // parses to a positive integer. For example, values "0" and "" give true,
                    // while "0" and "7" give false.
                    importingJobEnabled = !(planAttributes?.Count > 0) || !planAttributes.Any(t => { return int.TryParse(t.Value, out int attrValue) && attrValue > 0; });
                    // Caches the flag with an expiry, so later managers for the same plan skip the
                    // database read until it lapses.
                    DM2WebLib.DM2Cache.CacheImpl.AddWithExpiry(
                        cacheKey, importingJobEnabled, DM2WebLib.DM2Cache.CacheImpl.CacheEntity.Analytics, 0, 300);
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(
                        logTag, (byte)DebugMessageLevel.L3_FINE_LOGIC,
                        $"Reading plan [{planId}] ee and ce config from DB," +
                        $"importing metadata index enabled: [{importingJobEnabled}]");
                }
            }

            //Determine client perspective, from above, we figured out which one of them is available
            switch (_status)
            {
                // Nothing was supplied, so the client comes from the pseudoclientid property,
                // parsed the same way as dcplanid, and its subclients come from the hierarchy.
                case InputStatus.None:
                    _entityId = _propDic?.ContainsKey("pseudoclientid") == true && int.TryParse(_propDic["pseudoclientid"], out int temp1) && temp1 > 0 ? temp1 : 0;

                    if (_entityId <= 0)
                    {
                        throw new DM2WebLib.CustomException(10552, $"Invalid client Id [{_entityId}] for this datasource [{datasourceId}]");
                    }
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(logTag, (byte)DebugMessageLevel.L3_FINE_LOGIC, $"Client Id [{_entityId}] for this datasource Id [{datasourceId}]");
                    // Must come after _entityId is set, because the local function captures
                    // _entityId and queries the hierarchy for that client.
                    _subIds = getBackupSubClientIds();
                    break;
                // The client id is already set by the constructor, so only its backed-up
                // subclients are fetched.
                case InputStatus.ClientIdGiven:
                    _subIds = getBackupSubClientIds();
                    break;
                // Only the first subclient is used to find the owning client; the constructor
                // guaranteed the list is non-empty.
                case InputStatus.SubclientIdGiven:
                    _entityId = new DM2WebDB.dmClient().GetClientIdBySubclient(_subIds[0], true);
                    break;
                // Reached for ClientIdAndSubClientIdGiven, where both values came from the caller.
                default:
                    break;
            }

            // Rejects a negative entity id. It also rejects an empty or null subclient list,
            // except for a client group; a zero entity id passes this check.
            if (_entityId < 0 || ((!(_subIds?.Count > 0)) && (_entityType != CvEntitiesMsg.EntityType.CLIENT_GROUP)))
            {
                throw new DM2WebLib.CustomException(10552, $"Invalid client Id [{_entityId}] or backedup subclientIds" + $" for this datasource [{datasourceId}]");
            }

            
            // get server for importing indexing job
            if (importingJobEnabled || crawlType== DM2ContentIndexingMsg.DCubeCrawlType.DC_GENERAL_CRAWL)
            {
                // The tuple's first item is the cloud id used by both lookups; the second is
                // passed only to getSEAServer.
                var storageInfo = dbHandler.GetCloudId(datasourceId, userId, 0);
                // Importing resolves a content-indexing server by cloud id; the general-crawl case
                // resolves a search server from both tuple values.
                _indexServer = importingJobEnabled
                    ? dataService.CIServerImpl.getCIServerByCloudId(storageInfo.Item1)
                    : SEACommonUtils.getSEAServer(storageInfo.Item1, storageInfo.Item2);
                // A null server or a non-positive clientId both throw.
                if (!(_indexServer?.clientId > 0))
                {
                    throw new DM2WebLib.CustomException(10554,
                        $"Could not find valid index server for this datasource [{datasourceId}]");
                }
            }

            // Queries the client hierarchy for _entityId as a non-deleted CLIENT with backup data
            // included, then returns the subclient id of each entity returned.
            List<int> getBackupSubClientIds()
            {
                AppMsg.GetEntityHierarchyRequest req = new AppMsg.GetEntityHierarchyRequest()
                {
                    association = new AppMsg.Associations()
                    {
                        entity = new List<CvEntitiesMsg.GenericEntity>()
                        {
                            new CvEntitiesMsg.GenericEntity()
                            {
                                clientId = _entityId,
                                entityType = (int)CvEntitiesMsg.EntityType.CLIENT,
                                flags = new CvEntitiesMsg.EntityFlags()
                                {
                                     deleted = false
                                }
                            }
                        }
                    },
                    processinginstructioninfo = new CvEntitiesMsg.ProcessingInstructionInfo()
                    {
                        user = new CvEntitiesMsg.UserEntity() { userId = userId },
                        locale = new CvEntitiesMsg.LocaleEntity() { localeId = localeId }
                    },
                    withBackup = true
                };

                DM2WebDB.dmClient c = new DM2WebDB.dmClient();
                AppMsg.GetEntityHierarchyResponse response = c.GetClientHierarchy(req);
                // Any error object in the response aborts with its code and message, even if
                // entities were also returned.
                if (response?.error != null)
                {
                    throw new DM2WebLib.CustomException(10552, $"Failed to get subclients for this datasource [{datasourceId}]. " +
                        $"ErrorCode: [{response.error.errorCode }]. Error: [{ response.error.errorMessage}]");
                }

                // Returns one id per returned entity, in response order, without removing
                // duplicates. An empty or null list throws below.
                if (response?.entity != null && response.entity.Count> 0)
                {
                    return response.entity.Select<CvEntitiesMsg.GenericEntity, int>(t => t.subclientId).ToList<int>();
                    
                }
                throw new DM2WebLib.CustomException(10552, $"No backed up subclients for this datasource [{datasourceId}]");
            }
        }

        /// <summary>
        /// Virtual, so a subclass can replace how storage policies are found for _subIds; the
        /// normal request path makes one request per id returned.
        /// </summary>
        protected virtual List<int> GetStoragePolicyList()
        {
            return new DM2WebDB.dmClient().GetStoragePolicyIdListForSubClientIdList(_subIds);
        }

        /// <summary>
        /// Returns the subclients resolved in Initialize rather than querying again.
        /// </summary>
        protected override List<int> GetSubClientIdsList()
        {
            return _subIds;
        }

        /// <summary>
        /// Builds the crawl task. With importing disabled it makes one admin-job request per
        /// storage policy; with importing enabled it makes one disabled-task request for the client
        /// and index server. Either way it returns only the first request built.
        /// </summary>
        protected override TMMsgMsg.CreateTaskReq FormCIJobTaskRequest()
        {
            DM2WebDB.dmGlobalParam dbGlobalParam = new DM2WebDB.dmGlobalParam();
            // Defaults to 10 streams. The global parameter is parsed with Int32.Parse, so a
            // non-numeric stored string throws FormatException.
            int maxStreams = 10;
            object value = dbGlobalParam.GetGlobalParam("ActivateJobsMaximunNumberOfStreams");
            if (value == null)
            {
                maxStreams = 10;
            }
            else
            {
                maxStreams = Int32.Parse((string)value);
            }

            List<TMMsgMsg.CreateTaskReq> taskListRequest = null;

            // Normal path: each storage policy of the subclients becomes one request.
            if (!importingJobEnabled)
            {
                var storagePolicyIds = GetStoragePolicyList();
                taskListRequest = new List<TMMsgMsg.CreateTaskReq>();

                storagePolicyIds
                .ForEach(t =>
                {
                    // Each request is associated with storage policy t. The backup level is FULL
                    // for a FULL_START crawl and INCREMENTAL otherwise, and reanalyze follows the
                    // same condition.
                    taskListRequest.Add(new TMMsgMsg.CreateTaskReq()
                    {
                        processinginstructioninfo = new CvEntitiesMsg.ProcessingInstructionInfo()
                        {
                            locale = new CvEntitiesMsg.LocaleEntity() { _type_ = CvEntitiesMsg.EntityType.LOCALE, localeId = this.localeId },
                            formatFlags = new CvEntitiesMsg.PIOutputFormatFlags() { ignoreUnknownTags = true, skipIdToNameConversion = true },
                            user = new CvEntitiesMsg.UserEntity() { userId = this.userId }
                        },
                        taskInfo = new TMMsgMsg.TaskInfo()
                        {
                            task = new TMMsgMsg.Task()
                            {
                                taskFlags = new TMMsgMsg.TaskFlags() { disabled = false, isEdgeDrive = false },
                                policyType = TMMsgMsg.PolicyType.DATA_PROTECTION,
                                taskType = TMMsgMsg.TaskType.IMMEDIATE,
                                initiatedFrom = TMMsgMsg.InitFromType.COMMAND_LINE,
                                isEditing = false,
                                ownerId = (uint)this.userId,

                            },
                            associations = new List<CvEntitiesMsg.GenericEntity>() { new CvEntitiesMsg.GenericEntity(){ storagePolicyId = t } },
                            subTasks = new List<TMMsgMsg.SubTaskInfo>()
                            {
                                new TMMsgMsg.SubTaskInfo()
                                {

                                    // An admin job whose content-indexing options carry the entity
                                    // and datasource. The stream limit from above goes into the
                                    // auxcopy options.
                                    subTask = new TMMsgMsg.SubTask()
                                    {
                                        subTaskType = TMMsgMsg.SubTaskType.NORMAL,
                                        operationType = TMMsgMsg.TaskOperationType.ADMIN_JOB
                                    },

                                    options = new TMMsgMsg.JobOption()
                                    {
                                        backupOpts = new TMMsgMsg.BackupOption()
                                        {
                                            mediaOpt = new TMMsgMsg.MediaBkpOption()
                                            {
                                                auxcopyJobOption = new TMMsgMsg.AuxcopyOption()
                                                {
                                                    allCopies = true,
                                                    useMaximumStreams = false,
                                                    maxNumberOfStreams = maxStreams, /* these values are set from above*/
                                                    mediaAgent = new CvEntitiesMsg.MediaAgentEntity()
                                                    {
                                                        mediaAgentId = 0,
                                                        _type_ = CvEntitiesMsg.EntityType.MEDIA_AGENT,
                                                        mediaAgentName = string.Empty
                                                    }
                                                }
                                            },
                                            backupLevel = this.CrawlOperation == Ediscovery.StartCrawlOption.FULL_START ?
                                            TMMsgMsg.BackupLevel.FULL :
                                            TMMsgMsg.BackupLevel.INCREMENTAL
                                        },
                                        restoreOptions = new TMMsgMsg.RestoreOption()
                                        {
                                            virtualServerRstOption = new TMMsgMsg.VirtualServerRestoreOption()
                                            {
                                                isBlockLevelReplication = false
                                            }
                                        },
                                        adminOpts = new TMMsgMsg.AdminOption()
                                        {
                                            contentIndexingOption = new TMMsgMsg.ContentIndexingOption()
                                            {
                                                clients = this.GetEntityType() == CvEntitiesMsg.EntityType.CLIENT ?
                                                new List<CvEntitiesMsg.ClientEntity>()
                                                    {
                                                        new CvEntitiesMsg.ClientEntity()
                                                        {
                                                            // Exactly one of clients or clientGroupEntity is
                                                            // set, chosen by _entityType; both use the same
                                                            // entity id.
                                                            clientId = this.GetEntityId()
                                                        }
                                                    } : null,
                                                        clientGroupEntity = GetEntityType() == CvEntitiesMsg.EntityType.CLIENT_GROUP ?
                                                        new CvEntitiesMsg.ClientGroupEntity() { clientGroupId = this.GetEntityId() } : null,
                                                fileAnalytics = false,
                                                subClientBasedAnalytics = false,
                                                reanalyze = this.CrawlOperation == Ediscovery.StartCrawlOption.FULL_START,
                                                operationType = 2,
                                                dataSourceId = datasourceId
                                            }
                                        }
                                    },
                                    subTaskOperation = TMMsgMsg.TModifyOperationType.MODIFY
                                }
                            }


                        }
                    });
                });
            }
            else
            {
                // Importing path: one request whose association pairs the client with the index
                // server as media agent. It relies on _indexServer having been set in Initialize.
                taskListRequest = new List<TMMsgMsg.CreateTaskReq>
                {
                    new TMMsgMsg.CreateTaskReq()
                    {
                        // Same locale, format flags and user as the normal path.
                        processinginstructioninfo = new CvEntitiesMsg.ProcessingInstructionInfo()
                        {
                            locale = new CvEntitiesMsg.LocaleEntity()
                            {
                                _type_ = CvEntitiesMsg.EntityType.LOCALE,
                                localeId = this.localeId
                            },
                            formatFlags = new CvEntitiesMsg.PIOutputFormatFlags()
                            {
                                ignoreUnknownTags = true,
                                skipIdToNameConversion = true
                            },
                            user = new CvEntitiesMsg.UserEntity() { userId = this.userId },
                        },
                        taskInfo = new TMMsgMsg.TaskInfo
                        {
                            associations = new List<CvEntitiesMsg.GenericEntity>() { new CvEntitiesMsg.GenericEntity(){clientId= _entityId, mediaAgentId= _indexServer.clientId} },
                            task = new TMMsgMsg.Task()
                            {
                                ownerId = (uint)this.userId,
                                taskType = TMMsgMsg.TaskType.IMMEDIATE,
                                initiatedFrom = TMMsgMsg.InitFromType.COMMAND_LINE,
                                taskFlags = new TMMsgMsg.TaskFlags()
                                {
                                    disabled = true
                                },
                            },
                            subTasks = new List<TMMsgMsg.SubTaskInfo>()
                             {
                                 new TMMsgMsg.SubTaskInfo()
                                 {
                                     // Content indexing reads backup data for the client, with
                                     // subclient-based analytics and a subclient content summary
                                     // browse scoped to _entityId.
                                     subTaskOperation = TMMsgMsg.TModifyOperationType.MODIFY,
                                     subTask = new TMMsgMsg.SubTask()
                                     {
                                     subTaskType = TMMsgMsg.SubTaskType.NORMAL,
                                     operationType = TMMsgMsg.TaskOperationType.ADMIN_JOB
                                     },
                                     options = new TMMsgMsg.JobOption()
                                     {
                                        backupOpts = new TMMsgMsg.BackupOption()
                                        {
                                            mediaOpt = new TMMsgMsg.MediaBkpOption()
                                            {
                                                auxcopyJobOption = new TMMsgMsg.AuxcopyOption()
                                                {
                                                    maxNumberOfStreams = maxStreams, /* these values are set from above*/
                                                    allCopies = true, 
                                                    useMaximumStreams = false
                                                    
                                                }
                                            }
                                        },
                                        adminOpts = new TMMsgMsg.AdminOption()
                                        {
                                            contentIndexingOption = new TMMsgMsg.ContentIndexingOption()
                                            {
                                                idaType = TMMsgMsg.DataType.BACKUP_DATA,
                                                reanalyze = CrawlOperation == Ediscovery.StartCrawlOption.FULL_START,
                                                fileAnalytics = false,
                                                subClientBasedAnalytics = true,
                                                browseOptions = new databrowseMsg.BrowseRequest()
                                                {
                                                    opType = databrowseMsg.BrowseOperation.SUBCLIENT_CONTENT_SUMMARY,
                                                    entity = new CvEntitiesMsg.GenericEntity()
                                                    {
                                                        clientId = _entityId

                                                    }
                                                },
                                                clients = new List<CvEntitiesMsg.ClientEntity>()
                                                {
                                                    new CvEntitiesMsg.ClientEntity()
                                                    {
                                                        // Always typed CLIENT and using _entityId, even when
                                                        // _entityType is CLIENT_GROUP.
                                                        clientId = _entityId,
                                                        _type_ = CvEntitiesMsg.EntityType.CLIENT
                                                    }
                                                },
                                                dataSourceId = datasourceId
                                            }
                                        },
                                        restoreOptions = new TMMsgMsg.RestoreOption()
                                        {
                                            virtualServerRstOption = new TMMsgMsg.VirtualServerRestoreOption()
                                            {
                                                isBlockLevelReplication = false
                                            },
                                            commonOptions = new TMMsgMsg.RestoreCommonOptions()
                                            {
                                                syncRestore = false
                                            }
                                        },
                                      }
                                    }
                                }
                            }
                        },

                };
            }
            // Only the first request is returned. With several storage policies the rest are
            // discarded, and with no policies the result is null.
            return taskListRequest?.Count > 0 ? taskListRequest[0] : null;
        }

        /// <summary>
        /// Reads the datasource's crawl job list. LatestJob gets just the first id; any other
        /// category gets the whole list. Both return null when there are no jobs.
        /// </summary>
        protected override List<int> GetJobIds(JobManagerDataContract.JobListCategory category)
        {
            DM2WebDB.sea.dbDatasourceHandler dbHandler = new DM2WebDB.sea.dbDatasourceHandler();

            //get crawl job choosen from table
            List<int> crawljobIdList = dbHandler.GetCIJobListForDatasource(datasourceId);
            // An empty list is only logged here; the null return is decided below.
            if (crawljobIdList == null || crawljobIdList.Count == 0)
            {
                logger.DebugLvl("GetJobIds", (byte)DebugMessageLevel.L10_TRACE_SERVICE, "There is no job listed in JMMisc table");
            }

            // Any category other than LatestJob returns the full list, or null if the list is
            // empty.
            if (category != JobManagerDataContract.JobListCategory.LatestJob)
            {
                if (crawljobIdList?.Count > 0)
                {
                    return crawljobIdList;
                }
                else
                {
                    return null;
                }

            }

            // LatestJob takes the first id in the order the database handler returned them.
            if (crawljobIdList?.Count > 0)
            {
                return new List<int>(){ crawljobIdList[0] };
            }
            return null;
        }

       
        /// <summary>
        /// This manager reports a single job type.
        /// </summary>
        protected override List<JobManagerDataContract.EJobType> GetJobTypes()
        {
            List<JobManagerDataContract.EJobType> ret =
            new List<JobManagerDataContract.EJobType>
            {
                JobManagerDataContract.EJobType.EACM_PST_CRAWL_TYPE
            };
            return ret;
        }

        /// <summary>
        /// Returns the id resolved in Initialize, which is a client group id when _entityType is
        /// CLIENT_GROUP.
        /// </summary>
        protected override int GetEntityId()
        {
            return _entityId;
        }

        protected CvEntitiesMsg.EntityType GetEntityType()
        {
            return _entityType;
        }

        /// <summary>
        /// Always typed CLIENT with _entityId, regardless of _entityType.
        /// </summary>
        protected override CvEntitiesDataContract.GenericEntity GetGenericEntity()
        {
            return new CvEntitiesDataContract.GenericEntity()
            {
                _type_ = Pelvevel.Modules.Core.Management.Contracts.CommonObjects.EntityType.CLIENT,
                clientId = _entityId
            };
        }


        /// <summary>
        /// Null for the constructors that take ids unless the plan config created the list.
        /// </summary>
        protected override List<string> GetPropNames()
        {
            return _propNames;
        }
    }
}
