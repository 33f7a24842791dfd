/*
 * Manages datasource schedules and forwards search, index-inspection, push-counter and
 * analytics-job requests to the content-indexing server that serves a datasource. It also passes
 * entity and handler lookups straight through to dbDatasourceHandler. The remote calls share one
 * path: resolve DataSourceInfo for the user, find the CIServer from its cloudID and clientId via
 * SEACommonUtils.getSEAServer, build a URL, call HttpUtil, then parse the JSON reply and check its
 * error fields. Failures come back as Error values built by utils.AddMsgError rather than as
 * exceptions, and each remote-call method catches exceptions and reports them with
 * GenericHandlerErrorCode. Schedule changes go to the remote side first and reach the database
 * only after it accepts them.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using DM2ContentIndexingMsg;
using System.Linq;
using System.Collections.Specialized;
using DM2WebDB.sea;
using DM2WebLib;
using DM2WebLib.Utils;
using System.Security.Cryptography;
using Newtonsoft.Json.Schema;
using ICSharpCode.SharpZipLib.Zip;
using Amib.Threading;
using com.pelvevel.biz.sea.QAPIInt.DataProtection;
using com.pelvevel.biz.common;
using DM2GenericResp = DM2ContentIndexingMsg.DM2GenericResp;
using static com.pelvevel.biz.sea.SeaConstants;
using com.pelvevel.biz.sea.DCubeDataContract;
using System.Net.Http;


namespace com.pelvevel.biz.sea
{
    public partial class DatasourceHandler
    {
        /// <summary>
        /// Validates the request, then pushes the schedule either to a pseudo client through
        /// iDatCubeClient or to the indexing server. Only if that step succeeds does it write the
        /// schedule to the database and return the refreshed datasource via GetDataSources. On any
        /// failure the returned response carries only resp.error.
        /// </summary>
        public GetCollectionsResp UpdateSchedule(int userId, SEDataSource request)
        {
            string funcName = "DatasourceHandler:UpdateSchedule";
            GetCollectionsResp resp = new GetCollectionsResp();

            try
            {
                // The checks run in order and the first failing one sets the error, so a null
                // schedule is reported even when userId is also invalid. The core-id check comes
                // last because it queries the database.
                if (request == null || request.schedule == null)
                {
                    resp.error = utils.AddMsgError((int)ErrorCode.NullInputParametersErrorCode, string.Format("Input request is empty"), funcName);
                }
                else if (userId <= 0)
                {
                    resp.error = utils.AddMsgError((int)ErrorCode.NullOrInvalidInputParam, $"Invalid userinformation., userid [{userId}]", funcName);
                }
                else if (request.datasourceId <= 0)
                {
                    resp.error = utils.AddMsgError((int)ErrorCode.DataSourceId_InvalidParams, $"Invalid datasource id been passed ., id [{request.datasourceId}]", funcName);
                }
                else if (DataSourceTypeInfo.IsDBOnlyDataSourceType(request.datasourceType.ToString()))
                {
                    resp.error = utils.AddMsgError((int)ErrorCode.DBOnlyDataSourceInvalidUpdate, $"Database only datasource doesn't support scheduling. Id [{request.datasourceId}]", funcName);
                }
                else  if (new dbDatasourceHandler().GetCoreId(request.datasourceId, userId) == 0)
                {
                    resp.error = utils.AddMsgError((int)ErrorCode.CorenameNotFound, $"Couldn't fetch coreId for datasource ., id [{request.datasourceId}]", funcName);
                }
                else
                {
                    // Either remote path sets this on success. It gates the database write below,
                    // so the stored schedule is not changed when the remote side rejected it.
                    bool executeAtGo = false;
                    Error error = new Error();
                    // Fetched with EDIT capability; any problem is written into error, which is
                    // checked only in the branch without a pseudo client further down.
                    DataSourceInfo dsInfo = new DatasourceHandler().GetDataSourceInfo(userId, request.datasourceId,
                        DCubeCapability.EDIT, 0, ref error);

                    // Add logic to look for "pseudoclientid" for DataSource.  If present , then
                    // instantiate corresponding implementation of IDataCubeClient interface and call createSchedule
                    // on the implementation object.

                    string pseudoclientid = GetDataSourceProperty(request.datasourceId, "pseudoclientid");
                    LogUtil.getLogger().DebugLvl(funcName, 1, "Pseudo client present", pseudoclientid);
                    // A datasource with a non-empty pseudoclientid property skips the indexing
                    // server and has its schedule created through the IDataCubeClient
                    // implementation.
                    if (!string.IsNullOrEmpty(pseudoclientid))
                    {
                        // The client object is created from the datasource's createclient property
                        // only when iDatCubeClient is not yet set, so an existing instance is
                        // reused across calls on this handler.
                        if (iDatCubeClient == null)
                        {
                            string createclient = GetDataSourceProperty(request.datasourceId, "createclient");
                            if (!string.IsNullOrEmpty(createclient))
                            {
                                getDataCubleClientInterface(createclient);
                            }
                        }
                        // A true result lets the database update run; false records
                        // DataSourceScheduleUpdateError naming the pseudo client.
                        if (iDatCubeClient.createSchedule(dsInfo, request.schedule, pseudoclientid) == true)
                        {
                            executeAtGo = true;
                        }
                        else
                        {
                            LogUtil.getLogger().DebugLvl(funcName, 1, "Error while creating schedule for pseudo client {0}", pseudoclientid);
                            resp.error = utils.AddMsgError((int)ErrorCode.DataSourceScheduleUpdateError, $"Error while creating schedule for pseudo client {pseudoclientid}", funcName);
                        }
                    }
                    else if (error != null && error.errorCode > 0)
                    {
                        resp.error = error;
                    }
                    else
                    {
                        // Builds the schedule payload. Every value is turned into a string with
                        // ToString, so the server receives dsId "42" rather than the number 42.
                        JObject jReqObject = new JObject
                        {
                            { ScheduleRequest.dsId.ToString(), request.datasourceId.ToString() },
                        };
                        // The core name is derived from dsInfo, so it follows the collection the
                        // datasource maps to, not anything in the request.
                        jReqObject[CommonProperties.corename.ToString()] = CollectionHandler.GetCollectionName(dsInfo);
                        jReqObject.Add(ScheduleRequest.day.ToString(), request.schedule.day.ToString());
                        jReqObject.Add(ScheduleRequest.hour.ToString(), request.schedule.hour.ToString());
                        jReqObject.Add(ScheduleRequest.minute.ToString(), request.schedule.minutes.ToString());
                        jReqObject.Add(ScheduleRequest.repeat_unit.ToString(), request.schedule.repeatUnits.ToString());
                        jReqObject.Add(ScheduleRequest.active.ToString(), request.schedule.isActive.ToString());

                        // The target server is chosen from the datasource's cloudID and clientId.
                        // The request is sent as a GET with the JSON payload in the "object"
                        // parameter and "type" set to SCHEDULE.
                        string url = SEACommonUtils.getServletURL(SEACommonUtils.getSEAServer(dsInfo.cloudID, dsInfo.clientId).cIServerURL);
                        string strReqObject = jReqObject.ToString();
                        NameValueCollection nm = new NameValueCollection();
                        nm.Add("type", RequestType.SCHEDULE.ToString());
                        nm.Add("object", strReqObject);

                        string errorResp = string.Empty;
                        // errorResp is filled by reference when the call fails. A non-empty value
                        // counts as failure below even if a body was also returned.
                        string strRespObject = HttpUtil.Get(url, nm, ref errorResp);

                        LogUtil.getLogger().DebugLvl(funcName, 2, "Response returned [{0}] for request [{1}]", strRespObject,
                            strReqObject);

                        int code = 0;

                        // An empty reply yields null here. A reply that is not JSON makes
                        // JObject.Parse throw, which ends in the outer catch with
                        // GenericHandlerErrorCode.
                        JObject jRespObject = string.IsNullOrWhiteSpace(strRespObject) ? null : JObject.Parse(strRespObject);

                        // When errorResp is empty the fixed text is used, so the message is never
                        // blank even for an empty reply.
                        if (jRespObject == null || !string.IsNullOrWhiteSpace(errorResp))
                        {
                            string err = string.IsNullOrWhiteSpace(errorResp) ? "Response object is null or errorResp exists" : errorResp;
                            resp.error = utils.AddMsgError((int)ErrorCode.DataSourceScheduleUpdateError, err, funcName);
                        }
                        else if (!SEACommonUtils.IsJTokenNullOrEmpty(jRespObject[SchemaConsts.errorObj.ToString()]) &&
                            (code = (int)jRespObject[SchemaConsts.errorObj.ToString()]
                        [SchemaConsts.errorCode.ToString()]) > 0)
                        {
                            // The server's code is passed through SeaErrorCodeUtil.GetErrorCode
                            // together with DataSourceScheduleUpdateError before being reported
                            // with the server's errorMessage text.
                            code = SeaErrorCodeUtil.GetErrorCode(code, (int)ErrorCode.DataSourceScheduleUpdateError);
                            string err = (string)jRespObject[SchemaConsts.errorObj.ToString()]
                                [SchemaConsts.errorMessage.ToString()];
                            resp.error = utils.AddMsgError(code, err, funcName);
                        }
                        else
                        {
                            LogUtil.getLogger().DebugLvl(funcName, 2, $"Successfully updated the schedule info in sea server");
                            executeAtGo = true;
                        }
                    }

                    if (executeAtGo)
                    {
                        int rowsAffected = 0;
                        int code = 0;
                        string error_msg = "";

                        // The database update takes the repeat unit and day as ints. The error
                        // code and message come back by reference.
                        rowsAffected = new dbDatasourceHandler().UpdateSchedule(request.datasourceId, (int)request.schedule.repeatUnits, request.schedule.isActive, request.schedule.hour, request.schedule.minutes, (int)request.schedule.day, ref code, ref error_msg);

                        // A positive database error code takes precedence over the row count. With
                        // no code, zero rows affected still counts as failure, for example when
                        // the datasource id matches no row.
                        if (code > 0)
                        {
                            resp.error = utils.AddMsgError(code, error_msg, funcName);
                        }
                        else if (rowsAffected <= 0)
                        {
                            resp.error = utils.AddMsgError((int)ErrorCode.DataSourceScheduleDBUpdateFailed, $"No error returned but failed to update the value in DB", funcName);
                        }
                        else
                        {
                            // Replaces the whole response object with a fresh listing for this
                            // datasource so the caller sees the stored schedule; nothing set on
                            // resp earlier survives.
                            resp = GetDataSources(userId, request.datasourceId);
                            LogUtil.getLogger().DebugLvl(funcName, 2, string.Format("Successfully updated the schedule information for datasourceid {0}", request.datasourceId));
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Any exception, including a JSON parse failure, is reported with its message and
                // logged.
                resp.error = utils.AddMsgError((int)ErrorCode.GenericHandlerErrorCode, $"{err.Message}", funcName);
                LogUtil.getLogger().logException(funcName, err);
            }

            return resp;
        }

        /// <summary>
        /// Sends the given raw query string to the collection's admin/luke endpoint and hands the
        /// reply text back through searchResponse. searchResponse is written only on success, so on
        /// failure it keeps whatever the caller passed in; the returned Error is the one created at
        /// the start unless a step fails.
        /// </summary>
        public Error PerformLukeHandler(int userId, int datasourceId, string query, ref string searchResponse)
        {
            String funcName = "DatasourceHandler:PerformLukeHandler";

            Error error = new Error();

            try
            {
                DataSourceInfo dsInfo = GetDataSourceInfo(userId, datasourceId, ref error);

                // An error from GetDataSourceInfo is logged and returned unchanged rather than
                // rewrapped.
                if (error != null && error.errorCode > 0)
                {
                    LogUtil.getLogger().DebugLvl(funcName, 2, "Error occurred. {0}", error.errLogMessage);
                }
                else if (dsInfo == null || dsInfo.dataSourceId == 0)
                {
                    // Reached when the lookup reported no error but returned no info or an id of
                    // 0.
                    error = utils.AddMsgError((int)ErrorCode.DataSourceId_InvalidParams, $"Invalid datasource information provided", funcName);
                }
                else
                {
                    CIServer ciServer = SEACommonUtils.getSEAServer(dsInfo.cloudID, dsInfo.clientId);

                    // A missing server and a cloudID of zero or less both mean there is no usable
                    // indexing node for this datasource.
                    if (ciServer == null || ciServer.cloudID <= 0)
                    {
                        error = utils.AddMsgError((int)ErrorCode.SolrNodeNotAvailable, $"CIServer not found for cloudid " + dsInfo.cloudID, funcName);
                    }
                    else
                    {
                        // The query is appended verbatim after "?", so query "numTerms=0" gives
                        // "{coreURL}/admin/luke?numTerms=0".
                        string servletUrl = $"{SEACommonUtils.getSolrCoreURL(ciServer.cIServerURL, CollectionHandler.GetCollectionName(dsInfo))}/admin/luke?{query}";
                        string strErrorObject = string.Empty;
                        string strRespObject = HttpUtil.Get(servletUrl, ref strErrorObject, true);

                        // A blank body and a non-empty error text are both failures; the error
                        // text, when present, becomes the message.
                        if (string.IsNullOrWhiteSpace(strRespObject) || !string.IsNullOrWhiteSpace(strErrorObject))
                        {
                            string err = string.IsNullOrWhiteSpace(strErrorObject) ? "Response object is null or errorResp exists" : strErrorObject;

                            error = utils.AddMsgError((int)ErrorCode.SearchCoreHandlerRestCallFails, err, funcName);
                        }
                        else
                        {
                            searchResponse = strRespObject;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                error = utils.AddMsgError((int)ErrorCode.GenericHandlerErrorCode, $"Error in job processing.  Error Msg: " + err.Message, funcName);
                LogUtil.getLogger().logException(funcName, err);
            }

            return error;
        }

        /// <summary>
        /// Looks up stored application credentials for a datasource type name and returns them as
        /// two properties, appId and appSecret. If the name is not a CCAccountType member or no row
        /// exists, the result is an SEDataSource with properties left unset.
        /// </summary>
        public SEDataSource GetApplicationDetails(string datasourceType)
        {
            string funcName = "GetApplicationDetails";

            SEDataSource dsAppCredInfo = new SEDataSource();

            try
            {
                // Enum.Parse ignores case, so the casing of datasourceType does not matter. An
                // unknown name throws and is only logged by the catch below.
                int datasource = (int)(AppMsg.CCAccountType)Enum.Parse(typeof(AppMsg.CCAccountType), datasourceType, true);

                DataTable dt = new dbDatasourceHandler().GetApplicationDetails(datasource);

                // Only the first row is read when several are returned.
                if (dt != null && dt.Rows.Count > 0)
                {
                    List<SEProperty> properties = new List<SEProperty>();
                    SEProperty appId = new SEProperty();
                    appId.propertyName = "appId";
                    appId.propertyValue = dt.Rows[0]["appId"].ToString();

                    properties.Add(appId);

                    SEProperty appSecret = new SEProperty();
                    appSecret.propertyName = "appSecret";

                    // The stored value goes through three steps: its first five characters are
                    // dropped, the rest is Base64-decoded by dmConf.DecodeBase64, and that result
                    // goes through dmConf.decodeCVPwdAndEncodeBase64 with false. A stored value
                    // shorter than five characters makes Substring throw, which the catch logs.
                    String decodedAppSecret = dt.Rows[0]["appSecret"].ToString();
                    decodedAppSecret = decodedAppSecret.Substring(5);
                    decodedAppSecret = dmConf.DecodeBase64(decodedAppSecret);
                    decodedAppSecret = dmConf.decodeCVPwdAndEncodeBase64(decodedAppSecret, false);

                    appSecret.propertyValue = decodedAppSecret;

                    properties.Add(appSecret);

                    dsAppCredInfo.properties = properties;
                }
                else
                {
                    LogUtil.getLogger().DebugLvl(funcName, 2, "AppId & AppSecret not found for datasourceType {0}", datasourceType);
                }
            }
            catch (Exception err)
            {
                // Failures are only logged. The caller gets the empty SEDataSource and cannot tell
                // a parse error from a missing row.
                LogUtil.getLogger().logException(funcName, err);
            }

            return dsAppCredInfo;
        }

        /// <summary>
        /// Passes getDisabled as true to the database lookup.
        /// </summary>
        public EntityDetailsResp GetEntity(int userId, int entityId)
        {
            dbDatasourceHandler dbObj = new dbDatasourceHandler();

            EntityDetailsResp resp = dbObj.GetEntity(userId, entityId, true);

            return resp;
        }
        public EntityDetailsResp GetEntity(int userId, int entityId, bool getDisabled, int eeEntityType=0)
        {
            dbDatasourceHandler dbObj = new dbDatasourceHandler();

            EntityDetailsResp resp = dbObj.GetEntity(userId, entityId, getDisabled, eeEntityType);

            return resp;
        }

        /// <summary>
        /// Forwards the update to dbDatasourceHandler. The database error code and message come
        /// back through the ref parameters, and the returned int is whatever that call returns.
        /// </summary>
        public int UpdateEntityById(int userId, int entityId, EntityDetails entityDetails, int operationType, ref int o_errorCode, ref string o_errorMsg)
        {
            dbDatasourceHandler dbObj = new dbDatasourceHandler();

            int rowAffected = dbObj.UpdateEntityById(userId, entityId, entityDetails, operationType, ref o_errorCode, ref  o_errorMsg);

            return rowAffected;
        }

        public EntitiesBySensitivity GetEntitiesBySensitivity()
        {
            dbDatasourceHandler dbObj = new dbDatasourceHandler();

            EntitiesBySensitivity response = dbObj.GetEntitiesBySensitivity();

            return response;
        }

        /// <summary>
        /// Each of these pass-through methods creates a new dbDatasourceHandler per call and keeps
        /// no state here.
        /// </summary>
        public SESearchViewGenericResp GetHandlerByHandlerName(int userId, int dsId, string handlerName)
        {
            dbDatasourceHandler dbObj = new dbDatasourceHandler();

            SESearchViewGenericResp response = dbObj.GetHandlerByHandlerName(userId, dsId, handlerName);

            return response;
        }

        public List<int> GetReportHandlers(int reportId)
        {
            dbDatasourceHandler dbObj = new dbDatasourceHandler();

            List<int> response = dbObj.GetReportHandlers(reportId);

            return response;
        }
        /// <summary>
        /// Asks the indexing server for the push counter of one datasource. On success the counter
        /// comes back as the message of an Error created with code 0, so callers read the result
        /// from the error object rather than a separate field.
        /// </summary>
        public Error GetPushCounter(int userId, int datasourceId)
        {
            String funcName = "DatasourceHandler:GetPushCounter";

            Error error = new Error();

            try
            {
                if (userId <= 0)
                {
                    error = utils.AddMsgError((int)ErrorCode.InvalidUserInfo, $"Input userinformation is empty", funcName);
                }
                else if (datasourceId <= 0)
                {
                    error = utils.AddMsgError((int)ErrorCode.DataSourceId_InvalidParams, $"Invalid datasource id provided", funcName);
                }
                else
                {
                    DataSourceInfo dsInfo = GetDataSourceInfo(userId, datasourceId);

                    // The fetched info must match the requested id. A null result or a different
                    // id is reported as an invalid datasource.
                    if (dsInfo != null && dsInfo.dataSourceId == datasourceId)
                    {
                        CIServer ciServer = SEACommonUtils.getSEAServer(dsInfo.cloudID, dsInfo.clientId);

                        if (ciServer == null || ciServer.cloudID <= 0)
                        {
                            error = utils.AddMsgError((int)ErrorCode.SolrNodeNotAvailable, $"CIServer not found for cloudid " + dsInfo.cloudID, funcName);
                        }
                        else
                        {
                            string errorResp = string.Empty;
                            // The datasource id goes into the query string under the REST base
                            // URL, so id 7 gives
                            // "{restBase}/datasource/getPushCounter?datasourceId=7".
                            string strRespObject = HttpUtil.Get($"{SEACommonUtils.getRestBaseURL(ciServer.cIServerURL)}/datasource/getPushCounter?datasourceId={datasourceId}"
                            , ref errorResp, true);

                            JObject jRespObject = string.IsNullOrWhiteSpace(strRespObject) ? null : JObject.Parse(strRespObject);

                            int code = 0;
                            if (jRespObject == null || !string.IsNullOrWhiteSpace(errorResp))
                            {
                                error = utils.AddMsgError((int)ErrorCode.GetPushCounterFailed, SEACommonUtils.GetUnformattedPrintString(errorResp), funcName);
                            }
                            else if ((code = (int)(jRespObject[SEARESTRespConsts.errorCode.ToString()] ?? 0)) > 0
                             || (int)jRespObject[SEARESTRespConsts.httpCode.ToString()] != 200)
                            {
                                code = SeaErrorCodeUtil.GetErrorCode(code, (int)ErrorCode.GetPushCounterFailed);

                                string err = (string)jRespObject[SEARESTRespConsts.errorMsg.ToString()];
                                // An empty errorMsg from the server is replaced with a fixed text
                                // so the error always has a message.
                                if (string.IsNullOrWhiteSpace(err))
                                {
                                    err = "failed to fetch push counter";
                                }
                                error = utils.AddMsgError(code, err, funcName);
                            }
                            else if (SEACommonUtils.IsJTokenNullOrEmpty(jRespObject[SEARESTRespConsts.response.ToString()]))
                            {
                                // should not hit here.
                                LogUtil.getLogger().DebugLvl(funcName, 4, "No data resonse found for the dsid {0} in the mathanalytics", datasourceId);
                            }
                           else
                            {
                                // The response token is read as a string and becomes the returned
                                // Error's message.
                                string result = (string)jRespObject[SEARESTRespConsts.response.ToString()];
                                error = utils.AddMsgError(0, result, funcName);                                
                            }
                        }
                    }
                    else
                    {
                        error = utils.AddMsgError((int)ErrorCode.DataSourceId_InvalidParams, $"Couldn't fetch Datasource information for id {datasourceId} and userid {userId}", funcName);
                    }
                }
            }
            catch (Exception err)
            {
                error = utils.AddMsgError((int)ErrorCode.GenericHandlerErrorCode, $"Error in fetching datasource pushcounter.  Error Msg: " + err.Message, funcName);
                LogUtil.getLogger().logException(funcName, err);
            }

            return error;
        }

        /// <summary>
        /// Runs a search against a named request handler of the datasource's collection and returns
        /// the raw reply text through searchResponse. Either query or searchRequest.searchParams
        /// must supply parameters, and handler must be non-blank.
        /// </summary>
        public Error PerformSearch(int userId, int datasourceId, string handler, string query, DCubeSearchRequest searchRequest, ref string searchResponse)
        {
            String funcName = "DatasourceHandler:PerformSearch";
            Error error = new Error();

            // A blank handler is logged as "default", although the validation just below rejects
            // it.
            LogUtil.getLogger().DebugLvl(funcName, 2, "Request received for datasourceId {0} by user {1} with {2} handler and query {3}", datasourceId, userId, string.IsNullOrWhiteSpace(handler) ? "default" : handler, query);

            try
            {
                // An empty query is accepted when searchParams holds at least one entry, since
                // those entries are turned into the query below.
                if (string.IsNullOrWhiteSpace(query) && (searchRequest == null || searchRequest.searchParams == null || !searchRequest.searchParams.Any()))
                {
                    error = utils.AddMsgError((int)ErrorCode.NullOrInvalidQuery, "Input query param is empty or null", funcName);
                }
                else if (string.IsNullOrWhiteSpace(handler))
                {
                    error = utils.AddMsgError((int)ErrorCode.NullOrInvalidQueryHandler, "Input query handler is empty or null", funcName);
                }
                else
                {
                    DataSourceInfo dsInfo = GetDataSourceInfo(userId, datasourceId, ref error);

                    if (error != null && error.errorCode > 0)
                    {
                        LogUtil.getLogger().DebugLvl(funcName, 2, "Error occurred. {0}", error.errLogMessage);
                    }
                    else if (dsInfo == null || dsInfo.dataSourceId == 0)
                    {
                        error = utils.AddMsgError((int)ErrorCode.DataSourceId_InvalidParams, $"Invalid datasource information provided", funcName);
                    }
                    else
                    {
                        CIServer ciServer = SEACommonUtils.getSEAServer(dsInfo.cloudID, dsInfo.clientId);

                        if (ciServer == null || ciServer.cloudID <= 0)
                        {
                            error = utils.AddMsgError((int)ErrorCode.SolrNodeNotAvailable, $"CIServer not found for cloudid " + dsInfo.cloudID, funcName);
                        }
                        else
                        {
                            // When searchParams are present they replace the query argument
                            // completely. Keys that repeat are added under the same name in the
                            // collection before ToQueryString builds the string.
                            if (searchRequest != null && searchRequest.searchParams != null && searchRequest.searchParams.Any())
                            {
                                var queryParams = new NameValueCollection();
                                foreach (var keyValuePair in searchRequest.searchParams)
                                {
                                    queryParams.Add(keyValuePair.key, keyValuePair.value);
                                }
                                query = queryParams.ToQueryString();
                            }

                            // A slash is inserted only when the handler lacks one, so handler
                            // "select" and handler "/select" both give "{coreURL}/select?{query}".
                            string servletUrl = $"{SEACommonUtils.getSolrCoreURL(ciServer.cIServerURL, CollectionHandler.GetCollectionName(dsInfo))}{(handler.StartsWith("/") ? "" : "/")}{handler}?{query}";
                            string strErrorObject = string.Empty;
                            string strRespObject = HttpUtil.Get(servletUrl, ref strErrorObject, true);

                            if (string.IsNullOrWhiteSpace(strRespObject) || !string.IsNullOrWhiteSpace(strErrorObject))
                            {
                                string err = string.IsNullOrWhiteSpace(strErrorObject) ? "Response object is null or errorResp exists" : strErrorObject;

                                error = utils.AddMsgError((int)ErrorCode.SearchCoreHandlerRestCallFails, err, funcName);
                            }
                            else
                            {
                                // searchResponse is assigned only here, so on any failure the
                                // caller's original value stays.
                                searchResponse = strRespObject;
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                error = utils.AddMsgError((int)ErrorCode.GenericHandlerErrorCode, $"Error in job processing.  Error Msg: " + err.Message, funcName);
                LogUtil.getLogger().logException(funcName, err);
            }

            return error;
        }

        /// <summary>
        /// Starts an analytics job for datasource id jobRequest.id by POSTing the encoded request
        /// to the indexing server. The reply's response text is returned in resp.msg and any
        /// failure in resp.error.
        /// </summary>
        public SEMathAnalyticsResp CreateMathAnalyticsJob(int userId, DM2ContentIndexingMsg.AnalyticsJobRequest jobRequest)
        {
            Error error = new Error();
            SEMathAnalyticsResp resp = new SEMathAnalyticsResp();
            String serverreply = "";
            String name = jobRequest.name;
            int id = jobRequest.id;
            String funcName = "DatasourceHandler:CreateMathAnalyticsJob";

            try
            {
                DatasourceHandler dbh = new DatasourceHandler();
                DataSourceInfo dsInfo = id <= 0 ? null : dbh.GetDataSourceInfo(userId, id);
                CIServer ciServer = SEACommonUtils.getSEAServer(dsInfo.cloudID, dsInfo.clientId);

                if (ciServer == null || ciServer.cloudID <= 0)
                {
                    error = utils.AddMsgError((int)ErrorCode.SolrNodeNotAvailable, $"CIServer not found for cloudid " + dsInfo.cloudID, funcName);
                }
                else
                {
                    string serverBaseUrl = SEACommonUtils.getRestBaseURL(ciServer.cIServerURL);
                    int jobPhase = (int)jobRequest.jobPhase;
                    // The inner Format appends the path template to the base URL and the outer
                    // Format fills in the values. For id 12, name "my job" and phase 2 this gives
                    // "{restBase}/mathanalytics/createJob/12?jobName=my%20job&jobPhase=2"; a null
                    // name becomes an empty jobName.
                    string servlet_url = String.Format(String.Format("{0}{1}", serverBaseUrl,
                                    "/mathanalytics/createJob/{0}?jobName={1}&jobPhase={2}"), id, Uri.EscapeDataString(name ?? string.Empty), jobPhase);

                    int code = 0;
                    string errorResp = string.Empty;

                    // The core URL is attached for every phase except DATA_CREATION. This must
                    // happen before EncodeWrapper so that the URL is part of the posted body.
                    if (jobRequest.jobPhase != AnalyticsJobPhase.DATA_CREATION)
                        jobRequest.solrURL = SEACommonUtils.getSolrCoreURL(ciServer.cIServerURL, CollectionHandler.GetCollectionName(dsInfo));

                    string queryString = utils.EncodeWrapper(jobRequest);

                    serverreply = HttpUtil.Post(servlet_url, queryString, string.Empty, ref errorResp, true);

                    JObject jRespObject = string.IsNullOrWhiteSpace(serverreply) ? null : JObject.Parse(serverreply);

                    // Uses the same failure checks as the other REST calls: a transport error or
                    // empty reply first, then errorCode above 0 or an httpCode other than 200.
                    if (jRespObject == null || !string.IsNullOrWhiteSpace(errorResp))
                    {
                        string err = string.IsNullOrWhiteSpace(errorResp) ? "Response object is null or errorResp exists" : errorResp;

                        error = utils.AddMsgError((int)ErrorCode.MathAnalyticsRestCallFails, err, funcName);
                    }
                    else if ((code = (int)(jRespObject[SEARESTRespConsts.errorCode.ToString()] ?? 0)) > 0
                        || (int)jRespObject[SEARESTRespConsts.httpCode.ToString()] != 200)
                    {
                        code = SeaErrorCodeUtil.GetErrorCode(code, (int)ErrorCode.MathAnalyticsRestCallFails);

                        string err = (string)jRespObject[SEARESTRespConsts.errorMsg.ToString()];
                        if (string.IsNullOrWhiteSpace(err))
                        {
                            err = "failed to fetch Math Analytics Job Info";
                        }

                        error = utils.AddMsgError(code, err, funcName);
                    }
                    else if (SEACommonUtils.IsJTokenNullOrEmpty(jRespObject[SEARESTRespConsts.response.ToString()]))
                    {
                        // should not hit here.
                        LogUtil.getLogger().DebugLvl(funcName, 4, "No data resonse found for the dsid {0} in the mathanalytics", id);
                    }
                    else
                    {
                        // serverreply is reused to hold only the response value, replacing the
                        // full reply text.
                        serverreply = (string)jRespObject[SEARESTRespConsts.response.ToString()];
                        resp.msg = SEACommonUtils.GetUnformattedPrintString(serverreply);
                        LogUtil.getLogger().DebugLvl(funcName, 5, "Response returned [{0}] to uri [{1}]", resp.msg,
                        SEACommonUtils.GetUnformattedPrintString(serverBaseUrl));
                    }
                }
            }
            catch (Exception err)
            {
                error = utils.AddMsgError((int)ErrorCode.GenericHandlerErrorCode, $"Error in job processing.  Error Msg: " + err.Message, funcName);
                LogUtil.getLogger().logException(funcName, err);
            }

            // resp.error is always set. On the empty-response branch it is the Error created at
            // the start, and resp.msg stays unset.
            resp.error = error;

            return resp;
        }

        /// <summary>
        /// Fetches analytics job details for a datasource from the indexing server. The response
        /// must be a JSON array, which is returned as text in resp.msg.
        /// </summary>
        public SEMathAnalyticsResp GetMathAnalyticsJobDetails(int userId, int datasourceId)
        {
            Error error = new Error();
            SEMathAnalyticsResp resp = new SEMathAnalyticsResp();
            String funcName = "DatasourceHandler:GetMathAnalyticsJobDetails";
            String upserveruid = null;

            try
            {
                DatasourceHandler dbh = new DatasourceHandler();
                DataSourceInfo dsInfo = datasourceId <= 0 ? null : dbh.GetDataSourceInfo(userId, datasourceId);
                CIServer ciServer = SEACommonUtils.getSEAServer(dsInfo.cloudID, dsInfo.clientId);

                if (ciServer == null || ciServer.cloudID <= 0)
                {
                    error = utils.AddMsgError((int)ErrorCode.SolrNodeNotAvailable, $"CIServer not found for cloudid " + dsInfo.cloudID, funcName);
                }
                else
                {
                    string serverBaseUrl = SEACommonUtils.getRestBaseURL(ciServer.cIServerURL);

                    // For datasourceId 5 this gives "{restBase}/mathanalytics/getJobDetails/5".
                    string servlet_url = String.Format(String.Format("{0}{1}", serverBaseUrl,
                   "/mathanalytics/getJobDetails/{0}"), datasourceId);

                    string errorResp = string.Empty;
                    string strRespObject = HttpUtil.Get(servlet_url, ref errorResp, true);
                    int code = 0;

                    JObject jRespObject = string.IsNullOrWhiteSpace(strRespObject) ? null : JObject.Parse(strRespObject);

                    if (jRespObject == null || !string.IsNullOrWhiteSpace(errorResp))
                    {
                        string err = string.IsNullOrWhiteSpace(errorResp) ? "Response object is null or errorResp exists" : errorResp;

                        error = utils.AddMsgError((int)ErrorCode.MathAnalyticsRestCallFails, err, funcName);
                    }
                    else if (((code = (int)(jRespObject[SEARESTRespConsts.errorCode.ToString()] ?? 0)) > 0
                        || (int)jRespObject[SEARESTRespConsts.httpCode.ToString()] != 200))
                    {
                        code = SeaErrorCodeUtil.GetErrorCode(code, (int)ErrorCode.MathAnalyticsRestCallFails);

                        string err = (string)jRespObject[SEARESTRespConsts.errorMsg.ToString()];
                        if (string.IsNullOrWhiteSpace(err))
                        {
                            err = "failed to fetch Math Analytics Job Info";
                        }

                        error = utils.AddMsgError(code, err, funcName);
                    }
                    else if (SEACommonUtils.IsJTokenNullOrEmpty(jRespObject[SEARESTRespConsts.response.ToString()]))
                    {
                        // should not hit here.
                        LogUtil.getLogger().DebugLvl(funcName, 4, "No data resonse found for the dsid {0} in the mathanalytics", datasourceId);
                    }
                    else
                    {
                        // The cast to JArray throws if the response is an object or a scalar,
                        // which the catch reports as a generic error. JToken.ToString renders the
                        // array as indented JSON.
                        upserveruid = ((JArray)jRespObject[SEARESTRespConsts.response.ToString()]).ToString();
                        resp.msg = SEACommonUtils.GetUnformattedPrintString(upserveruid);
                        LogUtil.getLogger().DebugLvl(funcName, 5, "Response returned [{0}] to uri [{1}]", SEACommonUtils.GetUnformattedPrintString(resp.msg),
                        SEACommonUtils.GetUnformattedPrintString(serverBaseUrl));
                    }
                }
            }

            catch (Exception err)
            {
                error = utils.AddMsgError((int)ErrorCode.GenericHandlerErrorCode, $"Error in getting job details.  Error Msg: " + err.Message, funcName);
                LogUtil.getLogger().logException(funcName, err);
            }

            resp.error = error;

            return resp;
        }
    }
}
