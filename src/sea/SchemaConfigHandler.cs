/*
 * Fetches, updates and trims search-index schemas for a data source, a search handler or a
 * federated search, and lists the JDBC drivers a search server offers. Each entry point first
 * resolves a DataSourceInfo, then takes one of two routes. Cloud-mode sources
 * (AnalyticsEngineImpl.IsCloudMode on the cloudID) go through CloudSchemaManager, with private
 * converters that map between its SchemaInfo and SchemaRequest types and the CVSchema message
 * types. Other sources are served by REST calls under getRestBaseURL ("/schema/{name}/get",
 * "/update", "/delete/{field}", "/addFieldType"), whose JSON replies are parsed with Newtonsoft.
 * Failures are reported through DM2ContentIndexingMsg.Error built by AddMsgError, and the methods
 * that talk to servers catch exceptions and report them as code 1003.
 */
using System;
using System.Collections.Generic;
using System.Net;
using com.pelvevel.biz.legacy;
using DM2WebLib.DataManagementObjects;
using DM2WebLib.Utils;
using System.Linq;
using com.pelvevel.biz.common;
using com.pelvevel.biz.indexing;
using com.pelvevel.biz.indexing.datacontract;
using com.pelvevel.biz.sea.customobjects;
using Newtonsoft.Json;
using static com.pelvevel.biz.common.utils;
using SeaDsType = DM2ContentIndexingMsg.SEDSType;

namespace com.pelvevel.biz.sea
{
    /// <summary>
    /// Keeps no fields, so nothing carries over between calls. Each method creates the handlers and
    /// managers it needs, reads its inputs and returns a response or Error object.
    /// </summary>
    public class SchemaConfigHandler
    {
        // The schema without the internal copy fields.
        public DM2ContentIndexingMsg.GetCollectionsResp GetSchemaFieldForDataSource(int userId, int dataSourceId, bool retrieveDynamicField) => GetSchemaFieldForDataSource(userId, dataSourceId, retrieveDynamicField, false);

        /// <summary>
        /// Resolves the data source for the user through DatasourceHandler, then hands it to
        /// GetSchemaField. A lookup error with a positive code is returned in a fresh response that
        /// carries only that error and no collections. The shorter overload above calls this one
        /// with retrieveInternalCopyField set to false.
        /// </summary>
        public DM2ContentIndexingMsg.GetCollectionsResp GetSchemaFieldForDataSource(int userId, int dataSourceId, bool retrieveDynamicField, bool retrieveInternalCopyField)
        {
            DM2ContentIndexingMsg.GetCollectionsResp resp = null;
            // Passed by ref so the lookup can replace or fill it. The test below needs both a
            // non-null error and errorCode above zero, so an Error left with code 0 counts as
            // success.
            DM2ContentIndexingMsg.Error error = new DM2ContentIndexingMsg.Error();
            DCubeDataContract.DataSourceInfo datasourceInfo= new DatasourceHandler().GetDataSourceInfo(userId,dataSourceId, ref error);
            if (error != null && error.errorCode > 0 )
            {
                resp = new DM2ContentIndexingMsg.GetCollectionsResp();
                resp.error = error;
                return resp;
            }
            else
            {
                resp = GetSchemaField(userId,datasourceInfo,retrieveDynamicField,retrieveInternalCopyField);
                return resp;
            }

        }
        /// <summary>
        /// Finds the search view behind a handler, fetches the schema of the view's data source,
        /// and then narrows the schema fields to the handler's FL parameter. The caller's
        /// overriddenFLList takes the place of that parameter when one is given. Errors from the
        /// view lookup, or a missing SearchHandlerInfo, are attached to the returned response. Any
        /// error that GetSchemaField itself reports stays in resp.
        /// </summary>
        public DM2ContentIndexingMsg.GetCollectionsResp GetSchemaFieldForHandler(int userId, int handlerId, bool retrieveDynamicField, bool retrieveInternalCopyField, List<string> overriddenFLList=null)
        {
            string tag = "SchemaConfigHandler:GetSchemaFieldForHandler";
            DM2ContentIndexingMsg.GetCollectionsResp resp = new DM2ContentIndexingMsg.GetCollectionsResp();
            DM2ContentIndexingMsg.Error Error = null;
            CustomSearchViewGenericResp searchViewInfo = null;
            CustomSearchViewObj searchView = null;
            // Per-user cache group name passed to CacheImpl.Get. For user 7 it is "UserId7".
            string cacheUserIdKey = String.Format("UserId{0}", userId);

            // The cache key combines the EXECUTE capability, the handler id and the user id, so a
            // view cached for another user or capability is not reused here.
            searchView = DM2WebLib.DM2Cache.CacheImpl.Get(SearchHandler.GetCustomSearchViewKeyForUserAndPermission(DCubeCapability.EXECUTE, handlerId, userId), cacheUserIdKey) as CustomSearchViewObj;

            if (searchView == null)
            {
                // Only reached on a cache miss. On a hit, searchViewInfo stays null, the block
                // below is skipped and the cached view is used directly.
                searchViewInfo = new SearchHandler().GetHandlersWithDataSourceInfo(userId, 0, handlerId, null, 204, false);
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl(tag, 10, "Found data in cache for user # {0} with capability # {1} for search view # {2}", userId, DCubeCapability.EXECUTE, handlerId);
            }
            if (searchViewInfo != null)
            {
                if (searchViewInfo.error == null)
                {
                    // Only the first view in the list is used. An empty list leaves searchView
                    // null, so the method returns the empty response from above with no error.
                    if (searchViewInfo.searchViewList != null && searchViewInfo.searchViewList.Any())
                    {
                        searchView = searchViewInfo.searchViewList[0];
                    }
                }
                else
                {
                    // Kept aside and copied into resp at the end. searchView stays null in this
                    // case, so no schema is fetched.
                    Error = searchViewInfo.error;
                }
            }
            if (searchView!=null) 
            { 
                // The handler info supplies handlerInfo.invariantParams, which is where the FL
                // list is read from.
                DCubeDataContract.SearchHandlerInfo searchHandlerInfo=
                    SearchHandler.getSearchHandlerInfoFromSearchView(searchView.searchview, SeaDsType.INDEXING_V2_DATASOURCE, false);
                if (searchHandlerInfo != null)
                {
                   // Replaces the empty response created at the top. Filtering happens only when
                   // at least one collection came back.
                   resp= GetSchemaField(userId, searchView.datasourceInfo,
                        retrieveDynamicField, retrieveInternalCopyField);
                    if (resp != null && resp.collections != null && resp.collections.Count > 0)
                    {
                        // This is the dictionary object held by searchHandlerInfo.handlerInfo, not
                        // a copy. The assignment in the else branch below therefore writes the
                        // override into that object as well.
                        Dictionary<string, List<string>> invariantParams = searchHandlerInfo.handlerInfo.invariantParams;
                        // FL Param - directly coming from the user
                        if (overriddenFLList != null)
                        {
                            if (invariantParams == null)
                            {
                                // With no invariant parameters at all, a new dictionary is created
                                // that holds only the FL entry.
                                invariantParams = new Dictionary<string, List<string>>();
                                invariantParams.Add(SearchHandler.PredefinedParams.ParamName.FL, overriddenFLList);
                            }
                            else
                            {
                                invariantParams[SearchHandler.PredefinedParams.ParamName.FL] = overriddenFLList;
                            }
                        }
                        // We need to check and remove it from the schema if the fl value returned from SEA contained fields in schema which are not defined 
                        if (invariantParams != null &&
                            invariantParams.Any() &&
                            invariantParams.ContainsKey(SearchHandler.PredefinedParams.ParamName.FL))
                        {
                            // The FL list decides which schema fields survive. For example, FL
                            // ["id","title"] applied to fields id, title and body keeps id and
                            // title. The match uses exact, case-sensitive string equality.
                            List<string> flList = invariantParams[SearchHandler.PredefinedParams.ParamName.FL];
                            // A "*" entry in FL keeps every field. Only
                            // collections[0].schemaFields is filtered; dynSchemaFields and any
                            // later collections are left as returned.
                            if (resp.collections.Any() &&
                                resp.collections[0].schema != null &&
                                resp.collections[0].schema.schemaFields != null &&
                                resp.collections[0].schema.schemaFields.Any() &&
                                !flList.Contains("*"))
                            {
                                List<DM2ContentIndexingMsg.CVSchemaField> schemaItems = resp.collections[0].schema.schemaFields;
                                resp.collections[0].schema.schemaFields =
                                    schemaItems.Where(schema => flList.Contains(schema.fieldName)).ToList();
                            }
                        }
                    }
                    
                }
                else
                {
                    // Reached when no SearchHandlerInfo could be built from the view. resp stays
                    // as returned by nothing so far, that is, the empty response from the top.
                    Error = AddMsgError(10856, String.Format("Unable to retrieve datasourceInfo for userId [{0}] and handlerId [{1}]", userId, handlerId), tag);
                }

                
            }
            // Only overwrites resp.error when this method recorded its own error. Otherwise an
            // error set inside GetSchemaField is kept.
            if (Error!=null)
            {
                resp.error=Error;
            }
                return resp;
           
        }
        /// <summary>
        /// Looks up the federated search definitions for the user, then builds the combined schema
        /// from them through getFederatedSchemaFields.
        /// </summary>
        public DM2ContentIndexingMsg.GetCollectionsResp GetSchemaFieldForFederated(int userId, int federatedId, bool retrieveDynamicField, bool retrieveInternalCopyField)
        {
            String errMsg = String.Empty;
            DCubeDataContract.FederatedSearchInfos info = new SearchHandler().getFederatedSearchInfos(userId, 0, federatedId, ref errMsg, false);
            return getFederatedSchemaFields(userId, retrieveDynamicField, retrieveInternalCopyField, info);
        }
        /// <summary>
        /// Lets a caller that already holds FederatedSearchInfos skip the lookup. The user id and
        /// both retrieval flags are carried on a FederatedSchema instance, which does the actual
        /// merge.
        /// </summary>
        public DM2ContentIndexingMsg.GetCollectionsResp getFederatedSchemaFields(int userId,bool retrieveDynamicField, bool retrieveInternalCopyField, DCubeDataContract.FederatedSearchInfos response)
        {
            FederatedSchema federatedSchema = new FederatedSchema() { userId= userId, retrieveDynamicField= retrieveDynamicField, retrieveInternalCopyField= retrieveInternalCopyField};
            return federatedSchema.getfederatedSchema(response);
        }

