/*
 * Runs datasource crawl jobs through a job manager and reports on them, next to a few helpers that
 * post a datasource status to the indexing server's REST interface, load template rows and query
 * an audit core. The job methods share datasource properties read by GetDataSourceProperties: a
 * pseudo or access node client id, a subclient id and a comma-separated "jobids" list.
 * ONEDRIVEAZURE datasources use the access node, and other types use the pseudo client.
 * JobOperationViaJM starts, resumes or stops a job, handing stops to StopJMJob, then polls
 * GetDataSourceJobInfo while ContinueWaitForJobStatus says to wait. GetSEJobResp, GetDSHistoryResp
 * and GetSEResponseFromJMResponse turn job manager lists into statuses through GetDSStatus, and
 * extraction counts from GetJobStatusFromSolr are copied in by FillSEJobStatusCount.
 */
using com.pelvevel.biz.common;
using com.pelvevel.biz.sea.DCubeDataContract;
using DM2ContentIndexingMsg;
using DM2WebDB.ErrorMessage;
using DM2WebLib;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net.Http;
using static com.pelvevel.biz.sea.SeaConstants;
using System.Data;
using JobManagerDataContract;
using DM2WebDB.sea;
using System.Threading;
using com.pelvevel.biz.logger;
using QAPICsWrapper;
using DM2WebLib.Utils;
using com.pelvevel.biz.clientSettings;
using System.Net.Http.Headers;
using CVVaultDM2.AuthorizationManager.MessageObjs;
using System.Data.SqlClient;
using DatasourceService.Feature;

namespace com.pelvevel.biz.sea
{
    public partial class DatasourceHandler
    {
      /// <summary>
      /// Posts jsonData as the status of dsBasicInfo's datasource and turns the reply into an
      /// Error. An Error is built on every branch, so callers read the outcome from the returned
      /// object. Exceptions thrown by the post or by JSON parsing are not caught here and reach the
      /// caller.
      /// </summary>
      private DM2ContentIndexingMsg.Error DoSetStatus(DCubeDataContract.DataSourceInfo dsBasicInfo, string jsonData)
      {
        string methodName = "DataSourceHandler:DoSetStatus";
        DM2ContentIndexingMsg.Error error = new DM2ContentIndexingMsg.Error();
        String errResp = string.Empty;
        // In cloud mode the request goes to the cloud's leader node; otherwise the server is
        // looked up by cloud id and client id. A null server, or one whose cloudID is zero or
        // below, counts as not found.
        DM2ContentIndexingMsg.CIServer server = AnalyticsEngineImpl.IsCloudMode(dsBasicInfo.cloudID) ? AnalyticsEngineImpl.GetLeaderNode(dsBasicInfo.cloudID) : SEACommonUtils.getSEAServer(dsBasicInfo.cloudID, dsBasicInfo.clientId);
        if (server == null || server.cloudID <= 0)
        {
          error = utils.AddMsgError((int)DMOConstants.CIOperation.ERR_INVALID_INDEXINGSERVER, String.Format("CIServer not found for cloudid " + dsBasicInfo.cloudID), methodName);
        }
        else
        {
          // For example, datasourceId 42 gives the server's REST base URL followed by
          // "/dsstatus/setstatus/42".
          String url = SEACommonUtils.getRestBaseURL(server.cIServerURL) + String.Format("/dsstatus/setstatus/{0}",dsBasicInfo.dataSourceId);

          String response = HttpUtil.Post(url, jsonData, "application/json", ref errResp, true);

          // A blank reply yields null, and the next check reports it as a failed status update
          // without trying to parse it.
          JObject respJson = string.IsNullOrWhiteSpace(response) ? null : JObject.Parse(response);

          // Any text in errResp counts as failure even when a body arrived. The reported message
          // then prefers errResp over the generic text.
          if (respJson == null || !string.IsNullOrWhiteSpace(errResp))
          {
            String internalerrMsg = string.IsNullOrWhiteSpace(errResp) ? "Response object is null or errorResp exists" : errResp;
            error = utils.AddMsgError((int)DMOConstants.CIOperation.ERR_POP_FAILED_TO_UPDATE_STATUS, SEACommonUtils.GetUnformattedPrintString(internalerrMsg), methodName);
          }
          else
          {
            // A missing errorCode field defaults to 0.
            int intErrorCode = (int)(respJson[SeaConstants.SEARESTRespConsts.errorCode.ToString()] ?? 0);
            String strErrorMsg = (string)respJson[SeaConstants.SEARESTRespConsts.errorMsg.ToString()];

            // Failure means a positive errorCode or an httpCode other than OK. The httpCode field
            // is read with a direct cast, so it must be present in the reply.
            if (intErrorCode > 0 || (int)respJson[SeaConstants.SEARESTRespConsts.httpCode.ToString()] != (int)SeaErrorCodeUtil.SeaResponseHttpStatusCodes.OK)
            {
              // GetErrorCode maps the server's code using ERR_POP_FAILED_TO_UPDATE_STATUS as the
              // fallback. A blank server message is replaced with one that names the datasource.
              intErrorCode = SeaErrorCodeUtil.GetErrorCode(intErrorCode, (int)DMOConstants.CIOperation.ERR_POP_FAILED_TO_UPDATE_STATUS);
              if (string.IsNullOrWhiteSpace(strErrorMsg))
              {
                strErrorMsg = String.Format("Failed to populate status for datasourceId {0}", dsBasicInfo.dataSourceId);
              }
            }

            // This line also runs on success, where intErrorCode stays 0 and the message is
            // whatever the server sent.
            error = utils.AddMsgError(intErrorCode, SEACommonUtils.GetUnformattedPrintString(strErrorMsg), methodName);
          }
        }

        return error;
      }

