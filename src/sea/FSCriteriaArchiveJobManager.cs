/*
 * Builds one Solr query for a file system archive job and then forms the job request from it. The
 * handler constructor joins its clauses with AND: the handler's first default q, its append and
 * invariant fq values, and any q or fq in the search request. The document constructor instead
 * joins quoted content ids with OR. The base crawl job manager then calls the overrides, which all
 * depend on SubclientId, so SubclientId and ApplicationId must be set after construction and
 * before the job is formed.
 */
using com.pelvevel.biz.sea.DCubeDataContract;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.pelvevel.biz.sea
{
    /// <summary>
    /// Archive job of a file system datasource for the files matching a criteria: the query of a
    /// search handler (and a search request on top of it) or a list of document ids. The matching
    /// query is kept in SolrQuery and handed to the job as its options.
    /// </summary>
    public class FSCriteriaArchiveJobManager : BaseDatasourceCrawlJobManager
    {
        /// <summary>
        /// The caller sets this after construction. The task request, the entity, the entity id and
        /// the subclient list all use it, and a value of zero or less makes FormCIJobTaskRequest
        /// throw.
        /// </summary>
        public int SubclientId { get; set; }
        public int ApplicationId { get; set; }
        public string SolrQuery { get; private set; }

        public FSCriteriaArchiveJobManager(int userId, int datasourceId, int localeId, int handlerId, string searchRequest = null)
            : base(userId, datasourceId, localeId)
        {
            // Looks the handler up by its id alone, with the other filters left at zero.
            SearchHandlerInfoResp handlers = new SearchHandler().GetHandlers(userId, 0, handlerId, 0, 0, 0);
            HandlerInfo handler = handlers?.handlerInfos?.FirstOrDefault()?.handlerInfo;
            // The handler is null when the response, its handler list, its first entry or that
            // entry's info is missing.
            if (handler == null)
            {
                throw new DatasourceArchiveJobInvalidInput($"Unable to get filter details. Invalid handler ID: {handlerId}");
            }

            List<string> clauses = new List<string>();
            // Only the first non-blank default q is used; any later q values are left out.
            clauses.AddRange(Values(handler.defaultParams, "q").Take(1));
            clauses.AddRange(Values(handler.appendParams, "fq"));
            clauses.AddRange(Values(handler.invariantParams, "fq"));
            if (!string.IsNullOrWhiteSpace(searchRequest))
            {
                // A JSON null gives a null request and adds no clauses, while malformed JSON
                // throws out of the constructor.
                DCubeSearchRequest request = JsonConvert.DeserializeObject<DCubeSearchRequest>(searchRequest);
                clauses.AddRange(request?.searchParams?.Where(p => (p.key == "q" || p.key == "fq") && !string.IsNullOrWhiteSpace(p.value)).Select(p => p.value) ?? Enumerable.Empty<string>());
            }
            // Example: q "*:*", fq "type:pdf" and a request q "size:1" give "(type:pdf) AND
            // (size:1)".
            SolrQuery = BuildQuery(clauses);
        }

        public FSCriteriaArchiveJobManager(int userId, int datasourceId, int localeId, List<string> documentIds)
            : base(userId, datasourceId, localeId)
        {
            // Drops blank ids and duplicates; a null list stays null and is rejected below.
            List<string> ids = documentIds?.Where(d => !string.IsNullOrWhiteSpace(d)).Distinct().ToList();
            if (!(ids?.Count > 0))
            {
                throw new DatasourceArchiveJobInvalidInput("Empty list of documents");
            }
            // Backslashes are escaped before quotes so the added quote escapes are not doubled.
            // For example, ids 1 and a"b give contentid:("1" OR "a\"b").
            SolrQuery = $"contentid:({string.Join(" OR ", ids.Select(d => "\"" + d.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\""))})";
        }

        /// <summary>
        /// Returns nothing when the map is null, lacks the key or maps it to null; otherwise it
        /// returns the non-blank values in order.
        /// </summary>
        private static IEnumerable<string> Values(Dictionary<string, List<string>> map, string name)
        {
            return map != null && map.TryGetValue(name, out List<string> values) && values != null
                ? values.Where(v => !string.IsNullOrWhiteSpace(v))
                : Enumerable.Empty<string>();
        }

        private static string BuildQuery(List<string> clauses)
        {
            // Match-all clauses add nothing to an AND and are dropped. Only that check trims the
            // text; Distinct compares clauses untrimmed.
            List<string> parts = clauses.Where(c => c.Trim() != "*:*").Distinct().ToList();
            // Each clause is put in parentheses so that an OR inside it stays within its own
            // group; when no clause is left, the query matches everything.
            return parts.Count == 0 ? "*:*" : string.Join(" AND ", parts.Select(c => $"({c})"));
        }

        protected override TMMsgMsg.CreateTaskReq FormCIJobTaskRequest()
        {
            // Checked here, when the job is formed, because the property is set after
            // construction.
            if (SubclientId <= 0)
            {
                throw new DatasourceArchiveJobInvalidInput($"Invalid subclient ID [{SubclientId}] for datasource [{datasourceId}]");
            }

            return new TMMsgMsg.CreateTaskReq()
            {
                processinginstructioninfo = new CvEntitiesMsg.ProcessingInstructionInfo()
                {
                    user = new CvEntitiesMsg.UserEntity() { userId = userId },
                    locale = new CvEntitiesMsg.LocaleEntity() { localeId = localeId }
                },
                taskInfo = new TMMsgMsg.TaskInfo()
                {
                    task = new TMMsgMsg.Task()
                    {
                        taskFlags = new TMMsgMsg.TaskFlags() { disabled = false },
                        policyType = TMMsgMsg.PolicyType.DATA_PROTECTION,
                        taskType = TMMsgMsg.TaskType.IMMEDIATE,
                        ownerId = (UInt32)userId
                    },
                    associations = new List<CvEntitiesMsg.GenericEntity>()
                    {
                        new CvEntitiesMsg.GenericEntity() { subclientId = SubclientId, applicationId = ApplicationId, seaDataSourceId = datasourceId }
                    },
                    subTasks = new List<TMMsgMsg.SubTaskInfo>()
                    {
                        new TMMsgMsg.SubTaskInfo()
                        {
                            // Forms an immediate full backup task on the subclient and datasource,
                            // with the Solr query passed as the job's workflow options.
                            subTask = new TMMsgMsg.SubTask() { subTaskType = TMMsgMsg.SubTaskType.NORMAL, operationType = TMMsgMsg.TaskOperationType.Tm_Backup },
                            options = new TMMsgMsg.JobOption()
                            {
                                backupOpts = new TMMsgMsg.BackupOption() { backupLevel = TMMsgMsg.BackupLevel.FULL },
                                workflowJobOptions = SolrQuery
                            },
                            subTaskOperation = TMMsgMsg.TModifyOperationType.NONE
                        }
                    }
                }
            };
        }

        protected override List<int> GetSubClientIdsList()
        {
            return new List<int>() { SubclientId };
        }

        protected override List<JobManagerDataContract.EJobType> GetJobTypes()
        {
            return new List<JobManagerDataContract.EJobType>() { JobManagerDataContract.EJobType.CloudBackup };
        }

        protected override List<int> GetJobIds(JobManagerDataContract.JobListCategory category)
        {
            return null;
        }

        protected override CvEntitiesDataContract.GenericEntity GetGenericEntity()
        {
            return new CvEntitiesDataContract.GenericEntity() { _type_ = CvEntitiesDataContract.EntityType.SUBCLIENT, subclientId = SubclientId };
        }

        protected override int GetEntityId()
        {
            return SubclientId;
        }

        protected override List<string> GetPropNames()
        {
            return new List<string>() { "subclientid" };
        }
    }
}