        /// <summary>
        /// Produces a response holding one SECollectionInfo with the data source's schema, or an
        /// error. Cloud-mode sources are read through CloudSchemaManager and converted. Other
        /// sources are read with a GET on the core's schema endpoint, and the JSON fields are
        /// mapped one by one. Any exception, including a JSON parse failure, ends in error 1003
        /// with the exception message.
        /// </summary>
        private DM2ContentIndexingMsg.GetCollectionsResp
            GetSchemaField(int userId, DCubeDataContract.DataSourceInfo info, bool retrieveDynamicField, bool retrieveInternalCopyField)
        {
            String tag = "SeaMessageHandler:getSchemaField";

            DM2ContentIndexingMsg.GetCollectionsResp cResp = new DM2ContentIndexingMsg.GetCollectionsResp();
            LogUtil.getLogger().DebugLvl(tag, 2, "Request received for datasource [{0}]", info.dataSourceId);
            
            try
            {
                // On the cloud route, ConvertSchemaInfoToCVSchema splits dynamic fields out
                // regardless of retrieveDynamicField; only retrieveInternalCopyField is passed on.
                if (AnalyticsEngineImpl.IsCloudMode(info.cloudID))
                {
                    CloudSchemaManager schemaManager = new CloudSchemaManager();
                    SchemaResponse schemaInfo = schemaManager.GetSchema(info);
                    // A positive code from the cloud schema manager is copied as-is, with its text
                    // placed in errLogMessage.
                    if (schemaInfo.error != null && schemaInfo.error.errorCode > 0)
                    {
                        cResp.error = new DM2ContentIndexingMsg.Error
                        {
                            errorCode = schemaInfo.error.errorCode,
                            errLogMessage = schemaInfo.error.errorMsg
                        };
                    }
                    else
                    {
                        cResp.collections = new List<DM2ContentIndexingMsg.SECollectionInfo>();
                        DM2ContentIndexingMsg.SECollectionInfo info1 = new DM2ContentIndexingMsg.SECollectionInfo();
                        info1.schema = ConvertSchemaInfoToCVSchema(schemaInfo.schemaInfo, retrieveInternalCopyField);
                        cResp.collections.Add(info1);
                    }
                    LogUtil.getLogger().DebugLvl(tag, 2, "Retrieving datasource [{0}] schema from cloud [{1}]",info.dataSourceId,info.cloudID);
                }
                else
                {

                    // Built from the server base URL plus the core name. For a core named core1
                    // this ends in "/schema/core1/get".
                    string sURL =
                        SEACommonUtils.getRestBaseURL(info.cloudID, info.clientId) +
                        string.Format("/schema/{0}/get",
                        info.actualCoreName);

                    System.Collections.Specialized.NameValueCollection nvc =
                        new System.Collections.Specialized.NameValueCollection();
                    // Each flag is sent only when true, and bool.ToString makes its value "True".
                    // When both flags are false the GET has no query parameters.
                    if (retrieveDynamicField)
                    {
                        nvc.Add("retrieveDynamicField", retrieveDynamicField.ToString());
                    }
                    if (retrieveInternalCopyField)
                    {
                        nvc.Add("retrieveInternalCopyField", retrieveInternalCopyField.ToString());
                    }

                    string errStr = string.Empty;
                    // errStr is filled by ref when the transport reports a failure. resp holds the
                    // body text.
                    string resp = DM2WebLib.HttpUtil.Get(sURL, nvc, ref errStr);
                    // A blank body gives null instead of calling Parse. A body that is not a JSON
                    // object makes Parse throw, which the outer catch turns into 1003.
                    Newtonsoft.Json.Linq.JObject jResp = string.IsNullOrWhiteSpace(resp) ? null : Newtonsoft.Json.Linq.JObject.Parse(resp);
                    int errCode = 0;
                    // Transport errors and empty bodies both become 10616. When errStr is set, the
                    // server's clientName is appended to it to show which server failed.
                    if (jResp == null || !string.IsNullOrWhiteSpace(errStr))
                    {
                        DM2ContentIndexingMsg.CIServer server = SEACommonUtils.getSEAServer(info.cloudID, info.clientId);
                        //if the error is in response - update always
                        string errMsgInResp = string.IsNullOrWhiteSpace(errStr) ? "Response object is null or errorResp exists" : errStr + " - " + server.clientName;
                        cResp.error = AddMsgError(10616, errMsgInResp, tag);
                    }
                    else
                    {

                       
                        // The errorCode is read, and assigned to errCode, only after the error
                        // object is found non-empty, because && stops at the first false test. A
                        // present error object with code 0 still counts as success.
                        if (!SEACommonUtils.IsJTokenNullOrEmpty(jResp[SeaConstants.SchemaConsts.errorObj.ToString()]) &&
                            (errCode = (int)jResp[SeaConstants.SchemaConsts.errorObj.ToString()][SeaConstants.SchemaConsts.errorCode.ToString()]) > 0)
                        {
                            // The server's code is passed to SeaErrorCodeUtil.GetErrorCode with
                            // 10616 as the second argument, and the result is used as the reported
                            // code.
                            errCode = SeaErrorCodeUtil.GetErrorCode(errCode, 10616);

                            string errorMsg =
                                (string)jResp[SeaConstants.SchemaConsts.errorObj.ToString()][SeaConstants.SchemaConsts.errorMessage.ToString()];

                            cResp.error = AddMsgError(errCode, errorMsg, tag);

                            
                        }
                        else
                        {
                            // A successful reply wraps the schema under the response key. jResp is
                            // reassigned to that inner object, and every read below uses it.
                            jResp = (Newtonsoft.Json.Linq.JObject)
                                    jResp[SeaConstants.SEARESTRespConsts.response.ToString()];


                            cResp.collections = new List<DM2ContentIndexingMsg.SECollectionInfo>();
                            DM2ContentIndexingMsg.SECollectionInfo info1 = new DM2ContentIndexingMsg.SECollectionInfo();

                            DM2ContentIndexingMsg.CVSchema schema1 = info1.schema = new DM2ContentIndexingMsg.CVSchema();
                            // Dynamic fields are parsed only on request. Without the flag,
                            // dynSchemaFields keeps whatever a new CVSchema starts with.
                            if (retrieveDynamicField)
                            {

                                schema1.dynSchemaFields = GetSchemaFields(jResp, SeaConstants.SchemaConsts.dynSchemaFields.ToString());
                            }

                            schema1.schemaFields = GetSchemaFields(jResp, SeaConstants.SchemaConsts.schemaFields.ToString());
                            schema1.fieldTypes = GetFieldTypes(jResp);
                            schema1.uniqueKey = (string)jResp[SeaConstants.SchemaConsts.uniqueKey.ToString()];
                            schema1.defaultSearchField = (string)jResp[SeaConstants.SchemaConsts.defaultSearchField.ToString()];
                            cResp.collections.Add(info1);
                        }

                    }
                    // Logs the raw response body at debug level 5, whatever the outcome.
                    LogUtil.getLogger().DebugLvl(tag, 5, resp);
                }

            }
            catch (Exception ex)
            {
                cResp.error = AddMsgError(1003, ex.Message, tag);
                LogUtil.getLogger().logException(tag, ex);
            }

            return cResp;
        }
        /// <summary>
        /// Returns the JDBC driver names a search server reports for a cloud id. It checks in
        /// order: the id is positive (10554), a server record exists with a nonzero cloudID
        /// (10553), and the server answers a ping (10571). Only then does it send a GET to the
        /// server's servlet URL.
        /// </summary>
        public DM2ContentIndexingMsg.GetJDBCDriversResp GetJDBCDrivers(int cloudId)
        {
            DM2ContentIndexingMsg.GetJDBCDriversResp resp = new DM2ContentIndexingMsg.GetJDBCDriversResp();

            string tag = "CollectionHandler:GetJDBCDrivers";
            try
            {
                DM2ContentIndexingMsg.CIServer cserver = null;
                if (cloudId <= 0)
                {
                    resp.error = AddMsgError(10554, String.Format("Processing required valid cloudId"), tag);
                    return resp;
                }
                cserver = cserver = SEACommonUtils.getSEAServer(cloudId);
                if (cserver == null || cserver.cloudID == 0)
                {
                    resp.error = AddMsgError(10553,
                        String.Format("Not able to fetch server for cloudID [{0}] ", cloudId), tag);
                    return resp;
                }

                if (!SEACommonUtils.SeaPingCheck(cserver))
                {
                    resp.error = AddMsgError(10571,
                        String.Format("Not able to reach server [{0}] ", cserver.cIServerURL), tag);
                    return resp;
                }


                string sURL = SEACommonUtils.getServletURL(cserver.cIServerURL);

                System.Collections.Specialized.NameValueCollection nvc =
                    new System.Collections.Specialized.NameValueCollection();

                // The request is identified by the type parameter. The object parameter carries
                // the JSON text {"newcore": "True"}, where the value is the string produced by
                // true.ToString().
                nvc.Add("type", SeaConstants.RequestType.GETJDBCDRIVERS.ToString());
                Newtonsoft.Json.Linq.JObject jsonObj = new Newtonsoft.Json.Linq.JObject();
                jsonObj.Add("newcore", true.ToString());
                nvc.Add("object", jsonObj.ToString());


                string errStr = string.Empty;

                string resp1 = DM2WebLib.HttpUtil.Get(sURL, nvc, ref errStr);
                LogUtil.getLogger().DebugLvl(tag, 2, "Response : {0}", resp1);

                // An empty body or any transport error text gives 10578, using errStr as the
                // message when present.
                if (string.IsNullOrWhiteSpace(resp1) || !string.IsNullOrWhiteSpace(errStr))
                {
                    //if the error is in response - update always
                    string errMsgInResp = string.IsNullOrWhiteSpace(errStr) ? "Response object is null or errorResp exists" : errStr;

                    resp.error = AddMsgError(10578, errMsgInResp, tag);
                }
                else
                {
                    // The body is expected to be a JSON array of strings. If deserialization
                    // yields null, drivers stays null and the log line reports 0.
                    resp.drivers = SEACommonUtils.DeserializeJson<List<string>>(resp1);
                    LogUtil.getLogger().DebugLvl(tag, 2, "Total number of drivers [{0}] returned for cloudId [{1}]", resp.drivers != null? resp.drivers.Count : 0 , cloudId);
                }

            }
            catch (Exception ex)
            {
                resp.error = AddMsgError(1003, ex.Message, tag);
                LogUtil.getLogger().logException(tag, ex);
            }

            return resp;
        }