      /// <summary>
      /// Loads template rows for the given ids, with duplicate ids collapsed by the HashSet, and
      /// keys the rows by TemplateId. Returns null rather than an empty dictionary when there is no
      /// table or no rows, so callers must check for null.
      /// </summary>
      private Dictionary<int, System.Data.DataRow> getTemplateDetailsFromDB(List<int> templateIds)
      {
        System.Data.DataTable templatesTable = new DM2WebDB.sea.dbSETemplateHandler().GetTemplatesWithIds(new HashSet<int>(templateIds));

        if (templatesTable != null && templatesTable.Rows.Count > 0)
        {
          Dictionary<int, System.Data.DataRow> dsTemplateDetails = new Dictionary<int, System.Data.DataRow>();
          foreach (System.Data.DataRow row in templatesTable.Rows)
          {
            // A null TemplateId maps to -1 and the row is skipped. Dictionary.Add throws if two
            // rows carry the same TemplateId, so ids must be unique in the result.
            int templateId = row.Field<int?>("TemplateId") ?? -1;

            if (templateId != -1)
            {
              dsTemplateDetails.Add(templateId, row);
            }
          }

          return dsTemplateDetails;
        }
        return null;
      }

      /// <summary>
      /// Runs a "select" query on the audit core derived from auditCoreUrl, sending searchRequest's
      /// key/value pairs as the query string. On success the raw reply goes to queryResponse; on
      /// any failure queryResponse is left untouched. All exceptions are logged and become
      /// ERR_UNKNOWN errors.
      /// </summary>
      private DM2ContentIndexingMsg.Error getAuditCoreData(int userId, String auditCoreUrl, DCubeSearchRequest searchRequest, ref string queryResponse)
      {
        string methodName = "DatasourceHandler:getAuditCoreData";
        DM2ContentIndexingMsg.Error errorResp = new DM2ContentIndexingMsg.Error();
        String actionToInvoke = "select";

        String queryStringParams = null;
        LogUtil.getLogger().DebugLvl(methodName, (int)level.DEBUG_L3,
          "Request received by user {0} with {1} handler",
          userId, string.IsNullOrWhiteSpace(actionToInvoke) ? "default" : actionToInvoke);

        try
        {
          // A missing or empty parameter list is rejected before any HTTP call.
          if (searchRequest == null || searchRequest.searchParams == null || !searchRequest.searchParams.Any())
          {
            errorResp = utils.AddMsgError((int)DMOConstants.CIOperation.ERR_INVALID_INPUT, "Input query is empty or null", methodName);
          }
          else
          {
            if (searchRequest != null && searchRequest.searchParams != null && searchRequest.searchParams.Any())
            {
              // NameValueCollection keeps a repeated key under one name and holds both of its
              // values.
              NameValueCollection paramNameValues = new NameValueCollection();
              foreach (NameValuePair searchParam in searchRequest.searchParams)
              {
                paramNameValues.Add(searchParam.key, searchParam.value);
              }

              queryStringParams = DM2WebLib.HttpUtil.ToQueryStringUrlPathEncoding(paramNameValues);
            }

            //Remove the last endpoint update from the URL
            auditCoreUrl = auditCoreUrl.Substring(0, auditCoreUrl.IndexOf("/update"));
            // Everything from "/update" onward is cut first, then the action is appended after a
            // slash. For example, "base/core/update" with k=v becomes "base/core/select?k=v".
            string actionHandler = $"{auditCoreUrl}{(actionToInvoke.StartsWith("/") ? "" : "/")}{actionToInvoke}?{queryStringParams}";

            string respMessage = string.Empty;
            // An empty body, or any text in respMessage, counts as a failed query.
            string queryResp = HttpUtil.Get(actionHandler, ref respMessage, true);
            if (string.IsNullOrWhiteSpace(queryResp) || !string.IsNullOrWhiteSpace(respMessage))
            {
              String errMsg = string.IsNullOrWhiteSpace(respMessage) ? "Response object is null or errorResp exists" : respMessage;
              errorResp = utils.AddMsgError((int)DMOConstants.CIOperation.FAILED_TO_EXECUTE_QUERY, errMsg, methodName);
            }
            else
            {
              queryResponse = queryResp;
            }
          }
        }
        catch (Exception ex)
        {
          errorResp = utils.AddMsgError((int)DMOConstants.CIOperation.ERR_UNKNOWN, "Error in job processing.  Error Msg: " + ex.Message, methodName);
          LogUtil.getLogger().logException(methodName, ex);
        }

        return errorResp;
      }

