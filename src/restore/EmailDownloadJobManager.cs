/*
 * Builds and submits a restore task that writes the emails a user picked from one mailbox into a
 * folder on disk named for the download. The constructors check the request, collect the distinct
 * subclient ids and create the output folder, so an object that exists always has at least one
 * subclient and a folder. LauchJob encodes the task from FormCIJobTaskRequest, which embeds the
 * Lucene browse filter from FormQueryToFilterEmails, and hands it to CreateTaskHelper. The other
 * overrides give the base class the subclients, job type and entity it works from.
 */
using CvEntitiesMsg;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using CVGuiMsg;
using pelvevel.utils;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.sea;
using TMMsgMsg;
using databrowseMsg;
using static DM2WebDB.dmClient;
using static com.pelvevel.biz.sea.DataSourceJobManager;

namespace com.pelvevel.biz.restore
{
    class EmailDownloadJobManager : BaseDatasourceCrawlJobManager
    {
        /// <summary>
        /// Every validation failure in the constructors is thrown with this one code; only the
        /// message tells them apart.
        /// </summary>
        private const uint EC_INVALID_USERREQUEST = 5500;
        private DM2WebLib.EvDebugDM2Wrapper _logger = GlobalInitializer.getLogger();
        /// <summary>
        /// Kept for the whole job; FormQueryToFilterEmails rewrites the documentId of its paths in
        /// place.
        /// </summary>
        private CVGuiMsg.InsertPowerRstSearchPathReq _restoreItems;
        /// <summary>
        /// Distinct positive appIds, in the order they first appear. The constructor ensures the
        /// list is non-empty, so index 0 is always safe to read.
        /// </summary>
        private List<int> _subclientIds;
        private DM2WebDB.dmClient _dmclientAgent = new DM2WebDB.dmClient();

        private String _folderPath;
        private const string EMAIL_RESTORE_TO_XML = "EmailRestoreToXml";
        /// <summary>
        /// Stays 0 unless the five-argument constructor runs; 0 means the task carries no server
        /// options.
        /// </summary>
        private uint _jobId;
        private string _mailboxGUID;
        protected List<int> SubclientIds { get { return _subclientIds; } }
        protected String FolderPath { get { return _folderPath; } }
        protected String MailboxGUID { get { return _mailboxGUID; } }

        public EmailDownloadJobManager(int userId, CVGuiMsg.InsertPowerRstSearchPathReq requestedItems, String downloadId, String mailboxGUID)
            : base(userId)
        {
            // A null request, null paths or an empty list all fail, because the lifted comparison
            // null > 0 is false.
            if (!(requestedItems?.paths?.Count > 0))
            {
                throw new DownloadException(EC_INVALID_USERREQUEST, "Download request has empty list");
            }
            _restoreItems = requestedItems;
            if (String.IsNullOrEmpty(downloadId))
            {
                throw new DownloadException(EC_INVALID_USERREQUEST, "Empty download Id");
            }

            // Paths with appId 0 or below are dropped, and duplicates keep their first occurrence.
            // For example, appIds 3, 0, 3, 7 give [3, 7].
            _subclientIds = _restoreItems.paths.Where((t) => t.appId > 0)?.GroupBy(c => c.appId).Select(g => g.First()).Select(u => u.appId).ToList();
            if (!(_subclientIds?.Count > 0))
            {
                throw new DownloadException(EC_INVALID_USERREQUEST, "Download request has no valid subclient ids");
            }
            _mailboxGUID = mailboxGUID;
            // The folder exists before the task is sent, because the restore writes its files
            // there through diskFilePath.
            _folderPath = new EmailRestoreXmlUtilities().GetRestoreFolder(downloadId);
            // Create restore folder if it does not exist
            if (!CVDirectory.Exists(_folderPath))
            {
                CVDirectory.CreateDirectory(_folderPath);
            }
            _logger.DebugLvl(nameof(EmailDownloadJobManager), 10, $"Will be launching restoring emails with downloadId: [{downloadId}], by user: [{userId}].Output folder: [" + _folderPath + "]");
        }

