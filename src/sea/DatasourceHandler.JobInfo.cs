
/*
 * Gathers job status for search datasources and counts each job's documents by state in Solr. File
 * datasources read job rows from the database and convert each row to an SEDSStatus, grouped by
 * datasource id. Other datasource types get a JM job list and convert it through
 * GetSEResponseFromJMResponse. Status text from either path is mapped to SEJobState by
 * GetSEJobStateFromJMStatus. The Solr part builds JobId facet queries, runs three of them in
 * parallel for each state family, waits for all three, and then merges the counts into one
 * JobStatusCounts per job id.
 */
using com.pelvevel.biz.sea.DCubeDataContract;

using DM2ContentIndexingMsg;

using DM2WebDB;
using DM2WebDB.CommServ;
using DM2WebLib;
using static DM2WebLib.HttpUtil;
using DM2WebLib.Utils;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using SearchMgmt;

using System;
using System.Linq;
using System.Data;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using com.pelvevel.biz.common;
using DM2WebDB.sea;
using JobManagerDataContract;
using com.pelvevel.biz.sea;
using Error = DM2ContentIndexingMsg.Error;

namespace com.pelvevel.biz.sea
{
    public partial class DatasourceHandler
    {
        /// <summary>
        /// Maps JM status text to SEJobState in two passes. First it tries a case-insensitive parse
        /// into JobSubState names, so "running" gives RUNNING. If that fails, it compares the text
        /// with display strings, so "Completed w/ one or more warnings", which has spaces and
        /// cannot parse, still gives COMPLETED. Null or whitespace input, text that matches neither
        /// pass, and parsed values with no case below all return INVALID.
        /// </summary>
        private SEJobState GetSEJobStateFromJMStatus(string jobStatus)
        {
            SEJobState retStatus = SEJobState.INVALID;
            if (string.IsNullOrWhiteSpace(jobStatus) == false)
            {
                JobSubState jmStatus = JobSubState.QUEUED;
                // Enum.TryParse also accepts numeric strings. A number outside the switch's cases
                // parses but matches nothing, so the result stays INVALID.
                if (Enum.TryParse(jobStatus, true, out jmStatus))
                {
                    switch (jmStatus)
                    {
                        case JobSubState.FAILED_TO_START:
                        case JobSubState.FAILED:
                            retStatus = SEJobState.FAILED;
                            break;
                        case JobSubState.BLOCK_PENDING:
                        case JobSubState.WAIT:
                            retStatus = SEJobState.WAITING;
                            break;
                        case JobSubState.RUNNING:
                            retStatus = SEJobState.RUNNING;
                            break;
                        case JobSubState.READY:
                            retStatus = SEJobState.READY;
                            break;
                        // COMMITCELL and PENDING fold into HOLD, while WAITING, PENDING_CLUSTER
                        // and RESUME_PENDING fold into SCHEDULED. Callers see only the coarser
                        // SEJobState.
                        case JobSubState.COMMITCELL:
                        case JobSubState.PENDING:
                            retStatus = SEJobState.HOLD;
                            break;
                        case JobSubState.WAITING:
                        case JobSubState.PENDING_CLUSTER:
                        case JobSubState.RESUME_PENDING:
                            retStatus = SEJobState.SCHEDULED;
                            break;
                        case JobSubState.KILL_PENDING:
                            retStatus = SEJobState.KILL_PENDING;
                            break;
                        case JobSubState.KILLED:
                            retStatus = SEJobState.KILLED;
                            break;
                        case JobSubState.SUSPEND_PENDING:
                            retStatus = SEJobState.SUSPENDED_PENDING;
                            break;
                        case JobSubState.SUSPENDED:
                            retStatus = SEJobState.SUSPENDED;
                            break;
                        case JobSubState.COMPLETED:
                        case JobSubState.COMPLETED_WITH_ERRORS:
                            retStatus = SEJobState.COMPLETED;
                            break;
                        // QUEUED goes to WAITING, the same as WAIT and BLOCK_PENDING.
                        case JobSubState.QUEUED:
                            retStatus = SEJobState.WAITING;
                            break;
                    }
                }
                else
                {
                    if (jobStatus.Equals("Killed", StringComparison.OrdinalIgnoreCase))
                    {
                        retStatus = SEJobState.KILLED;
                    }
                    else if (jobStatus.Equals("Suspend Pending", StringComparison.OrdinalIgnoreCase) || jobStatus.Equals("Kill Pending", StringComparison.OrdinalIgnoreCase))
                    {
                        retStatus = SEJobState.SUSPENDED_PENDING;
                    }
                    else if (jobStatus.Equals("Suspended", StringComparison.OrdinalIgnoreCase))
                    {
                        retStatus = SEJobState.SUSPENDED;
                    }
                    else if (jobStatus.Equals("Completed w/ one or more errors", StringComparison.OrdinalIgnoreCase)
                        || jobStatus.Equals("Completed w/ one or more warnings", StringComparison.OrdinalIgnoreCase))
                    {
                        retStatus = SEJobState.COMPLETED;
                    }
                    else if (jobStatus.Equals("Failed", StringComparison.OrdinalIgnoreCase) || jobStatus.Equals("Failed to start", StringComparison.OrdinalIgnoreCase))
                    {
                        // Display-string "Failed" and "Failed to start" map to FAILED here,
                        // as the enum names FAILED and FAILED_TO_START above also map to FAILED;
                        // which path applies depends only on whether Enum.TryParse accepts the
                        // text.
                        retStatus = SEJobState.FAILED;
                    }
                }
            }
            return retStatus;
        }