      /// <summary>
      /// Decides whether crawl jobs for this datasource go through the job manager. The cached
      /// setting enableCrawlJobThroughJM, default true, gates everything. O365 datasources follow
      /// that setting alone. Other types also need a positive client id in their properties: the
      /// access node id for ONEDRIVEAZURE, the pseudo client id for the rest.
      /// </summary>
      private bool IsJMAllowed(int datasourceId, SEDSType datasourceType)
      {
        bool allowJM = dmConf.GetGenericBoolValWithCache("enableCrawlJobThroughJM", true);

        if(allowJM && datasourceType != SEDSType.O365)
        {
          List<string> props = new List<string> { "pseudoclientid", "accessnodeclientid" };
          Dictionary<string, string> dsProps = GetDataSourceProperties(datasourceId, props);

          if(datasourceType == SEDSType.ONEDRIVEAZURE)
          {
            int accessNodeId;
            // A missing property, a non-numeric value or a value of 0 or less each turn the path
            // off. For example, accessnodeclientid "abc" or "0" gives false.
            allowJM = dsProps?.ContainsKey("accessnodeclientid") == true &&
              int.TryParse(dsProps["accessnodeclientid"], out accessNodeId) && accessNodeId > 0;
          }
          else
          {
            int pseudoClientId;
            allowJM = dsProps?.ContainsKey("pseudoclientid") == true &&
              int.TryParse(dsProps["pseudoclientid"], out pseudoClientId) && pseudoClientId > 0;
          }
        }        
        
        return allowJM;
      }

      /// <summary>
      /// Adds extraction success, failure and partial counts for resp.status.jobId. Exceptions are
      /// logged and swallowed, including one from Convert.ToInt32 on a non-numeric jobId, so the
      /// response still goes back, only without counts.
      /// </summary>
      private void FillSEJobRespCount(int userId, int datasourceId, SEJobResp resp)
      {
        try
        {
          if (resp != null && resp.status != null && !string.IsNullOrEmpty(resp.status.jobId))
          {
            Dictionary<int, JobStatusCounts> jobstatus = GetJobStatusFromSolr(userId, datasourceId, new List<int> { Convert.ToInt32(resp.status.jobId) }, false);
            if (jobstatus != null && jobstatus.Count > 0)
            {
              // Only one job id was asked for, so the first entry is used.
              FillSEJobStatusCount(resp.status, jobstatus.First().Value);
            }
          }
        }
        catch (Exception ex)
        {
          LogUtil.getLogger().logException(nameof(FillSEJobRespCount), ex);
        }
      }

      /// <summary>
      /// Copies the three extraction counters from jobStat into status; both arguments must be
      /// non-null.
      /// </summary>
      private void FillSEJobStatusCount(SEDSStatus status, JobStatusCounts jobStat)
      {
        status.eeNumSuccess = jobStat.eeSuccessCounts;
        status.eeNumFailure = jobStat.eeFailedCounts;
        status.eeNumPartialSuccess = jobStat.eePartialCounts;
      }


      /// <summary>
      /// Builds the status for a datasource. It looks for the given jobId when that parses to a
      /// positive number, otherwise for the ids in the "jobids" property, otherwise for no specific
      /// job. It never returns null: a missing response or status becomes DS_IDLE, and counts are
      /// then filled in.
      /// </summary>
      private SEJobResp GetStatusViaJM(int userId, DataSourceInfo dsBasicInfo, String jobId)
      {
        SEJobResp close = new SEJobResp();
        int jobIdInt = 0;
        int.TryParse(jobId, out jobIdInt);

        List<int> jobIdList = null;

        if (jobIdInt > 0)
        {
          jobIdList = new List<int> { jobIdInt };
        }
        else
        {
          List<string> props = new List<string> { "jobids" };
          Dictionary<string, string> dsProps = GetDataSourceProperties(dsBasicInfo.dataSourceId, props);

          if (dsProps?.ContainsKey("jobids") == true)
          {
            // The property holds a comma-separated list, so "105,98" gives [105, 98]. int.Parse
            // throws on any non-numeric entry, and nothing in this method catches it.
            jobIdList = dsProps["jobids"].Split(',').Select(int.Parse).ToList();
          }
        }

        close = GetDataSourceJobInfo(userId, dsBasicInfo.dataSourceId, jobIds: jobIdList);

        // A null response or a response without status gets an idle default.
        if (close == null || close.status == null)
        {
          close = close ?? new SEJobResp();
          close.status = new SEDSStatus();
          close.status.state = SEJobState.DS_IDLE;
        }

        // This also runs for the idle default; a status with no jobId makes FillSEJobRespCount do
        // nothing.
        FillSEJobRespCount(userId, dsBasicInfo.dataSourceId, close);

        return close;
      }