        /// <summary>
        /// Adds or edits schema fields for a data source. Validation runs in a fixed order: request
        /// present (1001), at least one schema field (10617), positive user id (1006), then a data
        /// source lookup that requires EDIT capability. Cloud-mode sources go through
        /// CloudSchemaManager. Others are posted as JSON to the collection's update endpoint, and
        /// the reply is checked for errorCode and httpCode.
        /// </summary>
        public DM2ContentIndexingMsg.Error UpdateSchema(int userId, DM2ContentIndexingMsg.ManageSchemaReq schReq, bool isEdit=false)
        {
            string tag = "DatasourceHandler:UpdateSchema";
            // Starts as a new Error and is returned unchanged when the cloud update reports no
            // positive error code.
            DM2ContentIndexingMsg.Error Error = new DM2ContentIndexingMsg.Error();

            try
            {
                DM2ContentIndexingMsg.Error error = null;
                DCubeDataContract.DataSourceInfo info = null;

                if (schReq == null)
                {
                    Error = AddMsgError(1001,
                        String.Format("Input request is empty"), tag);
                    return Error;
                }

                // Checked before the user id, so a request with no fields and an invalid user gets
                // 10617, not 1006.
                if (schReq.schema == null || schReq.schema.schemaFields == null || !schReq.schema.schemaFields.Any())
                {
                    Error = AddMsgError(10617,
                        "No valid schema fields entries to update", tag);
                    return Error;
                }

                if (userId <= 0)
                {
                    Error = AddMsgError(1006,
                        string.Format("Invalid userinformation., Value [{0}]", userId), tag);
                    return Error;
                }

                // Requires EDIT capability on the data source, scoped by the request's coreId.
                info = new DatasourceHandler().GetDataSourceInfo(userId, schReq.datasourceId, DCubeCapability.EDIT, schReq.coreId, ref error);
                if (error != null && error.errorCode > 0)
                {
                    Error = error;
                    return Error;
                }
                bool isCloudMode = AnalyticsEngineImpl.IsCloudMode(info.cloudID);

                if (isCloudMode)
                {
                    // isEdit chooses EDIT or ADD for every field in the request at once. The
                    // datasourceId copied from the request is then replaced with the id of the
                    // resolved data source.
                    var schemaRequest = ConvertToSchemaRequest(schReq, isEdit);
                    schemaRequest.datasourceId = info.dataSourceId;
                    CloudSchemaManager schemaManager = new CloudSchemaManager();
                    var schemaError = schemaManager.UpdateSchema(userId, schemaRequest, true);
                    // Only a positive code from the cloud manager counts as failure. Its message
                    // is carried into the returned Error.
                    if (schemaError != null && schemaError.error != null && schemaError.error.errorCode > 0)
                    {
                        Error = AddMsgError(schemaError.error.errorCode, schemaError.error.errorMsg, tag);
                    }
                    return Error;
                }

                // The REST route picks the server by both cloudID and clientId.
                DM2ContentIndexingMsg.CIServer cserver = SEACommonUtils.getSEAServer(info.cloudID, info.clientId);

                // A blank collection name stops the update with 10572 before any network call is
                // made.
                string collectionName = CollectionHandler.GetCollectionName(info);
                if (string.IsNullOrWhiteSpace(collectionName))
                {
                    Error = AddMsgError(10572,
                        String.Format("Input collectionName is emtpy"), tag);
                    return Error;
                }
                if (SEACommonUtils.SeaPingCheck(cserver))
                {

                    // The request schema is copied into CVSchemaLocal, and that object is
                    // serialized as the POST body.
                    CVSchemaLocal schema = ConvertSchema(schReq.schema);

                    string errStr = string.Empty;
                    string url = SEACommonUtils.getRestBaseURL(cserver.cIServerURL) +
                        String.Format("/schema/{0}/update", collectionName);

                    string body = Newtonsoft.Json.JsonConvert.SerializeObject(schema);
                   
                    string resp = DM2WebLib.HttpUtil.Post(url, body, "application/json", ref errStr, true, false);

                    // Sources of type CLOUD get no audit entry. For all others the audit is
                    // written right after the POST, before its reply is checked, so it records
                    // failed attempts too.
                    if (info.dataSourceType != SeaDsType.CLOUD)
                    {
                        new DCubeAudit().UpdateSchema(userId, info, body);
                    }

                    LogUtil.getLogger().DebugLvl(tag, 2,
                        "Schema update with request [{0}] and Response [{1}] ", body,
                        resp);

                    {
                        // A separate try block, so a failure while reading the reply is reported
                        // as "Error while parsing response" rather than with the bare exception
                        // text.
                        try
                        {

                            Newtonsoft.Json.Linq.JObject jResp = string.IsNullOrWhiteSpace(resp) ? null : Newtonsoft.Json.Linq.JObject.Parse(resp);


                            int errCode = 0;
                            // Transport error or empty body gives 10619, using errStr as the
                            // message when present.
                            if (jResp == null || !string.IsNullOrWhiteSpace(errStr))
                            {
                                //if the error is in response - update always
                                string errMsgInResp = string.IsNullOrWhiteSpace(errStr) ? "Response object is null or errorResp exists" : errStr;

                                Error = AddMsgError(10619, errMsgInResp, tag);

                            }
                            else if ((errCode = (int)(jResp[SeaConstants.SEARESTRespConsts.errorCode.ToString()] ??
                                                      (Newtonsoft.Json.Linq.JToken)0)) > 0 ||
                                     (SEACommonUtils.IsJTokenNullOrEmpty(jResp[SeaConstants.SEARESTRespConsts.httpCode.ToString()]) ||
                                      (int)jResp[SeaConstants.SEARESTRespConsts.httpCode.ToString()] != (int)HttpStatusCode.OK))
                            {

                                // Reached when errorCode is positive, when httpCode is missing or
                                // empty, or when httpCode is not 200. A missing errorCode reads as
                                // 0 through the ?? fallback. For example,
                                // {"errorCode":0,"httpCode":500} lands here with errCode 0, which
                                // is passed to GetErrorCode along with 10619.
                                errCode = SeaErrorCodeUtil.GetErrorCode(errCode, 10619);
                                var errorMsg = (string)jResp[SeaConstants.SEARESTRespConsts.errorMsg.ToString()];
                                // The server may omit errorMsg, so a fixed message is used in that
                                // case.
                                if (string.IsNullOrWhiteSpace(errorMsg))
                                { 
                                    errorMsg = "Failed to update schema";
                                }

                                Error = AddMsgError(errCode, errorMsg, tag);
                            }
                            else
                            {
                                // Success also returns an Error object, built with code 0 and a
                                // message.
                                Error = AddMsgError(0, "Updated schema successfully", tag);
                            }

                        }
                        catch (Exception e)
                        {
                            Error = AddMsgError(1003,
                                "Error while parsing response. Error Msg: " + e.Message, tag);
                            LogUtil.getLogger().logException(tag, e);
                        }


                    }

                }
                else
                {
                    Error = AddMsgError(10571,
                        String.Format("Server not reachable {0}", cserver.cIServerURL), tag);
                    return Error;
                }

            }
            catch (Exception e)
            {
                Error = AddMsgError(1003,
                    e.Message, tag);
                LogUtil.getLogger().logException(tag, e);
            }

            return Error;
        }

