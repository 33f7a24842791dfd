/*
 * Handles datasource status lookups, job start and stop, and run history, sending each request
 * either down the JM path or to the datasource's CIServer over REST. The Do* methods pick the path
 * by calling IsJMAllowed with the datasource id and type, and the *ViaAnalytics methods do the
 * REST work. Each REST method finds the server with SEACommonUtils.getSEAServer, calls an endpoint
 * through HttpUtil, checks the JSON envelope (errorCode, httpCode, response) and maps the payload
 * into SEDSStatus records. Failures are recorded in resp.error or status.error rather than thrown,
 * and parse exceptions end in a catch that reports code 1003.
 */
using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2WebLib.DB;
using DM2WebLib.Utils;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using com.pelvevel.biz.common;
using com.pelvevel.biz.job;
using com.pelvevel.biz.tokenmgmt;
using com.pelvevel.biz.sea.DCubeDataContract;
using CVEncryptionUtilsCore;
using CVManagedLoggerStandard;
using CVAppMgrCppSharp;

namespace com.pelvevel.biz.sea
{
    public partial class DatasourceHandler
    {
        /// <summary>
        /// Posts to /dsstatus/byCollection with one "collection" parameter per name and returns the
        /// raw response body. It returns null when HttpUtil gives back no response object.
        /// </summary>
        private string fetchDSStatusByDSNames(CIServer ciserver, List<string> dsNames, ref string exception)
        {
            NameValueCollection urlParams = new NameValueCollection();
            if (dsNames != null && dsNames.Count > 0)
            {
                foreach (var dsName in dsNames)
                {
                    // NameValueCollection.Add keeps every value under the same key, so ["a","b"]
                    // sends collection twice rather than overwriting. A null or empty list posts
                    // no parameters at all.
                    urlParams.Add("collection", dsName);
                }
            }
            var url = SEACommonUtils.getRestBaseURL(ciserver.cIServerURL) + "/dsstatus/byCollection";
            var resp = HttpUtil.HttpPostCollection(new HttpUtil.HttpReq()
                {
                    inputUrl = url,
                    logReq = true,
                    logResp = false,
                    urlParams = urlParams,
                    timeOut = GetDCubeStatusTimeOut()
                });
            // Assigned before the null check, so the caller's exception string is overwritten even
            // on failure, and becomes null when resp itself is null.
            exception = resp?.exceptionStr;
            if (resp == null)
            {
                return null;
            }

            return resp.responseString;
        }
        /// <summary>
        /// Issues a GET to /dsstatus/{jobId} and passes the transport error back through the
        /// exception reference.
        /// </summary>
        private string fetchDSStatusByJobId(CIServer ciserver, int dsId, string jobId, ref string exception)
        {
            NameValueCollection urlParams = new NameValueCollection();
            if (!string.IsNullOrEmpty(jobId))
            {
                // dsId is sent only when a jobId is present; with an empty jobId the request goes
                // to /dsstatus/ with no query parameters.
                urlParams.Add("dsId", dsId.ToString());
            }
            // jobId is put into the path as given, so a value such as "42" produces /dsstatus/42.
            var url = string.Concat(SEACommonUtils.getRestBaseURL(ciserver.cIServerURL), string.Format("/dsstatus/{0}", jobId));
            return HttpUtil.Get(url, urlParams, ref exception);
        }

        /// <summary>
        /// Returns true when the property name is listed in notRequiredList.
        /// </summary>
        private bool IsSkipJsonParse(string propertyName)
        {
            return notRequiredList.Contains(propertyName);
        }

        /// <summary>
        /// Builds a DataSourceInfo from only the first collection and that collection's first
        /// datasource; any later entries are ignored. Returns null when the response, its
        /// collections, or the first collection's datasources are null or empty.
        /// </summary>
        private DataSourceInfo GetDataSourceInfo(GetCollectionsResp colResp)
        {
            DataSourceInfo dsInfo = null;
            if (colResp != null && colResp.collections != null && colResp.collections.Any()
                && colResp.collections[0].datasources != null && colResp.collections[0].datasources.Any())
            {
                // The cloud id and computed core name come from the collection, while id, name,
                // type and attribute come from the datasource.
                var coll = colResp.collections[0];
                var ds = colResp.collections[0].datasources[0];
                dsInfo = new DataSourceInfo()
                {
                    dataSourceId = ds.datasourceId,
                    dataSourceName = ds.datasourceName,
                    dataSourceType = ds.datasourceType,
                    dataSourceAttribute = ds.attribute,
                    cloudID = coll.cloudId,
                    actualCoreName = coll.computedCoreName
                };
            }
            return dsInfo;
        }