      /// <summary>
      /// Paused and stopped both count as suspended; every other state does not.
      /// </summary>
      private bool IsStatusSuspended(SEJobState status)
      {
        return status == SEJobState.DS_PAUSED || status == SEJobState.DS_STOPPED;
      }

      /// <summary>
      /// Tells the polling loop in JobOperationViaJM whether to read again. A missing response, a
      /// missing status or DS_IDLE always means wait. Otherwise a resume waits while the job is
      /// still paused or stopped, a stop waits until it becomes one of those, and a plain start
      /// stops at the first non-idle state. If both flags are set, resume wins because it is
      /// checked first.
      /// </summary>
      private bool ContinueWaitForJobStatus(SEJobResp currentJobResp, bool resumeJob, bool stopJob)
      {
        //1. If we do not receive a proper response wait
        bool wait = currentJobResp == null || currentJobResp.status == null || currentJobResp.status.state == DM2ContentIndexingMsg.SEJobState.DS_IDLE;
        if (!wait)
        {
          //2. If we were trying to resume a job ensure it is not paused before exiting
          if (resumeJob)
          {
            wait = IsStatusSuspended(currentJobResp.status.state);
          }
          else if (stopJob)
          {
            wait = !IsStatusSuspended(currentJobResp.status.state);
          }
        }

        return wait;
      }

