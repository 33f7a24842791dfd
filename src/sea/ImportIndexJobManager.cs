/*
 * Builds and describes a content indexing job that imports an existing search index into a
 * datasource's core. Initialize loads the datasource info, may resolve the index server, creates
 * the query builder and loads the import properties. It then derives the query, source URLs and
 * literal parameters into _urlParams, which FormCIJobTaskRequest sends as a SOLR_IMPORT request.
 * GetQueryValue and GetImportSourceUrl are virtual and run inside Initialize, so subclasses must
 * have their fields ready first, and two constructors leave Initialize to the caller. The source
 * client comes from a constructor or from pseudoclientid.
 */
using com.pelvevel.biz.common;
using com.pelvevel.biz.Ediscovery;
using com.pelvevel.biz.search;

using Pelvevel.InfoRetrieval;
using IRBooleanOperator = DM2ContentIndexingMsg.IRBooleanOperator;

using CvEntitiesMsg;

using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib;

using JobManagerDataContract;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Linq;
using TMMsgMsg;
using Error = DM2ContentIndexingMsg.Error;

namespace com.pelvevel.biz.sea
{
    using DataType = TMMsgMsg.DataType;
    public class ImportIndexJobManager : BaseDatasourceCrawlJobManager
    {
        /// <summary>
        /// Built once by Initialize and sent unchanged in every request; it stays null until
        /// Initialize has run.
        /// </summary>
        protected List<NameValueMap> _urlParams;
        /// <summary>
        /// Zero means not yet known; the clientId property fills it from pseudoclientid.
        /// </summary>
        private int _clientId = 0;
        /// <summary>
        /// Either passed to a constructor or resolved from the datasource's cloud id by
        /// Initialize(true); it is sent as the request's index server.
        /// </summary>
        protected int indexServerId;

        protected int clientId
        {
            get
            {
                int parseVal;
                // Parses only while no positive id is cached, so a constructor-supplied
                // sourceClientId always wins. A pseudoclientid of "15" gives 15, while "abc", "0"
                // or a missing key leave 0, and the parse is tried again on the next read.
                if (_clientId <= 0 && importProps?.ContainsKey("pseudoclientid") == true
                    && int.TryParse(importProps["pseudoclientid"], out parseVal) && parseVal > 0)
                {
                    _clientId = parseVal;
                }
                return _clientId;
            }
        }
        protected DCubeDataContract.DataSourceInfo dsInfo { get; private set; }
        protected EdiscoveryQueryBuilder eQueryBuilder { get; private set; }
        /// <summary>
        /// Set by Initialize from GetAllProps; until then it is null, which the clientId property
        /// and the Exchange subclass guard with null-conditional checks.
        /// </summary>
        protected Dictionary<string, string> importProps { get; private set; }

        protected void Initialize(bool getIndexServer = false)
        {
            const string _FUNCTION_ = "ImportIndexJobManager:Initialize";
            Error error = new Error();
            // Requests the datasource with EDIT capability for this user; any failure is reported
            // through the ref error.
            dsInfo = dsHandler.GetDataSourceInfo(userId,
                    datasourceId,
                    DCubeCapability.EDIT,
                    0, ref error);

            // A nonzero errorCode from the lookup is rethrown as a CustomException carrying that
            // same code, before dsInfo itself is checked.
            if (error?.errorCode != 0)
            {
                throw new CustomException(error.errorCode, $"Failed to get datasource information. Error: [{error.errLogMessage}]");
            }
            if (dsInfo == null)
            {
                throw new CustomException((int)ErrorCode.SOLR_BDS_NULL_DSINFO, string.Format("Invalid datasource information provided: [{0}]", datasourceId));
            }
            // Only the three-argument constructor asks for this; the other constructors already
            // hold an index server id.
            if (getIndexServer)
            {
                indexServerId = AnalyticsEngineImpl.GetIndexServerClientIdByCloudId(dsInfo.cloudID);
                if (indexServerId <= 0)
                {
                    throw new CustomException((int)ErrorCode.SOLR_BDS_NULL_INDEX_SERVER, string.Format("Unable to get index server from this cloudId: [{0}]", dsInfo.cloudID));
                }
            }

            // The query builder must exist before GetQueryValue and GetImportSourceUrl below,
            // because both of them use it.
            eQueryBuilder = new EdiscoveryQueryBuilder(datasourceId, dsInfo.dataSourceType);
            // Properties are loaded before the query and URLs are built, since clientId and the
            // subclass's subclient ids are read from them.
            importProps = GetAllProps();
            // literalproperties holds XML read into NameValueMaps. A missing property, empty XML
            // or a map without entries leaves an empty parameter list.
            string literalValue = (importProps?.Count> 0 && importProps.ContainsKey("literalproperties")) ? importProps["literalproperties"] : string.Empty;
            List<NameValueMap> prop = new List<NameValueMap>();
            if (!string.IsNullOrEmpty(literalValue))
            {
                logger.DebugLvl(_FUNCTION_, 10, "Literal property: [" + literalValue + "]");
                NameValueMaps map = new NameValueMaps();
                XMLHelper.ReadXml(literalValue, map);
                prop = map?.nameValues?.Count > 0 ? map.nameValues : prop;
            }
            // Combines the literal properties, the START parameter, the query and the
            // comma-separated source URLs. Any exception from these virtual builders escapes the
            // constructor.
            _urlParams = eQueryBuilder.GetImportIndexParamsWithLiteral( prop,
                EdiscoveryMappedParams.START, GetQueryValue(), GetImportSourceUrl());
        }

