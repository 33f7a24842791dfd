/*
 * Starts and describes an Exchange mailbox content indexing crawl for one datasource. The
 * constructor fixes a subclient, either the one passed in or the first id parsed from the
 * backedupsubclientids property. It also fixes a mailbox list, either the one passed in or one
 * decoded from the JSON array in additionalinfo. FormCIJobTaskRequest packs both into an immediate
 * data-protection task, and GetJobTypes, GetGenericEntity and GetEntityId answer from the same
 * stored subclient. One agent check chooses both the task operation type and the reported job
 * type, so the two stay paired.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using com.pelvevel.biz.Ediscovery;

using CvEntitiesMsg;

using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebDB.sea;
using DM2WebLib;

using IdaMsg;
using JobManagerDataContract;
using Newtonsoft.Json.Linq;
using TMMsgMsg;
using XmlManagedMsg;

namespace com.pelvevel.biz.sea
{
    public class EmailDatasourceCrawlJobManager : BaseDatasourceCrawlJobManager
    {
        /// <summary>
        /// Chosen once in the constructor and then used for the association, the agent checks, the
        /// job type and the entity lookups.
        /// </summary>
        private int subclientId;
        /// <summary>
        /// May be null when no list is passed and additionalinfo is missing or empty; it is then
        /// sent as is in the one-pass backup options.
        /// </summary>
        private List<UserMailBoxInfo> userMailBoxInfos;

        public EmailDatasourceCrawlJobManager(int userId, int datasourceId, int usrMbSubclientId = 0, 
            int localeId = 0, List<UserMailBoxInfo> emailList = null) : base(userId, datasourceId, localeId)
        {
            // A positive usrMbSubclientId wins. Zero or a negative value falls back to the first
            // backed-up subclient, which throws a CustomException when the datasource lists none.
            subclientId = usrMbSubclientId > 0 ? usrMbSubclientId : GetSubClientIdsList()[0];
            // GetMailboxInfo is virtual and runs from this constructor, so an override sees only
            // the base constructor's fields and the subclientId set just above.
            userMailBoxInfos = emailList != null ? emailList : GetMailboxInfo();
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

            req.taskInfo = new TaskInfo()
            {
                task = new Task()
                {
                    taskFlags = new TaskFlags
                    {
                        disabled = false,
                        isEdgeDrive = false
                    },
                    policyType = PolicyType.SDT_DATAPROTECTION_POLICY,
                    taskType = TaskType.IMMEDIATE,
                    initiatedFrom = InitFromType.directApi,
                    isEditing = false,
                    ownerId = (uint)userId,
                },
                associations = new List<GenericEntity>()
                {
                    new GenericEntity()
                    {
                        // The task is associated with the single stored subclient, not with every
                        // backed-up subclient.
                        _type_ = EntityType.SUBCLIENT_ENTITY,
                        subclientId = subclientId
                    }
                },
                subTasks = new List<SubTaskInfo>()
                {
                    new SubTaskInfo()
                    {
                         // IsExchangeNewAgent(subclientId) selects the _EX operation for the newer
                         // agent. GetJobTypes makes the same check, so the started job and the job
                         // type looked up for it agree.
                         subTask = new SubTask()
                        {
                            subTaskType = SubTaskType.MMDM_JOB_DATAPROTECT,
                            operationType = (new dmClient()).IsExchangeNewAgent(subclientId)? TaskOperationType.TM_TASK_OPTYPE_EXCHANGE_ENCRYPTION_EX: TaskOperationType.TM_TASK_OPTYPE_EXCHANGE_ENCRYPTION,
                        },
                        options = new JobOption()
                        {
                            backupOpts = new BackupOption() 
                            { 
                                mediaOpt = new MediaBkpOption()
                                {
                                    pickFailedItems = false,
                                    pickFailedItemsOnly = false,
                                    auxcopyJobOption = new AuxcopyOption()
                                    {
                                        maxNumberOfStreams = 0,
                                        allCopies = true,
                                        useMaximumStreams = false,
                                    }
                                },
                                exchOnePassOptions = new ExchangeOnePassBkpOption()
                                {
                                    mailBoxes = userMailBoxInfos,
                                },
                                backupLevel = CrawlOperation == StartCrawlOption.FULL_START ? BackupLevel.FULL : BackupLevel.INCR,
                            },
                            restoreOptions = new RestoreOption()
                            {
                                virtualServerRstOption = new VirtualServerRestoreOption()
                                {
                                    isBlockLevelReplication = false
                                },
                                commonOptions = new RestoreCommonOptions()
                                {
                                    syncRestore = false
                                }
                            },
                            adminOpts = new AdminOption()
                            {
                                contentIndexingOption = new ContentIndexingOption()
                                {
                                    fileAnalytics = false,
                                    subClientBasedAnalytics = false,
                                    reanalyze = CrawlOperation == StartCrawlOption.FULL_START,
                                    operationType = 2,
                                    dataSourceId = datasourceId
                                },
                            }
                        },
                        subTaskOperation = TModifyOperationType.MODIFY,
                    }
                },
            };

            return req;
        }

        protected override List<int> GetSubClientIdsList()
        {
            // Asks for both subclientid and backedupsubclientids, but only backedupsubclientids is
            // parsed below.
            var dsProps = (new dbDatasourceHandler()).GetDataSourceProperties( datasourceId, null, null,
                new List<String>() { "subclientid", "backedupsubclientids" });
            Dictionary<string, string> dsProp = null;
            // The outer result is keyed by datasource id, and the inner dictionary holds this
            // datasource's property names and values.
            if( dsProps != null && dsProps.Count > 0)
            {
                 dsProp = new Dictionary<string, string>();
                dsProp = dsProps[datasourceId];
            }
            // A datasource with no properties at all is reported the same way as one with no
            // subclients.
            if (dsProp == null || dsProp.Count == 0)
            {
                throw new CustomException((int)ErrorCode.SOLR_SEA_DSC_FAILURE, string.Format("No subclient Ids are available for this datasource: [{0}]", datasourceId));
            }
            // Parses a comma-separated list, dropping empty entries, non-numbers and non-positive
            // values: "12,,abc,-3,7" yields [12, 7]. A null property value makes the whole chain
            // null.
            var interest_subclientIds = dsProp["backedupsubclientids"]
                ?.Split(new char[] { ','}, StringSplitOptions.RemoveEmptyEntries)
                ?.Select(t => int.TryParse(t, out int num) ? num : 0)
                ?.Where(c => c > 0)
                ?.ToList();
            // A value that parses to nothing, such as "abc" or "0", is rejected just like a
            // missing one, so callers always get at least one positive id.
            if (interest_subclientIds == null || interest_subclientIds.Count == 0)
            {
                throw new CustomException((int)ErrorCode.SOLR_SEA_DSC_FAILURE,
                    string.Format("Invalid subclient information stored in datasource: [{0}]'s properties", datasourceId));
            }
            return interest_subclientIds;
        }

        protected virtual List<UserMailBoxInfo> GetMailboxInfo()
        {
            const string _FUNCTION_ = "GetUserInfoList";
            UserMailBoxInfo tempUserMailBoxInfo;
            List<UserMailBoxInfo> userMailBox = null;

            var dsProps = (new dbDatasourceHandler()).GetDatasourceProperty(datasourceId,
                new List<string> { "additionalinfo" });
            // Nothing is decoded unless additionalinfo exists and is non-empty; otherwise the
            // method returns null rather than an empty list.
            if(dsProps?.Count> 0 && !string.IsNullOrEmpty(dsProps["additionalinfo"]))
            {
                logger.DebugLvl(_FUNCTION_, 10, "Usermailbox property: " + dsProps["additionalinfo"] );
                // The property must hold a JSON array; JArray.Parse throws on other JSON, and that
                // exception escapes the constructor.
                List<JToken> jsonTokenList = JArray.Parse(dsProps["additionalinfo"]).ToList();
                tempUserMailBoxInfo = new UserMailBoxInfo();
                userMailBox = new List<UserMailBoxInfo>();
                jsonTokenList.ForEach(c => {
                    logger.DebugLvl(_FUNCTION_, 10, string.Format("Adding this mailbox: [{0}]", c)); 
                    // Each array element is turned back into text and decoded into a
                    // UserMailBoxInfo by JsonDecoder.ReadJson, keeping the array's order.
                    userMailBox.Add(JsonDecoder.ReadJson(c.ToString(), tempUserMailBoxInfo) as UserMailBoxInfo);
                });
            }
            return userMailBox;
        }

        protected override List<EJobType> GetJobTypes()
        {
            // Older agents are tracked as one-pass mailbox backups and newer ones as
            // reference-copy backups, mirroring the operation type chosen in FormCIJobTaskRequest.
            if(!(new dmClient()).IsExchangeNewAgent(subclientId))
                return new List<EJobType>() { EJobType.BACKUP_EXCHANGE_MAILBOX_BY_ONEPASS };

            return new List<EJobType>() { EJobType.DATA_BACKUP_EXCHANGE_MAILBOX_BY_REFERENCE_COPY };
        }

        protected override List<int> GetJobIds(JobListCategory category)
        {
            return null;
        }

        protected override CvEntitiesDataContract.GenericEntity GetGenericEntity()
        {
            // Identifies the job's entity as the stored subclient, which matches the task
            // association.
            return new CvEntitiesDataContract.GenericEntity() { _type_ = CvEntitiesDataContract.EntityType.SUBCLIENT_ENTITY, subclientId = subclientId };
        }

        protected override int GetEntityId()
        {
            // Resolves the owner of the stored subclient rather than of the first listed one, so
            // an explicit usrMbSubclientId is honoured here as well.
            return (new dmClient()).GetClientIdBySubclient(subclientId, true);
        }

        protected override List<string> GetPropNames()
        {
            // Lists every datasource property this class reads: the two subclient properties and
            // additionalinfo for the mailboxes.
            return new List<string>() { "subclientid", "backedupsubclientids", "additionalinfo" };
        }
    }
}
