/*
 * Forwards math-analytics job operations for a datasource to the CI server that serves that
 * datasource's cloud. It also shares reports and search handlers with users or groups. Each
 * analytics method follows the same steps. It resolves the datasource, asks SEACommonUtils for its
 * CI server and builds a REST URI under /mathanalytics on that server's base URL. It then calls
 * that URI over HTTP and turns the JSON envelope into an SEMathAnalyticsResp, whose error and msg
 * fields carry the outcome. Failures inside their try blocks are recorded in the returned error,
 * with a catch-all mapping exceptions to code 1003. SharingReport first adds a permission on
 * reports and, only if that succeeds, removes a permission on each handler, collecting results in
 * one list.
 */
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json.Linq;
using Amib.Threading;
using System;
using System.Collections.Generic ;
using System.Collections.Concurrent;
using DM2WebLib.Utils;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using DM2ContentIndexingMsg ;
using com.pelvevel.biz.sea.DCubeDataContract;
using DM2WebDB ;
using AppMsg ;
using CvEntitiesMsg ;

namespace com.pelvevel.biz.sea
{
    public partial class DatasourceHandler
    {

        /// <summary>
        /// Asks the CI server to start job jobId for the datasource via GET
        /// /mathanalytics/startJob/{datasourceId}, with jobId as a query parameter. Unlike its
        /// sibling methods, on success it puts the whole raw JSON reply into msg rather than only
        /// the extracted response field, so callers receive the full envelope and must parse it
        /// themselves.
        /// </summary>
        public DM2ContentIndexingMsg.SEMathAnalyticsResp StartMathAnalyticsJob(int userId, int datasourceId, string jobId)
        {
            // Starts as a freshly constructed Error and is replaced only on failure, so a
            // successful call returns this empty Error rather than null; callers have to inspect
            // its contents to tell success from failure.
            DM2ContentIndexingMsg.Error error = new DM2ContentIndexingMsg.Error();
            DM2ContentIndexingMsg.SEMathAnalyticsResp mathAnalysisResp = new DM2ContentIndexingMsg.SEMathAnalyticsResp();
            // Used as the tag for every error built and every log line written by this method.
            string method = "DatasourceHandler:StartMathAnalyticsJob";
            try
            {
                DatasourceHandler dataSourceHandler = new DatasourceHandler();
                // A new handler instance is created just for this lookup, and userId is passed
                // through so the datasource is fetched on behalf of that user. For datasourceId <=
                // 0 no lookup is made and dataSourceInfo is null.
                DataSourceInfo dataSourceInfo = datasourceId <= 0 ? null : dataSourceHandler.GetDataSourceInfo(userId, datasourceId);

                // The CI server is chosen by the datasource's cloudID and clientId, so the REST
                // call below goes to whichever server hosts this datasource.
                DM2ContentIndexingMsg.CIServer ciServer = SEACommonUtils.getSEAServer(dataSourceInfo.cloudID, dataSourceInfo.clientId);
                // A missing server, or one whose cloudID is not positive, is reported as
                // CI_SERVER_NOT_FOUND_FOR_CLOUD_ID and no HTTP call is made.
                if (ciServer == null || ciServer.cloudID <= 0)
                {
                    error = common.utils.AddMsgError(SeaErrorCodeUtil.CI_SERVER_NOT_FOUND_FOR_CLOUD_ID_ERROR_CODE,
                        string.Format("CIServer not found for cloudid " + dataSourceInfo.cloudID), method);
                }
                else
                {
                    string baseRestUrl = SEACommonUtils.getRestBaseURL(ciServer.cIServerURL);
                    // The base URL is concatenated first and string.Format then fills {0}; for
                    // example, datasourceId 42 gives <base>/mathanalytics/startJob/42.
                    string uri = string.Format(baseRestUrl + "/mathanalytics/startJob/{0}", datasourceId);

                    string errorResp = string.Empty;
                    NameValueCollection parameters = new NameValueCollection();
                    parameters.Add("jobId", jobId);
                    // errorResp is filled by the call and is checked below together with the body,
                    // so a failed request can be detected even when some body text came back.
                    string response = DM2WebLib.HttpUtil.Get(uri, parameters, out errorResp);
                    int errorCode = 0;
                    // An empty or whitespace body yields a null JObject instead of a parse
                    // attempt; a body that is not valid JSON makes JObject.Parse throw, which ends
                    // in the catch as error 1003.
                    JObject respObj = string.IsNullOrWhiteSpace(response) ? null : JObject.Parse(response);
                    // A transport-level error wins over anything in the body: a non-empty
                    // errorResp is reported even if a JSON body also arrived, and its text becomes
                    // the message. A null respObj with no errorResp gets the fixed text instead.
                    if (respObj == null || !string.IsNullOrWhiteSpace(errorResp))
                    {
                        string msg = string.IsNullOrWhiteSpace(errorResp) ? "Response object is null or errorResp exists" : errorResp;
                        error = common.utils.AddMsgError(SeaErrorCodeUtil.FAILED_ERROR_CODE, msg, method);
                    }
                    else if ((errorCode = respObj[SeaConstants.SEARESTRespConsts.errorCode.ToString()] == null ? 0 : (int)respObj[SeaConstants.SEARESTRespConsts.errorCode.ToString()]) > 0 || (int)respObj[SeaConstants.SEARESTRespConsts.httpCode.ToString()] != (int)DM2WebLib.HttpUtil.HttpStatusCodes.OK ||
                        !SEACommonUtils.IsJTokenNullOrEmpty(respObj[SeaConstants.SEARESTRespConsts.errorMsg.ToString()]))
                    {
                        // Reached when the body's errorCode is positive, its httpCode is not OK,
                        // or its errorMsg is non-empty. Because || evaluates left to right, the
                        // assignment in the first test has already run, so errorCode holds the
                        // server's value here, or 0 if the key is absent. For example, with no
                        // errorCode and httpCode 500, GetErrorCode receives 0 together with
                        // FAILED_ERROR_CODE.
                        errorCode = SeaErrorCodeUtil.GetErrorCode(errorCode, SeaErrorCodeUtil.FAILED_ERROR_CODE);
                        // The server's errorMsg is used when present. Otherwise a fixed text is
                        // used, and it is the same in every analytics method here, whatever the
                        // operation.
                        string respMsg = (string)respObj[SeaConstants.SEARESTRespConsts.errorMsg.ToString()];
                        if (string.IsNullOrWhiteSpace(respMsg)) respMsg = "failed to fetch Math Analytics Job Info";
                        error = common.utils.AddMsgError(errorCode, respMsg, method);
                    }
                    else if (SEACommonUtils.IsJTokenNullOrEmpty(respObj[SeaConstants.SEARESTRespConsts.response.ToString()]))
                    {
                        // An OK envelope with an empty response field is not treated as an error.
                        // msg stays unset and error stays the empty Error, so the caller sees a
                        // success with no payload.
                        LogUtil.getLogger().DebugLvl(method, 4, "No data resonse found for the dsid {0} in the mathanalytics", datasourceId);
                    }
                    else
                    {
                        mathAnalysisResp.msg = response;
                        LogUtil.getLogger().DebugLvl(method, 5, "Response returned [{0}] to uri [{1}]", SEACommonUtils.GetUnformattedPrintString(mathAnalysisResp.msg), SEACommonUtils.GetUnformattedPrintString(baseRestUrl));
                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception in the try block, including JSON parsing and casts of reply
                // fields, is reported as code 1003 with the exception message and logged; the
                // response object is still returned normally.
                error = common.utils.AddMsgError(1003, "Error in getting job details.  Error Msg: " + ex.Message, method);
                LogUtil.getLogger().logException(method, ex);
            }
            // Assigned after the try/catch so that every path, including the catch, returns the
            // same response object carrying the last error assigned.
            mathAnalysisResp.error = error;
            return mathAnalysisResp;

        }
        /// <summary>
        /// Deletes job jobId for the datasource by POSTing an empty body to
        /// /mathanalytics/deleteJob/{datasourceId}, with jobId in the query string. Server lookup
        /// and reply checks match StartMathAnalyticsJob. On success, however, msg holds only the
        /// reply's response field, passed through GetUnformattedPrintString.
        /// </summary>
        public DM2ContentIndexingMsg.SEMathAnalyticsResp DeleteMathAnalyticsJob(int userId, int datasourceId, string jobId)
        {
            DM2ContentIndexingMsg.Error error = new DM2ContentIndexingMsg.Error();
            DM2ContentIndexingMsg.SEMathAnalyticsResp mathAnalysisResp = new DM2ContentIndexingMsg.SEMathAnalyticsResp();
            string method = "DatasourceHandler:DeleteMathAnalyticsJob";
            try
            {
                DatasourceHandler dataSourceHandler = new DatasourceHandler();
                String response = null;
                DataSourceInfo dataSourceInfo = datasourceId <= 0 ? null : dataSourceHandler.GetDataSourceInfo(userId, datasourceId);

                DM2ContentIndexingMsg.CIServer ciServer = SEACommonUtils.getSEAServer(dataSourceInfo.cloudID, dataSourceInfo.clientId);
                if (ciServer == null || ciServer.cloudID <= 0)
                {
                    error = common.utils.AddMsgError(SeaErrorCodeUtil.CI_SERVER_NOT_FOUND_FOR_CLOUD_ID_ERROR_CODE,
                        string.Format("CIServer not found for cloudid " + dataSourceInfo.cloudID), method);
                }
                else
                {
                    string baseRestUrl = SEACommonUtils.getRestBaseURL(ciServer.cIServerURL);
                    // Both values are formatted into the URI itself, so unlike the GET methods no
                    // parameter collection is built.
                    string uri = string.Format(baseRestUrl + "/mathanalytics/deleteJob/{0}?jobId={1}", datasourceId, jobId);

                    string errorResp = string.Empty;
                    // Sent as a POST with an empty body and an empty third argument. It uses the
                    // same renegotiateClientCertificateHTTPS and requestBodyHasIdent named
                    // arguments as EditMathAnalyticsJob.
                    response = DM2WebLib.HttpUtil.Post(uri, string.Empty , string.Empty, out errorResp, renegotiateClientCertificateHTTPS : true, requestBodyHasIdent : false);
                    int errorCode = 0;
                    JObject respObj = string.IsNullOrWhiteSpace(response) ? null : JObject.Parse(response);
                    if (respObj == null || !string.IsNullOrWhiteSpace(errorResp))
                    {
                        string msg = string.IsNullOrWhiteSpace(errorResp) ? "Response object is null or errorResp exists" : errorResp;
                        error = common.utils.AddMsgError(SeaErrorCodeUtil.FAILED_ERROR_CODE, msg, method);
                    }
                    else if ((errorCode = respObj[SeaConstants.SEARESTRespConsts.errorCode.ToString()] == null ? 0 : (int)respObj[SeaConstants.SEARESTRespConsts.errorCode.ToString()]) > 0 || (int)respObj[SeaConstants.SEARESTRespConsts.httpCode.ToString()] != (int)DM2WebLib.HttpUtil.HttpStatusCodes.OK ||
                        !SEACommonUtils.IsJTokenNullOrEmpty(respObj[SeaConstants.SEARESTRespConsts.errorMsg.ToString()]))
                    {
                        errorCode = SeaErrorCodeUtil.GetErrorCode(errorCode, SeaErrorCodeUtil.FAILED_ERROR_CODE);
                        string respMsg = (string)respObj[SeaConstants.SEARESTRespConsts.errorMsg.ToString()];
                        if (string.IsNullOrWhiteSpace(respMsg)) respMsg = "failed to fetch Math Analytics Job Info";
                        error = common.utils.AddMsgError(errorCode, respMsg, method);
                    }
                    else if (SEACommonUtils.IsJTokenNullOrEmpty(respObj[SeaConstants.SEARESTRespConsts.response.ToString()]))
                    {
                        LogUtil.getLogger().DebugLvl(method, 4, "No data resonse found for the dsid {0} in the mathanalytics", datasourceId);
                    }
                    else
                    {
                        // The raw body is replaced by just the response field cast to string, so
                        // only this inner value reaches the caller.
                        response = (string)respObj[SeaConstants.SEARESTRespConsts.response.ToString()];
                        mathAnalysisResp.msg = SEACommonUtils.GetUnformattedPrintString(response);
                        LogUtil.getLogger().DebugLvl(method, 5, "Response returned [{0}] to uri [{1}]", SEACommonUtils.GetUnformattedPrintString(mathAnalysisResp.msg), SEACommonUtils.GetUnformattedPrintString(baseRestUrl));
                    }

                }
            }
            catch (Exception ex)
            {
                error = common.utils.AddMsgError(1003, "Error in getting job details.  Error Msg: " + ex.Message, method);
                LogUtil.getLogger().logException(method, ex);
            }
            mathAnalysisResp.error = error;
            return mathAnalysisResp;

        }
        /// <summary>
        /// Fetches the configuration of job jobId via GET
        /// /mathanalytics/getJobConfig/{datasourceId}, with jobId as a query parameter. The
        /// envelope is validated exactly as in the other analytics calls, and its response field
        /// becomes msg.
        /// </summary>
        public DM2ContentIndexingMsg.SEMathAnalyticsResp GetMathAnalyticsJobConfig(int userId, int datasourceId, string jobId)
        {
            DM2ContentIndexingMsg.Error error = new DM2ContentIndexingMsg.Error();
            DM2ContentIndexingMsg.SEMathAnalyticsResp mathAnalysisResp = new DM2ContentIndexingMsg.SEMathAnalyticsResp();
            string method = "DatasourceHandler:GetMathAnalyticsJobConfig";
            try
            {
                DatasourceHandler dataSourceHandler = new DatasourceHandler();
                String response = null;
                DataSourceInfo dataSourceInfo = datasourceId <= 0 ? null : dataSourceHandler.GetDataSourceInfo(userId, datasourceId);

                DM2ContentIndexingMsg.CIServer ciServer = SEACommonUtils.getSEAServer(dataSourceInfo.cloudID, dataSourceInfo.clientId);
                if (ciServer == null || ciServer.cloudID <= 0)
                {
                    error = common.utils.AddMsgError(SeaErrorCodeUtil.CI_SERVER_NOT_FOUND_FOR_CLOUD_ID_ERROR_CODE,
                        string.Format("CIServer not found for cloudid " + dataSourceInfo.cloudID), method);
                }
                else
                {
                    string baseRestUrl = SEACommonUtils.getRestBaseURL(ciServer.cIServerURL);
                    string uri = string.Format(baseRestUrl + "/mathanalytics/getJobConfig/{0}", datasourceId);

                    string errorResp = string.Empty;
                    NameValueCollection parameters = new NameValueCollection();
                    parameters.Add("jobId", jobId);
                    // response first holds the raw envelope; on success it is reassigned to the
                    // inner response field further down.
                    response = DM2WebLib.HttpUtil.Get(uri, parameters, out errorResp);
                    int errorCode = 0;
                    JObject respObj = string.IsNullOrWhiteSpace(response) ? null : JObject.Parse(response);
                    if (respObj == null || !string.IsNullOrWhiteSpace(errorResp))
                    {
                        string msg = string.IsNullOrWhiteSpace(errorResp) ? "Response object is null or errorResp exists" : errorResp;
                        error = common.utils.AddMsgError(SeaErrorCodeUtil.FAILED_ERROR_CODE, msg, method);
                    }
                    else if ((errorCode = respObj[SeaConstants.SEARESTRespConsts.errorCode.ToString()] == null ? 0 : (int)respObj[SeaConstants.SEARESTRespConsts.errorCode.ToString()]) > 0 || (int)respObj[SeaConstants.SEARESTRespConsts.httpCode.ToString()] != (int)DM2WebLib.HttpUtil.HttpStatusCodes.OK ||
                        !SEACommonUtils.IsJTokenNullOrEmpty(respObj[SeaConstants.SEARESTRespConsts.errorMsg.ToString()]))
                    {
                        errorCode = SeaErrorCodeUtil.GetErrorCode(errorCode, SeaErrorCodeUtil.FAILED_ERROR_CODE);
                        string respMsg = (string)respObj[SeaConstants.SEARESTRespConsts.errorMsg.ToString()];
                        if (string.IsNullOrWhiteSpace(respMsg)) respMsg = "failed to fetch Math Analytics Job Info";
                        error = common.utils.AddMsgError(errorCode, respMsg, method);
                    }
                    else if (SEACommonUtils.IsJTokenNullOrEmpty(respObj[SeaConstants.SEARESTRespConsts.response.ToString()]))
                    {
                        LogUtil.getLogger().DebugLvl(method, 4, "No data resonse found for the dsid {0} in the mathanalytics", datasourceId);
                    }
                    else
                    {
                        // Only the unwrapped response field, passed through
                        // GetUnformattedPrintString, is returned as msg.
                        response = (string)respObj[SeaConstants.SEARESTRespConsts.response.ToString()];
                        mathAnalysisResp.msg = SEACommonUtils.GetUnformattedPrintString(response);
                        LogUtil.getLogger().DebugLvl(method, 5, "Response returned [{0}] to uri [{1}]", SEACommonUtils.GetUnformattedPrintString(mathAnalysisResp.msg), SEACommonUtils.GetUnformattedPrintString(baseRestUrl));
                    }

                }
            }
            catch (Exception ex)
            {
                error = common.utils.AddMsgError(1003, "Error in getting job details.  Error Msg: " + ex.Message, method);
                LogUtil.getLogger().logException(method, ex);
            }
            mathAnalysisResp.error = error;
            return mathAnalysisResp;

        }

        /// <summary>
        /// Fetches the status of job jobId. Here the URI path carries jobId rather than
        /// datasourceId. datasourceId is still needed to find the CI server and appears in the
        /// empty-response log message.
        /// </summary>
        public DM2ContentIndexingMsg.SEMathAnalyticsResp GetMathAnalyticsJobStatus(int userId, int datasourceId, string jobId)
        {
            DM2ContentIndexingMsg.Error error = new DM2ContentIndexingMsg.Error();
            string method = "DatasourceHandler:GetMathAnalyticsJobStatus";
            DM2ContentIndexingMsg.SEMathAnalyticsResp mathAnalysisResp = new DM2ContentIndexingMsg.SEMathAnalyticsResp();
            try
            {
                DatasourceHandler dataSourceHandler = new DatasourceHandler();
                String response = null;
                DataSourceInfo dataSourceInfo = datasourceId <= 0 ? null : dataSourceHandler.GetDataSourceInfo(userId, datasourceId);

                DM2ContentIndexingMsg.CIServer ciServer = SEACommonUtils.getSEAServer(dataSourceInfo.cloudID, dataSourceInfo.clientId);
                if (ciServer == null || ciServer.cloudID <= 0)
                {
                    error = common.utils.AddMsgError(SeaErrorCodeUtil.CI_SERVER_NOT_FOUND_FOR_CLOUD_ID_ERROR_CODE,
                        string.Format("CIServer not found for cloudid " + dataSourceInfo.cloudID), method);
                }
                else
                {
                    string baseRestUrl = SEACommonUtils.getRestBaseURL(ciServer.cIServerURL);
                    string uri = string.Format(baseRestUrl + "/mathanalytics/getJobStatus/{0}", jobId);

                    string errorResp = string.Empty;
                    // This Get overload takes no parameter collection because jobId is already
                    // part of the path.
                    response = DM2WebLib.HttpUtil.Get(uri, out errorResp);
                    int errorCode = 0;
                    JObject respObj = string.IsNullOrWhiteSpace(response) ? null : JObject.Parse(response);
                    if (respObj == null || !string.IsNullOrWhiteSpace(errorResp))
                    {
                        string msg = string.IsNullOrWhiteSpace(errorResp) ? "Response object is null or errorResp exists" : errorResp;
                        error = common.utils.AddMsgError(SeaErrorCodeUtil.FAILED_ERROR_CODE, msg, method);
                    }
                    else if ((errorCode = respObj[SeaConstants.SEARESTRespConsts.errorCode.ToString()] == null ? 0 : (int)respObj[SeaConstants.SEARESTRespConsts.errorCode.ToString()]) > 0 || (int)respObj[SeaConstants.SEARESTRespConsts.httpCode.ToString()] != (int)DM2WebLib.HttpUtil.HttpStatusCodes.OK ||
                        !SEACommonUtils.IsJTokenNullOrEmpty(respObj[SeaConstants.SEARESTRespConsts.errorMsg.ToString()]))
                    {
                        errorCode = SeaErrorCodeUtil.GetErrorCode(errorCode, SeaErrorCodeUtil.FAILED_ERROR_CODE);
                        string respMsg = (string)respObj[SeaConstants.SEARESTRespConsts.errorMsg.ToString()];
                        if (string.IsNullOrWhiteSpace(respMsg))
                            respMsg = "failed to fetch Math Analytics Job Info";
                        error = common.utils.AddMsgError(errorCode, respMsg, method);
                    }
                    else if (SEACommonUtils.IsJTokenNullOrEmpty(respObj[SeaConstants.SEARESTRespConsts.response.ToString()]))
                    {
                        // The datasource id is logged here even though the request was addressed
                        // by job id.
                        LogUtil.getLogger().DebugLvl(method, 4, "No data resonse found for the dsid {0} in the mathanalytics", datasourceId);
                    }
                    else
                    {
                        response = (string)respObj[SeaConstants.SEARESTRespConsts.response.ToString()];
                        mathAnalysisResp.msg = SEACommonUtils.GetUnformattedPrintString(response);
                        LogUtil.getLogger().DebugLvl(method, 5, "Response returned [{0}] to uri [{1}]", SEACommonUtils.GetUnformattedPrintString(mathAnalysisResp.msg), SEACommonUtils.GetUnformattedPrintString(baseRestUrl));
                    }

                }
            }
            catch (Exception ex)
            {
                error = common.utils.AddMsgError(1003, "Error in getting job details.  Error Msg: " + ex.Message, method);
                LogUtil.getLogger().logException(method, ex);
            }
            mathAnalysisResp.error = error;
            return mathAnalysisResp;

        }

        /// <summary>
        /// Sends an edited job definition as a POST to
        /// /mathanalytics/editJob/{datasourceId}?jobName=…, with the encoded request as the body.
        /// The id and name come from jobReq.id and jobReq.name and are both checked locally before
        /// any lookup or HTTP call.
        /// </summary>
        public DM2ContentIndexingMsg.SEMathAnalyticsResp EditMathAnalyticsJob(int userId, DM2ContentIndexingMsg.AnalyticsJobRequest jobReq)
        {
            string jobName = jobReq.name;
            int datasourceId = jobReq.id;
            DM2ContentIndexingMsg.SEMathAnalyticsResp mathAnalysisResp = new DM2ContentIndexingMsg.SEMathAnalyticsResp();
            DM2ContentIndexingMsg.Error error = new DM2ContentIndexingMsg.Error();
            string response = "";
            string method = "DatasourceHandler:EditMathAnalyticsJob";
            try
            {
                // Whitespace-only names count as empty. The name is checked first, so a request
                // with both a blank name and a bad id reports JOB_NAME_IS_EMPTY.
                if (string.IsNullOrWhiteSpace(jobName))
                {
                    error = common.utils.AddMsgError(SeaErrorCodeUtil.JOB_NAME_IS_EMPTY, string.Format("Job Name is empty"), method);
                }
                else if (datasourceId <= 0)
                {
                    error = common.utils.AddMsgError(SeaErrorCodeUtil.INVALID_DATASOURCEID_ERROR_CODE,
                       string.Format("Invalid datasource id provided"), method);
                }
                else
                {
                    DatasourceHandler dataSourceHandler = new DatasourceHandler();
                    // datasourceId is known to be positive in this branch, so the lookup always
                    // runs; the conditional only mirrors the other methods.
                    DataSourceInfo dataSourceInfo = datasourceId <= 0 ? null : dataSourceHandler.GetDataSourceInfo(userId, datasourceId);

                    DM2ContentIndexingMsg.CIServer ciServer = SEACommonUtils.getSEAServer(dataSourceInfo.cloudID, dataSourceInfo.clientId);
                    if (ciServer == null || ciServer.cloudID <= 0)
                    {
                        error = common.utils.AddMsgError(SeaErrorCodeUtil.CI_SERVER_NOT_FOUND_FOR_CLOUD_ID_ERROR_CODE,
                            string.Format("CIServer not found for cloudid " + dataSourceInfo.cloudID), method);
                    }
                    else
                    {
                        string baseRestUrl = SEACommonUtils.getRestBaseURL(ciServer.cIServerURL);
                        // jobName is escaped with Uri.EscapeDataString so spaces and reserved
                        // characters survive the query string; for example, "my job" becomes
                        // my%20job.
                        string uri = string.Format(baseRestUrl + "/mathanalytics/editJob/{0}?jobName={1}", datasourceId, Uri.EscapeDataString(jobName));

                        string errorResp = string.Empty;
                        // For every phase except TRAINING, the request is given the Solr core URL
                        // of this datasource's collection on the same CI server. This changes the
                        // caller's jobReq object; for TRAINING, any solrURL already set is sent
                        // unchanged.
                        if (jobReq.jobPhase != DM2ContentIndexingMsg.AnalyticsJobPhase.TRAINING)
                            jobReq.solrURL = SEACommonUtils.getSolrCoreURL(ciServer.cIServerURL, CollectionHandler.GetCollectionName(dataSourceInfo));
                        // Encoding must come after solrURL is set so that the body includes it.
                        string req = common.utils.EncodeWrapper(jobReq);
                       response = DM2WebLib.HttpUtil.Post(uri, req, string.Empty, out errorResp, renegotiateClientCertificateHTTPS : true, requestBodyHasIdent : false);
                       int errorCode = 0;
                       JObject respObj = string.IsNullOrWhiteSpace(response) ? null : JObject.Parse(response);
                       if (respObj == null || !string.IsNullOrWhiteSpace(errorResp))
                       {
                           string msg = string.IsNullOrWhiteSpace(errorResp) ? "Response object is null or errorResp exists" : errorResp;
                           error = common.utils.AddMsgError(SeaErrorCodeUtil.FAILED_ERROR_CODE, msg, method);
                       }
                       else if ((errorCode = respObj[SeaConstants.SEARESTRespConsts.errorCode.ToString()] == null ? 0 : (int)respObj[SeaConstants.SEARESTRespConsts.errorCode.ToString()]) > 0 || (int)respObj[SeaConstants.SEARESTRespConsts.httpCode.ToString()] != (int)DM2WebLib.HttpUtil.HttpStatusCodes.OK ||
                           !SEACommonUtils.IsJTokenNullOrEmpty(respObj[SeaConstants.SEARESTRespConsts.errorMsg.ToString()]))
                       {
                           errorCode = SeaErrorCodeUtil.GetErrorCode(errorCode, SeaErrorCodeUtil.FAILED_ERROR_CODE);
                           string respMsg = (string)respObj[SeaConstants.SEARESTRespConsts.errorMsg.ToString()];
                           if (string.IsNullOrWhiteSpace(respMsg)) respMsg = "failed to fetch Math Analytics Job Info";
                           error = common.utils.AddMsgError(errorCode, respMsg, method);
                       }
                       else if (SEACommonUtils.IsJTokenNullOrEmpty(respObj[SeaConstants.SEARESTRespConsts.response.ToString()]))
                       {
                           LogUtil.getLogger().DebugLvl(method, 4, "No data response found for the dsid {0} in the mathanalytics", datasourceId);
                       }
                       else
                       {
                           response = (string)respObj[SeaConstants.SEARESTRespConsts.response.ToString()];
                           mathAnalysisResp.msg = SEACommonUtils.GetUnformattedPrintString(response);
                           // msg has already been through GetUnformattedPrintString on the line
                           // above, so it is logged without a second pass.
                           LogUtil.getLogger().DebugLvl(method, 5, "Response returned [{0}] to uri [{1}]", mathAnalysisResp.msg, SEACommonUtils.GetUnformattedPrintString(baseRestUrl));
                       }
                     

                    }
                }
            }
            catch (Exception ex)
            {
                // Same code 1003 as the other methods, but with "job processing" in the text
                // instead of "job details".
                error = common.utils.AddMsgError(1003, "Error in job processing.  Error Msg: " + ex.Message, method);
                LogUtil.getLogger().logException(method, ex);
            }
            mathAnalysisResp.error = error;
            return mathAnalysisResp;
        }

        /// <summary>
        /// Shares the reports listed in secReq with the users or groups of its first security
        /// association. If that succeeds, it then removes a permission on each listed handler for
        /// the same users or groups. It returns the list passed to every ShareEntities call, plus
        /// an entry with code 11400 for each handler whose removal failed; a null secReq gives an
        /// empty list.
        /// </summary>
        public List<AppMsg.GenericEntityResponse> SharingReport(int loggedInUserId, AppMsg.UpdateSecurityAssociationRequest secReq)
        {
           
            string method = "DatasourceHandler:SharingReport";
            List<AppMsg.GenericEntityResponse> genericEntityResponseList = new List<AppMsg.GenericEntityResponse>();

            dmSecurity dmSec = new dmSecurity();
            // Permission granted on the reports below with isAllowed true.
            uint permissionId = 132;
            SearchHandler searchHandler = new SearchHandler();
            AppMsg.GenericEntityResponse genericEntityResponse = new AppMsg.GenericEntityResponse();
            AppMsg.Associations associationsDsOrHandler = null;
            AppMsg.SecurityAssociationForEntityList securityListDsOrHandler = null;
            try
            {

                if (secReq != null)
                {
                    // Entities in entityAssociated that are neither HANDLER nor REPORT are
                    // ignored.
                    List<CvEntitiesMsg.GenericEntity> referenceListforDsOrHandler = new List<CvEntitiesMsg.GenericEntity>();//this is created for handlers
                    List<CvEntitiesMsg.GenericEntity> referenceListforReports = new List<CvEntitiesMsg.GenericEntity>();//this is created for reports 
                    if (secReq.entityAssociated != null && secReq.entityAssociated.entity != null && secReq.entityAssociated.entity.Count > 0)
                    {
                        foreach (CvEntitiesMsg.GenericEntity gEntity in secReq.entityAssociated.entity)
                        {
                            // Each handler copy keeps the incoming entityId and entityType but
                            // gets _type_ SEARCH_HANDLER.
                            if (gEntity.entityType == (uint)CvEntitiesMsg.EntityType.HANDLER)
                            {
                                CvEntitiesMsg.GenericEntity genericEntityforSearchHandler = new CvEntitiesMsg.GenericEntity();
                                genericEntityforSearchHandler._type_ = CvEntitiesMsg.EntityType.SEARCH_HANDLER;
                                genericEntityforSearchHandler.entityId = gEntity.entityId;
                                genericEntityforSearchHandler.entityType = gEntity.entityType;
                                referenceListforDsOrHandler.Add(genericEntityforSearchHandler);
                            }
                            else if (gEntity.entityType == (uint)CvEntitiesMsg.EntityType.REPORT)
                            {
                                // Report copies are also given _type_ SEARCH_HANDLER while keeping
                                // entityType REPORT.
                                CvEntitiesMsg.GenericEntity genericEntity = new CvEntitiesMsg.GenericEntity();
                                genericEntity._type_ = CvEntitiesMsg.EntityType.SEARCH_HANDLER;
                                genericEntity.entityId = gEntity.entityId;
                                genericEntity.entityType = gEntity.entityType;
                                referenceListforReports.Add(genericEntity);
                            }
                        }
                    }
                   
                   
                    // Only the first entry of securityAssociations.associations contributes users
                    // or groups, and later entries are ignored. With no entries the list stays
                    // empty and is still passed on.
                    List<CvEntitiesMsg.GenericEntity> list = new List<CvEntitiesMsg.GenericEntity>();
                    if (secReq.securityAssociations != null && secReq.securityAssociations.associations != null && secReq.securityAssociations.associations.Count > 0)
                    {
                        list.AddRange(secReq.securityAssociations.associations[0].userOrGroup);
                    }

                    //build  the association list   
                    associationsDsOrHandler = new AppMsg.Associations()
                    {
                        entity = referenceListforReports, 
                    };

                    // Only the report entities go into this first association; handlers are
                    // handled one at a time after the report share.
                    securityListDsOrHandler = new AppMsg.SecurityAssociationForEntityList()
                    {
                        associations = new List<AppMsg.SecurityAssociationForEntity>()
                        {
                            new AppMsg.SecurityAssociationForEntity
                            {
                            // The same list instance is placed in this association and in every
                            // per-handler association built below.
                            userOrGroup = list,
                            properties = new AppMsg.SecurityAssociationProperties()
                            {
                                permissions = new List<CvEntitiesMsg.PermissionEntity>()
                                {
                                    new CvEntitiesMsg.PermissionEntity()
                                    {
                                        permissionId = permissionId
                                    }
                                },
                                isAllowed = true
                            }
                            }
                        },
                        associationsOperationType = AppMsg.ListOperationType.ADD,
                    };
                    // Reports are shared first, and the returned code gates the handler step. If
                    // referenceListforReports is empty, ShareEntities is still called with an
                    // empty entity list.
                    int errorCode = ShareEntities(associationsDsOrHandler, securityListDsOrHandler, genericEntityResponseList, loggedInUserId);//share reports
                    // A non-zero result from the report share skips all handlers. The list is
                    // always created above, so the ?. check never finds null.
                    if (errorCode == 0 && referenceListforDsOrHandler?.Count > 0)
                    {
                        foreach (CvEntitiesMsg.GenericEntity gEntity in referenceListforDsOrHandler)
                        {
                            int currentHandlerId = gEntity.entityId;
                            // Handlers with a non-positive id are logged at level 2 and skipped
                            // without adding an entry to the result list.
                            if (currentHandlerId <= 0)
                            {
                                LogUtil.getLogger().DebugLvl(method, 2, "Current input handler entity [{0}] is not valid to be shared", currentHandlerId);
                                continue;
                            }

                            //build  the association list for each cvsearchhandler entity                      
                            associationsDsOrHandler = new AppMsg.Associations()
                            {
                                entity = new List<CvEntitiesMsg.GenericEntity>()
                                {
                                    new CvEntitiesMsg.GenericEntity()
                                    {
                                        _type_ = CvEntitiesMsg.EntityType.SEARCH_HANDLER,
                                        entityId = currentHandlerId,
                                        entityType = (uint)CvEntitiesMsg.EntityType.HANDLER,
                                    }
                                }
                            };

                            
                            // For each handler this is a REMOVE of permission 204 with
                            // processHiddenPermission set to 1; isAllowed is not set here, unlike
                            // the report grant.
                            securityListDsOrHandler = new AppMsg.SecurityAssociationForEntityList()
                            {
                                associations = new List<AppMsg.SecurityAssociationForEntity>()
                                {
                                    new AppMsg.SecurityAssociationForEntity
                                    {
                                        userOrGroup = list,
                                        properties = new AppMsg.SecurityAssociationProperties()
                                        {
                                            permissions = new List<CvEntitiesMsg.PermissionEntity>()
                                            {
                                                new CvEntitiesMsg.PermissionEntity()
                                                {
                                                   // Differs from the id granted on reports above; the
                                                   // two steps act on different permissions.
                                                   permissionId = 204
                                                }
                                            },
                                        }
                                    }
                                },
                                associationsOperationType = AppMsg.ListOperationType.REMOVE,
                                processHiddenPermission = 1
                            };

                            // errorCode is overwritten for each handler, so one failure does not
                            // stop later handlers from being processed.
                            errorCode = ShareEntities(associationsDsOrHandler, securityListDsOrHandler, genericEntityResponseList, loggedInUserId);
                            if (!(errorCode == 0))
                            {
                                string dsname = string.Empty;
                                string handlerName = string.Empty;
                                // On failure the handler is looked up only to name it in the
                                // message. If the lookup returns nothing, both names stay empty
                                // and the text shows [\].
                                DCubeDataContract.SearchHandlerInfoResp resp = searchHandler.GetHandlers(loggedInUserId, 0, currentHandlerId, 0, 0, 0, 0, false);
                                if (resp != null && resp.handlerInfos != null && resp.handlerInfos.Count > 0)
                                {
                                    dsname = resp.handlerInfos[0].dataSourceName;
                                    handlerName = resp.handlerInfos[0].handlerName;
                                }
                                // The fixed code 11400 is used whatever code ShareEntities
                                // returned.
                                genericEntityResponse = new AppMsg.GenericEntityResponse()
                                {
                                    errorCode = 11400,
                                    errorString = string.Format("You do not have sharing permission on [{0}\\{1}]", dsname, handlerName),
                                };
                                genericEntityResponseList.Add(genericEntityResponse);
                            }
                        }

                    }

                }

            }
            catch (Exception ex)
            {
                // Exceptions are only logged. Entries already collected are still returned, so the
                // list alone does not show that processing stopped early.
                LogUtil.getLogger().logException(method, ex);

            }
            return genericEntityResponseList;
        }
    }
}