      /// <summary>
      /// Starts, resumes or stops a crawl job through the job manager, then polls for the resulting
      /// state. When stopJob is false, a nonzero jobId means resume and zero means submit a new
      /// job; when it is true, StopJMJob does the work. CustomExceptions pass through unchanged,
      /// while other exceptions are logged and rethrown with the start-failed or stop-failed code.
      /// </summary>
      private SEJobResp JobOperationViaJM(int userId, DataSourceInfo info, bool stopJob, DCubeDataContract.JobRequestParams reqParams, int jobId = 0, string jobOp = null)
      {
        string methodName = "DataSourceHandler:JobOperationViaJM";
        SEJobResp resp = new SEJobResp(); 
        // This is the state reported when polling never yields one: DS_STOPPED for a stop,
        // DS_RUNNING for a start or resume.
        SEJobState defaultState = stopJob ? SEJobState.DS_STOPPED : SEJobState.DS_RUNNING;
        bool isResume = false;
        try
        {
          SEJobResp jmResp = new SEJobResp();

          LogUtil.getLogger().DebugLvl(methodName, (int)level.DEBUG_L3,
            "Request received to {0} job for datasourceId {1} through JobManager",
            stopJob ? "stop" : "start", info.dataSourceId);

          // Start and resume read among active jobs; a stop switches the category to UNKNOWN
          // further down.
          JobListCategory jobCategory = JobListCategory.ACTIVE;
          if (!stopJob)
          {
            if (jobId != 0)
            {
              isResume = true;
              // A resume needs only the job id, so no datasource properties are read on this path.
              DataSourceJobManager.PerformJobOperation(userId, jobId, JobManagerDataContract.JobOperation.RESUME);
              LogUtil.getLogger().DebugLvl(methodName, (int)level.DEBUG_L3, "Successfully resumed jobId [{0}] for datasourceId {1} ",
                jobId, info.dataSourceId);
            }
            else
            {
              List<string> props = new List<string>
                {
                  "pseudoclientid",
                  "doincrementalscan",
                  "subclientid",
                  "accessnodeclientid",
                  "jobids",
                  "crawltype"
                };
              Dictionary<string, string> dsProps = GetDataSourceProperties(info.dataSourceId, props);

              int pseudoClientId = 0;
              int subClientId = 0;
              int accessNodeId = 0;

              if (dsProps?.ContainsKey("pseudoclientid") == true)
              {
                int.TryParse(dsProps["pseudoclientid"], out pseudoClientId);
              }

              if (dsProps?.ContainsKey("accessnodeclientid") == true)
              {
                int.TryParse(dsProps["accessnodeclientid"], out accessNodeId);
              }

              // ONEDRIVEAZURE needs a positive access node id, and every other type a positive
              // pseudo client id. Both checks throw CustomException, so the outer catch rethrows
              // them as they are.
              if (info.dataSourceType == SEDSType.ONEDRIVEAZURE && accessNodeId <= 0)
              {
                throw new CustomException((int)DMOConstants.CIOperation.INVALID_ACCESSNODE_CLIENTID, $"Cannot retrieve access node client id for datasource {info.dataSourceId}");
              }

              if (info.dataSourceType != SEDSType.ONEDRIVEAZURE && pseudoClientId <= 0)
              {
                throw new CustomException((int)DMOConstants.CIOperation.INVALID_ACCESSNODE_CLIENTID, $"Cannot retrieve pseudo client id for datasource {info.dataSourceId}");
              }

              if (dsProps?.ContainsKey("subclientid") == true)
              {
                int.TryParse(dsProps["subclientid"], out subClientId);
              }

              List<int> jobIds = new List<int>();
              if (dsProps?.ContainsKey("jobids") == true)
              {
                jobIds = dsProps["jobids"].Split(',').Select(int.Parse).ToList();
              }

              bool doIncrementalScan = false;
              // A doincrementalscan value in the request's crawl parameters wins. The datasource
              // property is used only when that value is absent or not a valid boolean, and if
              // neither parses, the scan is full. For example, request "true" with property
              // "false" gives an incremental scan.
              if (!bool.TryParse(reqParams?.crawlParamList?.Find(t => t.key == "doincrementalscan")?.value, out doIncrementalScan))
              {
                if (dsProps.ContainsKey("doincrementalscan"))
                {
                  bool.TryParse(dsProps["doincrementalscan"], out doIncrementalScan);
                }
              }
             
              int indexingServerId = 0;
              // The first indexing server of the cloud supplies the id; with no servers it stays
              // 0.
              List<CIServer> indexingServers = AnalyticsEngineImpl.GetServers(info.cloudID);
              if (indexingServers != null && indexingServers.Count > 0)
              {
                indexingServerId = indexingServers[0].indexServerClientId;
              }

              TMMsgMsg.CreateTaskResp taskResp = null;
              // ONEDRIVEAZURE crawls are created as a toolkit task on the access node; other types
              // start a job on the pseudo client.
              if (info.dataSourceType == SEDSType.ONEDRIVEAZURE)
              {
                TMMsgMsg.CreateTaskReq toolkitTaskReq = DataSourceJobManager.GetDAToolkitCrawlReq(userId, accessNodeId, info.dataSourceId, indexingServerId);
                taskResp = DataSourceJobManager.CreateTask(userId, accessNodeId, toolkitTaskReq);
              }
              else
              {
                // The crawl type defaults to online crawl when the property is absent or does not
                // parse as a DCubeCrawlType.
                DCubeCrawlType crawlType = DCubeCrawlType.DCUBE_ONLINE_CRAWL;
                if (dsProps?.ContainsKey("crawltype") == true
                  && Enum.TryParse(dsProps["crawltype"], out DCubeCrawlType enumVal))
                {
                  crawlType = enumVal;
                }

                // An online crawl with a subclient must pass the association check against the
                // pseudo client, otherwise the start is refused before any job is created.
                if (crawlType == DCubeCrawlType.DCUBE_ONLINE_CRAWL && subClientId > 0 && !DatasourceJobUtility.CheckOnlineCrawlValidAssociation(subClientId, pseudoClientId))
                {
                  throw new CustomException((int)DmErrorConstants.ERR_INVALID_ASSOCIATION_FOR_ONLINE_CRAWL,
                    $"Invalid association for online crawl. DatasourceId: [{info.dataSourceId}], ClientId: [{pseudoClientId}], SubclientId: [{subClientId}]");
                }

                taskResp = DataSourceJobManager.StartJob(userId, pseudoClientId, info.dataSourceName, indexingServerId, subClientId, doIncrementalScan, info.dataSourceId, true);
              }
              string jobIdStr = null;
              if (taskResp?.jobIds?.Count > 0)
              {
                jobIdStr = taskResp.jobIds[0];
              }

              // Only the first returned id is kept. With no ids, TryParse sets jobId to 0, which
              // later turns polling off.
              int.TryParse(jobIdStr, out jobId);
              LogUtil.getLogger().DebugLvl(methodName, (int)level.DEBUG_L3, "Successfully submitted jobId [{0}] for datasourceId {1} ",
                jobIdStr, info.dataSourceId);

              // For ONEDRIVEAZURE the new id joins the stored "jobids" list, which keeps the 15
              // highest ids. For example, [30, 12] plus 31 is stored as "31,30,12". Other types do
              // not update the list here.
              if (jobId > 0 && info.dataSourceType == SEDSType.ONEDRIVEAZURE)
              {
                jobIds.Add(jobId);
                UpdateDSExternalProperty(userId, info.dataSourceId, "jobids", string.Join(",", jobIds.OrderByDescending(id => id)
                  .Take(15)));
              }
            }
          }
          else if (stopJob)
          {
            // StopJMJob returns the job it acted on, or 0 when it found none.
            jobId = StopJMJob(userId, info.dataSourceId, jobId, jobOp);
            jobCategory = JobListCategory.UNKNOWN;
          }

          //Check the Status of the datasource the Job is submitted for
          int timeout = 10; //In seconds
          List<int> jobIdsForUpdate = null;
          // Without a job id the loop below never runs, so a single read is returned.
          if (jobId == 0)
          {
            timeout = 0;
          }
          else
          {
            jobIdsForUpdate = new List<int>() { jobId };
          }

          resp = GetDataSourceJobInfo(userId, info.dataSourceId, category: jobCategory, jobIds: jobIdsForUpdate);

          int retry = 0; //Added retry to handle condition where job may be in transient stage and we might not receive the expected state from Job Manager

          // retry++ compares before it increments, so there are at most timeout (10) extra reads,
          // each one second apart. The loop ends early once ContinueWaitForJobStatus returns
          // false.
          while (retry++ < timeout && ContinueWaitForJobStatus(resp, isResume, stopJob))
          {
            Thread.Sleep(1000);
            resp = GetDataSourceJobInfo(userId, info.dataSourceId, category: jobCategory, jobIds: jobIdsForUpdate);
          }
        }
        catch (CustomException)
        {
          throw;
        }
        catch (Exception ex)
        {
          LogUtil.getLogger().logException(methodName, ex);
          throw new CustomException(stopJob ? (int)DMOConstants.CIOperation.ERR_SEDS_STOP_OPERATION_FAILED : (int)DMOConstants.CIOperation.ERR_SEDS_START_OPERATION_FAILED, ex.Message);
        }

        // When a job id is known but no usable state arrived, the expected state is filled in,
        // creating the response or status if needed. An existing status object keeps its own
        // jobId; a new one gets this jobId.
        if (jobId > 0)
        {
          //Ensure we do not return empty or unexpected values to SEDS for a valid operation
          // 1. Update the response to match the exepcted state if we do not receive proper response from Job Manager
          // 2. Expect the jobid to be populated if we have managed to start/stop the job
          
          if (resp == null || resp.status == null || resp.status.state == SEJobState.DS_IDLE) 
          {
            LogUtil.getLogger().DebugLvl(methodName, (int)level.DEBUG_L2, $"Failed to get job status from job manager. Assuming default state {defaultState}");
            resp = resp ?? new SEJobResp();
            resp.status = resp.status ?? new SEDSStatus() { jobId = jobId.ToString() };
            resp.status.state = defaultState;
          }
        }
        return resp;
      }
      