        protected ImportIndexJobManager()
        {
        }

        /// <summary>
        /// Passes the ids to the base and takes the index server given; the subclass sets its own
        /// fields and then calls Initialize itself.
        /// </summary>
        protected ImportIndexJobManager(int userId, int datasourceId, int localeId, int indexServerId) : base(userId, datasourceId, localeId)
        {
            this.indexServerId = indexServerId;
        }

        public ImportIndexJobManager(int userId, int datasourceId, int localeId) : base(userId, datasourceId, localeId)
        {
            // Runs Initialize with the index server lookup, so the datasource's cloud id must map
            // to an index server or construction fails.
            Initialize(true);
        }

        public ImportIndexJobManager(int userId, int datasourceId,
            int localeId, int indexServerId, int sourceClientId) : base(userId, datasourceId, localeId)
        {
            // Both ids are checked before any lookup. _clientId is set before Initialize so the
            // query and source URLs use this client instead of pseudoclientid.
            if (indexServerId <= 0)
            {
                throw new CustomException((int)ErrorCode.SERVER_INVALID_PARAMS, String.Format("Invalid index server Id: [{0}]", indexServerId));
            }
            if (sourceClientId <= 0)
            {
                throw new CustomException((int)ErrorCode.SERVER_INVALID_PARAMS, String.Format("Invalid source client Id: [{0}]", sourceClientId));
            }
            this.indexServerId = indexServerId;
            _clientId = sourceClientId;

            Initialize();
        }

        protected override CreateTaskReq FormCIJobTaskRequest()
        {
            CreateTaskReq req = new CreateTaskReq();

            req.processinginstructioninfo = new ProcessingInstructionInfo()
            {
                locale = new LocaleEntity() { _type_ = EntityType.MMLOCALE_ENTITY, localeId = localeId },
                formatFlags = new PIOutputFormatFlags() { ignoreUnknownTags = true, skipIdToNameConversion = true },
                user = new UserEntity() { userId = userId }
            };

            // Unlike the mailbox and database managers, this task carries no association; the
            // index server and the source are given in the content indexing and import options.
            req.taskInfo = new TaskInfo()
            {
                task = new Task()
                {
                    ownerId = (uint)userId,
                    policyType = PolicyType.SDT_DATAPROTECTION_POLICY,
                    taskType = TaskType.IMMEDIATE,
                    initiatedFrom= InitFromType.directApi
                },
                subTasks = new List<SubTaskInfo>()
                {
                    new SubTaskInfo()
                    {
                         // The target URL is recomputed from dsInfo on each call, while the URL
                         // parameters are the ones fixed by Initialize.
                         subTaskOperation = TModifyOperationType.MODIFY,
                         subTask = new SubTask()
                         {
                            subTaskType = SubTaskType.MMDM_JOB_DATAPROTECT,
                            operationType = TaskOperationType.TM_TASK_OPTYPE_EXCHANGE_ENCRYPTION,
                         },
                        options = new JobOption()
                        {
                            adminOpts = new AdminOption()
                            {
                                contentIndexingOption = new ContentIndexingOption()
                                {
                                    idaType = DataType.DBA_BACKUP_DATA,
                                    onlineCrawlJob = true,
                                    crawlType = CrawlType.CRAWL_JOB,
                                    indexServer = new ClientEntity() { clientId = indexServerId},
                                    clients = new List<ClientEntity>()
                                    {
                                        new ClientEntity()
                                        {
                                            clientId = 2
                                        }
                                    },
                                    dataSourceId = datasourceId,
                                    reanalyze = CrawlOperation == StartCrawlOption.FULL_START
                                },
                                analyticsRequestOption = new AnalyticsRequestOption()
                                {
                                    opType = AnalyticsRequestOperationType.SOLR_IMPORT,
                                    analyticsSolrImportOption = new AnalyticsSolrImportReq()
                                    {
                                        url = GetImportTargetUrl(),
                                        urlParams = _urlParams
                                    }
                                }
                            },
                        }
                    }
                },  
            };
            return req;
        }


        protected override List<EJobType> GetJobTypes()
        {
            return new List<EJobType> { EJobType.BACKUP_EXCHANGE_MAILBOX_BY_ONEPASS };
        }

