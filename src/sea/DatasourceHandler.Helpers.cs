/*
 * Converts secret datasource properties between the form clients send and the stored form, and
 * maps database rows to datasource info objects. It also derives schema names and extra core
 * attribute bits from datasource types, and serves upload-path and connection-property requests.
 * The collection-level MassageSEProperty picks each datasource that has a listed, non-blank
 * property and hands it to the forward or reverse converter. Both converters pass httpAuthConfig
 * and each webhook's authProperties through cvEncryptAuthConfig or cvDecryptAuthConfig, rewriting
 * the property values in place. The request methods mostly report problems as error codes on their
 * response objects rather than throwing.
 */
using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2WebLib.Utils;
using DM2WebLib.sea;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using com.pelvevel.biz.common;
using DM2WebDB;
using DM2WebDB.sea;
using System.ServiceModel;
using DM2WebLib.Utils.Email;
using DM2WebLib.Utils.Email.ICSharpCodeSupport;
using static com.pelvevel.biz.sea.MSGCVTypeConverter;
using com.pelvevel.biz.sea.DCubeDataContract;
using CVWebService;
namespace com.pelvevel.biz.sea
{
    public partial class DatasourceHandler
    {
        /// <summary>
        /// Walks the datasources of every collection and converts only those holding at least one
        /// property named in cvencryptRequiredProperties with a non-blank value; all others are
        /// left untouched. isDeMassage picks the direction: false runs the forward converter, and
        /// true runs ReverseMassageSEProperty with isEdit passed through. A null response or a null
        /// collection list does nothing, and collections with a null or empty datasource list are
        /// skipped.
        /// </summary>
        public static void MassageSEProperty(GetCollectionsResp collectionResp, bool isDeMassage = false, bool isEdit = false)
        {
            if (collectionResp != null && collectionResp.collections != null)
            {
                foreach (var dsList in collectionResp.collections
                          .Where(c => c.datasources != null && c.datasources.Any())
                            .Select(c => c.datasources))
                {
                    foreach (SEDataSource ds in dsList
                        .Where(d => d.properties != null
                            && d.properties.Exists(w => isPropertyParseRequired(w.propertyName) && !String.IsNullOrWhiteSpace(w.propertyValue))))
                    {
                        if (isDeMassage)
                        {
                            ReverseMassageSEProperty(ds, isEdit);
                        }
                        else
                        {
                            MassageSEProperty(ds);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decides which properties the converters touch by membership in the shared set
        /// cvencryptRequiredProperties. A name that is in the set but has no switch case in the
        /// converters passes through unchanged.
        /// </summary>
        public static bool isPropertyParseRequired(string propertyName)
        {
            return cvencryptRequiredProperties.Contains(propertyName);
        }

        /// <summary>
        /// Rewrites each listed, non-blank property value in place and picks the dmConf call by
        /// property name. The four single-secret names use decodeBase64AndCVEncrypt, the two token
        /// names use the Chunks variant, and the two JSON-valued properties go through
        /// cvEncryptAuthConfig.
        /// </summary>
        public static void MassageSEProperty(SEDataSource datasource)
        {
            try
            {
                if (datasource != null && datasource.properties != null && datasource.properties.Any())
                {
                    if (datasource.properties.Exists(item =>
                        isPropertyParseRequired(item.propertyName)))
                    {
                        // Datasource specific encryptions
                        foreach (SEProperty dsProp in datasource.properties.Where(w => isPropertyParseRequired(w.propertyName) && !String.IsNullOrWhiteSpace(w.propertyValue)))
                        {
                            switch (dsProp.propertyName)
                            {
                                case "password":
                                case "securityToken":
                                case "consumerSecret":
                                case "appSecret":
                                    dsProp.propertyValue = dmConf.decodeBase64AndCVEncrypt(dsProp.propertyValue);
                                    break;
                                case "accessToken":
                                case "accessTokenSecret":
                                    dsProp.propertyValue = dmConf.decodeBase64AndCVEncryptChunks(dsProp.propertyValue);
                                    break;
                                case "httpAuthConfig":
                                    if (string.IsNullOrWhiteSpace(dsProp.propertyValue))
                                        continue;
                                    // httpAuthConfig holds a JSON object; the converted JObject is
                                    // serialized back so the property value stays a string.
                                    dsProp.propertyValue = SEACommonUtils.SerializeJson(cvEncryptAuthConfig(dsProp.propertyValue, cvencryptRequiredAuthPropertiesForDB));
                                    break;
                                case "dswebhookconfig":
                                    if (!string.IsNullOrWhiteSpace(dsProp.propertyValue))
                                    {
                                        // dswebhookconfig holds a JSON array. Each element is cast
                                        // to JObject, so an element that is not an object throws,
                                        // and the exception is logged and rethrown below.
                                        var jarray = SEACommonUtils.DeserializeJson<JArray>(dsProp.propertyValue);

                                        foreach (var jItem in jarray.Children())
                                        {
                                            var authproperty = ((JObject)jItem).Property("authProperties");
                                            // Elements without authProperties, or with an empty
                                            // one, keep their value; for the others the auth
                                            // string is replaced by the JObject that
                                            // cvEncryptAuthConfig returns.
                                            if (authproperty != null && !SEACommonUtils.IsJTokenNullOrEmpty(authproperty.Value))
                                            {
                                                authproperty.Value = cvEncryptAuthConfig(authproperty.Value.ToString(), cvencryptRequiredAuthPropertiesForDB);
                                            }
                                        }
                                        // The whole array is serialized again even when no element
                                        // changed.
                                        dsProp.propertyValue = SEACommonUtils.SerializeJson(jarray);
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and rethrown, so the caller stores no partly converted
                // datasource.
                LogUtil.getLogger().logException("MassageSEPRoperty", ex);
                throw;
            }
        }

        /// <summary>
        /// Undoes the forward conversion for datasources being sent back out. For the single
        /// secrets and the tokens, isEdit decides the result: true converts the stored value back
        /// through the decodeCVPwd calls, and false clears it to null. The JSON-valued properties
        /// are passed to cvDecryptAuthConfig whatever isEdit is.
        /// </summary>
        public static void ReverseMassageSEProperty(SEDataSource datasource, bool isEdit = false)
        {
            try
            {
                if (datasource != null && datasource.properties != null && datasource.properties.Any())
                {
                    if (datasource.properties.Exists(item =>
                        isPropertyParseRequired(item.propertyName)))
                    {
                        // Datasource specific decryptions
                        foreach (SEProperty dsProp in datasource.properties.Where(w => isPropertyParseRequired(w.propertyName) && !String.IsNullOrWhiteSpace(w.propertyValue)))
                        {
                            switch (dsProp.propertyName)
                            {
                                case "password":
                                case "securityToken":
                                case "consumerSecret":
                                case "appSecret":
                                    if (isEdit)
                                    {
                                        dsProp.propertyValue = dmConf.decodeCVPwdAndEncodeBase64(dsProp.propertyValue);
                                    }
                                    else
                                    {
                                        // Send blank password to SE as this is a read operation.
                                        dsProp.propertyValue = null;
                                    }
                                    break;
                                case "accessToken":
                                case "accessTokenSecret":
                                    if (isEdit)
                                    {
                                        dsProp.propertyValue = dmConf.decodeCVPwdAndEncodeBase64Chunks(dsProp.propertyValue);
                                    }
                                    else
                                    {
                                        // Send blank token to SE as this is a read operation.
                                        dsProp.propertyValue = null;
                                    }
                                    break;
                                case "httpAuthConfig":
                                    if (string.IsNullOrWhiteSpace(dsProp.propertyValue))
                                        continue;
                                    dsProp.propertyValue = SEACommonUtils.SerializeJson(cvDecryptAuthConfig(dsProp.propertyValue, cvencryptRequiredAuthPropertiesForDB));
                                    break;
                                case "dswebhookconfig":
                                    if (!string.IsNullOrWhiteSpace(dsProp.propertyValue))
                                    {
                                        var jarray = SEACommonUtils.DeserializeJson<JArray>(dsProp.propertyValue);

                                        foreach (var jItem in jarray.Children())
                                        {
                                            var authproperty = ((JObject)jItem).Property("authProperties");
                                            if (authproperty != null && !SEACommonUtils.IsJTokenNullOrEmpty(authproperty.Value))
                                            {
                                                authproperty.Value = cvDecryptAuthConfig(authproperty.Value.ToString(), cvencryptRequiredAuthPropertiesForDB);
                                            }
                                        }
                                        dsProp.propertyValue = SEACommonUtils.SerializeJson(jarray);
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the forward converter, a failure here is only logged. The caller gets the
                // datasource back with the properties before the failing one already converted and
                // the rest as stored.
                LogUtil.getLogger().logException("ReverseMassageSEProperty", ex);
            }
        }

        /// <summary>
        /// Parses the JSON object and replaces the value of each property whose name is both in
        /// propertiesToEncrypt and named in the switch. password and apiSecret use the single-value
        /// call, and the token names use the Chunks call. Example: {"password":"x","user":"u"} with
        /// a set holding password changes only password. The returned JObject is the parsed object
        /// itself, modified in place.
        /// </summary>
        public static JObject cvEncryptAuthConfig(string stringifiedJson, HashSet<string> propertiesToEncrypt)
        {
            var listContainingMassagedjson = SEACommonUtils.DeserializeJson<JObject>(stringifiedJson);

            foreach (var item in listContainingMassagedjson.Properties())
            {
                if (propertiesToEncrypt.Contains(item.Name))
                {
                    switch (item.Name)
                    {
                        case "password":
                        case "apiSecret":
                            item.Value = dmConf.decodeBase64AndCVEncrypt(item.Value.ToString());
                            break;
                        case "token":
                        case "tokenSecret":
                        case "refreshToken":
                        case "authorizationHeader":
                        case "requestToken":
                        case "requestTokenSecret":
                            item.Value = dmConf.decodeBase64AndCVEncryptChunks(item.Value.ToString());
                            break;

                        default:
                            break;
                    }
                }
            }
            return listContainingMassagedjson;
        }

        /// <summary>
        /// Converts only when the object carries an isEncrypted property that is true; otherwise
        /// the parsed object comes back unchanged. Example: {"isEncrypted":false,"password":"p"} is
        /// returned with password untouched, and so is an object with no isEncrypted at all.
        /// </summary>
        public static JObject cvDecryptAuthConfig(string stringifiedJson, HashSet<string> propertiesToDecrypt)
        {
            var listContainingMassagedjson = SEACommonUtils.DeserializeJson<JObject>(stringifiedJson);
            var isEncryptedProperty = listContainingMassagedjson.Property("isEncrypted");
            if (isEncryptedProperty != null && ((bool)isEncryptedProperty.Value) == true)
            {
                foreach (var item in listContainingMassagedjson.Properties())
                {
                    if (propertiesToDecrypt.Contains(item.Name))
                    {
                        switch (item.Name)
                        {
                            case "password":
                            case "apiSecret":
                                item.Value = dmConf.decodeCVPwdAndEncodeBase64(item.Value.ToString());
                                break;
                            case "token":
                            case "tokenSecret":
                            case "refreshToken":
                            case "authorizationHeader":
                                item.Value = dmConf.decodeCVPwdAndEncodeBase64Chunks(item.Value.ToString());
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            return listContainingMassagedjson;
        }

        /// <summary>
        /// Builds the wrapper from one result row. The error fields are always read. The
        /// datasource, with its Solr URL and display name, is filled only when the error code reads
        /// as 0; a null value also becomes 0 through ?? 0. Example: a row whose error_code is 10554
        /// yields a wrapper whose datasource stays null.
        /// </summary>
        public static DataSourceInfoWrap ConvertDataRowToDatsourceInfoWrap(System.Data.DataRow row)
        {
            DataSourceInfoWrap dsInfoWrap = new DataSourceInfoWrap();
            dsInfoWrap.error = new Error
            {
                errorCode = row.GetValueDef<int?>(dbDatasourceHandler.ESEGetDataSourcesAsTable.error_code.ToString(), 0) ?? 0,
                errLogMessage = row.GetValueDef<string>(dbDatasourceHandler.ESEGetDataSourcesAsTable.errLogMessage.ToString(), string.Empty)
            };

            if (dsInfoWrap.error.errorCode == 0)
            {
                dsInfoWrap.datasource = ConvertDataRowToDatsourceInfo(row,retrieveSolrUrl:true,retrieveDisplayName:true);
            }

            return dsInfoWrap;
        }

        /// <summary>
        /// Returns null for a null row. Nullable integer columns holding DBNull become 0 through
        /// ??, and string columns stay null. row.Field throws when a column is absent, so
        /// multinode_ds_id is first checked with Columns.Contains and defaults to 0. displayName is
        /// read only when retrieveDisplayName is set, so rows without that column must be read with
        /// it false.
        /// </summary>
        public static DataSourceInfo ConvertDataRowToDatsourceInfo(System.Data.DataRow row, bool retrieveSolrUrl = false, bool retrieveDisplayName = false)
        {
            DataSourceInfo dsInfo = null;

            if (row != null)
            {
                dsInfo = new DataSourceInfo()
                {
                    dataSourceId = row.Field<int?>(dbDatasourceHandler.ESEGetDataSourcesAsTable.ci_id.ToString()) ?? 0,
                    dataSourceName = row.Field<string>(dbDatasourceHandler.ESEGetDataSourcesAsTable.ci_name.ToString()),
                    coreId = row.Field<int?>(dbDatasourceHandler.ESEGetDataSourcesAsTable.CoreId.ToString()) ?? 0,
                    cloudID = row.Field<int?>(dbDatasourceHandler.ESEGetDataSourcesAsTable.cloud_id.ToString()) ?? 0,
                    clientId = row.Field<int?>(dbDatasourceHandler.ESEGetDataSourcesAsTable.ClientId.ToString()) ?? 0,
                    dataSourceAttribute = row.Field<int?>(dbDatasourceHandler.ESEGetDataSourcesAsTable.ci_attribute.ToString()) ?? 0,
                    coreAttribute = row.Field<int?>(dbDatasourceHandler.ESEGetDataSourcesAsTable.core_attribute.ToString()) ?? 0,
                    coreName = row.Field<string>(dbDatasourceHandler.ESEGetDataSourcesAsTable.core_name.ToString()),
                    actualCoreName = row.Field<string>(dbDatasourceHandler.ESEGetDataSourcesAsTable.actual_core_name.ToString()),
                    dataSourceType = ParseDataSourceType(row.Field<string>(dbDatasourceHandler.ESEGetDataSourcesAsTable.subclient_type.ToString())),
                    permissionIds = ParsePermissionSetIds(row.GetValueDef<string>(dbDatasourceHandler.ESEGetDataSourcesAsTable.Permission_SetIds.ToString(), string.Empty)),
                    multinodeDSId = row.Table.Columns.Contains(dbDatasourceHandler.ESEGetDataSourcesAsTable.multinode_ds_id.ToString()) ? row.Field<int?>(dbDatasourceHandler.ESEGetDataSourcesAsTable.multinode_ds_id.ToString()) ?? 0 : 0
                };

                if (retrieveSolrUrl)
                {
                    // Uses cloudID, actualCoreName and clientId, which the initializer above has
                    // already set, so this step must come after it.
                    dsInfo.solrUrl = SEACommonUtils.getSolrCoreURL(dsInfo.cloudID, dsInfo.actualCoreName, dsInfo.clientId);
                }

                if (retrieveDisplayName)
                {
                    dsInfo.displayName = row.Field<string>(dbDatasourceHandler.ESEGetDataSourcesAsTable.displayName.ToString());
                }
            }

            return dsInfo;
        }

        /// <summary>
        /// Enum.TryParse with ignoreCase accepts a member name in any case or a numeric string. On
        /// failure retVal is reset to the default value 0, and only a debug line is logged.
        /// Example: "crawler" gives SEDSType.Crawler, while "abc" or null gives 0. A numeric string
        /// parses even when no member has that value.
        /// </summary>
        public static SEDSType ParseDataSourceType(string dsTypeAsStringOrInt)
        {
            string methodTag = "ParseDataSourceType";
            SEDSType retVal = 0;

            try
            {
                if (!Enum.TryParse(dsTypeAsStringOrInt, true, out retVal))
                {
                    LogUtil.getLogger().DebugLvl(methodTag, 1, "Failed to parse input {0} ", dsTypeAsStringOrInt);
                }
            }
            catch (Exception dEx)
            {
                LogUtil.getLogger().DebugLvl(methodTag, 1, "Failed to parse input {0} with error message {1}", dsTypeAsStringOrInt, dEx.Message);
            }

            return retVal;
        }

        /// <summary>
        /// Splits on commas, drops empty entries and converts each piece with Convert.ToInt32, so
        /// "3,,5,3" gives {3, 5}. A non-numeric piece such as "a" throws FormatException. A null or
        /// blank string returns null, not an empty set.
        /// </summary>
        public static HashSet<int> ParsePermissionSetIds(string permissionIdsStr)
        {
            HashSet<int> permissionIds = null;
            if (!string.IsNullOrWhiteSpace(permissionIdsStr))
            {
                permissionIds = new HashSet<int>(permissionIdsStr.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Select(i => Convert.ToInt32(i)));
            }
            return permissionIds;
        }

        /// <summary>
        /// A null dictionary and a missing key both yield defaultValue, because ?. turns the lookup
        /// into null and null == true is false. Example: GetPropertyUtil(null, "x", "d") returns
        /// "d". A key stored with a null value returns null, not the default.
        /// </summary>
        public static string GetPropertyUtil(Dictionary<string,string> inputProperties, string propertyName, string defaultValue = null)
        {
            string retVal = defaultValue;

            if (inputProperties?.ContainsKey(propertyName) == true)
            {
                retVal = inputProperties[propertyName];
            }

            return retVal;
        }

        /// <summary>
        /// Flattens the groups into one list, keeping group order and then item order within each
        /// group. A null inner list makes AddRange throw.
        /// </summary>
        private static List<SEDataSource> groupDS(IEnumerable<List<SEDataSource>> dsGrp)
        {
            List<SEDataSource> dsList = new List<SEDataSource>();

            foreach (List<SEDataSource> ds in dsGrp.AsEnumerable())
            {
                dsList.AddRange(ds);
            }
            return dsList;
        }

        /// <summary>
        /// Maps the datasource type, and for Fs also the sub type, to a schema name; any type not
        /// matched below keeps "default". The first else-if relies on &amp;&amp; binding tighter
        /// than ||: Fs with a blank subDsType gives "file", and so does any CloudFS or AzureBlobFss
        /// datasource.
        /// </summary>
        public static string getSchemaType(SEDataSource ds, string subDsType)
        {
            string schemaType = "default";
            SEDSType parsedDsType = ds.datasourceType;

            if (parsedDsType == SEDSType.Crawler)
            {
                schemaType = "web";
            }
            else if (parsedDsType == SEDSType.Fs && string.IsNullOrWhiteSpace(subDsType) || parsedDsType == SEDSType.CloudFS || parsedDsType == SEDSType.AzureBlobFss)
            {
                schemaType = "file";
            }
            else if (parsedDsType == SEDSType.Fs && subDsType.Equals("seismic"))
            {
                schemaType = "seismic";
            }
            else if (parsedDsType == SEDSType.VM)
            {
                schemaType = "vm";
            }
            else if (parsedDsType == SEDSType.SharePoint)
            {
                schemaType = "sharepoint";
            }
            else if (parsedDsType == SEDSType.OneDrive)
            {
                schemaType = "onedrive";
            }
            else if (parsedDsType == SEDSType.Exchange || parsedDsType == SEDSType.IndexingAppliance)
            {
                schemaType = "email";
            }
            else if (parsedDsType == SEDSType.DbAnalysis)
            {
                schemaType = "dbanalysis";
            }
            else if (parsedDsType == SEDSType.Index)
            {
                // Index becomes "ldap" only when a property named exactly accessnodeclientid has a
                // non-blank value. A null properties list, or a missing or blank property, leaves
                // "default".
                SEProperty accessNodeProp = ds.properties?.Find(prop => prop.propertyName?.Equals("accessnodeclientid") ?? false);
                if (accessNodeProp != null && !string.IsNullOrWhiteSpace(accessNodeProp.propertyValue))
                {
                    schemaType = "ldap";
                }
            }
            else if (parsedDsType == SEDSType.IndexingFS)
            {
                schemaType = "fsindex";
            }
            else if (parsedDsType == SEDSType.OneDriveIndex)
            {
                schemaType = "onedriveindex";
            }

            return schemaType;
        }

        /// <summary>
        /// Combines independent bits from type lookups in DataSourceTypeInfo, each test adding its
        /// own bit with |=. Example: a type that is both DB-only and ignores core creation returns
        /// 8 | 1 = 9; a type that matches no test returns 0.
        /// </summary>
        public static int getAdditioanalCoreAttribute(SEDSType dsType)
        {
            int addnlCoreAttribute = 0;

            if (DataSourceTypeInfo.IsDBOnlyDataSourceType(dsType.ToString()))
            {
                addnlCoreAttribute |= 8;
            }
            if (DataSourceTypeInfo.IsDummyCIInfoDataSourceType(dsType.ToString()))
            {
                addnlCoreAttribute |= 16;
            }
            if (DataSourceTypeInfo.UseOriginalCoreNameDataSourceType(dsType.ToString()))
            {
                addnlCoreAttribute |= 2;
            }
            if (DataSourceTypeInfo.IgnoreCoreCreationDataSourceType(dsType.ToString()))
            {
                addnlCoreAttribute |= 1;
            }
            return addnlCoreAttribute;
        }

        /// <summary>
        /// Validation runs in order: both ids at 0 or less gives 10061, then a user id at 0 or less
        /// gives 10551. A positive datasourceId wins over cloudId: the cloud and client are looked
        /// up for that datasource and user, and cloudId is ignored. Only when datasourceId is 0 or
        /// less is cloudId used directly.
        /// </summary>
        public SEGetUploadInfoResp GetUploadInfoPath(int userId, int cloudId, int datasourceId, bool parentFolder)
        {
            string methodTag = "DatasourceHandler:GetUploadInfoPath";
            SEGetUploadInfoResp resp = new SEGetUploadInfoResp
            {
            };

            try
            {
                if (datasourceId <= 0 && cloudId <= 0)
                {
                    resp.error = utils.AddMsgError(10061, string.Format("Insufficient inputs to fetch upload information. DatasourceId {0}, CloudId {1}", datasourceId, cloudId), methodTag);
                    return resp;
                }

                if (userId <= 0)
                {
                    resp.error = utils.AddMsgError(10551, string.Format("Input user information is empty"), methodTag);
                    return resp;
                }

                CIServer serverInfo = null;
                if (datasourceId > 0)
                {
                    dbDatasourceHandler db = new dbDatasourceHandler();
                    Tuple<int,int> cloudAndClientId = db.GetCloudId(datasourceId, userId);
                    // Both tuple items must be positive; otherwise serverInfo stays null and the
                    // check below reports 10554.
                    if (cloudAndClientId.Item1 > 0 && cloudAndClientId.Item2 > 0)
                    {
                        serverInfo = SEACommonUtils.getSEAServer(cloudAndClientId.Item1, cloudAndClientId.Item2);
                        LogUtil.getLogger().DebugLvl(methodTag, 4, " Fetching ci server info for cloudId {0}, clientid{1} for datasourceId [{2}] ",cloudAndClientId.Item1, cloudAndClientId.Item2, datasourceId);
                    }
                    else
                    {
                        LogUtil.getLogger().DebugLvl(methodTag, 4, " Unable to fetch cloudId for datasourceId [{0}] ", datasourceId);
                    }
                }
                else
                {
                    serverInfo = SEACommonUtils.getSEAServer(cloudId);
                    LogUtil.getLogger().DebugLvl(methodTag, 4, " Fetching ci server info for input cloudId {0} ", cloudId);
                }

                if (serverInfo == null || string.IsNullOrWhiteSpace(serverInfo.cIServerURL))
                {
                    resp.error = utils.AddMsgError(10554, string.Format("Invalid cloudId been passed"), methodTag);
                    return resp;
                }

                // The server is pinged before the REST call, so an unreachable server gives 10571
                // instead of an HTTP failure.
                if (!SEACommonUtils.SeaPingCheck(serverInfo))
                {
                    resp.error = utils.AddMsgError(10571, string.Format("CI server not reachable.Server [{0}]", serverInfo.cloudID), methodTag);
                    return resp;
                }

                // datasourceId goes into the path even on the cloudId branch, so a call with
                // cloudId 5 and datasourceId 0 requests /upload/getinfo/0.
                string url = SEACommonUtils.getRestBaseURL(serverInfo.cIServerURL) + string.Format("/upload/getinfo/{0}", datasourceId);
                if (parentFolder)
                {
                    url += "?parentFolder=true";
                }
                string errorResp = string.Empty;
                string csResponse = HttpUtil.Get(url, ref errorResp, true);
                JObject respJson = string.IsNullOrWhiteSpace(csResponse) ? null : JObject.Parse(csResponse);
                // An empty body or any text in errorResp counts as failure with 10666, and
                // errorResp becomes the message when it is present.
                if (respJson == null || !string.IsNullOrWhiteSpace(errorResp))
                {
                    string errorMsg = string.IsNullOrWhiteSpace(errorResp) ? "Response object is null or errorResp exists" : errorResp;
                    resp.error = utils.AddMsgError(10666, errorMsg, methodTag);
                    return resp;
                }

                // The body counts as a failure when its errorCode is above 0, its httpCode is not
                // 200, or its response field is empty; a missing errorCode counts as 0. The code
                // returned comes from SeaErrorCodeUtil with 10666 as the fallback, and a blank
                // errorMsg is replaced by a fixed text.
                if ((int)(respJson[SeaConstants.SEARESTRespConsts.errorCode.ToString()] ?? 0) > 0 ||
                    (int)respJson[SeaConstants.SEARESTRespConsts.httpCode.ToString()] != 200 ||
                    SEACommonUtils.IsJTokenNullOrEmpty(respJson[SeaConstants.SEARESTRespConsts.response.ToString()]))
                {
                    int respErrCode = SeaErrorCodeUtil.GetErrorCode((int)(respJson[SeaConstants.SEARESTRespConsts.errorCode.ToString()] ?? 0), 10666);
                    string respErrorMsg = (string)respJson[SeaConstants.SEARESTRespConsts.errorMsg.ToString()];
                    if (string.IsNullOrWhiteSpace(respErrorMsg))
                    {
                        respErrorMsg = "Unable to fetch upload info";
                    }
                    resp.error = utils.AddMsgError(respErrCode, respErrorMsg, methodTag);
                    return resp;
                }

                resp.uploadPath = (string)respJson[SeaConstants.SEARESTRespConsts.response.ToString()];
            }
            catch (Exception ex)
            {
                // Any exception, including a body that JObject.Parse rejects, becomes error 1003
                // with the exception text and is logged.
                resp.error = utils.AddMsgError(1003, "Error in job processing.  Error Msg: " + ex.Message, methodTag);
                LogUtil.getLogger().logException(methodTag, ex);
            }

            return resp;
        }

        /// <summary>
        /// Checks the input, converts the password, and writes the connection through
        /// dbDatasourceHandler. It then reads the saved row back by the returned id, so the
        /// response carries what the database holds.
        /// </summary>
        public GetConnectionPropertyResp UpdateConnection(SEConnectionProperty connProp, int userId)
        {
            string methodTag = "DatasourceHandler:UpdateConnection";
            GetConnectionPropertyResp resp = new GetConnectionPropertyResp();

            try
            {
                if (connProp == null)
                {
                    resp.error = utils.AddMsgError(10503, string.Format("Input request is empty"), methodTag);
                    return resp;
                }

                if (userId <= 0)
                {
                    resp.error = utils.AddMsgError(10506, string.Format("Invalid userinformation., userid [{0}]", userId), methodTag);
                    return resp;
                }

                //DE2548: decode encoded password
                string decodedPwd = connProp.password;
                // A blank password is passed to the update unchanged. Otherwise it goes through
                // dmConf.decodePass and then getEncryptedString, and connProp is changed in place,
                // so the caller's object carries the converted value afterwards.
                if (!string.IsNullOrWhiteSpace(decodedPwd))
                {
                    decodedPwd = dmConf.decodePass(decodedPwd);
                    connProp.password = dmConf.getEncryptedString(decodedPwd);
                }

                dbDatasourceHandler db = new dbDatasourceHandler();
                int errVal = 0;
                string errMsg = "";
                int updatedConnPropId = db.UpdateConnectionProperties(connProp, userId, ref errVal, ref errMsg);

                // A positive errVal from the database call takes precedence. Only when errVal is 0
                // or less is an id of 0 or less reported as 10579.
                if (errVal > 0)
                {
                    resp.error = utils.AddMsgError(errVal, errMsg, methodTag);
                    return resp;
                }

                if (updatedConnPropId <= 0)
                {
                    resp.error = utils.AddMsgError(10579, "No error returned but connection property couldn't be created.", methodTag);
                    return resp;
                }

                DataTable conn = db.GetConnectionProperties(userId, updatedConnPropId);

                // Only the first returned row is used; no rows gives 10575.
                if(conn != null && conn.Rows.Count > 0)
                {
                    resp.connections = new List<SEConnectionProperty>();
                    resp.connections.Add(PopulateConnection(conn.Rows[0]));
                }
                else
                {
                    resp.error = utils.AddMsgError(10575, string.Format("No rows returned for the input connection propertyid [{0}].",updatedConnPropId), methodTag);
                    return resp;
                }
            }
            catch (Exception ex)
            {
                resp.error = utils.AddMsgError(1003, ex.Message, methodTag);
                LogUtil.getLogger().logException(methodTag, ex);
            }
            return resp;
        }

        /// <summary>
        /// Has no try/catch, so exceptions from the database call reach the caller. A connectionId
        /// of 0 or less is handed to GetConnectionProperties as is, and the error text then leaves
        /// out the connection id part.
        /// </summary>
        public GetConnectionPropertyResp Getconnections(int userId, int connectionId)
        {
            string methodTag = "DatasourceHandler:Getconnections";
            GetConnectionPropertyResp resp = new GetConnectionPropertyResp();

            if (userId <= 0)
            {
                resp.error = utils.AddMsgError(10551, string.Format("Input userinformation is empty"), methodTag);
                return resp;
            }

            dbDatasourceHandler db = new dbDatasourceHandler();
            DataTable conn = db.GetConnectionProperties(userId, connectionId);

            if (conn != null && conn.Rows.Count > 0)
            {
                resp.connections = new List<SEConnectionProperty>();
                foreach (DataRow row in conn.Rows)
                {
                    // Rows for which PopulateConnection returns null are skipped, so connections
                    // can end up an empty list with no error set.
                    var conProp = PopulateConnection(row); 
                    if(conProp != null)
                    {
                        resp.connections.Add(conProp);
                    }
                }

                LogUtil.getLogger().DebugLvl(methodTag, 3, "Total number of rows returned [{0}] for userid [{1}] and connPropID [{2}]",
                    resp.connections.Count, userId, connectionId);
            }
            else
            {
                resp.error = utils.AddMsgError(10606, string.Format("No connections found for userid [{0}] {1}",
                    userId, (connectionId > 0 ? "and connectionId "+connectionId : "")), methodTag);
            }

            return resp;
        }
    }
}