      /// <summary>
      /// Returns up to 10 job manager history entries, limited to the stored "jobids" when that
      /// property exists, then adds counts to each entry that has a job id.
      /// </summary>
      private DataSourceHistoryResp GetDataSourceHistoryViaJM(int userId, int datasourceId)
      {
        List<string> props = new List<string> { "jobids" };
        Dictionary<string, string> dsProps = GetDataSourceProperties(datasourceId, props);

        List<int> jobIds = null;
        if (dsProps?.ContainsKey("jobids") == true)
        {
          jobIds = dsProps["jobids"].Split(',').Select(int.Parse).ToList();
        }

        List<SEDSStatus> resp = GetDataSourceJobInfo(userId, datasourceId, 10, JobListCategory.HISTORY, jobIds);
        DataSourceHistoryResp historyResp = new DataSourceHistoryResp { status = resp };
        if (historyResp != null && historyResp.status != null)
        {
          // Selects the entries that have a job id, because only those can be matched to counts.
          IEnumerable<DM2ContentIndexingMsg.SEDSStatus> missingStatus = historyResp.status.Where(s => !string.IsNullOrEmpty(s.jobId));
          if (missingStatus != null && missingStatus.Count() > 0)
          {
            GetJobStatusFromSolr(userId, datasourceId, historyResp, missingStatus);
          }
        }
        return historyResp;
      }

      /// <summary>
      /// Fetches counts for all the given job ids in one call and copies them into each history
      /// entry whose jobId text matches. Convert.ToInt32 throws on a non-numeric job id, and
      /// nothing here catches it.
      /// </summary>
      private void GetJobStatusFromSolr(int userId, int datasourceId, DataSourceHistoryResp historyResp, IEnumerable<DM2ContentIndexingMsg.SEDSStatus> missingStatus)
      {
        Dictionary<int, JobStatusCounts> jobidStatusmap = GetJobStatusFromSolr(userId, datasourceId, missingStatus.Select(s => Convert.ToInt32(s.jobId)).ToList(), false);
        if (jobidStatusmap != null && jobidStatusmap.Count > 0)
        {
          foreach (int jobid in jobidStatusmap.Keys)
          {
            // Matching compares text, so an entry holding "007" would not match key 7.
            IEnumerable<SEDSStatus> statuslist = historyResp.status.Where(s => s.jobId == jobid.ToString());
            if (statuslist != null)
            {
              foreach (SEDSStatus status in statuslist)
              {
                FillSEJobStatusCount(status, jobidStatusmap[jobid]);
              }
            }
          }
        }
      }