        /// <summary>
        /// Removes one field from a data source's schema. It uses the same checks and the same
        /// cloud-or-REST split as UpdateSchema, with an HTTP DELETE on the REST route.
        /// </summary>
        public DM2ContentIndexingMsg.Error DeleteField(int userId, int datasourceId, string fieldName)
        {
            string tag = "DatasourceHandler:DeleteField";
            DM2ContentIndexingMsg.Error Error = new DM2ContentIndexingMsg.Error();

            try
            {
                DM2ContentIndexingMsg.Error error = null;
                DCubeDataContract.DataSourceInfo info = null;

                // A blank field name is rejected with the same code, 10617, that UpdateSchema uses
                // for an empty field list.
                if (string.IsNullOrWhiteSpace(fieldName))
                {
                    Error = AddMsgError(10617,
                        "No valid schema fields entries to update", tag);
                    return Error;
                }

                if (userId <= 0)
                {
                    Error = AddMsgError(1006,
                        string.Format("Invalid userinformation., Value [{0}]", userId), tag);
                    return Error;
                }

                // Requires EDIT capability. Passing 0 as the core id means no core is specified,
                // unlike UpdateSchema, which passes the request's coreId.
                info = new DatasourceHandler().GetDataSourceInfo(userId, datasourceId, DCubeCapability.EDIT,0, ref error);
                if (error != null && error.errorCode > 0)
                {
                    Error = error;
                    return Error;
                }
                bool isCloudMode = AnalyticsEngineImpl.IsCloudMode(info.cloudID);

                if (isCloudMode)
                {
                    // On the cloud route the delete is sent as a schema update holding a single
                    // FieldObject with the DELETE operation.
                    var schemaRequest = new SchemaRequest() { datasourceId = info.dataSourceId };
                    schemaRequest.fieldObjects = new List<FieldObject> { new FieldObject() { fieldName = fieldName, operation = FieldOperationType.DELETE } };
                    CloudSchemaManager schemaManager = new CloudSchemaManager();
                    var schemaError = schemaManager.UpdateSchema(userId, schemaRequest, true);
                    if (schemaError != null && schemaError.error != null && schemaError.error.errorCode > 0)
                    {
                        Error = AddMsgError(schemaError.error.errorCode, schemaError.error.errorMsg, tag);
                    }
                    return Error;
                }

                // The server is chosen by cloudID alone.
                DM2ContentIndexingMsg.CIServer cserver = SEACommonUtils.getSEAServer(info.cloudID);

                string collectionName = CollectionHandler.GetCollectionName(info);
                if (string.IsNullOrWhiteSpace(collectionName))
                {
                    Error = AddMsgError(10572,
                        String.Format("Input collectionName is emtpy"), tag);
                    return Error;
                }
                if (SEACommonUtils.SeaPingCheck(cserver))
                {
                    // The audit entry is written before the DELETE request is sent, so it exists
                    // even when the delete later fails.
                    new DCubeAudit().DeleteField(userId, info.dataSourceName, fieldName);

                    string errStr = string.Empty;
                    // The field name is placed directly into the path. For collection c1 and field
                    // title the URL ends in "/schema/c1/delete/title".
                    string url = SEACommonUtils.getRestBaseURL(cserver.cIServerURL) +
                        String.Format("/schema/{0}/delete/{1}", collectionName, fieldName);
                    string resp = DM2WebLib.HttpUtil.Delete(url, ref errStr);

                    LogUtil.getLogger().DebugLvl(tag, 2,
                        "Schema delete with request [{0}] and Response [{1}] ", url,
                        resp);

                    {
                        try
                        {
                            Newtonsoft.Json.Linq.JObject jResp = string.IsNullOrWhiteSpace(resp) ? null : Newtonsoft.Json.Linq.JObject.Parse(resp);


                            int errCode = 0;
                            // Same checks as the update reply, with 10619 as the code for
                            // transport errors and as the fallback passed to GetErrorCode.
                            if (jResp == null || !string.IsNullOrWhiteSpace(errStr))
                            {
                                //if the error is in response - update always
                                string errMsgInResp = string.IsNullOrWhiteSpace(errStr) ? "Response object is null or errorResp exists" : errStr;

                                Error = AddMsgError(10619, errMsgInResp, tag);

                            }
                            else if ((errCode = (int)(jResp[SeaConstants.SEARESTRespConsts.errorCode.ToString()] ??
                                                      (Newtonsoft.Json.Linq.JToken)0)) > 0 ||
                                     (SEACommonUtils.IsJTokenNullOrEmpty(jResp[SeaConstants.SEARESTRespConsts.httpCode.ToString()]) ||
                                      (int)jResp[SeaConstants.SEARESTRespConsts.httpCode.ToString()] != (int)HttpStatusCode.OK))
                            {

                                errCode = SeaErrorCodeUtil.GetErrorCode(errCode, 10619);
                                var errorMsg = (string)jResp[SeaConstants.SEARESTRespConsts.errorMsg.ToString()];
                                if (string.IsNullOrWhiteSpace(errorMsg))
                                {
                                    errorMsg = "Failed to delete schema field";
                                }

                                Error = AddMsgError(errCode, errorMsg, tag);
                            }
                            else
                            {
                                // Success is reported as an Error object with code 0.
                                Error = AddMsgError(0, "Deleted schema field", tag);
                            }

                        }
                        catch (Exception e)
                        {
                            Error = AddMsgError(1003,
                                "Error while parsing response. Error Msg: " + e.Message, tag);
                            LogUtil.getLogger().logException(tag, e);
                        }


                    }

                }
                else
                {
                    Error = AddMsgError(10571,
                        String.Format("Server not reachable {0}", cserver.cIServerURL), tag);
                    return Error;
                }


            }
            catch (Exception e)
            {
                Error = AddMsgError(1003,
                    e.Message, tag);
                LogUtil.getLogger().logException(tag, e);
            }
            return Error;
        }