        /// <summary>
        /// returns single job's info.
        /// </summary>
        public SEJobResp GetDataSourceJobInfo(int userId, int datasourceId, JobListCategory category, List<int> jobIds = null)
        {
            // The list overload catches and logs its own exceptions and returns an empty list, so
            // the catch below handles mainly failures outside that call. An empty list leaves
            // resp.status unset and resp.error null.
            SEJobResp resp = new SEJobResp();
            try
            {
                // The limit of 1 asks for only the newest entry, and only element 0 is used.
                List<SEDSStatus> jobInfo = GetDataSourceJobInfo(userId, datasourceId, 1, category, jobIds);
                if (jobInfo?.Count > 0)
                {
                    resp.status = jobInfo[0];
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException("DatasourceHandler:GetDataSourceJobInfo(datasourceId top 1)", ex);
                resp.error = new Error { errorCode = 10635, errLogMessage = ex.Message };
            }

            return resp;
        }
        /// <summary>
        /// returns multiple job's info.
        /// online crawl job info is used for file datasources, JM job info for the others.
        /// </summary>
        public List<SEDSStatus> GetDataSourceJobInfo(int userId, int datasourceId, int limit, JobListCategory category, List<int> jobIds = null)
        {
            // retList starts empty, so any exception, including a null DataSourceInfo, ends in an
            // empty list rather than a throw.
            List<SEDSStatus> retList = new List<SEDSStatus>();
            try
            {
                DataSourceInfo dataSourceInfo = GetDataSourceInfo(userId, datasourceId);
                if (dataSourceInfo.dataSourceType == SEDSType.FILE)
                {
                    LogUtil.getLogger().DebugLvl("DatasourceHandler:GetDataSourceJobInfo(datasourceId with limit)", 3, "Fetching online crawl job info for file datasourcetype");
                    // The online crawl query takes a single job id. Only the first entry of jobIds
                    // is passed, and 0 is passed when the list is null or empty.
                    Dictionary<int, List<SEDSStatus>> dsIdVsJobUtil = this.GetDataSourceOnlineCrawlJobInfo(new List<int> { datasourceId }, limit, category, jobIds?.Count > 0 ? jobIds.First() : 0);
                    // A datasource with no job rows has no key in the dictionary, so the result
                    // stays empty.
                    if (dsIdVsJobUtil != null && dsIdVsJobUtil.ContainsKey(datasourceId))
                    {
                        retList = dsIdVsJobUtil[datasourceId];
                    }
                }
                else
                {
                    LogUtil.getLogger().DebugLvl("DatasourceHandler:GetDataSourceJobInfo(datasourceId with limit)", 3, string.Format("Fetching job info using JM API for [{0}] datasourcetype", dataSourceInfo.dataSourceType));
                    // On this path all of jobIds is passed through, together with the category and
                    // limit.
                    JobListResponse jobListResponse = GetDataSourceJobsListViaJM(userId, datasourceId, dataSourceInfo.dataSourceType, limit, jobIds, category);
                    retList = this.GetSEResponseFromJMResponse(jobListResponse);
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException("DatasourceHandler:GetDataSourceJobInfo(datasourceId with limit)", ex);
            }

            return retList;
        }

        /// <summary>
        /// returns multiple job's info for online crawl datasources.
        /// </summary>
        public Dictionary<int, List<SEDSStatus>> GetDataSourceOnlineCrawlJobInfo(List<int> datasourceIds, int limit, JobListCategory category, int jobId = 0)
        {
            Dictionary<int, List<SEDSStatus>> retList = new Dictionary<int, List<SEDSStatus>>();
            try
            {
                dbDatasourceHandler handler = new dbDatasourceHandler();
                // The category enum is passed as its integer value. jobId 0 is passed unchanged
                // when no specific job was requested.
                DataTable dt = handler.GetDataSourceOnlineCrawlJobInfo(datasourceIds, jobId, limit, (int)category);
                retList = FillSEDSStatus(dt);

                // The check on log level keeps per-status XML encoding from running unless level 5
                // logging is on.
                if (LogUtil.getLogger().GetLogLevel() >= (int)EV_LOGLVL.ENUM_LOGLVL_5)
                {
                    foreach(var item in retList)
                    {
                        LogUtil.getLogger().DebugLvl("DatasourceHandler:GetDataSourceOnlineCrawlJobInfo", 5, "Logging JM job info for datasource Id: [{0}]", item.Key);
                        foreach (SEDSStatus status in item.Value)
                        {
                            LogUtil.getLogger().DebugLvl("DatasourceHandler:GetDataSourceOnlineCrawlJobInfo", 5, " {0} ----- {1}", item.Key, XmlManagedMsg.XMLEncoder.encode(status));
                        }
                    }                    
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException("DatasourceHandler:GetDataSourceOnlineCrawlJobInfo", ex);
            }

            return retList;
        }

        /// <summary>
        /// Queries JM once per datasource, sequentially, restricting each query to the job ids held
        /// in that datasource's "jobids" property. A datasource whose query returns no statuses
        /// gets no key. Nothing here catches, so exceptions from the property lookup, the parse or
        /// the JM call reach the caller.
        /// </summary>
        public Dictionary<int, List<SEDSStatus>> GetDataSourceDAToolkitJobInfo(int userId, List<int> datasourceIds, SEDSType dsType, int limit, JobListCategory category)
        {
            Dictionary<int, List<SEDSStatus>> retList = new Dictionary<int, List<SEDSStatus>>();

            foreach (int id in datasourceIds)
            {
                Dictionary<string, string> properties = GetDataSourceProperties(id, new List<string> { "jobids" });
                List<int> associatedJobIds = null;
                if(properties?.ContainsKey("jobids") == true)
                {
                    // The property is split on commas and each part goes through int.Parse. For
                    // example, "12,15" gives [12, 15]. An empty part or a non-numeric part throws
                    // FormatException.
                    associatedJobIds = properties["jobids"].Split(',').Select(int.Parse).ToList();
                }
                // When the property is missing, associatedJobIds stays null and goes to the JM
                // call as null.
                JobListResponse jobListResponse = GetDataSourceJobsListViaJM(userId, id, dsType, limit, associatedJobIds, category);
                List<SEDSStatus> statusList = this.GetSEResponseFromJMResponse(jobListResponse);
                if(statusList.Any() == true)
                {
                    // Dictionary.Add throws on a repeated key, so each id in datasourceIds must
                    // appear only once when its query returns statuses.
                    retList.Add(id, statusList);
                }
            }

            return retList;
        }

        /// <summary>
        /// add added and failed docs count to status.
        /// add message to status
        /// add totalcount to status.
        /// </summary>
        private Dictionary<int, List<SEDSStatus>> FillSEDSStatus(DataTable dt)
        {
            // Groups converted rows by their DATASOURCE column, keeping table order within each
            // list. For example, rows for datasources 4, 9 and 4 give {4: [row1, row3], 9:
            // [row2]}. A null or empty table gives an empty dictionary.
            Dictionary<int, List<SEDSStatus>> dsIdVsJobUtil = new Dictionary<int, List<SEDSStatus>>();
            if (dt?.Rows?.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    int dataSourceId = dr.Field<int>(dbDatasourceHandler.ESEDataSourceJobInfo.DATASOURCE.ToString());
                    SEDSStatus status = FillSEDSStatus(dr);
                    if (!dsIdVsJobUtil.ContainsKey(dataSourceId))
                    {
                        dsIdVsJobUtil[dataSourceId] = new List<SEDSStatus>();
                    }

                    dsIdVsJobUtil[dataSourceId].Add(status);
                }
            }

            return dsIdVsJobUtil;
        }

        /// <summary>
        /// Builds one SEDSStatus from a job-info row. Field&lt;long&gt; and Field&lt;int&gt; throw
        /// on DBNull, so the count, time and id columns must be non-null and of those exact types.
        /// </summary>
        private SEDSStatus FillSEDSStatus(DataRow dr)
        {
            int dsId = dr.Field<int>(dbDatasourceHandler.ESEDataSourceJobInfo.DATASOURCE.ToString());

            long lnumAdded = dr.Field<long>(dbDatasourceHandler.ESEDataSourceJobInfo.NUM_ADDED.ToString());
            long lnumFailed = dr.Field<long>(dbDatasourceHandler.ESEDataSourceJobInfo.NUM_FAILED.ToString());
            string message = dr.Field<string>(dbDatasourceHandler.ESEDataSourceJobInfo.ERROR_MSG.ToString());

            string lerrorcode = dr.Field<string>(dbDatasourceHandler.ESEDataSourceJobInfo.ERROR_CODE.ToString());
            // An END_TIME of -1 is reported as endUTCTime 0. The time values are narrowed from
            // long to int.
            long lendtime = dr.Field<long>(dbDatasourceHandler.ESEDataSourceJobInfo.END_TIME.ToString());
            SEDSStatus jobUtil = new SEDSStatus()
            {
                state = this.GetSEJobStateFromJMStatus(dr.Field<string>(dbDatasourceHandler.ESEDataSourceJobInfo.JOB_STATUS.ToString())),
                jobId = dr.Field<int>(dbDatasourceHandler.ESEDataSourceJobInfo.JOB_ID.ToString()).ToString(),
                endUTCTime = lendtime != -1 ? (int)lendtime : 0,
                startUTCTime = (int)dr.Field<long>(dbDatasourceHandler.ESEDataSourceJobInfo.START_TIME.ToString()),
                numAdded = lnumAdded,
                numFailed = lnumFailed,
                totalcount = lnumAdded + lnumFailed
            };
            // An error object is attached only when ERROR_CODE is non-empty. The message is copied
            // to jobUtil.message in every case, so a row can carry a message without an error.
            jobUtil.error = (!string.IsNullOrEmpty(lerrorcode)) ? new Error { errorCode = 10659, errLogMessage = message } : null;
            jobUtil.message = message;
            return jobUtil;
        }
        /// <summary>
        /// Sends an update-subclient-properties request that ADDs a single SharePoint content entry
        /// with every path set to empty. The entry is XML-encoded and then HTML-encoded into
        /// ContentPath. The returned Error always exists. It gets a code and message only when
        /// HandleXMLReq returns non-zero or an exception is thrown; otherwise its fields are left
        /// as constructed.
        /// </summary>
        private Error EmptySPSubclientContent(int userId, int subclientId)
        {
            string RemoveEscapeCharacters(string xmlReq)
            {
                // The content path is HTML-encoded into the request, and XML encoding escapes its
                // ampersands again; undoing "&amp;" once leaves a single level of entity encoding
                // for the handler.
                return xmlReq?.Replace("&amp;", "&");
            }

            string funcName = "DatasourceHandler:EmptySPSubclientContent";
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            Error err = new Error();
            try
            {
                EVGuiMsg.SharePointItem oContent = new EVGuiMsg.SharePointItem()
                {
                    contentPath = String.Empty,
                    fullPath = String.Empty,
                    siteCollectionPath = String.Empty,
                    relativePath = String.Empty
                };

                AppMsg.UpdateSubClientPropertiesRequest oUpdateSubClientPropertiesRequest = new AppMsg.UpdateSubClientPropertiesRequest()
                {
                    subClientProperties = new AppMsg.SubClientInfo()
                    {
                        contentOperationType = AppMsg.ListOperationType.ADD,
                        content = new List<AppMsg.SubClientContents>() { new AppMsg.SubClientContents() { sharepointContents = new AppMsg.SharePointContents() { ContentPath = System.Web.HttpUtility.HtmlEncode(XMLHelper.encode(oContent)) } } },
                    },
                    association = new AppMsg.Associations()
                    {
                        entity = new List<CvEntitiesMsg.GenericEntity>() { new CvEntitiesMsg.GenericEntity() { subclientId = subclientId } }
                    },
                };

                string outXmlSubClientPropertiesRequest = RemoveEscapeCharacters(XMLHelper.encode(oUpdateSubClientPropertiesRequest));
                logger.DebugLvl(funcName, SearchCommon.esl_10, "Get backupSet request: [" + outXmlSubClientPropertiesRequest + "]");

                string errString = string.Empty;
                // HandleXMLReq takes the request string by ref and replaces it with the response,
                // which is why the next log line prints the same variable.
                int retVal = XMLHandler.HandleXMLReq((uint)userId, 0, EVGui_parser.EVGui_updateSubClientPropertiesRequest, ref outXmlSubClientPropertiesRequest, ref errString);

                logger.DebugLvl(funcName, SearchCommon.esl_10, "Get backupSet response: [" + outXmlSubClientPropertiesRequest + "]");

                // A non-zero return value becomes the error code, and errString, filled by the
                // same call, becomes the message.
                if (retVal != 0)
                {
                    err.errorCode = retVal;
                    err.errLogMessage = errString;
                }
            }
            catch (Exception ex)
            {
                logger.logException(funcName, ex);
                err.errorCode = 10645;
                err.errLogMessage = "Failed to empty sharepoint content";
            }
            return err;
        }

        /// <summary>
        /// Builds a Solr select URL that returns only facet counts on JobId (rows=0), filtered to
        /// the given jobs. With base B, query "S:1" and job ids [5, 7], the result is
        /// "B/select?q=S:1&amp;fq=JobId:(5 OR
        /// 7)&amp;facet=true&amp;facet.field=JobId&amp;rows=0&amp;wt=json". The query and ids are
        /// inserted as-is, without URL encoding.
        /// </summary>
        string GetJobFacetUrl(string url, string query, List<int> jobids)
        {
            string finalUrl = string.Format("{0}/select?q={1}&fq=JobId:({2})" +
                "&facet=true&facet.field=JobId&rows=0&wt=json", url, query,
                String.Join(" OR ", jobids));

            return finalUrl;
        }

        /// <summary>
        /// With two values it builds a range term on EE_STATUS_FIELD, "(F:[a TO b])". With any
        /// other non-zero count it builds a match on values[0] only, "(F:a)". notOp wraps the
        /// result as "(NOT ...)".
        /// </summary>
        private string EEStatusQuery(List<long> values, bool notOp = false)
        {
            string output = string.Empty;
            if (values.Count > 0)
            {
                if (values.Count == 2)
                {
                    output = string.Format("({0}:[{1} TO {2}])", EE_STATUS_FIELD, values[0], values[1]);
                }
                else
                {
                    output = string.Format("({0}:{1})", EE_STATUS_FIELD, values[0]);
                }
            }
            if (notOp)
            {
                output = string.Format("(NOT {0})", output);
            }

            return output;
        }
        /// <summary>
        /// The three builders below combine a match on EE_SUCCESS with the failure range. Success
        /// means the success value and not in the range. Failure means not the success value and in
        /// the range. Partial means both match. GetEEStatusCount joins each pair with AND.
        /// </summary>
        private List<string> GetEESuccessQuery()
        {
            List<string> successQuery = new List<string>()
            {
                EEStatusQuery(new List<long> { EE_SUCCESS }),
                EEStatusQuery(new List<long>{ EE_FAIL_START, EE_FAIL_END}, true)
            };

            return successQuery;
        }
        private List<string> GetEEFailureQuery()
        {
            List<string> failureQuery = new List<string>()
            {
                EEStatusQuery(new List<long> { EE_SUCCESS }, true),
                EEStatusQuery(new List<long>{ EE_FAIL_START, EE_FAIL_END})
            };

            return failureQuery;
        }
        private List<string> GetEEParitalSuccessQuery()
        {
            List<string> failureQuery = new List<string>()
            {
                EEStatusQuery(new List<long> { EE_SUCCESS }),
                EEStatusQuery(new List<long>{ EE_FAIL_START, EE_FAIL_END}),
            };

            return failureQuery;
        }

        /// <summary>
        /// Returns 0 when the datasource lookup gives null, which is the same value as a failed
        /// count or an empty core.
        /// </summary>
        private long GetNumberOfDocsFromSolr(int userId, int datasourceId)
        {
            long retVal = 0;
            DataSourceInfo ds = GetDataSourceInfo(userId, datasourceId);
            if (ds != null)
            {
                retVal = GetNumberOfDocsFromSolr(ds.cloudID, ds.actualCoreName, ds.clientId);
            }

            return retVal;
        }

        /// <summary>
        /// Asks the core for all documents with rows=0 and reads response.numFound as the total
        /// count. A non-OK HTTP status or any exception gives 0, so callers cannot tell a failure
        /// from an empty core.
        /// </summary>
        private long GetNumberOfDocsFromSolr(int cloudId, string coreName, int clientId)
        {
            long retVal = 0;
            try
            {
                string url = SEACommonUtils.getSolrCoreURL(cloudId, coreName, clientId);
                string errStr = string.Empty;
                url = string.Format("{0}/select?q=*:*&rows=0&wt=json", url);
                HttpResp response = HttpUtil.HttpGet(new HttpReq
                {
                    inputUrl = url,
                    timeOut = HttpUtil.GetDefaultPingTimeOut,
                    logReq = LogUtil.getLogger().IsLOG_10,
                    logResp = LogUtil.getLogger().IsLOG_10,
                    supressExceptionStack = true
                });
                if (response.statusCode != HttpStatusCode.OK)
                {
                    LogUtil.getLogger().DebugLvl("DatasourceHandler::GetNumberOfDocsFromSolr", 2,
                    String.Format("Failed to fetch core count for {0} with status {1} and error [{2}]", coreName, response.statusCode, response.exceptionStr));
                    return retVal;
                }
                JObject jsonResp = JsonConvert.DeserializeObject<JObject>(response.responseString);
                retVal = Convert.ToInt64(jsonResp["response"]["numFound"]);
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException("DatasourceHandler::GetNumberOfDocsFromSolr", ex);
            }

            return retVal;
        }

        private Dictionary<int, long> SubmitFacetQuery(string url)
        {
            Dictionary<int, long> counts = new Dictionary<int, long>();
            try
            {
                string errStr = string.Empty;
                // errStr is filled by the call but not read. Failures show up only as an exception
                // or an empty or bad body, and ParseJobFacetResp handles those. Any exception is
                // logged and leaves counts as an empty dictionary.
                string jsonStr = HttpUtil.Get(url, null, ref errStr);
                counts = ParseJobFacetResp(jsonStr);
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException("SubmitFacetQuery", ex);
            }

            return counts;
        }

        private Dictionary<int, long> GetCIStatusCount(string baseurl, int cistate, List<int> jobids)
        {
            // Filters on a single CI_STATE_FIELD value and faceting by JobId gives one count per
            // job in that state.
            string query = string.Format("{0}:{1}", CI_STATE_FIELD, cistate);
            string url = GetJobFacetUrl(baseurl, query, jobids);

            return SubmitFacetQuery(url);
        }

        private Dictionary<int, long> GetEEStatusCount(string baseurl, EEState eeState, List<int> jobids)
        {
            Dictionary<int, long> counts = new Dictionary<int, long>();
            List<string> queryList = new List<string>();
            // A state other than success, failed or partial leaves queryList empty, so no request
            // is sent and an empty dictionary is returned.
            switch (eeState)
            {
                case EEState.success:
                    queryList = GetEESuccessQuery();
                    break;
                case EEState.failed:
                    queryList = GetEEFailureQuery();
                    break;
                case EEState.partial:
                    queryList = GetEEParitalSuccessQuery();
                    break;
                default:
                    break;
            }
            if (queryList.Any())
            {
                // For success, the combined query is "((F:S) AND (NOT (F:[A TO B])))", where F is
                // the field, S the success value and A to B the failure range.
                string query = string.Format("({0})", string.Join(" AND ", queryList));
                string url = GetJobFacetUrl(baseurl, query, jobids);

                counts = SubmitFacetQuery(url);
            }
            return counts;
        }

        /// <summary>
        /// Runs three facet queries concurrently and merges their per-job counts into counts. An
        /// entry is created for any job id that appears in any result. A job missing from one
        /// result keeps the value a new JobStatusCounts starts with for that field.
        /// </summary>
        private void FillCIStatusFromSolr(string baseurl, List<int> jobIds, ref Dictionary<int, JobStatusCounts> counts)
        {
            Dictionary<int, long> successcounts = new Dictionary<int, long>();
            Dictionary<int, long> failedCounts = new Dictionary<int, long>();
            Dictionary<int, long> accessDeniedCounts = new Dictionary<int, long>();

            List<Task> getCICounts = new List<Task>();
            getCICounts.Add(Task.Run(() =>
            {
                // The state value 1 is what fills successCounts. The other two states use named
                // constants.
                successcounts = GetCIStatusCount(baseurl, 1, jobIds);
            }));
            getCICounts.Add(Task.Run(() =>
            {
                failedCounts = GetCIStatusCount(baseurl, CI_STATE_FAILED, jobIds);
            }));
            getCICounts.Add(Task.Run(() =>
            {
                accessDeniedCounts = GetCIStatusCount(baseurl, CI_STATE_ACCESS_DENIED, jobIds);
            }));

            LogUtil.getLogger().DebugLvl("FillCIStatusFromSolr", 10, "Waiting for solr CI status call to return job count info");
            // The captured dictionaries are reassigned inside the tasks. Only after WaitAll are
            // all three assignments complete and safe to read. SubmitFacetQuery catches its own
            // exceptions, so a failed query leaves an empty dictionary rather than faulting the
            // wait.
            Task.WaitAll(getCICounts.ToArray());
            LogUtil.getLogger().DebugLvl("FillCIStatusFromSolr", 10, "solr CI status call returned job count info");

            foreach (int id in successcounts.Keys)
            {
                if (!counts.ContainsKey(id))
                {
                    counts[id] = new JobStatusCounts();
                }
                counts[id].successCounts = successcounts[id];
            }
            foreach (int id in failedCounts.Keys)
            {
                if (!counts.ContainsKey(id))
                {
                    counts[id] = new JobStatusCounts();
                }
                counts[id].failedCounts = failedCounts[id];
            }
            foreach (int id in accessDeniedCounts.Keys)
            {
                if (!counts.ContainsKey(id))
                {
                    counts[id] = new JobStatusCounts();
                }
                counts[id].accessDeniedCounts = accessDeniedCounts[id];
            }
        }

        /// <summary>
        /// Uses the same parallel fetch-then-merge pattern as the CI version, filling the ee*
        /// fields from the success, failed and partial EE queries.
        /// </summary>
        private void FillEEStatusFromSolr(string baseurl, List<int> jobIds, ref Dictionary<int, JobStatusCounts> counts)
        {
            Dictionary<int, long> successcounts = new Dictionary<int, long>();
            Dictionary<int, long> failedCounts = new Dictionary<int, long>();
            Dictionary<int, long> partialCounts = new Dictionary<int, long>();

            List<Task> getEECounts = new List<Task>();
            getEECounts.Add(Task.Run(() =>
            {
                successcounts = GetEEStatusCount(baseurl, EEState.success, jobIds);
            }));
            getEECounts.Add(Task.Run(() =>
            {
                failedCounts = GetEEStatusCount(baseurl, EEState.failed, jobIds);
            }));
            getEECounts.Add(Task.Run(() =>
            {
                partialCounts = GetEEStatusCount(baseurl, EEState.partial, jobIds);
            }));

            LogUtil.getLogger().DebugLvl("GetEEStatusFromSolr", 10, "Waiting for solr EE status call to return job count info");
            Task.WaitAll(getEECounts.ToArray());
            LogUtil.getLogger().DebugLvl("GetEEStatusFromSolr", 10, "solr EE status call returned job count info");

            foreach (int id in successcounts.Keys)
            {
                if (!counts.ContainsKey(id))
                {
                    counts[id] = new JobStatusCounts();
                }
                counts[id].eeSuccessCounts = successcounts[id];
            }
            foreach (int id in failedCounts.Keys)
            {
                if (!counts.ContainsKey(id))
                {
                    counts[id] = new JobStatusCounts();
                }
                counts[id].eeFailedCounts = failedCounts[id];
            }
            foreach (int id in partialCounts.Keys)
            {
                if (!counts.ContainsKey(id))
                {
                    counts[id] = new JobStatusCounts();
                }
                counts[id].eePartialCounts = partialCounts[id];
            }
        }

        /// <summary>
        /// Builds the per-job count map from one Solr core. CI counts are added only when the
        /// caller asks for them. EE counts are added only when the datasource's "iscaenabled"
        /// property parses as true and the GetEEStatusInJobStatus setting is on, and that setting
        /// defaults to false. An exception is logged, and whatever counts were merged before it are
        /// returned.
        /// </summary>
        private Dictionary<int, JobStatusCounts> GetJobStatusFromSolr(int userId, int datasourceId, List<int> jobids, bool getCIStatusFromSolr)
        {
            Dictionary<int, JobStatusCounts> counts = new Dictionary<int, JobStatusCounts>();
            // The TimerLog in the using block measures the whole Solr lookup at log level 5.
            using (new TimerLog(LogUtil.getLogger(), "GetJobStatusFromSolr", (int)EV_LOGLVL.ENUM_LOGLVL_5, "Getting job status from solr", true))
            {
                try
                {
                    DataSourceInfo ds = GetDataSourceInfo(userId, datasourceId);
                    // A null DataSourceInfo throws here, and the catch below turns that into an
                    // empty result.
                    string url = SEACommonUtils.getSolrCoreURL(ds.cloudID, ds.actualCoreName, ds.clientId);

                    if(getCIStatusFromSolr == true)
                    {
                        this.FillCIStatusFromSolr(url, jobids, ref counts);
                    }

                    string isEeEnabledStr = this.GetDataSourceProperty(datasourceId, "iscaenabled");
                    if (Boolean.TryParse(isEeEnabledStr, out bool isCaEnabled) && isCaEnabled && dmSetting.GetSettingBoolValue("GetEEStatusInJobStatus", false))
                    {
                        FillEEStatusFromSolr(url, jobids, ref counts);
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.getLogger().logException("GetJobStatusFromSolr", ex);
                }
            }

            return counts;
        }

        /// <summary>
        /// Solr returns facet_fields.JobId as one flat array of alternating value and count. For
        /// example, ["5",12,"7",3] becomes {5: 12, 7: 3}. Convert.ToInt32 accepts either string or
        /// numeric entries. The loop steps by two and reads each pair.
        /// </summary>
        private static Dictionary<int, long> ParseJobFacetResp(string jsonString)
        {
            Dictionary<int, long> counts = new Dictionary<int, long>();
            if (!string.IsNullOrEmpty(jsonString))
            {
                JObject jsonResp = JsonConvert.DeserializeObject<JObject>(jsonString);
                // If facet_counts or facet_fields is missing, the indexer yields null and the next
                // lookup throws. SubmitFacetQuery catches that exception.
                JArray vals = jsonResp["facet_counts"]["facet_fields"]["JobId"] as JArray;

                if (vals is JArray)
                {
                    List<object> list = vals.ToObject<List<object>>();
                    for (int i = 0; i < list.Count; i = i + 2)
                    {
                        counts[Convert.ToInt32(list[i])] = Convert.ToInt32(list[i + 1]);
                    }
                }
            }

            return counts;
        }

        /// <summary>
        /// Reads DCUBE_STATUS_TIMEOUT from the web search server registry settings, passing 45000
        /// as the fallback. The number is narrowed to int.
        /// </summary>
        public static int GetDCubeStatusTimeOut()
        {
            return (int)dmConf.GetWebSearchServerRegistrySettingAsNumber("DCUBE_STATUS_TIMEOUT", 45000L);
        }

        /// <summary>
        /// True means the datasource type is flagged as database-only by DataSourceTypeInfo.
        /// </summary>
        public static bool skipServerCall(string typeName)
        {
            return DataSourceTypeInfo.IsDBOnlyDataSourceType(typeName);
        }
    }
}