      /// <summary>
      /// Performs jobOp on a job and returns that job's id. Empty or unparseable jobOp text falls
      /// back to STOP. With jobId 0 it uses the datasource's active job, narrowed by the stored
      /// "jobids"; if none is active, no operation is performed and 0 is returned.
      /// </summary>
      private int StopJMJob(int userId, int datasourceId, int jobId = 0, string jobOp = null)
      {
        string methodName = "DataSourceHandler:StopJMJob";
        JobManagerDataContract.JobOperation operationToPerform = JobManagerDataContract.JobOperation.STOP;
        if (string.IsNullOrEmpty(jobOp) || !Enum.TryParse(jobOp, out operationToPerform))
        {
          // On failure Enum.TryParse sets its out value to the default, which is why STOP is
          // assigned again here.
          operationToPerform = JobManagerDataContract.JobOperation.STOP; //Explicitly set default to Stop if SEDS failed to send us correct job status
        }
        
        //1. in case if jobid was not provided, verify if there are any currently active jobs & perform the operation specified
        if (jobId == 0)
        {
          List<string> props = new List<string> { "jobids" };
          Dictionary<string, string> dsProps = GetDataSourceProperties(datasourceId, props);

          List<int> jobIds = null;
          if (dsProps?.ContainsKey("jobids") == true)
          {
            jobIds = dsProps["jobids"].Split(',').Select(int.Parse).ToList();
          }

          var resp = GetDataSourceJobInfo(userId, datasourceId, category: JobListCategory.ACTIVE, jobIds: jobIds);
          // An idle state or an empty job id both mean nothing is running.
          if (resp == null || resp.status == null || resp.status.state == SEJobState.DS_IDLE || string.IsNullOrEmpty(resp.status.jobId))
          {
            LogUtil.getLogger().DebugLvl(methodName, (int)level.DEBUG_L2,
            $" No currently active jobs found for this datasource {datasourceId}");
          }
          else
          {
            int.TryParse(resp.status.jobId, out jobId);
          }
        }

        if (jobId > 0) //Perform the specified operation
        {
          LogUtil.getLogger().DebugLvl(methodName, (int)level.DEBUG_L3, "Performing operation [{0}] on job {1}", operationToPerform, jobId);
          DataSourceJobManager.PerformJobOperation(userId, jobId, operationToPerform);

          LogUtil.getLogger().DebugLvl(methodName, (int)level.DEBUG_L3, "Successfully performed operation [{0}] on job [{1}]",
            operationToPerform, jobId);
        }

        return jobId;
      }

      /// <summary>
      /// Reads the job list for the client that owns the datasource: the access node for
      /// ONEDRIVEAZURE, the pseudo client otherwise, plus the subclient (0 when not stored). Throws
      /// CustomException when the needed client id is missing or not positive. jobIds and category
      /// narrow the list, and limit caps it.
      /// </summary>
      private JobListResponse GetDataSourceJobsListViaJM(int userId, int datasourceId, SEDSType dsType, int limit, List<int> jobIds = null, JobListCategory category = JobListCategory.UNKNOWN)
      {

        List<string> props = new List<string> { "pseudoclientid", "subclientid", "accessnodeclientid" };
        Dictionary<string, string> dsProps = GetDataSourceProperties(datasourceId, props);

        int pseudoClientId = 0;
        int accessNodeClientId = 0;
        int subClientId = 0;

        if (dsProps?.ContainsKey("pseudoclientid") == true)
        {
          int.TryParse(dsProps["pseudoclientid"], out pseudoClientId);
        }

        if (dsProps?.ContainsKey("accessnodeclientid") == true)
        {
          int.TryParse(dsProps["accessnodeclientid"], out accessNodeClientId);
        }

        if (dsType == SEDSType.ONEDRIVEAZURE && accessNodeClientId <= 0)
        {
          throw new CustomException((int)DMOConstants.CIOperation.INVALID_ACCESSNODE_CLIENTID, $"Cannot retrieve accessnode client id for datasource {datasourceId}");
        }

        if (dsType != SEDSType.ONEDRIVEAZURE && pseudoClientId <= 0)
        {
          throw new CustomException((int)DMOConstants.CIOperation.INVALID_ACCESSNODE_CLIENTID, $"Cannot retrieve pseudo client id for datasource {datasourceId}");
        }

        if (dsProps?.ContainsKey("subclientid") == true)
        {
          int.TryParse(dsProps["subclientid"], out subClientId);
        }

        int clientId;

        if (dsType == SEDSType.ONEDRIVEAZURE)
        {
          clientId = accessNodeClientId;     
        }
        else
        {
          clientId = pseudoClientId;    
        }

        JobListResponse jobListResp = DataSourceJobManager.GetJobsList(userId, clientId, subClientId, jobIds, category: category, limit: limit);
        // The logged count is the number of jobs in the reply, or 0 when there is no reply or job
        // list.
        LogUtil.getLogger().DebugLvl("DataSourceHandler:GetDataSourceJobsList", (int)level.DEBUG_L3, "Successfully retrieved jobs list for datasourceId {0}. Count : {1} ", datasourceId, (jobListResp != null && jobListResp.jobs != null) ? (jobListResp.jobs.Count).ToString() : "0");

        return jobListResp;
      }