        /// <summary>
        /// Registers field types for a data source's collection. Each inner list of name-value
        /// pairs becomes one entry mapping its "format" value to {"type": value}. The resulting
        /// object is posted to the addFieldType endpoint. A null nameValues or a null list inside
        /// it gives 10551.
        /// </summary>
        public DM2ContentIndexingMsg.Error UpdateSchemaAddFieldType(int userId, int datasourceId, DCubeDataContract.NameValuePairsLst nameValues)
        {

            DM2ContentIndexingMsg.Error Error = new DM2ContentIndexingMsg.Error();
            string tag = "SchemaConfigHandler:UpdateSchemaAddFieldType";
            String type, format;
            Dictionary<string, Dictionary<string, string>> convertedValues = new Dictionary<string, Dictionary<string, string>>();
            try
            {
                if (nameValues != null && nameValues.nameValuePairsLst != null)
                {
                    foreach (List<DCubeDataContract.NameValuePair> nvpLst in nameValues.nameValuePairsLst)
                    {
                        // Reset for every inner list, so values never carry over from one list to
                        // the next. Within a list, the last "format" or "type" pair wins.
                        type = format = String.Empty;
                        if (nvpLst != null)
                        {
                            foreach (DCubeDataContract.NameValuePair nvp in nvpLst)
                            {
                                if (nvp != null)
                                {
                                    if (string.Equals(nvp.key, "format"))
                                    {
                                        format = nvp.value;
                                    }
                                    if (string.Equals(nvp.key, "type"))
                                    {
                                        type = nvp.value;
                                    }
                                }
                            }
                        }
                        // Lists missing either value are skipped. For example, format=F1 and
                        // type=T1 add "F1": {"type": "T1"}. If two lists share a format,
                        // Dictionary.Add throws, and the outer catch returns 1003.
                        if (!string.IsNullOrEmpty(format) && !string.IsNullOrEmpty(type))
                        {
                            Dictionary<string, string> tempDic = new Dictionary<string, string>();
                            tempDic.Add("type", type);
                            convertedValues.Add(format, tempDic);
                        }
                    }

                    // Serialized even when no list qualified, in which case the body is "{}".
                    String jsonstring = Newtonsoft.Json.JsonConvert.SerializeObject(convertedValues);
                    LogUtil.getLogger().DebugLvl(tag, 5, "ConvertedJson - [{0}] "
                                          , jsonstring);


                    DM2ContentIndexingMsg.Error error = null;
                    // The data source lookup requires EDIT capability and no core id. A positive
                    // lookup error is returned as-is.
                    DCubeDataContract.DataSourceInfo info = new DatasourceHandler().GetDataSourceInfo(userId, datasourceId, DCubeCapability.EDIT, 0, ref error);
                    if (error != null && error.errorCode > 0)
                    {
                        Error = error;
                        return Error;
                    }

                    string collectionName = CollectionHandler.GetCollectionName(info);

                    DM2ContentIndexingMsg.CIServer cserver = SEACommonUtils.getSEAServer(info.cloudID);
                    if (SEACommonUtils.SeaPingCheck(cserver))
                    {

                        String errStr = string.Empty;
                        string url = SEACommonUtils.getRestBaseURL(cserver.cIServerURL) +
                        String.Format("/schema/{0}/addFieldType", collectionName);
                        String resp = DM2WebLib.HttpUtil.Post(url, jsonstring, "application/json", ref errStr, true, false);

                        Newtonsoft.Json.Linq.JObject jResp = string.IsNullOrWhiteSpace(resp) ? null : Newtonsoft.Json.Linq.JObject.Parse(resp);



                        int errCode = 0;
                        // Transport error or empty body gives 10620.
                        if (jResp == null || !string.IsNullOrWhiteSpace(errStr))
                        {
                            //if the error is in response - update always
                            string errMsgInResp = string.IsNullOrWhiteSpace(errStr) ? "Response object is null or errorResp exists" : errStr;

                            Error = AddMsgError(10620, errMsgInResp, tag);

                        }
                        else if (!SEACommonUtils.IsJTokenNullOrEmpty(jResp[SeaConstants.SEARESTRespConsts.errorCode.ToString()]))
                        {
                            // The code read from the reply is passed through GetErrorCode, with
                            // 10620 as the second argument, only when it is nonzero. A zero code
                            // still produces an Error carrying the reply's errorMsg. A reply with
                            // no errorCode field leaves Error as it was created at the start.
                            errCode = (int)jResp[SeaConstants.SchemaConsts.errorCode.ToString()];
                            if(errCode != 0 )
                            {
                                errCode = SeaErrorCodeUtil.GetErrorCode(errCode, 10620);
                            }

                            string errorMsg = (string)jResp[SeaConstants.SEARESTRespConsts.errorMsg.ToString()];

                            Error = AddMsgError(errCode, errorMsg, tag);
                        }

                    }

                }
                else
                {
                    Error = AddMsgError(10551,
                        String.Format("Input userinformation is emtpy"), tag);
                }


            }
            catch (Exception e)
            {
                Error = AddMsgError(1003,
                    e.Message, tag);
                LogUtil.getLogger().logException(tag, e);
            }
            return Error;
        }

