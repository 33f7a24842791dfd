/*
 * Builds and launches backed-up V2 content indexing jobs for one datasource, scoped to a client or
 * a client group. The constructor validates the entity and subclient input, stores it in fields
 * inherited from BackedUpDatasourceCrawlJobManager, and then calls Initialize with the plan
 * configuration. FormCIJobTaskRequest is called by the base class whenever a job is launched or a
 * task template is requested. It reads the datasource's current access node client ids and puts
 * them, with the entity and the datasource id, into a single immediate admin subtask of type
 * V2_CONTENT_INDEXING.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CvAppManagerMsg;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using AppMsg;
using DM2WebDB;
using com.pelvevel.biz.Ediscovery;
using DM2WebDB.OConst;
using com.pelvevel.biz.sea.indexroomlite;
using static CvEntitiesMsg.ediscoveryOperation;

namespace com.pelvevel.biz.sea
{
    /// <summary>
    /// Differs from FileAnalyticsJobManager in crawl type and in the request it forms: it sets no
    /// stream limit, writes no client properties, and takes its access nodes from datasource
    /// properties.
    /// </summary>
    public class BackedUpV2DatasourceCrawlJobManager : BackedUpDatasourceCrawlJobManager
    {
        public BackedUpV2DatasourceCrawlJobManager(int userId, int datasourceId, int localeId, PlanConfig planConfig,
            Int32 entityId, CvEntitiesMsg.EntityType entityType, List<Int32> subclientIdList) : base(userId, datasourceId, localeId)
        {
            // The base constructor has already checked the user, datasource and locale ids; here a
            // zero or negative entity id is rejected with code 10552.
            if (entityId <= 0)
            {
                throw new DM2WebLib.CustomException(10552, 
                    String.Format("Invalid client Id input: [{0}] for this datasource: [{1}]", entityId, datasourceId));
            }

            // A client group may be crawled without an explicit subclient list, but every other
            // entity type needs at least one subclient id. A null list counts as empty, because
            // null?.Count > 0 evaluates to false, so code 11530 is thrown.
            if (entityType != CvEntitiesMsg.EntityType.CLIENT_GROUP)
            {
                if (!(subclientIdList?.Count > 0))
                {
                    throw new DM2WebLib.CustomException(11530,
                        String.Format("Empty subclient Ids input for this datasource: [{0}]", datasourceId));
                }
            }

            _propNames = new List<string>() { "pseudoclientid", "clientgroupid" };
            crawlType = DCubeCrawlType.BACKED_UP_V2_INDEXING;
            _status = InputStatus.ClientIdAndSubClientIdGiven;
            _entityId = entityId;
            _entityType = entityType;
            _subIds = subclientIdList;
            // Initialize is called after every field above is assigned, so anything it reads from
            // them sees this constructor's values.
            Initialize(planConfig);
        }

        /// <summary>
        /// Only builds the request and sends nothing itself. LauchJob submits the result, while
        /// GetTask and GetTaskInfo in the base class return it.
        /// </summary>
        protected override TMMsgMsg.CreateTaskReq FormCIJobTaskRequest()
        {
            // prepare latest access nodes list from Indexing datasource properties
            var v2AccessNodes = new DM2WebDB.sea.dbDatasourceHandler().GetDataSourceProperties(datasourceId, null,
                "accessnodeclientid", null);

            // Access nodes are read again on every call, so each request reflects the datasource
            // properties at that moment.
            List<CvEntitiesMsg.ClientEntity> accessNodes = new List<CvEntitiesMsg.ClientEntity>();
            // The lookup result is indexed by this datasource's id. Each property value must be a
            // numeric client id, because Int32.Parse throws FormatException otherwise, and one
            // malformed entry aborts forming the whole request.
            foreach (KeyValuePair<string, string> accessNode in v2AccessNodes[datasourceId])
            {
                CvEntitiesMsg.ClientEntity client = new CvEntitiesMsg.ClientEntity() { clientId = Int32.Parse(accessNode.Value) };
                accessNodes.Add(client);
            }

            TMMsgMsg.CreateTaskReq taskRequest = new TMMsgMsg.CreateTaskReq
            {
                processinginstructioninfo = new CvEntitiesMsg.ProcessingInstructionInfo
                {
                    locale = new CvEntitiesMsg.LocaleEntity
                    {
                        _type_ = CvEntitiesMsg.EntityType.LOCALE,
                        localeId = localeId
                    },
                    formatFlags = new CvEntitiesMsg.PIOutputFormatFlags
                    {
                        ignoreUnknownTags = true,
                        skipIdToNameConversion = false,
                    },
                    user = new CvEntitiesMsg.UserEntity
                    {
                        userId = userId
                    },
                },

                taskInfo = new TMMsgMsg.TaskInfo
                {
                    task = new TMMsgMsg.Task
                    {
                        taskFlags = new TMMsgMsg.TaskFlags
                        {
                            disabled = false,
                            isEdgeDrive = false,
                        },

                        policyType = TMMsgMsg.PolicyType.DATA_PROTECTION,
                        taskType = TMMsgMsg.TaskType.IMMEDIATE,
                        initiatedFrom = TMMsgMsg.InitFromType.COMMCELL_WINFORMS, // webconsole - 2
                        isEditing = false,
                        ownerId = (UInt32)userId,
                    },
                    subTasks = new List<TMMsgMsg.SubTaskInfo>
                    {
                        new TMMsgMsg.SubTaskInfo
                        {
                            // Only one subtask is sent, and the access node list travels in
                            // analyticsDataCrawlOptions. clients is filled only for a CLIENT
                            // entity and clientGroupEntity only for a CLIENT_GROUP; for any other
                            // type both stay null. For example, entity type CLIENT with id 7 gives
                            // clients = [7] and clientGroupEntity = null.
                            subTask = new TMMsgMsg.SubTask
                            {
                                subTaskType = TMMsgMsg.SubTaskType.ADMIN,
                                operationType = TMMsgMsg.TaskOperationType.V2_CONTENT_INDEXING
                            },
                            options = new TMMsgMsg.JobOption
                            {
                                restoreOptions = new TMMsgMsg.RestoreOption
                                {
                                    virtualServerRstOption = new TMMsgMsg.VirtualServerRestoreOption
                                    {
                                        isBlockLevelReplication = false
                                    }
                                },
                                adminOpts = new TMMsgMsg.AdminOption
                                {
                                    contentIndexingOption = new TMMsgMsg.ContentIndexingOption
                                    {
                                        clients = GetEntityType() == CvEntitiesMsg.EntityType.CLIENT ? new List<CvEntitiesMsg.ClientEntity>() { new CvEntitiesMsg.ClientEntity() { clientId = GetEntityId() } } : null,
                                        clientGroupEntity = GetEntityType() == CvEntitiesMsg.EntityType.CLIENT_GROUP ? new CvEntitiesMsg.ClientGroupEntity() { clientGroupId = GetEntityId() } : null,
                                        fileAnalytics = false,
                                        subClientBasedAnalytics = false,
                                        operationType = 2,
                                        dataSourceId = datasourceId,
                                    },
                                    contentIndexingPolicyOption = new TMMsgMsg.ContentIndexingPolicyOption()
                                    {
                                    },
                                    analyticsRequestOption = new TMMsgMsg.AnalyticsRequestOption
                                    {
                                        analyticsDataCrawlOptions = new TMMsgMsg.AnalyticsDataCrawlOption
                                        {
                                            accessNodes = accessNodes
                                        },
                                    },
                                },
                            },
                            subTaskOperation = TMMsgMsg.TModifyOperationType.NONE,
                        }
                    },
                },
            };

            return taskRequest;
        }
    }
}
