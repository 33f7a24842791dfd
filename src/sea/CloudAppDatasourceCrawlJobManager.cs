/*
 * Builds a content-indexing crawl job request for a cloud-app datasource scoped to one subclient.
 * The constructor keeps the caller's subclient list when it is non-empty; otherwise it reads the
 * datasource's subclientid property through GetSubClientIdsList. Every later method uses only the
 * first entry of subClientIds. FormCIJobTaskRequest associates the task with that subclient and
 * names the client that GetEntityId resolves from it with a database query on each call. GetJobIds
 * reports no jobs and GetPropNames is not supported.
 */
using System;
using System.Collections.Generic;

using com.pelvevel.constants;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using DM2ContentIndexingMsg;
using System.Threading.Tasks;
using CvEntityMgrMsg = CvEntitiesMsg;

namespace com.pelvevel.biz.sea
{
    using DM2WebDB = global::DM2WebDB;
    public class CloudAppDatasourceCrawlJobManager : BaseDatasourceCrawlJobManager
    {
        /// <summary>
        /// Subclient Ids
        /// </summary>
        protected List<int> subClientIds
        {
            // Set only in the constructor; every reader indexes element 0.
            get; private set;
        }

        /// <summary>
        /// Calls the overridable GetSubClientIdsList from the constructor, so an override runs
        /// before any derived constructor body.
        /// </summary>
        public CloudAppDatasourceCrawlJobManager(int userId, int datasourceId, int localeId = 0, List<int> subclientIdList = null)
            : base(userId, datasourceId, localeId)
        {
            // A null or empty list falls back to the stored property, which either yields one id
            // or throws.
            this.subClientIds = subclientIdList?.Count > 0 ? subclientIdList : GetSubClientIdsList();
        }

        protected override TMMsgMsg.CreateTaskReq FormCIJobTaskRequest()
        {
            DM2WebDB.dmGlobalParam dbGlobalParam = new DM2WebDB.dmGlobalParam();

            //Get streams information from the global table
            int maxStreams = 10;
            // The default is 10 streams; a stored value is parsed with Int32.Parse, and a
            // non-numeric string throws FormatException.
            object value = dbGlobalParam.GetGlobalParam("ActivateJobsMaximunNumberOfStreams");
            if (value == null)
            {
                maxStreams = 10;
            }
            else
            {
                maxStreams = Int32.Parse((string)value);
            }

            // A single immediate admin job associated with the first subclient. The backup level
            // and reanalyze follow FULL_START, as in the per-policy request of the backed-up
            // manager.
            return new TMMsgMsg.CreateTaskReq()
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
                    associations = new List<CvEntitiesMsg.GenericEntity>() { new CvEntitiesMsg.GenericEntity() { _type_ = CvEntitiesMsg.EntityType.SUBCLIENT, subclientId = this.subClientIds[0] } },
                    subTasks = new List<TMMsgMsg.SubTaskInfo>()
                    {
                        new TMMsgMsg.SubTaskInfo()
                        {
                            // Unlike the backed-up normal path, subclient-based analytics is on
                            // and no client group option exists.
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

                                    backupLevel = CrawlOperation == Ediscovery.StartCrawlOption.FULL_START ? TMMsgMsg.BackupLevel.FULL : TMMsgMsg.BackupLevel.INCREMENTAL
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
                                        clients = new List<CvEntitiesMsg.ClientEntity>()
                                            {
                                            new CvEntitiesMsg.ClientEntity()
                                            {
                                                // Each call to GetEntityId queries the database for
                                                // the subclient's client.
                                                clientId = this.GetEntityId()
                                            }
                                            },
                                        fileAnalytics = false,
                                        subClientBasedAnalytics = true,
                                        reanalyze = this.CrawlOperation == Ediscovery.StartCrawlOption.FULL_START,
                                        dataSourceId = datasourceId
                                    }
                                }
                            },
                            subTaskOperation = TMMsgMsg.TModifyOperationType.MODIFY
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Reads the subclientid property from the datasource. A null or empty property set, or a
        /// value that is not a positive integer, throws CustomException.
        /// </summary>
        protected override List<int> GetSubClientIdsList()
        {
            DM2WebDB.sea.dbDatasourceHandler dbHandler = new DM2WebDB.sea.dbDatasourceHandler();

            //Get subclient property
            Dictionary<string, string> dicProp = dbHandler.GetDatasourceProperty(datasourceId, new List<string> { "subclientid" });


            if (dicProp == null || dicProp.Count == 0)
            {
                throw new DM2WebLib.CustomException(11530, $"No subclient Ids are available for this datasource: [{datasourceId}]");

            }

            int temp;

            // For example, "15" gives 15, while "-3" or "abc" gives 0 and is rejected below.
            int intSubClientId =
                int.TryParse(dicProp["subclientid"], out temp)
                && temp > 0
                ? temp : 0;
            if (intSubClientId == 0)
            {
                throw new DM2WebLib.CustomException(11530, $"Invalid subclient information stored in datasource: [{datasourceId}]'s properties");
            }

            // Always a one-element list.
            return new List<int> { intSubClientId };
        }

        /// <summary>
        /// This manager reports a single job type.
        /// </summary>
        protected override List<JobManagerDataContract.EJobType> GetJobTypes()
        {
            List<JobManagerDataContract.EJobType> ret =
            new List<JobManagerDataContract.EJobType>
            {
                JobManagerDataContract.EJobType.CONTENT_INDEXING
            };
            return ret;
        }

        /// <summary>
        /// No job ids are listed for this datasource type.
        /// </summary>
        protected override List<int> GetJobIds(JobManagerDataContract.JobListCategory category)
        {
            return null;
        }

        /// <summary>
        /// The entity is the first subclient, typed SUBCLIENT.
        /// </summary>
        protected override CvEntitiesDataContract.GenericEntity GetGenericEntity()
        {
            return new CvEntitiesDataContract.GenericEntity()
            {
                _type_ = CvEntitiesDataContract.EntityType.SUBCLIENT,
                subclientId = this.subClientIds[0]
            };
        }

        /// <summary>
        /// Not cached: every call asks the database for the client that owns the first subclient.
        /// </summary>
        protected override int GetEntityId()
        {
            return new DM2WebDB.dmClient().GetClientIdBySubclient(subClientIds[0], true);

        }

        protected override List<string> GetPropNames()
        {
            // Callers must not request property names from this manager.
            throw new NotSupportedException();
        }
    }
}