        /// <summary>
        /// Copies a message schema into the local type that UpdateSchema serializes. A null schema
        /// yields an empty CVSchemaLocal. fieldTypes is assigned by reference, so both objects
        /// share one list. The field lists are converted by convertFields and may come back null.
        /// </summary>
        public CVSchemaLocal ConvertSchema(DM2ContentIndexingMsg.CVSchema schema)
        {
            CVSchemaLocal sch = new CVSchemaLocal();
            if (schema != null)
            {
                sch.fieldTypes = schema.fieldTypes;
                sch.uniqueKey = schema.uniqueKey;
                sch.defaultSearchField = schema.defaultSearchField;
                sch.schemaFields = convertFields(schema.schemaFields);
                sch.dynSchemaFields = convertFields(schema.dynSchemaFields);
            }
            return sch;
        }
        /// <summary>
        /// Maps a cloud SchemaInfo to a CVSchema. Both field lists are always created, even if
        /// empty. Each schema field is placed in dynSchemaFields or schemaFields according to
        /// IsDynamicField. Copy-field destinations are attached per source field, with the default
        /// search field pulled out into the searchDefault flag.
        /// </summary>
        private DM2ContentIndexingMsg.CVSchema ConvertSchemaInfoToCVSchema(CVInfoRetrievalService.DataContract.SchemaInfo inpSchInfo, bool retrieveInternalCopyField)
        {
            var cvSchema = new DM2ContentIndexingMsg.CVSchema();
            cvSchema.schemaFields = new List<DM2ContentIndexingMsg.CVSchemaField>();
            cvSchema.dynSchemaFields = new List<DM2ContentIndexingMsg.CVSchemaField>();

            // Groups copy rules by source field, giving a map from each source to its
            // destinations. For example, title→text and title→title_s give title → [text,
            // title_s]. When solrCopyfield is null the map is null and no field gets copyFields.
            var copyFieldDictionary =  inpSchInfo.solrCopyfield?.GroupBy((item) => item.SourceField, (item) => item.DestField).ToDictionary((i) => i.Key, (i) => i);
            if(inpSchInfo.SchemaField?.Values != null)
            {
                foreach(var schemaField in inpSchInfo.SchemaField.Values)
                {
                    // Internal copy targets are recognised by a "_idx" or "_sort" suffix and
                    // skipped unless requested. For example, title_idx and date_sort are dropped
                    // while title is kept.
                    if (!retrieveInternalCopyField && (schemaField.Name.EndsWith("_idx") || schemaField.Name.EndsWith("_sort")))
                    {
                        continue;
                    }

                    var outSchemaField = new DM2ContentIndexingMsg.CVSchemaField();
                    bool isSearchByDefault = false;
                    outSchemaField.fieldName = schemaField.Name;
                    // A field with doc values is reported as both indexed and stored, even when
                    // its own IsIndexed or IsStored flag is false.
                    outSchemaField.indexed = schemaField.IsDocValueEnabled ||  schemaField.IsIndexed;
                    outSchemaField.multiValued = schemaField.IsMultiValued;
                    outSchemaField.stored = schemaField.IsDocValueEnabled ||  schemaField.IsStored;
                    outSchemaField.docValues = schemaField.IsDocValueEnabled;
                    // dynamicField comes from IsDynamicBase, while the choice of list below uses
                    // IsDynamicField. These are two separate properties.
                    outSchemaField.dynamicField = schemaField.IsDynamicBase;
                    outSchemaField.type = schemaField.Type;
                    outSchemaField.autocomplete = false;

                    if( copyFieldDictionary != null && copyFieldDictionary.ContainsKey(schemaField.Name) )
                    {
                        // we'll set the isSearchByDefault true if the copyField dest and default search field are same
                        var copyFields = copyFieldDictionary[schemaField.Name].ToList();
                        // With default search field text and destinations [text, title_s],
                        // searchDefault becomes true and copyFields keeps only [title_s].
                        if (copyFields.Contains(inpSchInfo.DefaultSearchFieldName))
                        {
                            isSearchByDefault = true;
                            copyFields.Remove(inpSchInfo.DefaultSearchFieldName);
                        }

                        outSchemaField.copyFields = copyFields;
                    }
                    outSchemaField.searchDefault = isSearchByDefault;

                    if (schemaField.IsDynamicField)
                    {
                        cvSchema.dynSchemaFields.Add(outSchemaField);
                    }
                    else
                    {
                        cvSchema.schemaFields.Add(outSchemaField);
                    }

                }
            }
            // fieldTypes stays unset when the source has no data types.
            if(inpSchInfo.SolrFieldDataType != null)
            {
                cvSchema.fieldTypes = inpSchInfo.SolrFieldDataType.ToList();
            }
            
            return cvSchema;
        }

