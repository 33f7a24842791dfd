/*
 * Builds the immediate data-protection task request that starts a database analytics collection
 * crawl for a datasource, keyed on the first id returned by the inherited GetSubClientIdsList.
 * That one subclient id goes into the task association and into the analytics DB collection
 * option. The client sent with the content indexing option is looked up from the same subclient by
 * GetEntityId. Backup level and reanalyze both follow CrawlOperation: only FULL_START gives a full
 * backup with reanalysis, and every other option gives an incremental one.
 */
using System.Collections.Generic;

using com.pelvevel.biz.Ediscovery;

using CvEntitiesMsg;

using DM2ContentIndexingMsg;

using JobManagerDataContract;

using TMMsgMsg;

namespace com.pelvevel.biz.sea
{
    using DataType = TMMsgMsg.DataType;
    public class DBAnalyticsDatasourceCrawlJobManager : CloudAppDatasourceCrawlJobManager
    {
        public DBAnalyticsDatasourceCrawlJobManager(int userId, int datasourceId, int localeId = 0) : base(userId, datasourceId, localeId)
        {
        }

        protected override CreateTaskReq FormCIJobTaskRequest()
        {
            // Only the first subclient is used; an empty list would make this index throw before
            // any part of the request is built.
            int subclientId = GetSubClientIdsList()[0];
            GenericEntity generic = new GenericEntity()
            {
                _type_ = EntityType.SUBCLIENT_ENTITY,
                subclientId = subclientId
            };

            CreateTaskReq req = new CreateTaskReq();

            req.processinginstructioninfo = new ProcessingInstructionInfo()
            {
                locale = new LocaleEntity() { _type_ = EntityType.MMLOCALE_ENTITY, localeId = localeId },
                formatFlags = new PIOutputFormatFlags() { ignoreUnknownTags = true, skipIdToNameConversion = true },
                user = new UserEntity() { userId = userId }
            };

            req.taskInfo = new TaskInfo()
            {
                task = new Task()
                {
                    policyType = PolicyType.SDT_DATAPROTECTION_POLICY,
                    taskType = TaskType.IMMEDIATE,
                    ownerId = (uint)userId,
                },
                associations = new List<GenericEntity>() { generic },
                subTasks = new List<SubTaskInfo>()
                {
                    new SubTaskInfo()
                    {
                         // IsExchangeNewAgent on the subclient picks the _EX operation when true
                         // and the plain one when false, and a fresh dmClient makes this check
                         // each time a request is formed.
                         subTask = new SubTask()
                        {
                            subTaskType = SubTaskType.MMDM_JOB_DATAPROTECT,
                            operationType = (new DM2WebDB.dmClient()).IsExchangeNewAgent(subclientId)? TaskOperationType.TM_TASK_OPTYPE_EXCHANGE_ENCRYPTION_EX: TaskOperationType.TM_TASK_OPTYPE_EXCHANGE_ENCRYPTION,
                        },
                        options = new JobOption()
                        {
                            backupOpts = new BackupOption()
                            { 
                                backupLevel = CrawlOperation == StartCrawlOption.FULL_START ? BackupLevel.FULL : BackupLevel.INCR,
                            },
                            adminOpts = new AdminOption()
                            {
                                contentIndexingOption = new ContentIndexingOption()
                                {
                                    onlineCrawlJob = true,
                                    reanalyze = CrawlOperation == StartCrawlOption.FULL_START,
                                    fileAnalytics = false,
                                    idaType = DataType.DBA_BACKUP_DATA,
                                    subClientBasedAnalytics = true,
                                    dbAnalytics = true,
                                    clients = new List<ClientEntity>()
                                    {
                                        new ClientEntity()
                                        {
                                             // GetEntityId calls GetSubClientIdsList again, so
                                             // this resolves the client that owns the same first
                                             // subclient placed in the association above.
                                             clientId = GetEntityId()
                                        }
                                    },
                                    dataSourceId = datasourceId
                                },
                                analyticsRequestOption = new AnalyticsRequestOption()
                                {
                                    opType = AnalyticsRequestOperationType.DB_COLLECTION,
                                    analyticsDbOptions = new AnalyticsDBCollectionOption()
                                    {
                                        subclient = new SubClientEntity()
                                        {
                                            subclientId = subclientId
                                        }
                                    },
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
            // The reported job type is fixed here, while the email manager chooses between two
            // types by agent.
            return new List<EJobType> { EJobType.DATA_BACKUP_EXCHANGE_MAILBOX_BY_REFERENCE_COPY };
        }

        protected override List<int> GetJobIds(JobListCategory category)
        {
            // No job id list is supplied for any category.
            return null;
        }

        protected override int GetEntityId()
        {
            int subclientId = GetSubClientIdsList()[0];
            // Maps the first subclient to its owning client id, which is the id sent in the
            // request's content indexing clients list.
            return (new DM2WebDB.dmClient()).GetClientIdBySubclient(subclientId, true);
        }
    }
}
