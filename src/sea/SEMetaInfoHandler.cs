/*
 * Fetches meta information for a source described by an SEGenericMetaInfo and returns it in the
 * same type. When an access node client id is set, the request goes to that client as a remote
 * message with an XML reply. Otherwise it is posted as JSON to the /metainfo REST endpoint of the
 * server found for the cloud id. getInfo validates input, picks the route and maps failures to
 * error codes. The get* helpers convert the request into SEDataContract types, and the getSE*
 * helpers convert the REST response back. Password and token values are re-encoded through dmConf
 * helpers in both directions.
 */
using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2WebLib.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using com.pelvevel.biz.common;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.sea
{
    public class SEMetaInfoHandler
    {
        /// <summary>
        /// Names of properties inside an "authInputs" value that are passed to cvEncryptAuthConfig;
        /// the set is static and shared by every instance.
        /// </summary>
        static HashSet<string> cvencryptRequiredAuthPropertiesForMeta = new HashSet<string> { "password", "apiSecret", "requestToken", "requestTokenSecret" };
        /// <summary>
        /// Checks run in a fixed order, and the first failure wins: null request (1001),
        /// non-positive userId (1006), then, for the REST route only, missing server or cloudID 0
        /// (10553), failed ping (10571), then isValidRequest. Every outcome, including exceptions
        /// (1003), is returned in the error field rather than thrown.
        /// </summary>
        public SEGenericMetaInfo getInfo(int userId, SEGenericMetaInfo req)
        {
            string methodName = "SEMetaInfoHandler:getInfo";
            Error error = null;
            SEGenericMetaInfo tempMessage = new SEGenericMetaInfo();
            try
            {
                CIServer cIServer = null;
                if (req == null)
                {
                    tempMessage.error = utils.AddMsgError(1001, string.Format("Input request is empty"), methodName);
                }
                else if (userId <= 0)
                {
                    tempMessage.error = utils.AddMsgError(1006, string.Format("Invalid userinformation., userid [{0}]", userId), methodName);
                }
                else
                {
                    // The server is looked up only for the REST route; with an access node id set,
                    // cIServer stays null and is not used.
                    if (req.accessNodeClientId == 0)
                    {
                        CIServer cIServer1 = SEACommonUtils.getSEAServer(req.cloudId);
                        cIServer = cIServer1;
                    }
                    if (req.accessNodeClientId == 0 && (cIServer == null || cIServer.cloudID == 0))
                    {
                        tempMessage.error = utils.AddMsgError(10553, string.Format("Not able to fetch server for cloudID [{0}] ", req.cloudId), methodName);
                    }
                    else if (req.accessNodeClientId == 0 && !SEACommonUtils.SeaPingCheck(cIServer))
                    {
                        tempMessage.error = utils.AddMsgError(10571, string.Format("Not able to reach server [{0}] ", cIServer.cIServerURL), methodName);
                    }
                    else if (!isValidRequest(req, ref error))
                    {
                        tempMessage.error = error;
                    }
                    else
                    {
                        // The audit is written after validation but before the fetch, so fetches
                        // that later fail are audited too.
                        new DCubeAudit().MetaInfo(userId, req);
                        if (req.accessNodeClientId > 0)
                        {
                            tempMessage = getMetaInfoFromDAToolkit(req);
                        }
                        else
                        {
                            SEDataContract.GenericMetaInfo genericMetaInfo = getMetaInfoRequest(req, userId);
                            String errorResp = string.Empty;
                            string url = SEACommonUtils.getRestBaseURL(cIServer.cIServerURL) + "/metainfo";
                            string serializedRequest = JsonConvert.SerializeObject(genericMetaInfo);
                            var resp = DM2WebLib.HttpUtil.Post(url, serializedRequest, "application/json", ref errorResp, true, false);
                            // A blank body becomes null so that the next check reports 10831; a
                            // body that is not JSON makes Parse throw and ends up as error 1003.
                            JObject parsedResp = string.IsNullOrWhiteSpace(resp) ? null : JObject.Parse(resp);
                            int errorCode = 0;
                            if (parsedResp == null || !string.IsNullOrWhiteSpace(errorResp))
                            {
                                // Uses the transport error text when there is one, otherwise a
                                // fixed message.
                                string errorRespToLog = string.IsNullOrWhiteSpace(errorResp) ? "Response object is null or errorResp exists" : errorResp;
                                tempMessage.error = utils.AddMsgError(10831, errorRespToLog, methodName);
                            }
                            else if ((errorCode = (int)(parsedResp[SeaConstants.SEARESTRespConsts.errorCode.ToString()] ?? 0)) > 0 || SEACommonUtils.IsJTokenNullOrEmpty(parsedResp[SeaConstants.SEARESTRespConsts.httpCode.ToString()]) || (int)parsedResp[SeaConstants.SEARESTRespConsts.httpCode.ToString()] != 200)
                            {
                                // Reached when errorCode is positive, httpCode is missing or
                                // empty, or httpCode is not 200. errorCode already holds the
                                // parsed value through the assignment in the condition, or 0 when
                                // absent, and is passed with 10831 as the fallback. For example,
                                // errorCode 0 with httpCode 500 still lands here.
                                errorCode = SeaErrorCodeUtil.GetErrorCode(errorCode, 10831);
                                string errorInfo = (string)parsedResp[SeaConstants.SEARESTRespConsts.errorMsg.ToString()];
                                if (string.IsNullOrWhiteSpace(errorInfo))
                                {
                                    errorInfo = "Failed to fetch meta information ";
                                }
                                tempMessage.error = utils.AddMsgError(errorCode, errorInfo, methodName);
                            }
                            else
                            {
                                // Success path: the "response" member is converted back into the
                                // caller's type, and that step can itself carry an embedded error.
                                SEDataContract.GenericMetaInfo response = ((JObject)parsedResp[SeaConstants.SEARESTRespConsts.response.ToString()]).ToObject<SEDataContract.GenericMetaInfo>();
                                tempMessage = getSEMetaInfoRequest(response);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                tempMessage.error = utils.AddMsgError(1003, e.Message, methodName);
                LogUtil.getLogger().logException(methodName, e);
            }
            return tempMessage;
        }
        /// <summary>
        /// Builds the REST request from the caller's request. Plain fields are copied and a
        /// non-blank password is re-encoded. additionalInfos are rewritten entry by entry, and
        /// query, schema and name-value lists are converted by the helpers below.
        /// </summary>
        private SEDataContract.GenericMetaInfo getMetaInfoRequest(SEGenericMetaInfo req, int userId)
        {
            string methodName = "SEMetaInfoHandler:getMetaInfoRequest";
            SEDataContract.GenericMetaInfo response = new SEDataContract.GenericMetaInfo();
            response.username = req.username;
            string decryptedPwd = req.password;
            if (!string.IsNullOrWhiteSpace(decryptedPwd))
            {
                decryptedPwd = dmConf.decodeBase64AndCVEncrypt(decryptedPwd, false);
                response.password = decryptedPwd;
            }
            response.companyName = req.companyName;
            response.isFlatQuery = req.isFlatQuery;
            response.driver = req.driver;
            response.url = req.url;
            if (req.additionalInfos != null && req.additionalInfos.nameValues != null && req.additionalInfos.nameValues.Count > 0)
            {
                // ToDictionary throws on duplicate or null names; getInfo turns that exception
                // into error 1003.
                response.additionalInfos = req.additionalInfos.nameValues.ToDictionary(
                    a => {
                        return a.name;
                    }
                    , a => {
                        return a.value;
                    }
                );

                //Apply dic encryption/decryption/ wherever needed

                Dictionary<string, string> updatedReq = new Dictionary<string, string>();
                // Each entry takes one path. Keys that need parsing are re-encoded. datasourceId
                // is replaced by DSCoreName and DSCloudUrl. commcellId is dropped and may override
                // the top-level connection fields. Every other key is copied unchanged.
                foreach (KeyValuePair<string, string> requestDic in response.additionalInfos)
                {
                    if (DatasourceHandler.isPropertyParseRequired(requestDic.Key))
                    {
                        switch (requestDic.Key)
                        {
                            case "authInputs":
                                string requestValue = requestDic.Value;
                                if (!string.IsNullOrWhiteSpace(requestValue))
                                {
                                    // A non-blank authInputs value passes through
                                    // cvEncryptAuthConfig with the field above and is serialized
                                    // again; a blank value is kept as is.
                                    requestValue = SEACommonUtils.SerializeJson(DatasourceHandler.cvEncryptAuthConfig(requestDic.Value, cvencryptRequiredAuthPropertiesForMeta));
                                }
                                updatedReq.Add(requestDic.Key, requestValue);
                                break;
                            case "accessToken":
                            case "accessTokenSecret":
                                // Token keys use the chunked variant of the encoder, while other
                                // parsed keys use the plain one.
                                updatedReq.Add(requestDic.Key, dmConf.decodeBase64AndCVEncryptChunks(requestDic.Value, false));
                                break;
                            default:
                                updatedReq.Add(requestDic.Key, dmConf.decodeBase64AndCVEncrypt(requestDic.Value, false));
                                break;
                        }
                    }
                    else if (requestDic.Key.Equals("datasourceId"))
                    {
                        // A null value counts as id 0; a non-numeric value throws. Nothing is
                        // added when the lookup fails or returns a different id, and the
                        // datasourceId key itself is never forwarded.
                        int dsId = Convert.ToInt32(requestDic.Value ?? "0");
                        var dsInfo = new DatasourceHandler().GetDataSourceInfo(userId, dsId);
                        if (dsInfo != null && dsInfo.dataSourceId == dsId)
                        {
                            updatedReq.Add("DSCoreName", CollectionHandler.GetCollectionName(dsInfo));
                            updatedReq.Add("DSCloudUrl", SEACommonUtils.getSolrBaseURL(dsInfo.cloudID));
                        }
                    }
                    else if (requestDic.Key.Equals("commcellId"))
                    {
                        int commcellId = Convert.ToInt32(requestDic.Value ?? "0");
                        // Only ids above 1 trigger a lookup; 0 or 1 just drop the key.
                        if (commcellId > 1)
                        {
                            //If commcellID is received, that means UI would have sent updated password OR need to fetch updated password
                            var commCellInfoResp = new SECommcellHandler().GetSECommcell(userId, commcellId, false, false);
                            if (commCellInfoResp == null)
                            {
                                LogUtil.getLogger().DebugLvl(methodName, 1, "Response is null for retrival of commcell for userId {0}", userId);
                            }
                            else if (commCellInfoResp.error != null)
                            {
                                LogUtil.getLogger().DebugLvl(methodName, 1, "Error in retrival of commcell {0}", commCellInfoResp.error.errLogMessage);
                            }
                            else
                            {
                                if (commCellInfoResp.commcellList != null && commCellInfoResp.commcellList.Any())
                                {
                                    var commcell = commCellInfoResp.commcellList[0];
                                    // Overwrites username, password, url and driver copied earlier
                                    // from the request, including the password encoded above. The
                                    // indexers throw if any of the four keys is missing.
                                    Dictionary<string, string> commcellDetails = SEACommonUtils.GetPopulatedCommcellDetails(commcell.sqlAccessInfo, commcell.CCHostName, commcell.sqlInstance);
                                    response.username = commcellDetails["username"];
                                    response.password = commcellDetails["password"];
                                    response.url = commcellDetails["url"];
                                    response.driver = commcellDetails["driver"];
                                }
                            }
                        }
                    }
                    else
                    {
                        updatedReq.Add(requestDic.Key, requestDic.Value);
                    }
                }

                // Replaces the raw dictionary built from the request with the rewritten one.
                response.additionalInfos = updatedReq;
            }
            // Sent as the enum's name; getSEMetaInfoRequest parses it back case-insensitively.
            response.type = req.type.ToString();
            response.queryInfo = getQueryInfo(req.queryInfo);
            response.schemaInfo = getSchemaInfo(req.schemaInfo);

            // Always sends a list, empty when the request has none, whereas the other converted
            // members may be null.
            var valuePairsList = new List<SEDataContract.NameValueMap>();
            if (req.nameValueMaps != null && req.nameValueMaps.nameValues != null && req.nameValueMaps.nameValues.Count > 0)
            {
                foreach (var item in req.nameValueMaps.nameValues)
                {
                    valuePairsList.Add(new SEDataContract.NameValueMap { name = item.name, value = item.value, values = item.values });
                }
            }
            response.nameValueMaps = valuePairsList;

            return response;
        }

        /// <summary>
        /// Null in, null out; otherwise the query text is copied and columns and outputs are
        /// converted.
        /// </summary>
        private SEDataContract.QueryInfo getQueryInfo(SEQueryInfo input)
        {
            SEDataContract.QueryInfo queryInfoObj = null;
            if (input != null)
            {
                queryInfoObj = new SEDataContract.QueryInfo();
                queryInfoObj.query = input.query;
                queryInfoObj.columnNames = getColumnMetaInfo(input.columnNames);
                queryInfoObj.outputInfos = getOutputInfo(input.outputInfos);
            }
            return queryInfoObj;
        }

        /// <summary>
        /// Returns null rather than an empty list for null or empty input.
        /// </summary>
        private List<SEDataContract.ColumnsMetaInfo> getColumnMetaInfo(List<SEColumnsMetaInfo> input)
        {
            List<SEDataContract.ColumnsMetaInfo> outputColumnMeta = null;
            if (input != null && input.Any())
            {
                outputColumnMeta = input.Select(var => new SEDataContract.ColumnsMetaInfo
                {
                    columnName = var.columnName,
                    dataType = var.dataType
                })
                .ToList();
            }
            return outputColumnMeta;
        }

        private SEDataContract.SchemaInfo getSchemaInfo(SESchemaInfo input)
        {
            SEDataContract.SchemaInfo schemaInfoObj = null;
            if (input != null && input.tablesInfo != null)
            {
                schemaInfoObj = new SEDataContract.SchemaInfo();
                // Tables are sorted by name, with a null name treated as empty so it sorts first;
                // for example, "orders", null and "a" come out as null, "a", "orders".
                schemaInfoObj.tablesInfo = input.tablesInfo.Select(item =>
                {
                    return getTableInfo(item);
                }).OrderBy(item => item.tableName ?? string.Empty).ToList();
            }
            return schemaInfoObj;
        }


        private SEDataContract.TableInfo getTableInfo(SETableInfo input)
        {
            SEDataContract.TableInfo tableInfoObj = null;
            if (input != null)
            {
                tableInfoObj = new SEDataContract.TableInfo();
                tableInfoObj.tableName = input.tableName;
                tableInfoObj.primaryKey = input.primaryKey;
                tableInfoObj.isIncremental = input.isIncremental;
                tableInfoObj.columnNames = getColumnMetaInfo(input.columnNames);
                tableInfoObj.outputInfos = input.outputInfos == null ? null : getOutputInfo(input.outputInfos);
            }
            return tableInfoObj;
        }

        /// <summary>
        /// Null entries and entries with a null row are skipped. rowsCnt is copied as given, so it
        /// can differ from the number of rows kept. An empty row list leaves rows unset.
        /// </summary>
        private SEDataContract.OutputInfo getOutputInfo(SEOutputInfo input)
        {
            SEDataContract.OutputInfo outputInfoObj = null;
            if (input != null)
            {
                outputInfoObj = new SEDataContract.OutputInfo();
                outputInfoObj.rowsCnt = input.rowsCnt;
                if (input.rows != null && input.rows.Any())
                {
                    outputInfoObj.rows = input.rows.Where(temp => temp != null && temp.row != null).Select(temp => temp.row).ToList();
                }
            }
            return outputInfoObj;
        }

        /// <summary>
        /// Converts the REST response back to the caller's type. An embedded error with a positive
        /// code returns at once with only the error set, its null code treated as 0 and passed with
        /// fallback 10831.
        /// </summary>
        private SEGenericMetaInfo getSEMetaInfoRequest(SEDataContract.GenericMetaInfo req)
        {
            string methodName = "SEMetaInfoHandler:getSEMetaInfo";
            SEGenericMetaInfo response = new SEGenericMetaInfo();
            if (req.error != null && req.error.errorCode > 0)
            {
                LogUtil.getLogger().DebugLvl(methodName, 1, "Fetch returned error {0} and message {1}", req.error.errorCode, req.error.errorMessage);
                int errorCode = SeaErrorCodeUtil.GetErrorCode(req.error.errorCode ?? 0, 10831);
                response.error = utils.AddMsgError(errorCode, req.error.errorMessage, methodName);
                return response;
            }

            response.username = req.username;

            var encryptedPwd = req.password;
            if (!string.IsNullOrWhiteSpace(encryptedPwd))
            {
                // Reverses the password encoding done on the way out before handing the value to
                // the caller.
                encryptedPwd = dmConf.decodeCVPwdAndEncodeBase64(encryptedPwd, false);
                response.password = encryptedPwd;
            }

            response.companyName = req.companyName;
            // A missing isFlatQuery is reported as false.
            response.isFlatQuery = req.isFlatQuery ?? false;
            response.driver = req.driver;
            response.url = req.url;

            if (req.additionalInfos != null && req.additionalInfos.Count() > 0)
            {
                response.additionalInfos = new NameValueMaps();
                response.additionalInfos.nameValues = new List<NameValueMap>();

                foreach (KeyValuePair<string, string> additionalInfoItems in req.additionalInfos)
                {
                    string value = additionalInfoItems.Value;
                    // Only these four keys are re-encoded, with the chunked helper; all other
                    // values are copied as received.
                    switch (additionalInfoItems.Key)
                    {
                        case "token":
                        case "tokenSecret":
                        case "refreshToken":
                        case "authorizationHeader":
                            value = dmConf.decodeCVPwdAndEncodeBase64Chunks(additionalInfoItems.Value, true);
                            break;
                    }
                    response.additionalInfos.nameValues.Add(new NameValueMap { name = additionalInfoItems.Key, value = value });
                }
            }
            // An unknown type string leaves TryParse at default(SEMetaInfoType), and a null type
            // also leaves the default, so neither case reports an error.
            if (req.type != null)
            {
                SEMetaInfoType metaInfoType = default(SEMetaInfoType);
                Enum.TryParse(req.type, true, out metaInfoType);
                response.type = metaInfoType;
            }
            response.queryInfo = getSEQueryInfo(req.queryInfo);
            response.schemaInfo = getSESchemaInfo(req.schemaInfo);

            // An empty list leaves nameValueMaps null here, unlike the outgoing side, which always
            // sends a list.
            if (req.nameValueMaps != null && req.nameValueMaps.Count() > 0)
            {
                response.nameValueMaps = new NameValueMaps();
                response.nameValueMaps.nameValues = new List<NameValueMap>();

                foreach (var item in req.nameValueMaps)
                {
                    response.nameValueMaps.nameValues.Add(new NameValueMap { name = item.name, value = item.value, values = item.values });
                }
            }
            // Dynamic info exists only on the response path; there is no matching field on the way
            // out.
            response.dynamicInfo = getSEDynamicInfo(req.dynamicInfo);
            return response;
        }

        private SEQueryInfo getSEQueryInfo(SEDataContract.QueryInfo input)
        {
            SEQueryInfo queryInfoObj = null;
            if (input != null)
            {
                queryInfoObj = new SEQueryInfo();
                queryInfoObj.query = input.query;
                queryInfoObj.columnNames = getSEColumnMetaInfo(input.columnNames);
                queryInfoObj.outputInfos = getSEOutputInfo(input.outputInfos);
            }
            return queryInfoObj;
        }


        /// <summary>
        /// Null or empty input gives null, the same as the outgoing column converter.
        /// </summary>
        private List<SEColumnsMetaInfo> getSEColumnMetaInfo(List<SEDataContract.ColumnsMetaInfo> input)
        {
            List<SEColumnsMetaInfo> outputColumnMeta = null;
            if (input != null && input.Any())
            {
                outputColumnMeta = input.Select<SEDataContract.ColumnsMetaInfo, SEColumnsMetaInfo>(var => new SEColumnsMetaInfo
                {
                    columnName = var.columnName,
                    dataType = var.dataType
                })
                .ToList();
            }
            return outputColumnMeta;
        }

        /// <summary>
        /// Each inner list becomes one NameValueMaps row in the same order; a null outer list gives
        /// null.
        /// </summary>
        private List<NameValueMaps> getSEDynamicInfo(List<List<SEDataContract.NameValueMap>> dynInfo)
        {
            List<NameValueMaps> response = null;
            if (dynInfo != null)
            {
                response = new List<NameValueMaps>();
                foreach (List<SEDataContract.NameValueMap> rowItem in dynInfo)
                {
                    NameValueMaps row = new NameValueMaps();
                    row.nameValues = new List<NameValueMap>();
                    foreach (var item in rowItem)
                    {
                        row.nameValues.Add(new NameValueMap { name = item.name, value = item.value, values = item.values });
                    }
                    response.Add(row);
                }
            }
            return response;
        }

        /// <summary>
        /// Unlike the outgoing schema converter, this one keeps the tables in the order received.
        /// </summary>
        private SESchemaInfo getSESchemaInfo(SEDataContract.SchemaInfo input)
        {
            SESchemaInfo schemaInfoObj = null;
            if (input != null && input.tablesInfo != null)
            {
                schemaInfoObj = new SESchemaInfo();
                schemaInfoObj.tablesInfo = input.tablesInfo.Select(item => getSETableInfo(item)).ToList();
            }
            return schemaInfoObj;
        }

        private SETableInfo getSETableInfo(SEDataContract.TableInfo input)
        {
            SETableInfo tableInfoObj = null;
            if (input != null)
            {
                tableInfoObj = new SETableInfo();
                tableInfoObj.tableName = input.tableName;
                tableInfoObj.primaryKey = input.primaryKey;
                tableInfoObj.isIncremental = input.isIncremental;
                tableInfoObj.columnNames = getSEColumnMetaInfo(input.columnNames);
                tableInfoObj.outputInfos = getSEOutputInfo(input.outputInfos);
            }
            return tableInfoObj;
        }

        /// <summary>
        /// Returns null when there are no rows, even if rowsCnt is set; otherwise each row is
        /// wrapped and a null count becomes 0.
        /// </summary>
        private SEOutputInfo getSEOutputInfo(SEDataContract.OutputInfo input)
        {
            SEOutputInfo outputInfoObj = null;
            if (input != null && input.rows != null && input.rows.Any())
            {
                outputInfoObj = new SEOutputInfo();
                outputInfoObj.rows = input.rows.Select(temp => new ListOfString { row = temp }).ToList();
                outputInfoObj.rowsCnt = input.rowsCnt ?? 0;
            }
            return outputInfoObj;
        }

        /// <summary>
        /// Only http_type requests with additionalInfos are checked; every other request is valid.
        /// Single throws when webUrl is absent or appears more than once, and getInfo reports that
        /// as 1003.
        /// </summary>
        private bool isValidRequest(SEGenericMetaInfo req, ref Error error)
        {
            bool bIsValidRequestType = true;
            // validate protocol if request type is http
            if (req.type.Equals(SEMetaInfoType.http_type) && req.additionalInfos != null && req.additionalInfos.nameValues != null)
            {
                var urlProperty = req.additionalInfos.nameValues.Single(property => property.name == "webUrl");
                var protocolUrl = urlProperty.value;
                bIsValidRequestType = new DatasourceHandler().isValidUrlForHttpDs(protocolUrl, ref error);
            }
            return bIsValidRequestType;
        }

        /// <summary>
        /// Changes the caller's request object in place, so the password the caller holds is the
        /// re-encoded one after the call.
        /// </summary>
        private void modifyMetaInfoReqForToolkit(SEGenericMetaInfo req)
        {
            req.password = dmConf.decodeBase64AndCVEncrypt(req.password, false);
        }

        /// <summary>
        /// Sends the whole request, with its password re-encoded, to the access node. A positive
        /// transport error code is mapped with fallback 10831 and returned. Otherwise the reply
        /// text, delivered through errorResp, is read as XML into the response, and any error
        /// inside it is mapped the same way.
        /// </summary>
        private SEGenericMetaInfo getMetaInfoFromDAToolkit(SEGenericMetaInfo req)
        {
            var response = new SEGenericMetaInfo();
            string errorResp = string.Empty;
            modifyMetaInfoReqForToolkit(req);
            Error resp = SEACommonUtils.sendRemoteMessageToClient(req.accessNodeClientId, 0, utils.EncodeWrapper(req), ref errorResp);
            if (resp.errorCode > 0)
            {
                resp.errorCode = SeaErrorCodeUtil.GetErrorCode(resp.errorCode, 10831);
                response.error = resp;
            }
            else
            {
                // The reply body arrives through the errorResp out parameter, not the returned
                // Error.
                XmlManagedMsg.XMLDecoder.ReadXml(errorResp, response);
                if (response?.error?.errorCode > 0)
                {
                    response.error.errorCode = SeaErrorCodeUtil.GetErrorCode(response.error.errorCode, 10831);
                }
            }
            return response;
        }
    }
}