        #region private methods
        /// <summary>
        /// Builds schema fields from the children of jObject[parentName]. It returns an empty list
        /// when the object, the name or that key is missing. Each boolean property missing from the
        /// JSON reads as false through the ?? false fallback, and a missing fieldName or type
        /// becomes null. copyFields becomes an empty list unless the JSON value is an array, whose
        /// items are read as strings.
        /// </summary>
        private List<DM2ContentIndexingMsg.CVSchemaField> GetSchemaFields(Newtonsoft.Json.Linq.JObject jObject, string parentName)
        {
            if (jObject == null || string.IsNullOrWhiteSpace(parentName) || jObject[parentName] == null)
            {
                return new List<DM2ContentIndexingMsg.CVSchemaField>();
            }
            return jObject[parentName].Children().Select(field => new
            {
                field = field,
                l_copyField = field[SeaConstants.SchemaConsts.copyFields.ToString()]
            }).Select(a => new DM2ContentIndexingMsg.CVSchemaField
            {

                autocomplete = (bool)(a.field[SeaConstants.SchemaConsts.autocomplete.ToString()] ?? false),
                fieldName = (string)a.field[SeaConstants.SchemaConsts.fieldName.ToString()],
                indexed = (bool)(a.field[SeaConstants.SchemaConsts.indexed.ToString()] ?? false),
                dynamicField = (bool)(a.field[SeaConstants.SchemaConsts.dynamicField.ToString()] ?? false),
                multiValued = (bool)(a.field[SeaConstants.SchemaConsts.multiValued.ToString()] ?? false),
                omitNorms = (bool)(a.field[SeaConstants.SchemaConsts.omitNorms.ToString()] ?? false),
                omitPositions = (bool)(a.field[SeaConstants.SchemaConsts.omitPositions.ToString()] ?? false),
                omitTermFreqAndPositions = (bool)(a.field[SeaConstants.SchemaConsts.omitTermFreqAndPositions.ToString()] ?? false),
                required = (bool)(a.field[SeaConstants.SchemaConsts.required.ToString()] ?? false),
                searchDefault = (bool)(a.field[SeaConstants.SchemaConsts.searchDefault.ToString()] ?? false),
                skipdelete = (bool)(a.field[SeaConstants.SchemaConsts.skipdelete.ToString()] ?? false),
                spellcheck = (bool)(a.field[SeaConstants.SchemaConsts.spellcheck.ToString()] ?? false),
                stored = (bool)(a.field[SeaConstants.SchemaConsts.stored.ToString()] ?? false),
                termVectors = (bool)(a.field[SeaConstants.SchemaConsts.termVectors.ToString()] ?? false),
                type = (string)a.field[SeaConstants.SchemaConsts.type.ToString()],
                copyFields = (a.l_copyField != null && a.l_copyField is Newtonsoft.Json.Linq.JArray) ? ((Newtonsoft.Json.Linq.JArray)a.l_copyField).Select(c => (string)c).ToList() : new List<string>(),
                docValues = (bool)(a.field[SeaConstants.SchemaConsts.docValues.ToString()] ?? false)

            }).ToList();
        }
        /// <summary>
        /// Reads the "fieldTypes" key by its literal name. Only a JSON array yields names; a
        /// missing key or any other token kind gives an empty list.
        /// </summary>
        private List<string> GetFieldTypes(Newtonsoft.Json.Linq.JObject jObject)
        {
            string parentName = "fieldTypes";

            if (jObject == null || string.IsNullOrWhiteSpace(parentName) || jObject[parentName] == null)
            {
                return new List<string>();
            }
            if (jObject[parentName] is Newtonsoft.Json.Linq.JArray)
            {
                return ((Newtonsoft.Json.Linq.JArray)jObject[parentName]).Select(c => (string)c).ToList();

            }

            return new List<string>();

        }
        /// <summary>
        /// Maps a ManageSchemaReq to the cloud SchemaRequest, one FieldObject per schema field.
        /// Callers must pass a request with a non-null schema, because schema.schemaFields is read
        /// without a check. With no fields, fieldObjects is never assigned.
        /// </summary>
        private SchemaRequest ConvertToSchemaRequest(DM2ContentIndexingMsg.ManageSchemaReq manageSchReq, bool isEdit)
        {
            var schemaReq = new SchemaRequest();
            schemaReq.datasourceId = manageSchReq.datasourceId;
            List<FieldObject> fields = null;
            if (manageSchReq.schema.schemaFields != null && manageSchReq.schema.schemaFields.Any())
            {
                fields = new List<FieldObject>();
                foreach(var inpSchemaField in manageSchReq.schema.schemaFields)
                {
                    var outSchemaField = new FieldObject();
                    outSchemaField.fieldName = inpSchemaField.fieldName;
                    outSchemaField.operation = isEdit ? FieldOperationType.EDIT: FieldOperationType.ADD;
                    // Type names are translated by MapDataType, so for example "pint" is sent as
                    // "Int".
                    outSchemaField.datatype = MapDataType(inpSchemaField.type);
                    // Starts from None, and each true flag below ORs in one feature. For example,
                    // indexed plus stored gives Searchable | ShowInResults, and adding docValues
                    // also sets FacetOrExport.
                    outSchemaField.features = FeatureList.None;
                    if(inpSchemaField.indexed)
                    {
                        outSchemaField.features |= FeatureList.Searchable;
                    }
                    if(inpSchemaField.stored)
                    {
                        outSchemaField.features |= FeatureList.ShowInResults;
                    }
                    if(inpSchemaField.multiValued)
                    {
                        outSchemaField.features |= FeatureList.MultiValued;
                    }
                    if(inpSchemaField.searchDefault)
                    {
                        outSchemaField.features |= FeatureList.SearchByDefault;
                    }
                    if(inpSchemaField.docValues)
                    {
                        outSchemaField.features |= FeatureList.FacetOrExport;
                    }
                    fields.Add(outSchemaField);
                }
                schemaReq.fieldObjects = fields;
            }

            return schemaReq;
        }
        /// <summary>
        /// Translates a fixed set of type names to cloud data type names, with a case-sensitive
        /// match. Any other value, including null, is returned unchanged. For example, "plong"
        /// becomes "Long" while "string" stays "string".
        /// </summary>
        private string MapDataType(string datatype)
        {
            var mappedType = datatype;

            switch (datatype)
            {
                case "utcdatetime": mappedType = "UtcDate";
                    break;
                case "plong":
                    mappedType = "Long";
                    break;
                case "pint":
                    mappedType = "Int";
                    break;
                case "pdouble":
                    mappedType = "Double";
                    break;
                case "pfloat":
                    mappedType = "Float";
                    break;
                case "lowercase":
                    mappedType = "LowerCaseString";
                    break;
                case "text_general_rev":
                    mappedType = "LongString";
                    break;

            }

            return mappedType;
        }
        /// <summary>
        /// Copies each message field into a CVSchemaFieldLocal property by property. A null or
        /// empty input returns null, not an empty list. copyFields lists are shared by reference,
        /// not copied.
        /// </summary>
        private List<CVSchemaFieldLocal> convertFields(List<DM2ContentIndexingMsg.CVSchemaField> fields)
        {
            List<CVSchemaFieldLocal> cvFields = null;
            if (fields != null && fields.Any())
            {
                cvFields = fields.Select(field => new CVSchemaFieldLocal
                {
                    fieldName = field.fieldName,
                    type = field.type,
                    indexed = field.indexed,
                    stored = field.stored,
                    multiValued = field.multiValued,
                    required = field.required,
                    termVectors = field.termVectors,
                    omitNorms = field.omitNorms,
                    omitPositions = field.omitPositions,
                    omitTermFreqAndPositions = field.omitTermFreqAndPositions,
                    skipdelete = field.skipdelete,
                    dynamicField = field.dynamicField,
                    searchDefault = field.searchDefault,
                    autocomplete = field.autocomplete,
                    spellcheck = field.spellcheck,
                    copyFields = field.copyFields,
                    docValues = field.docValues
                    
                }).ToList();
            }


            return cvFields;
        }
        #endregion
    }


   

}