        /// <summary>
        /// Routes a status request to the JM path or the analytics path; both return an SEJobResp,
        /// so callers do not need to know which was used.
        /// </summary>
        private SEJobResp DoGetStatus(int userId, DataSourceInfo dsBasicInfo, string jobId)
        {
            SEJobResp resp;
            if (IsJMAllowed(dsBasicInfo.dataSourceId, dsBasicInfo.dataSourceType))
                resp = GetStatusViaJM(userId, dsBasicInfo, jobId);
            else
                resp = GetStatusViaAnalytics(userId, dsBasicInfo, jobId);

            return resp;
        }

        /// <summary>
        /// Fetches the current status of one datasource from its CIServer. A usable numeric jobId
        /// selects the job-specific endpoint; otherwise the latest datasource status is fetched.
        /// Counters, crawl state and crawl times are copied into resp.status.
        /// </summary>
        private SEJobResp GetStatusViaAnalytics(int userId, DataSourceInfo dsBasicInfo, string jobId)
        {
            var resp = new SEJobResp();
            var server = SEACommonUtils.getSEAServer(dsBasicInfo.cloudID, dsBasicInfo.clientId);
            // A missing server or a cloudID of zero or less stops here with the not-found error
            // and makes no HTTP call.
            if (server == null || server.cloudID <= 0)
            {
                resp.error = global::com.pelvevel.biz.common.utils.AddMsgError(SeaErrorCodeUtil.CI_SERVER_NOT_FOUND_FOR_CLOUD_ID_ERROR_CODE
                    , string.Format("CIServer not found for cloudid " + dsBasicInfo.cloudID.ToString()), "DataSourceHandler:GetStatusViaAnalytics");
            }
            else
            {
                string exception = string.Empty;
                string strResult = string.Empty;
                int intJobId = 0;
                // TryParse leaves intJobId at 0 for text such as "abc", so a non-numeric or "0"
                // jobId falls back to the per-datasource lookup below.
                int.TryParse(jobId, out intJobId);
                if (string.IsNullOrEmpty(jobId) || intJobId == 0)
                {
                    // The list holds a single id, so the response map is expected to contain that
                    // one datasource.
                    strResult = fetchDSStatus(server, new List<int>() { dsBasicInfo.dataSourceId }, ref exception);
                }
                else
                {
                    strResult = fetchDSStatusByJobId(server, dsBasicInfo.dataSourceId, jobId, ref exception);
                }
                try
                {
                    int errorCode = 0;
                    string errorMessage = string.Empty;
                    // An empty or whitespace body becomes a null response instead of going to
                    // JObject.Parse, where it would throw.
                    var response = string.IsNullOrWhiteSpace(strResult) ? null : JObject.Parse(strResult);
                    // A transport error takes priority even when a body came back. The next test
                    // assigns errorCode inside the condition, so the code survives into that
                    // branch; a missing errorCode field is read as 0, and then httpCode and an
                    // empty response payload decide. A missing or non-numeric httpCode throws into
                    // the catch below.
                    if (response == null || !string.IsNullOrWhiteSpace(exception))
                    {
                        string message = string.IsNullOrWhiteSpace(exception) ? "Response object is null or errorResp exists" : exception;
                        resp.error = global::com.pelvevel.biz.common.utils.AddMsgError(10635, SEACommonUtils.GetUnformattedPrintString(message), "DataSourceHandler:GetStatusViaAnalytics");
                    }
                    else if (((errorCode = (int)(response[SeaConstants.SEARESTRespConsts.errorCode.ToString()] ?? 0)) > 0
                        || ((int)response[SeaConstants.SEARESTRespConsts.httpCode.ToString()]) != 200
                        || SEACommonUtils.IsJTokenNullOrEmpty(response[SeaConstants.SEARESTRespConsts.response.ToString()])))
                    {
                        // The server's code is passed through SeaErrorCodeUtil.GetErrorCode with
                        // 10635 as the second argument.
                        errorCode = SeaErrorCodeUtil.GetErrorCode(errorCode, 10635);
                        errorMessage = (string)response[SeaConstants.SEARESTRespConsts.errorMsg.ToString()];
                        if (string.IsNullOrWhiteSpace(errorMessage))
                        {
                            errorMessage = string.Format("Failed to fetch status for datasourceId {0}", dsBasicInfo.dataSourceId);
                        }
                        resp.error = global::com.pelvevel.biz.common.utils.AddMsgError(errorCode, SEACommonUtils.GetUnformattedPrintString(errorMessage), "DataSourceHandler:GetStatusViaAnalytics");
                    }
                    else
                    {
                        // Json.NET turns the payload's property names into int keys, so a property
                        // "42" becomes key 42. Integer values inside the inner object dictionaries
                        // come back as long, which the (long) unboxing casts below depend on.
                        var data = ((JObject)response[SeaConstants.SEARESTRespConsts.response.ToString()])
                            .ToObject<Dictionary<int, Dictionary<string, object>>>();
                        // If the requested datasource id is not in the map, the method returns
                        // with neither status nor error set.
                        if (data.ContainsKey(dsBasicInfo.dataSourceId))
                        {
                            var status = data[dsBasicInfo.dataSourceId];
                            // When the server flags an error for this datasource, the error is
                            // logged and reported in resp.error. resp.status stays unset in that
                            // case.
                            if (status.ContainsKey(SeaConstants.GetDSStatusConsts.hasError.ToString())
                                && (bool)status[SeaConstants.GetDSStatusConsts.hasError.ToString()])
                            {
                                // The server's error detail is only logged; the caller gets the
                                // generic message with code 10635.
                                if (status[SeaConstants.GetDSStatusConsts.error.ToString()] != null)
                                {
                                    LogUtil.getLogger().DebugLvl("DataSourceHandler:GetStatusViaAnalytics",
                                        2,
                                        "Error returned for dsId {0} with {1}", dsBasicInfo.dataSourceId, SEACommonUtils.GetUnformattedPrintString(status[SeaConstants.GetDSStatusConsts.error.ToString()].ToString()));
                                }
                                resp.error = global::com.pelvevel.biz.common.utils.AddMsgError(10635, string.Format("Failed to fetch status for datasourceId {0}", dsBasicInfo.dataSourceId), "DataSourceHandler:GetStatusViaAnalytics");
                            }
                            else
                            {
                                // Each counter defaults to 0 when its key is absent.
                                resp.status = new SEDSStatus();
                                resp.status.totalcount = !status.ContainsKey(SeaConstants.GetDSStatusConsts.count.ToString()) ? 0 : (long)status[SeaConstants.GetDSStatusConsts.count.ToString()];
                                resp.status.numAdded = !status.ContainsKey(SeaConstants.GetDSStatusConsts.numAdded.ToString()) ? 0 : (long)status[SeaConstants.GetDSStatusConsts.numAdded.ToString()];
                                resp.status.numFailed = !status.ContainsKey(SeaConstants.GetDSStatusConsts.numFailed.ToString()) ? 0 : (long)status[SeaConstants.GetDSStatusConsts.numFailed.ToString()];
                                resp.status.numAccessDenied = !status.ContainsKey(SeaConstants.GetDSStatusConsts.numDenied.ToString()) ? 0 : (long)status[SeaConstants.GetDSStatusConsts.numDenied.ToString()];
                                // errorCode still holds the envelope value read in the condition
                                // above, so it is cleared here and only the datasource's own error
                                // field can set it.
                                errorCode = 0;
                                errorMessage = string.Empty;
                                if (status.ContainsKey(SeaConstants.GetDSStatusConsts.error.ToString()))
                                {
                                    var error = status[SeaConstants.GetDSStatusConsts.error.ToString()];
                                    if (error != null && !string.IsNullOrEmpty(error.ToString()))
                                    {
                                        // The value is parsed from its string form, so JSON text
                                        // and a nested object both work. Its errorCode field must
                                        // be present, or the cast throws into the catch.
                                        var errorJson = JObject.Parse(error.ToString());
                                        errorCode = SeaErrorCodeUtil.GetErrorCode((int)errorJson[SeaConstants.DataSourceConsts.errorCode.ToString()], 1003);
                                        errorMessage = (string)errorJson[SeaConstants.DataSourceConsts.errorMessage.ToString()];
                                    }
                                }
                                // The error goes on resp.status.error, not resp.error, so a crawl
                                // that reports an error still returns its counters and state.
                                if (errorCode != 0)
                                    resp.status.error = global::com.pelvevel.biz.common.utils.AddMsgError(errorCode, errorMessage, "DataSourceHandler:GetStatusViaAnalytics");

                                // Enum.IsDefined compares names case-sensitively and rejects
                                // numeric strings such as "1", so the ignoreCase flag on Parse
                                // never changes the result. Any blank or unknown crawlState leaves
                                // ERROR.
                                SEJobState state = SEJobState.ERROR;
                                string crawlState = !status.ContainsKey(SeaConstants.GetDSStatusConsts.crawlState.ToString())
                                    ? "" : (string)status[SeaConstants.GetDSStatusConsts.crawlState.ToString()];
                                if (!string.IsNullOrWhiteSpace(crawlState) && Enum.IsDefined(typeof(SEJobState), crawlState))
                                {
                                    state = (SEJobState)Enum.Parse(typeof(SEJobState), crawlState, true);
                                }
                                resp.status.state = state;
                                // Unlike the counters, this lookup uses the indexer without
                                // ContainsKey, so the crawlStartUTC key must exist even if its
                                // value is null; a missing key throws into the catch. The same
                                // holds for crawlStopUTC below.
                                var crawlStart = (status[SeaConstants.GetDSStatusConsts.crawlStartUTC.ToString()] ?? "").ToString();
                                if (!string.IsNullOrWhiteSpace(crawlStart))
                                {
                                    // A timestamp without an offset parses as Unspecified and
                                    // ToUniversalTime treats it as local time. One with an offset
                                    // or Z parses to local time and converts back, so both end up
                                    // as the same UTC instant before the Unix conversion.
                                    var localTime = DateTime.Parse(crawlStart);
                                    DateTime gmtTimeConverted = localTime.ToUniversalTime();
                                    resp.status.startUTCTime = Utilities.getUnixTimeFromDateTime(gmtTimeConverted);
                                }
                                var crawlStop = (status[SeaConstants.GetDSStatusConsts.crawlStopUTC.ToString()] ?? "").ToString();
                                if (!string.IsNullOrWhiteSpace(crawlStop))
                                {
                                    var remoteTime = DateTime.Parse(crawlStop);
                                    DateTime gmtTimeConverted = remoteTime.ToUniversalTime();
                                    resp.status.endUTCTime = Utilities.getUnixTimeFromDateTime(gmtTimeConverted);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from parsing, casting or key lookups ends here; fields already
                    // set on resp.status remain, and resp.error is set with 1003.
                    resp.error = global::com.pelvevel.biz.common.utils.AddMsgError(1003,
                        "Error while parsing response. Error Msg: " + ex.Message, "DataSourceHandler:GetStatusViaAnalytics");
                    LogUtil.getLogger().logException("DataSourceHandler:GetStatusViaAnalytics", ex);
                }
            }
            return resp;
        }

        /// <summary>
        /// Routes start and stop requests. Only the JM path receives userId, jobId and jobOp; the
        /// analytics path works from the datasource id alone.
        /// </summary>
        private SEJobResp DoJobOperation(int userId, DataSourceInfo info, bool stopJob, JobRequestParams reqParams, int jobId = 0, string jobOp = null)
        {
            SEJobResp resp;
            if (IsJMAllowed(info.dataSourceId, info.dataSourceType))
                resp = JobOperationViaJM(userId, info, stopJob, reqParams, jobId, jobOp);
            else
                resp = JobOperationViaAnalytics(info, stopJob, reqParams);

            return resp;
        }

        /// <summary>
        /// Starts or stops the crawl job of one datasource on its CIServer and maps the returned
        /// job record into resp.status, including its jobId.
        /// </summary>
        private SEJobResp JobOperationViaAnalytics(DataSourceInfo info, bool stopJob, JobRequestParams reqParams)
        {
            var resp = new SEJobResp();
            LogUtil.getLogger().DebugLvl("DataSourceHandler:JobOperationViaAnalytics",
                2,
                "Request received to {0} job for datasourceId {1} through analytics", stopJob ? "stop" : "start", info.dataSourceId);

            var server = SEACommonUtils.getSEAServer(info.cloudID, info.clientId);
            if (server == null || server.cloudID <= 0)
            {
                resp.error = global::com.pelvevel.biz.common.utils.AddMsgError(SeaErrorCodeUtil.CI_SERVER_NOT_FOUND_FOR_CLOUD_ID_ERROR_CODE
                    , string.Format("CIServer not found for cloudid " + info.cloudID.ToString()), "DataSourceHandler:JobOperationViaAnalytics");
            }
            else
            {
                string exception = string.Empty;
                string strResult = string.Empty;
                // The datasource id goes into the path, for example /job/stop/42 or /job/start/42.
                var url = SEACommonUtils.getRestBaseURL(server.cIServerURL) +
                    string.Format(stopJob ? "/job/stop/{0}" : "/job/start/{0}", info.dataSourceId);
                // A start with parameters POSTs them as a JSON body.
                if (!stopJob && reqParams != null)
                {
                    string strContent = JsonConvert.SerializeObject(reqParams);
                    strResult = HttpUtil.Post(url, strContent, "application/json", ref exception);
                }
                else
                {
                    // Stop requests always use GET, and so do starts with null reqParams;
                    // reqParams is ignored for stops.
                    strResult = HttpUtil.Get(url, ref exception);
                }
                try
                {
                    int errorCode = 0;
                    var response = string.IsNullOrWhiteSpace(strResult) ? null : JObject.Parse(strResult);
                    // Failures are reported as 10652 for stop and 10651 for start. The envelope
                    // checks match the status lookup: errorCode is assigned inside the condition,
                    // and httpCode must be present and numeric.
                    if (response == null || !string.IsNullOrWhiteSpace(exception))
                    {
                        string message = string.IsNullOrWhiteSpace(exception) ? "Response object is null or errorResp exists" : exception;
                        resp.error = global::com.pelvevel.biz.common.utils.AddMsgError(stopJob ? 
                            10652 :
                            10651, message, "DataSourceHandler:JobOperationViaAnalytics");
                    }
                    else if (((errorCode = (int)(response[SeaConstants.SEARESTRespConsts.errorCode.ToString()] ?? 0)) > 0
                        || ((int)response[SeaConstants.SEARESTRespConsts.httpCode.ToString()]) != 200
                        || SEACommonUtils.IsJTokenNullOrEmpty(response[SeaConstants.SEARESTRespConsts.response.ToString()])))
                    {
                        // The same stop/start code is passed as the second argument to
                        // GetErrorCode.
                        errorCode = SeaErrorCodeUtil.GetErrorCode(errorCode,
                            stopJob ? 10652 : 10651);
                        string errorMessage = (string)response[SeaConstants.SEARESTRespConsts.errorMsg.ToString()];
                        if (string.IsNullOrWhiteSpace(errorMessage))
                        {
                            errorMessage = string.Format("Failed to {0} the job for datasourceId {1}", stopJob ? "stop" : "start", info.dataSourceId);
                        }
                        resp.error = global::com.pelvevel.biz.common.utils.AddMsgError(errorCode, errorMessage, "DataSourceHandler:JobOperationViaAnalytics");
                    }
                    else
                    {
                        // data is a JObject, so the missing keys read below return null instead of
                        // throwing as dictionary lookups would.
                        var data = (JObject)response[SeaConstants.SEARESTRespConsts.response.ToString()];
                        resp.status = new SEDSStatus();
                        // A non-object value under error makes this cast throw into the catch.
                        var status = (JObject)data[SeaConstants.GetDSStatusConsts.error.ToString()];
                        if (status != null)
                        {
                            // Inside a present error object, errorCode and errorMessage are both
                            // required; a missing errorMessage makes ToString throw.
                            int error_code = (int)status[SeaConstants.DataSourceConsts.errorCode.ToString()];
                            error_code = SeaErrorCodeUtil.GetErrorCode(error_code, 1003);
                            string error_msg = status[SeaConstants.DataSourceConsts.errorMessage.ToString()].ToString();
                            // The error is attached only when the normalized code is positive, so
                            // a code of 0 leaves resp.status.error unset while the counters are
                            // still filled.
                            if (error_code > 0)
                            {
                                resp.status.error = global::com.pelvevel.biz.common.utils.AddMsgError(error_code, error_msg, "DataSourceHandler:JobOperationViaAnalytics");
                            }
                        }
                        // Null or empty counters default to 0L. Unlike the status lookup,
                        // numFailed and numAccessDenied are not read here.
                        resp.status.totalcount = !SEACommonUtils.IsJTokenNullOrEmpty(data[SeaConstants.GetDSStatusConsts.count.ToString()]) ? (long)data[SeaConstants.GetDSStatusConsts.count.ToString()] : 0L;
                        resp.status.numAdded = !SEACommonUtils.IsJTokenNullOrEmpty(data[SeaConstants.GetDSStatusConsts.numAdded.ToString()]) ? (long)data[SeaConstants.GetDSStatusConsts.numAdded.ToString()] : 0L;
                        // A missing jobId becomes an empty string, not null.
                        resp.status.jobId = (data[SeaConstants.GetDSStatusConsts.jobId.ToString()] ?? "").ToString();
                        {
                            SEJobState state = SEJobState.ERROR;
                            // The enum lookup follows the same rules as in GetStatusViaAnalytics:
                            // names only, case-sensitive, and ERROR when the name is unknown or
                            // blank.
                            string crawlState = (data[SeaConstants.GetDSStatusConsts.crawlState.ToString()] ?? "").ToString();
                            if (!string.IsNullOrWhiteSpace(crawlState) && Enum.IsDefined(typeof(SEJobState), crawlState))
                            {
                                state = (SEJobState)Enum.Parse(typeof(SEJobState), crawlState, true);
                            }
                            resp.status.state = state;
                        }

                        // A missing or null time leaves startUTCTime and endUTCTime at their
                        // defaults; present values convert to UTC in the same way as in the status
                        // lookup.
                        var vcrawlStart = (data[SeaConstants.GetDSStatusConsts.crawlStartUTC.ToString()] ?? "").ToString();
                        if (!string.IsNullOrWhiteSpace(vcrawlStart))
                        {
                            var localTime = DateTime.Parse(vcrawlStart);
                            DateTime gmtTimeConverted = localTime.ToUniversalTime();
                            resp.status.startUTCTime = Utilities.getUnixTimeFromDateTime(gmtTimeConverted);
                        }
                        var vcrawlStop = (data[SeaConstants.GetDSStatusConsts.crawlStopUTC.ToString()] ?? "").ToString();
                        if (!string.IsNullOrWhiteSpace(vcrawlStop))
                        {
                            var remoteTime = DateTime.Parse(vcrawlStop);
                            DateTime gmtTimeConverted = remoteTime.ToUniversalTime();
                            resp.status.endUTCTime = Utilities.getUnixTimeFromDateTime(gmtTimeConverted);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The catch mirrors the status lookup: code 1003 carrying the exception
                    // message, plus a logged stack.
                    resp.error = global::com.pelvevel.biz.common.utils.AddMsgError(1003,
                        "Error while parsing response. Error Msg: " + ex.Message, "DataSourceHandler:JobOperationViaAnalytics");
                    LogUtil.getLogger().logException("DataSourceHandler:JobOperationViaAnalytics", ex);
                }
            }
            return resp;
        }

        /// <summary>
        /// Routes history requests. The JM path needs only the datasource id, and the analytics
        /// path needs the cloud and client ids to find the server.
        /// </summary>
        private DataSourceHistoryResp DoGetDataSourceHistory(int userId, DataSourceInfo info)
        {
            DataSourceHistoryResp resp;
            if (IsJMAllowed(info.dataSourceId, info.dataSourceType))
                resp = GetDataSourceHistoryViaJM(userId, info.dataSourceId);
            else
                resp = GetDataSourceHistoryViaAnalytics(info);

            return resp;
        }

        /// <summary>
        /// Fetches past crawl runs from /dshistory/{id} and turns each into an SEDSStatus. Here an
        /// empty response payload is not an error.
        /// </summary>
        private DataSourceHistoryResp GetDataSourceHistoryViaAnalytics(DataSourceInfo info)
        {
            var resp = new DataSourceHistoryResp();
            var server = SEACommonUtils.getSEAServer(info.cloudID, info.clientId);
            if (server == null || server.cloudID <= 0)
            {
                resp.error = global::com.pelvevel.biz.common.utils.AddMsgError(SeaErrorCodeUtil.CI_SERVER_NOT_FOUND_FOR_CLOUD_ID_ERROR_CODE
                    , string.Format("CIServer not found for cloudid " + info.cloudID.ToString()), "DataSourceHandler:GetDataSourceHistoryViaAnalytics");
            }
            else
            {
                // Always a GET; an id of 42 gives /dshistory/42.
                var url = SEACommonUtils.getRestBaseURL(server.cIServerURL) +
                    string.Format("/dshistory/{0}", info.dataSourceId);
                string exception = string.Empty;
                string strResult = HttpUtil.Get(url, ref exception);
                try
                {
                    int errorCode = 0;
                    var response = string.IsNullOrWhiteSpace(strResult) ? null : JObject.Parse(strResult);
                    // Transport errors and null bodies report 10635. Unlike the other two methods,
                    // the envelope check below does not treat an empty payload as failure.
                    if (response == null || !string.IsNullOrWhiteSpace(exception))
                    {
                        string message = string.IsNullOrWhiteSpace(exception) ? "Response object is null or errorResp exists" : exception;
                        resp.error = global::com.pelvevel.biz.common.utils.AddMsgError(10635, message, "DataSourceHandler:GetDataSourceHistoryViaAnalytics");
                    }
                    else if (((errorCode = (int)(response[SeaConstants.SEARESTRespConsts.errorCode.ToString()] ?? 0)) > 0
                        || ((int)response[SeaConstants.SEARESTRespConsts.httpCode.ToString()]) != 200))
                    {
                        // The server's code is normalized with 10635 as the fallback argument; a
                        // blank server message is replaced with a generic one.
                        errorCode = SeaErrorCodeUtil.GetErrorCode(errorCode, 10635);
                        string errorMessage = (string)response[SeaConstants.SEARESTRespConsts.errorMsg.ToString()];
                        if (string.IsNullOrWhiteSpace(errorMessage))
                        {
                            errorMessage = "failed to fetch datasource history";
                        }
                        resp.error = global::com.pelvevel.biz.common.utils.AddMsgError(errorCode, errorMessage, "DataSourceHandler:GetDataSourceHistoryViaAnalytics");
                    }
                    else if(SEACommonUtils.IsJTokenNullOrEmpty(response[SeaConstants.SEARESTRespConsts.response.ToString()]))
                    {
                        // No runs leaves resp.status null rather than an empty list, and no error
                        // is set; callers must handle the null.
                        LogUtil.getLogger().DebugLvl("DataSourceHandler:GetDataSourceHistoryViaAnalytics", 4,
                            "No history found for the dsid {0} ", info.dataSourceId);
                    }
                    else
                    {
                        // The payload must be a JSON array of objects, or the cast throws into the
                        // catch. Each element becomes a string-keyed dictionary whose integer
                        // values are long.
                        var data = ((JArray)response[SeaConstants.SEARESTRespConsts.response.ToString()])
                            .ToObject<List<Dictionary<string, object>>>();
                        resp.status = new List<SEDSStatus>();
                        string exceptioninfo = string.Empty;
                        // Records are added in the order the server returned them; no sorting is
                        // done.
                        foreach (var status in data)
                        {
                            var currRec = new SEDSStatus();
                            SEJobState state = SEJobState.ERROR;
                            // crawlState is guarded by ContainsKey, but the time keys below are
                            // read with the indexer and must be present in every record.
                            string crawlState = status.ContainsKey(SeaConstants.GetDSStatusConsts.crawlState.ToString()) ? (string)status[SeaConstants.GetDSStatusConsts.crawlState.ToString()] : "";
                            if (!string.IsNullOrWhiteSpace(crawlState) && Enum.IsDefined(typeof(SEJobState), crawlState))
                            {
                                state = (SEJobState)Enum.Parse(typeof(SEJobState), crawlState, true);
                            }
                            currRec.state = state;
                            // Times convert the same way as in the status lookup, and a null or
                            // blank value leaves the field unset.
                            var crawlStart = (status[SeaConstants.GetDSStatusConsts.crawlStartUTC.ToString()] ?? "").ToString();
                            if (!string.IsNullOrWhiteSpace(crawlStart))
                            {
                                var localTime = DateTime.Parse(crawlStart);
                                DateTime gmtTimeConverted = localTime.ToUniversalTime();
                                currRec.startUTCTime = Utilities.getUnixTimeFromDateTime(gmtTimeConverted);
                            }
                            var crawlStop = (status[SeaConstants.GetDSStatusConsts.crawlStopUTC.ToString()] ?? "").ToString();
                            if (!string.IsNullOrWhiteSpace(crawlStop))
                            {
                                var remoteTime = DateTime.Parse(crawlStop);
                                DateTime gmtTimeConverted = remoteTime.ToUniversalTime();
                                currRec.endUTCTime = Utilities.getUnixTimeFromDateTime(gmtTimeConverted);
                            }

                            // Missing counters default to 0L for each record.
                            currRec.totalcount = status.ContainsKey(SeaConstants.GetDSStatusConsts.count.ToString()) ? (long)status[SeaConstants.GetDSStatusConsts.count.ToString()] : 0L;
                            currRec.numAdded = status.ContainsKey(SeaConstants.GetDSStatusConsts.numAdded.ToString()) ? (long)status[SeaConstants.GetDSStatusConsts.numAdded.ToString()] : 0L;
                            currRec.numFailed = status.ContainsKey(SeaConstants.GetDSStatusConsts.numFailed.ToString()) ? (long)status[SeaConstants.GetDSStatusConsts.numFailed.ToString()] : 0L;
                            currRec.numAccessDenied = status.ContainsKey(SeaConstants.GetDSStatusConsts.numDenied.ToString()) ? (long)status[SeaConstants.GetDSStatusConsts.numDenied.ToString()] : 0L;
                            // Both values are reset per record so one run's error cannot carry
                            // over to the next run that has none.
                            errorCode = 0;
                            exceptioninfo = string.Empty;
                            if (status.ContainsKey(SeaConstants.GetDSStatusConsts.error.ToString()))
                            {
                                var error = status[SeaConstants.GetDSStatusConsts.error.ToString()];
                                if (error != null && !string.IsNullOrEmpty(error.ToString()))
                                {
                                    var errorJson = JObject.Parse(error.ToString());
                                    errorCode = SeaErrorCodeUtil.GetErrorCode((int)errorJson[SeaConstants.DataSourceConsts.errorCode.ToString()], 1003);
                                    exceptioninfo = (string)errorJson[SeaConstants.DataSourceConsts.errorMessage.ToString()];
                                }
                            }
                            // Only a positive normalized code attaches an error to the record, and
                            // the record is added either way.
                            if (errorCode > 0)
                            {
                                currRec.error = global::com.pelvevel.biz.common.utils.AddMsgError(errorCode, exceptioninfo, "DataSourceHandler:GetDataSourceHistoryViaAnalytics");
                            }
                            // Each record carries its own error, so one failed run does not fail
                            // the whole history response.
                            resp.status.Add(currRec);
                        }
                        // Logs how many records were built, which equals the size of the server's
                        // array.
                        LogUtil.getLogger().DebugLvl("DataSourceHandler:GetDataSourceHistoryViaAnalytics",
                        4,
                        "Total number of history returned for dsid {0} is {1}", info.dataSourceId, resp.status.Count());
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, for example a missing time key in one record, discards the
                    // whole batch through this error. resp.status may still hold the records added
                    // before the failure.
                    resp.error = global::com.pelvevel.biz.common.utils.AddMsgError(1003,
                        "Error while parsing response. Error Msg: " + ex.Message, "DataSourceHandler:GetDataSourceHistoryViaAnalytics");
                    LogUtil.getLogger().logException("DataSourceHandler:GetDataSourceHistoryViaAnalytics", ex);
                }
            }
            return resp;
        }
    }
}