        protected override List<int> GetJobIds(JobListCategory category)
        {
            return null;
        }

        /// <summary>
        /// The import is tracked by its source client; subclasses that import per subclient give the ids.
        /// </summary>
        protected override List<int> GetSubClientIdsList()
        {
            return null;
        }

        protected override int GetEntityId()
        {
            // Goes through the clientId property, so a first read may still parse pseudoclientid.
            return clientId;
        }

        protected override CvEntitiesDataContract.GenericEntity GetGenericEntity()
        {
            // The entity is the source client, the same id GetEntityId returns.
            return new CvEntitiesDataContract.GenericEntity() { _type_ = CvEntitiesDataContract.EntityType.CLIENT_ENTITY, clientId = clientId };
        }

        protected override List<string> GetPropNames()
        {
            // Names the properties read from importProps by this class and its Exchange subclass:
            // the pseudo client id, the backed-up subclient ids and the literal properties.
            return new List<string>() { "pseudoclientid", "backedupsubclientids", "literalproperties" };
        }

        protected virtual string GetImportTargetUrl()
        {
            // Built from the datasource's cloud id, client id and actual core name, so it needs
            // the dsInfo loaded by Initialize.
            return eQueryBuilder.GetImportTargetUrl( dsInfo.cloudID, dsInfo.clientId, dsInfo.actualCoreName);
        }

        protected virtual string GetImportSourceUrl()
        {
            string url = string.Empty;
            // Each CI server found for the source client becomes one source URL, so two servers
            // give "u1,u2".
            var servers = SearchImpl.getCIServerForFSClientId( clientId, true);
            // Finding no servers means the client id, whether given or parsed, cannot be imported
            // from.
            if(!(servers?.Count > 0))
            {
                throw new CustomException((int)ErrorCode.SERVER_INVALID_PARAMS, String.Format("Invalid source client Id: [{0}]", clientId));
            }
            url = string.Join(",", servers.Select(c=> eQueryBuilder.FormImportIndexSourceUrl( c, null)).ToList());

            logger.DebugLvl("ImportIndexCrawlJobManager:GetImportSourceUrlFromSourceClientId", 10, "Import source url: [" + url + "]");
            return url;
        }

        protected virtual string GetQueryValue()
        {
            // The final query is the CLIENTID clause AND the APPTYPE clause AND NOT the skipped
            // CISTATE, so documents marked skipped are left out of the import.
            var cQuery = eQueryBuilder.BuildQuery("CLIENTID", new List<string> { clientId.ToString() }, false);
            var aQuery = eQueryBuilder.BuildQuery("APPTYPE", new List<string> { GetAppTypeFromDatasource().ToString() }, false);
            var skipped = eQueryBuilder.BuildNOTOperator("CISTATE", Constants.CI_STATE_SKIPPED_FS, IRBooleanOperator.IROP_NONE);
            return eQueryBuilder.BuildQuery(new List<string> { cQuery, aQuery, skipped }, IRBooleanOperator.IROP_AND);
        }

        protected virtual int GetAppTypeFromDatasource()
        {
            int appTypeId = 0;
            // GetQueryValue has already read clientId, which caches any parsed pseudoclientid in
            // _clientId; the local FS case reads that field directly.
            switch (dsInfo.dataSourceType)
            {
                case SEDSType.SEARCH_DS_TYPE_LOCAL_FS:
                    appTypeId = new dmClient().GetFSAgentAppType(_clientId);
                    break;
                case SEDSType.SEARCH_DS_TYPE_BOX:
                case SEDSType.SEARCH_DS_TYPE_DRIVE:
                case SEDSType.SEARCH_DS_TYPE_DROPBOX:
                    // Box, Drive and Dropbox share the cloud apps app type.
                    appTypeId = APPTYPECONSTANTS.CV_APPTYPE_CLOUD_APPS;
                    break;
                case SEDSType.SEARCH_DS_TYPE_REMOTE_FS:
                    appTypeId = 78;
                    break;
                // Exchange, Office 365, SharePoint Online, OneDrive for Business and any unlisted
                // type keep 0, which the APPTYPE clause then carries as "0".
                case SEDSType.SEARCH_DS_TYPE_EXCHANGE:
                    break;
                case SEDSType.SEARCH_DS_TYPE_OFFICE365:
                    break;
                case SEDSType.SEARCH_DS_TYPE_SHAREPOINT_ONLINE:
                    break;
                case SEDSType.SEARCH_DS_TYPE_ONEDRIVE_FOR_BUSINESS:
                    break;
                default:
                    break;
            }

            logger.DebugLvl("ImportIndexCrawlJobManager:GetAppTypeFromDatasource", 10, String.Format("Return apptypeId: [{0}]", appTypeId));
            return appTypeId;
        }
    }
}