        /// <summary>
        /// The chained constructor runs first. A zero jobId is therefore rejected only after the
        /// other checks have passed and the folder has been created.
        /// </summary>
        public EmailDownloadJobManager(int userId, CVGuiMsg.InsertPowerRstSearchPathReq requestedItems, String downloadId, uint jobId, string mailboxGUID)
            : this(userId, requestedItems, downloadId, mailboxGUID)
        {
            if (jobId == 0)
                throw new DownloadException(EC_INVALID_USERREQUEST, "Invalid job Id");
            _jobId = jobId;
            _logger.DebugLvl(nameof(EmailDownloadJobManager), 10, $"Job Id which will be used to launch Restore job: [{_jobId}]");
        }

        /// <summary>
        /// Returns whatever CreateTaskHelper produces for the request submitted under the current
        /// user.
        /// </summary>
        public override CreateTaskResp LauchJob()
        {
            string RemoveEscapeCharacters(string xmlReq)
            {
                return xmlReq?.Replace("&amp;", "&");
            }
            // The replace runs over the whole encoded request, so every "&amp;" in it becomes "&",
            // including any inside the browse filter.
            string xmlRequest = RemoveEscapeCharacters(DM2WebLib.XMLHelper.encode(FormCIJobTaskRequest()));

            // The check keeps the large request string from being built when level-10 logging is
            // off.
            if (_logger.IsLOG_10)
            {
                _logger.DebugLvl($"{nameof(EmailDownloadJobManager)}:{nameof(this.LauchJob)}", 10, $"Create task request: [" + xmlRequest + "]");
            }
            return CreateTaskHelper(userId, 0, xmlRequest);
        }

        /// <summary>
        /// Forms one immediate restore subtask, with one association for each subclient. The
        /// restore is in place on the destination client. sourceItem limits it to the mailbox path
        /// built from the GUID, and the browse filter limits it to the chosen documents.
        /// serverOptions is set only when a job id was supplied. Calling this also runs
        /// FormQueryToFilterEmails, with its side effect on the paths.
        /// </summary>
        protected override CreateTaskReq FormCIJobTaskRequest()
        {
            CreateTaskReq requestToCreateTask = new CreateTaskReq()
            {
                processinginstructioninfo = new ProcessingInstructionInfo()
                {
                    user = new UserEntity()
                    {
                        userId = Convert.ToInt32(userId)
                    }
                },
                taskInfo = new TaskInfo()
                {
                    task = new Task()
                    {
                        policyType = PolicyType.DATA_PROTECTION,
                        taskType = TaskType.IMMEDIATE,
                        initiatedFrom = InitFromType.COMMANDLINE
                    },
                    associations = _subclientIds.Select((s) => new GenericEntity { subclientId = s }).ToList(),
                    subTasks = new List<SubTaskInfo>() {
                              new SubTaskInfo() {
                                  subTask= new SubTask() { subTaskType = SubTaskType.RESTORE,
                                      operationType = TaskOperationType.RESTORE
                                    },
                                  options = new JobOption()
                                  {
                                        restoreOptions = new RestoreOption()
                                        {
                                            destination = new RestoreDestination()
                                            {
                                                inPlace = true,
                                                destClient = new ClientEntity()
                                                {
                                                    clientId = WebUtilities.getDestinationClientID(false),
                                                    clientName = DM2WebLib.dmConf.getClientName()
                                                }
                                            },
                                            exchangeOption = new ExchangeRstOption()
                                            {
                                                diskFilePath = _folderPath,
                                                exchangeRestoreChoice = ExchangeRestoreChoice.ALLMAILS,
                                                exchangeRestoreDrive = ExchangeRestoreDrive.AUTOMATIC,
                                                restoreAllMatching=true
                                            },
                                            fileOption=new FileRstOption()
                                            {
                                                sourceItem = new List<string>() { @"\MB\{" + _mailboxGUID + "}" },
                                                browseFilters=new List<string>() { FormQueryToFilterEmails() }
                                            },
                                            searchAndRetrieve=new DM2ContentIndexingMsg.SearchAndRetrieve()
                                            {
                                                retrieve=true
                                            }
                                        },
                                  serverOptions = _jobId > 0 ?  new ServerOptions() { jobId = _jobId } : null
                                },
                                subTaskOperation = TModifyOperationType.OVERWRITE
                              }
                    }
                }
            };

            return requestToCreateTask;
        }