      /// <summary>
      /// Turns a job list into a single-job response using only the first job. A missing or empty
      /// list becomes a DS_IDLE status. If the first job has no jobSummary, GetDSStatus returns
      /// null and resp.status is null.
      /// </summary>
      private SEJobResp GetSEJobResp(JobListResponse jobListResp)
      {
        SEJobResp resp = new SEJobResp();
        if (jobListResp != null && jobListResp.jobs != null && jobListResp.jobs.Count > 0)
        {
          resp.status = GetDSStatus(jobListResp.jobs[0]);
        }
        else
        {
          //When the job is inactive, the jobs query will not return results.
          //In this case, the expection is to return the job status as idle in response

          DM2ContentIndexingMsg.SEDSStatus dsStatus = new DM2ContentIndexingMsg.SEDSStatus();
          dsStatus.state = DM2ContentIndexingMsg.SEJobState.DS_IDLE;
          resp.status = dsStatus;
        }
        return resp;
      }

      /// <summary>
      /// Builds history from every job that has a summary, in list order. A missing list gives an
      /// empty status list, never null.
      /// </summary>
      private DM2ContentIndexingMsg.DataSourceHistoryResp GetDSHistoryResp(JobListResponse jobListResp)
      {
        DM2ContentIndexingMsg.DataSourceHistoryResp resp = new DM2ContentIndexingMsg.DataSourceHistoryResp();
        resp.status = new List<SEDSStatus>();
        if (jobListResp != null && jobListResp.jobs != null)
        {
          jobListResp.jobs.ForEach(job =>
          {
            if (job.jobSummary != null)
            {
              DM2ContentIndexingMsg.SEDSStatus rStatus = GetDSStatus(job);
              if (rStatus != null)
              {
                resp.status.Add(rStatus);
              }
            }
          });
        }

        return resp;
      }

      /// <summary>
      /// Applies the same filtering as GetDSHistoryResp but returns the bare list of statuses.
      /// </summary>
      private List<SEDSStatus> GetSEResponseFromJMResponse(JobListResponse jobListResp)
      {
        List<SEDSStatus> status = new List<SEDSStatus>();
        if (jobListResp != null && jobListResp.jobs != null)
        {
          jobListResp.jobs.ForEach(job =>
          {
            if (job.jobSummary != null)
            {
              DM2ContentIndexingMsg.SEDSStatus rStatus = GetDSStatus(job);
              if (rStatus != null)
              {
                status.Add(rStatus);
              }
            }
          });
        }

        return status;
      }

      /// <summary>
      /// Maps a job manager job to an SEDSStatus and returns null when the job has no jobSummary;
      /// job itself must be non-null.
      /// </summary>
      internal DM2ContentIndexingMsg.SEDSStatus GetDSStatus(Job job)
      {
        DM2ContentIndexingMsg.SEDSStatus rStatus = null;
        if (job.jobSummary != null)
        {
          rStatus = new DM2ContentIndexingMsg.SEDSStatus();

          rStatus.state = GetSEJobStateFromJMStatus(job.jobSummary.status);
          rStatus.jobId = job.jobSummary.jobId.ToString();
          rStatus.endUTCTime = (int)job.jobSummary.jobEndTime;
          rStatus.startUTCTime = (int)job.jobSummary.jobStartTime;
          // The total is files added plus files failed; for example, 90 added and 10 failed gives
          // totalcount 100.
          rStatus.totalcount = job.jobSummary.totalNumOfFiles + job.jobSummary.totalFailedFiles;
          rStatus.numAdded = job.jobSummary.totalNumOfFiles;
          rStatus.numFailed = job.jobSummary.totalFailedFiles;
          rStatus.message = job.jobSummary.pendingReason;

          // message always takes the pending reason. An error object is attached only when a
          // pending-reason error code exists, and it carries the same reason text.
          if (!string.IsNullOrEmpty(job.jobSummary.pendingReasonErrorCode))
          {
            rStatus.error = utils.AddMsgError((int)DMOConstants.CIOperation.ERR_JOB_RUN_STATE, job.jobSummary.pendingReason, nameof(GetDSStatus));
          }
        }
        return rStatus;
      }
    }
  }
