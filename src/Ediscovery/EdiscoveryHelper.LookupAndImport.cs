/*
 * Builds the requests that copy indexed content from a client's content-indexing servers into an
 * eDiscovery datasource. It also builds the JSON that joins file security identifiers to directory
 * fields for lookups. ImportDataBetweenDatasource drives the import: it gets a target URL from
 * GetImportTargetUrl, adds an operation_type property, and builds source pairs through
 * GetImportSourceUrl and GetDefaultFieldUrl. It then runs DM2ProcessImportResults and, on success,
 * stores an importSettings property through UpdatePropertyForDatasource. Most methods log and
 * swallow exceptions, returning null, empty strings or an Error; GetDatasourceInfo and
 * ConfigEDiscoveryDatasource throw instead.
 */
using com.pelvevel.biz.common;
using com.pelvevel.biz.http;
using com.pelvevel.biz.sea;
using com.pelvevel.biz.sea.DCubeDataContract;
using com.pelvevel.biz.search;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebDB.sea;
using DM2WebLib;
using DM2WebLib.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace com.pelvevel.biz.Ediscovery
{
    public partial class EdiscoveryHelper : HttpBaseModule
    {
        /// <summary>
        /// Construct JSON request string to be passed as datasource lookup parameter
        /// Its to be noted that lookup datasource will be changed based upon type of datasource.
        /// Available field in CI categorized further to FileSystem and Mailbox.
        /// </summary>
        /// <param name="isFileSystem">true for  filesystem only and false for mailbox</param>
        public string GetLookUpParams(int inventoryDsID, bool isFileSystem, DCubeCrawlType crawlType)
        {
            // The returned string is a JSON array of lookup objects, or null when any exception is
            // thrown while building it.
            string method = "EdiscoveryHelper:GetLookUpParams";
            string lookupParam = null;
            try
            {
                // Each lookup object gets five keys: SELECT_FIELDS as one comma-joined string,
                // PRIMARY_KEY_MAP pairing two field names, ALIAS renaming selected fields, and
                // TYPE and VALUE naming the inventory datasource.
                JObject dataSourceLookUp = new JObject();
                StringBuilder selectFields = new StringBuilder();
                // Department is lowered both here and in the alias key below, so the selected name
                // and the alias key are the same string. Department and country ISO code are
                // selected for mailbox and filesystem alike.
                selectFields.Append(FIELD_DEPARTMENT.ToLower());
                selectFields.Append(",");
                selectFields.Append(FIELD_LDAP_COUNTRY_ISO_CODE);

                if (isFileSystem)
                {
                    // The filesystem branch appends eight more fields, each preceded by a comma so
                    // the list never ends in a separator; a filesystem call selects ten fields and
                    // a mailbox call two.
                    selectFields.Append(",");
                    selectFields.Append(FIELD_LDAP_CO);
                    selectFields.Append(",");
                    selectFields.Append(FIELD_LDAP_CN);
                    selectFields.Append(",");
                    selectFields.Append(FIELD_LDAP_TITLE);
                    selectFields.Append(",");
                    selectFields.Append(FIELD_LDAP_USER_PRINCIPAL_NAME);
                    selectFields.Append(",");
                    selectFields.Append(FIELD_LDAP_LAST_LOGON_TIMESTAMP);
                    selectFields.Append(",");
                    selectFields.Append(SLEVEL_URL_1);
                    selectFields.Append(",");
                    selectFields.Append(FIELD_LDAP_OFFICE_LOCATION);
                    selectFields.Append(",");
                    selectFields.Append(FIELD_LDAP_MANAGED_BY);
                }
                dataSourceLookUp.Add(new JProperty(SELECT_FIELDS, selectFields.ToString()));

                var primaryKeyMap = new JObject();
                // The map has one entry, pairing FIELD_FILE_OWNER_SID with FIELD_LDAP_OBJECT_SID,
                // so rows are matched on the owner SID in both crawl types.
                primaryKeyMap.Add(new JProperty(FIELD_FILE_OWNER_SID, FIELD_LDAP_OBJECT_SID));
                dataSourceLookUp.Add(new JProperty(PRIMARY_KEY_MAP, primaryKeyMap));

                var aliasJson = new JObject();
                // Each selected field gets exactly one alias entry keyed by the same name it was
                // selected under; JObject.Add throws on a repeated key, which would send the
                // method to its catch and return null.
                aliasJson.Add(new JProperty(FIELD_DEPARTMENT.ToLower(), FIELD_DEPARTMENT));
                aliasJson.Add(new JProperty(FIELD_LDAP_COUNTRY_ISO_CODE, FIELD_OWNER_LOCATION));
                if (isFileSystem)
                {
                    aliasJson.Add(new JProperty(FIELD_LDAP_CO, OWNER_COUNTRY_NAME));
                    // Only the Azure filesystem crawl maps the common-name field to the literal
                    // "OwnerName"; every other filesystem crawl maps it to OWNER_DISPLAY_NAME.
                    if (crawlType == DCubeCrawlType.CRAWL_AZURE_FS)
                    {
                        aliasJson.Add(new JProperty(FIELD_LDAP_CN, "OwnerName"));
                    }
                    else
                    {
                        aliasJson.Add(new JProperty(FIELD_LDAP_CN, OWNER_DISPLAY_NAME));
                    }
                    aliasJson.Add(new JProperty(FIELD_LDAP_TITLE, DESIGNATION));
                    aliasJson.Add(new JProperty(FIELD_LDAP_USER_PRINCIPAL_NAME, OWNER_PRINCIPAL_NAME));
                    aliasJson.Add(new JProperty(FIELD_LDAP_LAST_LOGON_TIMESTAMP, OWNER_LAST_LOGON_TIMESTAMP));
                    aliasJson.Add(new JProperty(SLEVEL_URL_1, EMPLOYEE_GROUP));
                    aliasJson.Add(new JProperty(FIELD_LDAP_OFFICE_LOCATION, FIELD_LDAP_OFFICE_LOCATION_V2));
                    aliasJson.Add(new JProperty(FIELD_LDAP_MANAGED_BY, FIELD_LDAP_MANAGED_BY_V2));

                }
                dataSourceLookUp.Add(new JProperty(ALIAS, aliasJson));

                dataSourceLookUp.Add(new JProperty(TYPE, DATASOURCE));
                // VALUE is the datasource id as text, so an inventoryDsID of 42 is written as
                // "42".
                dataSourceLookUp.Add(new JProperty(VALUE, inventoryDsID.ToString()));

                // Mailbox calls and non-Azure filesystem calls produce a one-element array; Azure
                // filesystem calls produce six elements.
                var serialized_array = new JArray();
                serialized_array.Add(dataSourceLookUp);

                // Each of the five extra objects selects only the common-name field and joins a
                // different per-file user SID (modify, execute, write, list, full control) to
                // FIELD_LDAP_OBJECT_SID. It aliases the name into the matching per-file user-name
                // field, and all five point at the same inventory datasource.
                if (isFileSystem && crawlType == DCubeCrawlType.CRAWL_AZURE_FS)
                {
                    var creator = new JObject();
                    creator.Add(new JProperty(SELECT_FIELDS, FIELD_LDAP_CN));

                    var creatorPk = new JObject();
                    creatorPk.Add(new JProperty(FIELD_FILE_MODIFY_USER_SID, FIELD_LDAP_OBJECT_SID));
                    creator.Add(new JProperty(PRIMARY_KEY_MAP, creatorPk));

                    var creatorAlias = new JObject();
                    creatorAlias.Add(new JProperty(FIELD_LDAP_CN, FIELD_FILE_MODIFY_USER_NAME));
                    creator.Add(new JProperty(ALIAS, creatorAlias));

                    creator.Add(new JProperty(TYPE, DATASOURCE));
                    creator.Add(new JProperty(VALUE, inventoryDsID.ToString()));

                    serialized_array.Add(creator);

                    var execute = new JObject();
                    execute.Add(new JProperty(SELECT_FIELDS, FIELD_LDAP_CN));

                    var executePk = new JObject();
                    executePk.Add(new JProperty(FIELD_FILE_EXECUTE_USER_SID, FIELD_LDAP_OBJECT_SID));
                    execute.Add(new JProperty(PRIMARY_KEY_MAP, executePk));

                    var executeAlias = new JObject();
                    executeAlias.Add(new JProperty(FIELD_LDAP_CN, FIELD_FILE_EXECUTE_USER_NAME));
                    execute.Add(new JProperty(ALIAS, executeAlias));

                    execute.Add(new JProperty(TYPE, DATASOURCE));
                    execute.Add(new JProperty(VALUE, inventoryDsID.ToString()));

                    serialized_array.Add(execute);

                    var write = new JObject();
                    write.Add(new JProperty(SELECT_FIELDS, FIELD_LDAP_CN));

                    var writePk = new JObject();
                    writePk.Add(new JProperty(FIELD_FILE_WRITE_USER_SID, FIELD_LDAP_OBJECT_SID));
                    write.Add(new JProperty(PRIMARY_KEY_MAP, writePk));

                    var writeAlias = new JObject();
                    writeAlias.Add(new JProperty(FIELD_LDAP_CN, FIELD_FILE_WRITE_USER_NAME));
                    write.Add(new JProperty(ALIAS, writeAlias));

                    write.Add(new JProperty(TYPE, DATASOURCE));
                    write.Add(new JProperty(VALUE, inventoryDsID.ToString()));

                    serialized_array.Add(write);

                    var listUser = new JObject();
                    listUser.Add(new JProperty(SELECT_FIELDS, FIELD_LDAP_CN));

                    var listUserPk = new JObject();
                    listUserPk.Add(new JProperty(FIELD_FILE_LIST_USER_SID, FIELD_LDAP_OBJECT_SID));
                    listUser.Add(new JProperty(PRIMARY_KEY_MAP, listUserPk));

                    var listUserAlias = new JObject();
                    listUserAlias.Add(new JProperty(FIELD_LDAP_CN, FIELD_FILE_LIST_USER_NAME));
                    listUser.Add(new JProperty(ALIAS, listUserAlias));

                    listUser.Add(new JProperty(TYPE, DATASOURCE));
                    listUser.Add(new JProperty(VALUE, inventoryDsID.ToString()));

                    serialized_array.Add(listUser);

                    var fullControl = new JObject();
                    fullControl.Add(new JProperty(SELECT_FIELDS, FIELD_LDAP_CN));

                    var fullControlPk = new JObject();
                    fullControlPk.Add(new JProperty(FIELD_FILE_FULLCONTROL_USER_SID, FIELD_LDAP_OBJECT_SID));
                    fullControl.Add(new JProperty(PRIMARY_KEY_MAP, fullControlPk));

                    var fullControlAlias = new JObject();
                    fullControlAlias.Add(new JProperty(FIELD_LDAP_CN, FIELD_FILE_FULLCONTROL_USER_NAME));
                    fullControl.Add(new JProperty(ALIAS, fullControlAlias));

                    fullControl.Add(new JProperty(TYPE, DATASOURCE));
                    fullControl.Add(new JProperty(VALUE, inventoryDsID.ToString()));

                    serialized_array.Add(fullControl);
                }

                // JArray.ToString writes indented JSON; this is the only place lookupParam is set,
                // so a failure at any earlier step leaves it null.
                lookupParam = serialized_array.ToString();
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(method, ex);
            }
            return lookupParam;
        }

        /// <summary>
        /// Returns the import source as name/value pairs: a remoteSolrs pair listing one collection
        /// URL per distinct cloud, followed by fixed query options and the default fields for the
        /// target datasource.
        /// </summary>
        internal NameValueMaps GetImportSourceUrl(int clientId, int tgtDatasourceId, List<SEProperty> properties)
        {
            string method = "EdiscoveryHelper:GetImportSourceUrl";
            Error err = new Error();
            NameValueMaps remote_solr_params = new NameValueMaps();
            remote_solr_params.nameValues = new List<NameValueMap>();
            // The builder starts with the remoteSolrs key so the finished string can be split on
            // '&' and then '=' into pairs at the end of the method.
            StringBuilder sourceUrl = new StringBuilder("remoteSolrs=");

            try
            {
                // Servers are grouped by cloudID and only the first of each group is kept, so two
                // entries for the same cloud contribute one URL.
                var ciServerList = SearchImpl.getCIServerForFSClientId(clientId).GroupBy(x => x.cloudID).Select(y => y.First());
                if(ciServerList != null)
                {
                    bool hasServer = false;
                    foreach (var ciServer in ciServerList)
                    {
                        if (!string.IsNullOrWhiteSpace(ciServer.cIServerURL))
                        {
                            LogUtil.getLogger().DebugLvl(method, 2, "CIServer for the client [{0}] is [{1}]"
                                , clientId
                                , ciServer.cIServerURL);
                            // A comma goes before every URL but the first added; servers with a
                            // blank URL are skipped and do not set hasServer. URLs A and B give
                            // remoteSolrs=A/solr/collection1,B/solr/collection1.
                            if (hasServer)
                            {
                                sourceUrl.Append(",");
                            }
                            sourceUrl.Append(string.Format("{0}/solr/collection1", ciServer.cIServerURL));
                            hasServer = true;
                        }
                        else
                        {
                            LogUtil.getLogger().DebugLvl(method, 1, "cIServerURL is null for client [{0}]"
                                , clientId);
                        }
                    }
                    // The query options and default fields are appended only when at least one URL
                    // was added; otherwise the string stays as the bare remoteSolrs key.
                    if (hasServer)
                    {
                        // The q option filters on the client id, so client 7 gives q=clid:7; every
                        // option here is a separate '&' piece and becomes its own pair below.
                        sourceUrl.Append(string.Format("&commit=true&wt=xml&withcontent=true&allFields=true&start=0&q=clid:{0}&nosort=true&excludeFields= &sortField=contentid&extractZippedFieldsDocs=true&useBinDoc=true", clientId));
                        // The default fields are built once and appended after the query string.
                        // They carry the target datasource id and the caller's properties.
                        var defaultsParams = GetDefaultFieldUrl(tgtDatasourceId, properties);
                        sourceUrl.Append("&");
                        sourceUrl.Append(defaultsParams);
                    }
                }
                else
                {
                    LogUtil.getLogger().DebugLvl(method, 1, "NoCiservers found for clientid [{0}]", clientId);
                }
            }
            catch (Exception ex)
            {
                // The error is recorded and logged, but the method still goes on to split whatever
                // was built before the exception.
                utils.AddMsgError((int)ERROR_CODE.UNEXPECTED_ERROR, "Error while importing data between datasources.Error Msg: " + ex.Message, method);
                LogUtil.getLogger().logException(method, ex);
            }

            LogUtil.getLogger().DebugLvl(method, 10, "cIServerURL for clientId [{0}] is [{1}]"
                                , clientId, sourceUrl.ToString());

            // Server URLs are joined with ',' in the remoteSolrs value, and the query string
            // follows once. Pieces are split on '&'.
            // With no servers, the only pair is "remoteSolrs" with an empty value.
            string[] remote_solr_parameters = sourceUrl.ToString().Split('&');

            foreach (var parameter in remote_solr_parameters)
            {
                // Splitting with a limit of 2 keeps any later '=' inside the value; a piece with
                // no '=' gets an empty value, and "excludeFields= " gets a single space.
                string[] key_value = parameter.Split(new[] { '=' }, 2);
                remote_solr_params.nameValues.Add(new NameValueMap() {
                    name = key_value[0],
                    value = key_value.Length > 1 ? key_value[1] : string.Empty
                });
            }
            
            return remote_solr_params;
        }
        /// <summary>
        /// Upgrade the DataSource based on the DatasourceId.
        /// </summary>
        public void Upgrade(int datasourceId)
        {
            string method = "EdiscoveryHelper:Upgrade";
            try
            {
                // Resolves the upgrade handler for the inventory entity type, passing this helper
                // and the current user id; a null handler means nothing runs and no error is
                // raised.
                AbstractEDiscoveryUpgrade abstractEDiscoveryUpgrade = AbstractEDiscoveryUpgrade.GetUpgradeEntityType(UpgradeEntityType.INVENTORY, this, UserId);
                abstractEDiscoveryUpgrade?.Upgrade(datasourceId);
            }
            catch (Exception ex)
            {
                // Exceptions from the upgrade are logged only; the caller gets no sign of failure.
                LogUtil.getLogger().logException(method, ex);
            }
            
        }
        /// <summary>
        /// Loads the datasource with edit capability for the current user; unlike the URL builders,
        /// failures reach the caller as exceptions.
        /// </summary>
        public DataSourceInfo GetDatasourceInfo(int dsId)
        {
            string method = "DatasourceHandler:GetDatasourceInfo";
            DataSourceInfo dataSourceInfo = null;

            try
            {
                Error err = new Error();
                dataSourceInfo = new DatasourceHandler().GetDataSourceInfo(UserId,
                                                                            dsId,
                                                                            DCubeCapability.EDIT,
                                                                            0,
                                                                            ref err);

                if (dataSourceInfo == null)
                {
                    // A null result becomes an exception carrying the lookup's error log message;
                    // the catch below logs it and rethrows it unchanged.
                    throw new Exception(err?.errLogMessage);
                }
            }
            catch (Exception exp)
            {
                LogUtil.getLogger().logException(method, exp);
                throw;
            }

            return dataSourceInfo;
        }

        /// <summary>
        /// Returns the configuration URL for the datasource's core, or an empty string; the checks
        /// run in order: lookup error, missing datasource, server not found, ping failure, blank
        /// core name.
        /// </summary>
        private string GetConfigFSDatasourceUrl(int datasourceId)
        {
            string method = "DatasourceHandler:GetConfigFSDatasourceUrl";

            Error err = new Error();
            string configUrl = string.Empty;

            try
            {
                DataSourceInfo dataSourceInfo = new DatasourceHandler().GetDataSourceInfo(UserId,
                                                                                            datasourceId,
                                                                                            DCubeCapability.EDIT,
                                                                                            0,
                                                                                            ref err);
                // An error code above zero from the lookup stops here with only a debug log; no
                // further error is recorded.
                if (err != null && err.errorCode > 0)
                {
                    LogUtil.getLogger().DebugLvl(method, 2, "Error occurred. {0}"
                        , err.errLogMessage);
                }
                else
                {
                    // A datasource id of 0 is treated the same as no datasource at all.
                    if (dataSourceInfo == null || dataSourceInfo.dataSourceId == 0)
                    {
                        err = utils.AddMsgError((int)ERROR_CODE.ERR_RESP_INVALID_PARAMS
                                    , string.Format("Invalid datasource information provided")
                                    , method);
                    }
                    else
                    {
                        // The server is chosen from the datasource's own cloud and client ids, not
                        // from the caller.
                        CIServer ciServer = SEACommonUtils.getSEAServer(dataSourceInfo.cloudID, dataSourceInfo.clientId);

                        // A server whose cloudID is 0 counts as not found; the message shows -1
                        // when no server object came back.
                        if (ciServer == null || ciServer.cloudID == 0)
                        {
                            err = utils.AddMsgError((int)ERROR_CODE.ERR_RESP_CISERVER_NOT_FOUND
                                                                    , string.Format("Not able to fetch server for cloudID [{0}] "
                                                                                                , ciServer != null ? ciServer.cloudID : -1)
                                                                    , method);
                        }
                        else if(!SEACommonUtils.SeaPingCheck(ciServer))
                        {
                            // Reached when the server exists but fails the ping check, so no URL
                            // is built for a server that cannot be reached.
                            err = utils.AddMsgError((int)ERROR_CODE.ERR_RESP_CISERVER_NOT_REACHABLE
                                                                    , string.Format("Not able to reach server [{0}] "
                                                                                                , ciServer != null ? ciServer.cIServerURL: "Empty/Null")
                                                                    , method);
                        }
                        else if (!string.IsNullOrWhiteSpace(dataSourceInfo.actualCoreName))
                        {
                            // CONFIG_EDISCOVERY_FS_DATASOURCE_URL takes the server URL as {0} and
                            // the core name as {1}. A blank core name skips this branch, leaving
                            // the result empty with no error recorded.
                            configUrl = string.Format(CONFIG_EDISCOVERY_FS_DATASOURCE_URL
                            , ciServer.cIServerURL
                            , dataSourceInfo.actualCoreName);

                            LogUtil.getLogger().DebugLvl(method, 10, "Config datasource url is [{0}]"
                                                , configUrl);
                        }
                    }
                    
                }
            }
            catch (Exception ex)
            {
                err = utils.AddMsgError((int)ERROR_CODE.UNEXPECTED_ERROR, "Error while importing data between datasources.Error Msg: " + ex.Message, method);
                LogUtil.getLogger().logException(method, ex);
            }

            return configUrl;
        }

        /// <summary>
        /// Runs the same lookup, server and ping checks as GetConfigFSDatasourceUrl; only the URL
        /// formed at the end differs, and any failure yields an empty string.
        /// </summary>
        internal string GetImportTargetUrl(int datasourceId)
        {
            string method = "DatasourceHandler:GetImportTargetUrl";

            Error err = new Error();
            string importUrl = string.Empty;

            try
            {
                DataSourceInfo dataSourceInfo = new DatasourceHandler().GetDataSourceInfo(UserId,
                                                                                            datasourceId,
                                                                                            DCubeCapability.EDIT,
                                                                                            0,
                                                                                            ref err);
                if (err != null && err.errorCode >0)
                {
                    LogUtil.getLogger().DebugLvl(method, 2, "Error occurred. {0}"
                        , err.errLogMessage);
                }
                else
                {
                    if (dataSourceInfo == null || dataSourceInfo.dataSourceId == 0)
                    {
                        err = utils.AddMsgError((int)ERROR_CODE.ERR_RESP_INVALID_PARAMS
                                    , string.Format("Invalid datasource information provided")
                                    , method);
                    }
                    else
                    {
                        CIServer ciServer = SEACommonUtils.getSEAServer(dataSourceInfo.cloudID, dataSourceInfo.clientId);

                        if (ciServer == null || ciServer.cloudID == 0)
                        {
                            err = utils.AddMsgError((int)ERROR_CODE.ERR_RESP_CISERVER_NOT_FOUND
                                                                    , string.Format("Not able to fetch server for cloudID [{0}] "
                                                                                                , ciServer != null ? ciServer.cloudID : -1)
                                                                    , method);
                        }
                        else if (!SEACommonUtils.SeaPingCheck(ciServer))
                        {
                            err = utils.AddMsgError((int)ERROR_CODE.ERR_RESP_CISERVER_NOT_REACHABLE
                                                                    , string.Format("Not able to reach server [{0}] "
                                                                                                , ciServer != null ? ciServer.cIServerURL : "Empty/Null")
                                                                    , method);
                        }
                        else if (!string.IsNullOrWhiteSpace(dataSourceInfo.actualCoreName))
                        {
                            // For server URL S and core C the result is S/solr/rest/C/import?,
                            // ending in '?'.
                            importUrl = $"{ciServer.cIServerURL}/solr/rest/{dataSourceInfo.actualCoreName}/import?";

                            LogUtil.getLogger().DebugLvl(method, 10, "Import targer url is [{0}]"
                                                , importUrl);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                err = utils.AddMsgError((int)ERROR_CODE.UNEXPECTED_ERROR, "Error while importing data between datasources.Error Msg: " + ex.Message, method);
                LogUtil.getLogger().logException(method, ex);
            }

            return importUrl;
        }

        /// <summary>
        /// Posts the processor configuration for the datasource type to the core's config URL. The
        /// result is true once a config URL was found, whether or not a JSON body was built or the
        /// post succeeded.
        /// </summary>
        internal bool ConfigEDiscoveryDatasource(int datasourceId, SEDSType type, bool enableProcessor)
        {
            string method = "DatasourceHandler:ConfigEDiscoveryDatasource";

            bool disabledProcessors = false;
          
            try
            {
                // An empty URL from the lookup skips all work and returns false.
                string url = GetConfigFSDatasourceUrl(datasourceId);

                if (!string.IsNullOrWhiteSpace(url))
                {
                    string errorResponse = string.Empty;
                    // The processor configuration is chosen by the datasource type;
                    // enableProcessor is passed through to decide what JSON is produced.
                    string configProcessor = BaseEDiscoverySolrConfigProcessor.CreateInstance(type)
                                                                .GetConfigProcessor(enableProcessor);
                   
                    if(!string.IsNullOrWhiteSpace(configProcessor))
                    {
                        LogUtil.getLogger().DebugLvl(method, 4, "Config Processor JSON [{0}] "
                                                , configProcessor);

                        // The response and error response are only logged; neither changes the
                        // return value.
                        string response = HttpUtil.Post(url, configProcessor, "application/json", ref errorResponse, false, false);

                        LogUtil.getLogger().DebugLvl(method, 4, "Config datasource Response [{0}], ErrorResp [{1}] "
                                                , response, errorResponse);
                    }
                    else
                    {
                        LogUtil.getLogger().DebugLvl(method, 4, "Config Processor JSON is empty [{0}] "
                                                , configProcessor);
                    }
                    // Set even when the processor JSON was blank and nothing was posted.
                    disabledProcessors = true;
                }
            }
            catch(Exception exp)
            {
                LogUtil.getLogger().logException(method, exp);
                // Failures in creating the processor or posting are logged, then replaced by a new
                // exception naming the datasource id; the original stack trace appears only in the
                // log.
                throw new Exception("Unable to configure EDiscoveryDatasource for the datasoureid:" + datasourceId.ToString());
            }
            return disabledProcessors;
        }

        /// <summary>
        /// Builds '&amp;'-joined parameters that set values on imported documents: the datasource
        /// id, IsProtected=1 and ContentIndexingStatus=1, then one pair per recognised property.
        /// </summary>
        private string GetDefaultFieldUrl(int fsDSId, List<SEProperty> properties)
        {
            StringBuilder defaultField = new StringBuilder();
            defaultField.Append("solr.fm.ds=");
            defaultField.Append(fsDSId);
            defaultField.Append("&solr.cv.literal.IsProtected=");
            defaultField.Append("1");
            defaultField.Append("&solr.cv.literal.ContentIndexingStatus=");
            defaultField.Append("1");
            // Only four property names are recognised, compared case-sensitively; others are
            // skipped, and repeated names add repeated pairs. With id 12 and a token property t1
            // the result is
            // solr.fm.ds=12&solr.cv.literal.IsProtected=1&solr.cv.literal.ContentIndexingStatus=1&token=t1.
            foreach (var field in properties)
            {
                // Country code and country name go out under renamed literal keys, while token and
                // operation_type go out under their own names.
                if (string.Compare(field.propertyName, FIELD_LDAP_COUNTRY_CODE) == 0)
                {
                    defaultField.Append("&solr.cv.literal.CountryCode=");
                    defaultField.Append(field.propertyValue);
                }
                else if (string.Compare(field.propertyName, FIELD_LDAP_CO) == 0)
                {
                    defaultField.Append("&solr.cv.literal.CountryName=");
                    defaultField.Append(field.propertyValue);
                }
                else if (string.Compare(field.propertyName, "token") == 0)
                {
                    defaultField.Append("&");
                    defaultField.Append(field.propertyName);
                    defaultField.Append("=");
                    defaultField.Append(field.propertyValue);
                }
                else if (string.Compare(field.propertyName, "operation_type") == 0)
                {
                    defaultField.Append("&");
                    defaultField.Append("operation_type");
                    defaultField.Append("=");
                    defaultField.Append(field.propertyValue);
                }
            }
            return defaultField.ToString();
        }

        /// <summary>
        /// Writes one external property onto a datasource; it reads the datasource first to supply
        /// its id and type in the update request.
        /// </summary>
        private int UpdatePropertyForDatasource(int datasourceId, string propertyName, string propertyValue)
        {
            string method = "DatasourceHandler:UpdatePropertyForDatasource";
            int errorCode = 0;

            DatasourceHandler handler = new DatasourceHandler();
            // When this lookup returns null nothing is written and 0 is returned, the same code as
            // a successful update.
            DataSourceInfo dInfo = handler.GetDataSourceInfo(UserId, datasourceId);

            if (dInfo != null)
            {
                SEDataSource seDS = new SEDataSource
                {
                    datasourceId = dInfo.dataSourceId,
                    datasourceType = dInfo.dataSourceType,
                    properties = new List<SEProperty>()
                                                    {
                                                        new SEProperty() {
                                                            propertyName = propertyName,
                                                            propertyValue = propertyValue
                                                        }
                                                    }
                };

                dbDatasourceHandler dbHandler = new dbDatasourceHandler();

                string message = "";
                // UpdateDSExternalProperty returns a code that is passed back as is; a value above
                // zero is logged as a failure with the returned message. Exceptions are not caught
                // here and reach the caller.
                errorCode = dbHandler.UpdateDSExternalProperty(seDS,
                                                                UserId,
                                                                ref message);

                if (errorCode > 0)
                {
                    LogUtil.getLogger().DebugLvl(method, 1, "Error while updating datasource properties, dsid[{0}], Error[{1}]", datasourceId, message);
                }
                else
                {
                    LogUtil.getLogger().DebugLvl(method, 4, "Successfully updated properties for data source[{0}] , propertyName[{1}] , value[{2}]", datasourceId, propertyName, propertyValue);
                }
            }

            return errorCode;
        }


        /// <summary>
        /// Starts or stops an import from the client's indexing servers into the target datasource.
        /// It returns a fresh Error when every step passes, or the Error built by AddMsgError at
        /// the first failed step.
        /// </summary>
        public Error ImportDataBetweenDatasource(int tgtDatasourceId, int fsClientId, List<SEProperty> properties, bool stopJob = false)
        {
            string method = "DatasourceHandler:ImportDataBetweenDatasource";
            Error err = new Error();

            LogUtil.getLogger().DebugLvl(method, 4, "Request received for importing data from [{0}] to [{1}]"
                                                , fsClientId, tgtDatasourceId);
            try
            {
                // An empty target URL, from any failed check in GetImportTargetUrl, stops the
                // import before any request is made.
                string targetUrl = GetImportTargetUrl(tgtDatasourceId);

                if (!string.IsNullOrWhiteSpace(targetUrl))
                {
                    // get Source URL
                    NameValueMaps nvMaps = null;
                    // operation_type is START unless stopJob is set, in which case it is "stop";
                    // the value reaches the request through GetDefaultFieldUrl.
                    string operation_type = START;
                    if (stopJob)
                    {
                        operation_type = "stop";
                    }

                    // The entry is added to the caller's own list, so the list passed in keeps it
                    // after the call; a null list throws and lands in the catch below.
                    properties.Add(new SEProperty() { propertyValue = operation_type, propertyName = "operation_type" });

                    nvMaps = GetImportSourceUrl(fsClientId, tgtDatasourceId, properties);

                    if (nvMaps?.nameValues?.Count > 0)
                    {
                        //// Call Processor
                        DM2ProcessImportResults processor = new DM2ProcessImportResults(targetUrl, nvMaps);
                        // The processor receives the target URL and the source pairs. When Execute
                        // returns true, its token and startTime are read into the stored settings.
                        if (processor.Execute())
                        {
                            List<SEProperty> sEProperties = new List<SEProperty>();

                            // Only the first country code and the first country name are kept;
                            // operation_type and any token passed in by the caller are not stored.
                            // A property with a null name makes CompareTo throw, which the catch
                            // below records.
                            SEProperty countryCodeProperty = properties.Find(x => (x.propertyName.CompareTo(FIELD_LDAP_COUNTRY_CODE)) == 0);

                            if (countryCodeProperty != null)
                                sEProperties.Add(countryCodeProperty);

                            SEProperty countryNameProperty = properties.Find(x => (x.propertyName.CompareTo(FIELD_LDAP_CO)) == 0);
                            
                            if (countryNameProperty != null)
                                sEProperties.Add(countryNameProperty);

                            // The token from the processor is stored only when it is not blank,
                            // and it also goes into the settings object's own token field.
                            if (!string.IsNullOrWhiteSpace(processor.token))
                            {
                                sEProperties.Add(new SEProperty() { propertyName = "token", propertyValue = processor.token });
                            }
                            
                            // The settings are serialized with Json.NET and saved as the
                            // importSettings property of the target datasource. The update's
                            // return code is not checked, so err stays the fresh Error.
                            string importSettings = JsonConvert.SerializeObject(new ComplianceAppImportSettings() { fsClientId = fsClientId, properties = sEProperties, token = processor.token , startTime = processor.startTime});
                            //// Update the datasource properties
                            UpdatePropertyForDatasource(tgtDatasourceId, "importSettings", importSettings);
                        }
                        else
                        {
                            err = utils.AddMsgError((int)ERROR_CODE.UNEXPECTED_ERROR, "Failed to process the import response result.", method);
                        }
                    }
                    else
                    {
                        err = utils.AddMsgError((int)ERROR_CODE.UNEXPECTED_ERROR, "Error getting GetImportSourceUrl.", method);
                    }
                }
                else
                {
                    err = utils.AddMsgError((int)ERROR_CODE.UNEXPECTED_ERROR, "Error getting GetImportTargetUrl.", method);
                }
            }
            catch (Exception ex)
            {
                // Any exception here, including one thrown by UpdatePropertyForDatasource, becomes
                // an unexpected-error result instead of propagating.
                err = utils.AddMsgError((int)ERROR_CODE.UNEXPECTED_ERROR, "Error while importing data between datasources.Error Msg: " + ex.Message, method);
                LogUtil.getLogger().logException(method, ex);
            }

            return err;
        }
    }
}