        /// <summary>
        /// Returns the constructor's list itself, not a copy.
        /// </summary>
        protected override List<int> GetSubClientIdsList()
        {
            return _subclientIds;
        }

        /// <summary>
        /// Reports every job from this manager under the single email XML download type.
        /// </summary>
        protected override List<JobManagerDataContract.EJobType> GetJobTypes()
        {
            return new List<JobManagerDataContract.EJobType> { JobManagerDataContract.EJobType.PIT_EMAIL_XML_DOWNLOAD };
        }

        /// <summary>
        /// Supplies no job ids for any category.
        /// </summary>
        protected override List<int> GetJobIds(JobManagerDataContract.JobListCategory category)
        {
            return null;
        }

        /// <summary>
        /// Even when the request spans several subclients, only the first one stands for the
        /// entity.
        /// </summary>
        protected override CvEntitiesDataContract.GenericEntity GetGenericEntity()
        {
            return new CvEntitiesDataContract.GenericEntity() { _type_ = CvEntitiesDataContract.EntityType.SUBCLIENT, subclientId = _subclientIds[0] };
        }

        /// <summary>
        /// Looks up the client from the first subclient only, so it gives one client even when the
        /// request spans several.
        /// </summary>
        protected override int GetEntityId()
        {
            return _dmclientAgent.GetClientIdBySubclient(_subclientIds[0], true);
        }

        protected override List<string> GetPropNames()
        {
            // A download has no datasource, so there are no datasource properties to read.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Each documentId loses a leading "emailxml-" prefix. For example, "emailxml-abc" becomes
        /// "abc" and "abc" stays as it is. The new value is also stored back into the path, so a
        /// second call finds nothing left to strip. A null documentId throws at StartsWith.
        /// </summary>
        private string FormQueryToFilterEmails()
        {
            var loggingLabel = $"{nameof(EmailDownloadJobManager)}:{nameof(this.FormQueryToFilterEmails)}";
            _logger.DebugLvl(loggingLabel, 10, "Form query to filter emails by contentid");

            var prefix = "emailxml-";
            var prefixLength = prefix.Length;

            Query query = new Query()
            {
                type = QueryType.CV_LUCENE,
                queryId = "0",
                whereClause = new List<Criteria>() { new Criteria() {
                        // The single criterion matches any hit or stub document whose id is in the
                        // values list.
                        connector = LogicalOperator.AND,
                        criteria = new FilteredBrowseCriteriaValue(){
                            field = FilteredBrowseField.STUB_OR_NON_STUB_HIT_DOC_ID,
                            values = _restoreItems.paths.Select(t => (t.documentId = t.documentId.StartsWith(prefix)?t.documentId.Remove(0,prefixLength): t.documentId)).ToList()
                        }
                    }
                }
            };

            // The XML is HTML-encoded so that it can sit as text inside the outer task XML, which
            // is encoded again in LauchJob.
            var browseQuery = HttpUtility.HtmlEncode(DM2WebLib.XMLHelper.encode(query));
            // Logged at level 4, unlike the level-10 messages, because the query holds every
            // selected document id.
            _logger.DebugLvl(loggingLabel, 4, "Browse query: " + browseQuery);
            return browseQuery;
        }
    }
}
