/*
 * Validates and rewrites data source configuration for search services, and runs the follow-up
 * steps after a data source is created or deleted. HTTP create requests are checked so their URL
 * cannot point at a Solr core of an existing collection. Data blending template settings are
 * turned into a lookupparams property, which RetrieveLookupSchemaAndDelete later strips of schemas
 * and fills with Solr URLs. PostProcessDatasource and PostDeleteOperationForDS share the data cube
 * client held in iDatCubeClient, so one helper instance keeps the client built from the first
 * createclient value it sees unless GetDataCubleClientInterface is called again.
 */
using com.pelvevel.biz.common;
using static com.pelvevel.biz.common.utils;
using com.pelvevel.biz.DataSource;
using com.pelvevel.biz.sea;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebDB.sea;
using DM2WebLib;
using DM2WebLib.Utils;
using EVGuiMsg;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using com.pelvevel.biz.sea.DCubeDataContract;
using com.pelvevel.biz.Async;
using System.Collections.Concurrent;
using CVIMCommon;
using com.pelvevel.biz.reportingApis;
using CvEntitiesMsg;
using CVQAPICsWrapperStandard;
using ListOperationType = AppMsg.ListOperationType;
using System.Web;
using Associations = AppMsg.Associations;
using SharePointContents = AppMsg.SharePointContents;
using SubClientContents = AppMsg.SubClientContents;
using SubClientInfo = AppMsg.SubClientInfo;
using UpdateSubClientPropertiesRequest = AppMsg.UpdateSubClientPropertiesRequest;
using DataCubeClientFactory = com.pelvevel.biz.com.pelvevel.biz.sea.DataCubeClientFactory;

namespace com.pelvevel.biz.DataSource.util
{
    /**
     * This class contains all the helper methods required for the data source configuration. All the configurations
     * specific to the search services in the cloud are to be placed in this class.
     */
    public class DataSourceConfigurationHelper
    {
        /// <summary>
        /// Reads data source info and properties; it is created once per helper and used by the
        /// blending, lookup and post-process methods.
        /// </summary>
        private DatasourceHandler dsHandler;
        /// <summary>
        /// Data cube client, null until GetDataCubleClientInterface runs; the post-create and
        /// post-delete paths build it only while it is still null, so a later, different
        /// createclient value does not replace it.
        /// </summary>
        IDataCubeClient iDatCubeClient;

        public DataSourceConfigurationHelper()
        {
            dsHandler = new DatasourceHandler();
        }
        /**
         * Validates datasource create request and returns false if any violations are found
         */
        public bool IsValidCreateRequest(SEDataSource ds, ref Error error)
        {
            Boolean result = true;
            // Only HTTP sources with at least one property are checked; every other request,
            // including one with null or empty properties, counts as valid.
            if ((ds.datasourceType == SEDSType.SEDST_HTTP) && (ds.properties != null) && ds.properties.Any())
            {
                // Single throws InvalidOperationException when the properties hold no webUrl entry
                // or more than one, and nothing here catches it.
                var webUrl = ds.properties.Single(property => property.propertyName == "webUrl").propertyValue;
                result = IsValidUrlForHttpDs(webUrl, ref error);
            }
            return result;
        }
        /**
         * Checks if the given url is valid for creating the HTTP data source
         */
        public Boolean IsValidUrlForHttpDs(String url, ref Error error)
        {
            Boolean result = true;
            try
            {
                // The Uri constructor throws for a null, relative or malformed URL; the catch
                // below turns that into error 10999 and a false result.
                var uri = new Uri(url);
                var urlSplit = uri.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
                if (urlSplit.Length > 1 && urlSplit[0] == "solr")
                {
                    var coreName = urlSplit[1];
                    var repository = new dbCollectionHandler();
                    // The Solr admin path is rejected by name, case-insensitively, while any other
                    // core is rejected only if a collection of that name exists; paths not
                    // starting with solr, or holding solr alone, pass.
                    if (coreName.Equals("admin", StringComparison.OrdinalIgnoreCase) || repository.IsCollectionExists(coreName))
                    {
                        LogUtil.getLogger().DebugLvl("DataSourceConfigurationHelper:IsValidUrlForHttpDs", 2, "Index server url " + url + " is prohibited");
                        // Sets error only on rejection; when the URL passes, error keeps whatever
                        // value the caller passed in.
                        error = AddMsgError(10998, "Index server url usage prohibited for security reasons", "DataSourceConfigurationHelper:IsValidUrlForHttpDs");
                        result = false;
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException("DataSourceConfigurationHelper:IsValidUrlForHttpDs", e);
                error = AddMsgError(10999, "Error while validating the url", "DataSourceConfigurationHelper:IsValidUrlForHttpDs");
                result = false;
            }
            return result;
        }
        /**
         * Processes the datablending template configuration
         */
        public void ProcessDataBlendingTemplateReq(int userId, SEDataSource ds)
        {
            try
            {
                // Does nothing unless the data source carries a datablendingtemplateconfig
                // property; the property list is edited in place, so the caller's ds object sees
                // the result.
                if (ds != null && ds.properties != null && ds.properties.Any())
                {
                    var jsonIndex = ds.properties.FindIndex(prop => prop.propertyName.Equals("datablendingtemplateconfig"));
                    if (jsonIndex != -1)
                    {
                        var lookUpParams = new JArray();
                        // The expected value is a JSON array of objects such as [{"templateId": 3,
                        // "dsId": 12}], pairing a blending template with the data source it should
                        // look up.
                        var jsonDataBlendingConfig = JArray.Parse(ds.properties.ElementAt(jsonIndex).propertyValue);
                        // Entries lacking templateId are left out of the database lookup.
                        List<int> datablendingTemplateIds = jsonDataBlendingConfig.Where(jobject => jobject["templateId"] != null).Select(jobject => jobject.Value<int>("templateId")).ToList();

                        //fetch the template info from database for the given data blending template ids
                        Dictionary<int, DataRow> dataBlendingTemplateInfo = GetTemplateDetailsFromDB(datablendingTemplateIds);
                        // When no template is found, no lookup entries are built, but the config
                        // property and any old lookupparams are still removed below.
                        if (dataBlendingTemplateInfo != null && dataBlendingTemplateInfo.Any())
                        {
                            foreach (JObject jsonTemplate in jsonDataBlendingConfig.Children())
                            {
                                JToken dataBlendingToken = jsonTemplate;
                                var templateId = dataBlendingToken.Value<int>("templateId");
                                var dsId = dataBlendingToken.Value<int>("dsId");
                                // Each entry must pass these checks in turn or it is skipped with
                                // a debug log: the template exists, it is SETT_ACTIVE, its source
                                // type equals this data source's type, and dsId names a data
                                // source readable by userId whose type equals the template's
                                // destination type.
                                if (dataBlendingTemplateInfo.ContainsKey(templateId))
                                {
                                    //get the template info from dictionary for the current template id
                                    var templateInfo = dataBlendingTemplateInfo[templateId];
                                    SEDSType templateDSType = DataSourceConfigurationUtil.ParseDataSourceType(templateInfo.Field<int>("SourceDsType").ToString());
                                    SETemplateType templateType = DataSourceConfigurationUtil.ParseTemplateType(templateInfo.Field<int>("TemplateType").ToString());
                                    //process only active data source templates
                                    if (!templateType.Equals(SETemplateType.SETT_ACTIVE))
                                    {
                                        LogUtil.getLogger().DebugLvl("DataSourceConfigurationHelper:ProcessDataBlendingTemplateReq", 1, String.Format("Invalid template with id [{0}] of [{1}] type", templateId, templateType));
                                        continue;
                                    }
                                    //if the data blending template's source type is not the current DS type, then skip the current template
                                    if (!templateDSType.Equals(ds.datasourceType))
                                    {
                                        LogUtil.getLogger().DebugLvl("DataSourceConfigurationHelper:ProcessDataBlendingTemplateReq", 1, String.Format("Data blending template with id [{0}] not valid for source type [{1}]", templateId, templateDSType));
                                        continue;
                                    }
                                    SEDSType dataBlendingTemplateDestType = DataSourceConfigurationUtil.ParseDataSourceType(templateInfo.Field<int>("DestinationDsType").ToString());

                                    //Validate the given data source id
                                    var sourceDSInfo = dsHandler.GetDataSourceInfo(userId, dsId);
                                    // The returned id is compared as well, so a lookup that
                                    // returns a different data source counts as missing.
                                    if ((sourceDSInfo == null) || (sourceDSInfo.dataSourceId != dsId))
                                    {
                                        LogUtil.getLogger().DebugLvl("DataSourceConfigurationHelper:ProcessDataBlendingTemplateReq", 1, String.Format("Data source with id [{0}] does not exist for data blending template with id [{1}]", dsId, templateId));
                                        continue;
                                    }
                                    //check the source data source type is valid for the data blending template that we are processing now
                                    if ((!dataBlendingTemplateDestType.Equals(sourceDSInfo.dataSourceType)))
                                    {
                                        LogUtil.getLogger().DebugLvl("DataSourceConfigurationHelper:ProcessDataBlendingTemplateReq", 1, String.Format("Data blending template with id [{0}] not valid for destination data source type [{1}]", templateId, dataBlendingTemplateDestType));
                                        continue;
                                    }

                                    // A template with null or empty TemplateProperties passes the
                                    // checks but adds no lookup entry.
                                    string serializedPropertiesString = templateInfo.Field<string>("TemplateProperties") ?? "";
                                    if (!string.IsNullOrEmpty(serializedPropertiesString))
                                    {
                                        var blendedPropXmlDoc = new XmlDocument();
                                        blendedPropXmlDoc.LoadXml(serializedPropertiesString);
                                        // SerializeXmlNode wraps the XML in an object keyed by its
                                        // root element, so the stored XML must have
                                        // blendingProperties as its root; for example
                                        // <blendingProperties><type>x</type></blendingProperties>
                                        // yields {"type": "x"}.
                                        var blendedPropJson = (JObject)JObject.Parse(JsonConvert.SerializeXmlNode(blendedPropXmlDoc))["blendingProperties"];
                                        // value and templateId are set after the conversion,
                                        // overwriting any same-named elements from the stored XML;
                                        // RetrieveLookupSchemaAndDelete later parses value as the
                                        // lookup data source id.
                                        blendedPropJson["value"] = dsId;
                                        blendedPropJson["templateId"] = templateId;
                                        lookUpParams.Add(blendedPropJson);
                                    }
                                }
                                else
                                {
                                    LogUtil.getLogger().DebugLvl("DataSourceConfigurationHelper:ProcessDataBlendingTemplateReq", 1, String.Format("Data blending template with id [{0}] doesn't exist", templateId));
                                    continue;
                                }
                            }
                        }
                        else
                        {
                            LogUtil.getLogger().DebugLvl("DataSourceConfigurationHelper:ProcessDataBlendingTemplateReq", 1, "No entries found in DB for the data blending template ids " + String.Join(",", datablendingTemplateIds));
                        }
                        //Remove the datablendingtemplateconfig from the list of properties
                        ds.properties.RemoveAt(jsonIndex);
                        // The lookupparams index is searched only after the config entry is
                        // removed, because RemoveAt shifts later entries and an index taken
                        // earlier could point one place too far.
                        var jsonLookupParamIndex = ds.properties.FindIndex(prop => prop.propertyName.Equals("lookupparams"));

                        //Remove the lookupparams from the list of properties if it exists
                        if (jsonLookupParamIndex != -1)
                        {
                            // Any lookupparams already on the request is dropped, so the blending
                            // templates replace it entirely, even when none of them produced an
                            // entry.
                            ds.properties.RemoveAt(jsonLookupParamIndex);
                        }
                        //Add blendedConfig if there are any
                        if (lookUpParams.Any())
                        {
                            // The new entry is appended at the end of the property list, with the
                            // JSON array serialized as its value.
                            ds.properties.Add(new() { propertyName = "lookupparams", propertyNameSEA = "lookupparams", propertyValue = SEACommonUtils.SerializeJson(lookUpParams) });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Parse, XML and lookup failures are only logged, and the request keeps whatever
                // properties it holds at that point.
                LogUtil.getLogger().logException("DataSourceConfigurationHelper:ProcessDataBlendingTemplateReq", e);
            }
        }
        /**
         * Retrieve the schema for the attached lookup's and remove it from the lookup params
         */
        public JObject RetrieveLookupSchemaAndDelete(int userId, SEDataSource ds)
        {
            // Local helper that adds the token when it is absent and replaces it when present.
            void UpdateToken(JObject jsonObj, string tokenName, JToken value)
            {
                if (jsonObj[tokenName] == null)
                {
                    jsonObj.Add(tokenName, value);
                }
                else
                {
                    jsonObj[tokenName] = value;
                }
            };
            // The result maps each lookup data source id, as a string, to its merged column
            // schema; it stays empty when there is no lookupparams property.
            var lookupSchema = new JObject();
            if (ds != null && ds.properties != null && ds.properties.Any())
            {
                var jsonLookupParamIndex = ds.properties.FindIndex(prop => prop.propertyName.Equals("lookupparams"));
                if (jsonLookupParamIndex != -1)
                {
                    var jsonLookupParams = JArray.Parse(ds.properties.ElementAt(jsonLookupParamIndex).propertyValue);
                    if (jsonLookupParams.Any())
                    {
                        bool hasLookupUrlDetails = false;
                        // Only object elements are visited; Children<JObject>() skips array
                        // elements of any other kind.
                        foreach (JObject jsonLookupParam in jsonLookupParams.Children<JObject>())
                        {
                            var schema = (JObject)jsonLookupParam["schema"];
                            var lookupId = (string)jsonLookupParam["value"];
                            var templateType = (string)(jsonLookupParam["type"] ?? string.Empty);
                            // int.Parse throws when value is missing or not numeric, and this
                            // method has no catch, so the exception reaches the caller; the data
                            // source lookup also runs for entries that carry no schema.
                            var sourceDSInfo = dsHandler.GetDataSourceInfo(userId, int.Parse(lookupId));

                            if (schema != null)
                            {
                                // Several entries may share one lookup id, and their schemas are
                                // merged into the first cached object, keeping the first-seen
                                // definition of each column; schemas {a:1} then {a:2, b:3} for id
                                // 5 give lookupSchema["5"] = {a:1, b:3}.
                                var templateCachedSchema = (JObject)lookupSchema[lookupId];
                                if (templateCachedSchema != null)
                                {
                                    foreach (var schemaCol in schema)
                                    {
                                        if (templateCachedSchema[schemaCol.Key] == null)
                                        {
                                            templateCachedSchema[schemaCol.Key] = schemaCol.Value;
                                        }
                                    }
                                }
                                lookupSchema[lookupId] = templateCachedSchema ?? schema;
                                //Remove the schema from the lookup param
                                jsonLookupParam.Remove("schema");
                                hasLookupUrlDetails = true;
                            }

                            if (sourceDSInfo != null)
                            {
                                // Each lookup that resolves to a data source gets the Solr URL of
                                // that source's collection core and sourceType solr, replacing any
                                // earlier values.
                                String solrUrl = SEACommonUtils.getSolrCoreURL(sourceDSInfo.cloudID, CollectionHandler.GetCollectionName(sourceDSInfo), sourceDSInfo.clientId);
                                UpdateToken(jsonLookupParam, "url", solrUrl);
                                UpdateToken(jsonLookupParam, "sourceType", "solr");
                                hasLookupUrlDetails = true;
                            }
                        }
                        //Remove the original lookup config from the properties
                        if (hasLookupUrlDetails)
                        {
                            // The property is rewritten only when some entry changed; it is
                            // removed and re-added, so it moves to the end of the property list.
                            ds.properties.RemoveAt(jsonLookupParamIndex);
                            //Add the modified lookupparams to the properties
                            ds.properties.Add(new () { propertyName = "lookupparams", propertyNameSEA = "lookupparams", propertyValue = SEACommonUtils.SerializeJson(jsonLookupParams) });
                        }
                    }
                }
            }
            // Callers get the schemas, while ds keeps the stripped and URL-filled parameters.
            return lookupSchema;
        }
        //properties Information Required.crawlType etc to identify whether its share file or files.
        public Error PostDeleteOperationForDS(int userId, int datasourceId, Dictionary<string, string> dsProperties,
            DM2ContentIndexingMsg.SECollectionInfo collectionInfo)
        {
            // Runs up to three clean-up steps after a data source is deleted: resetting the pseudo
            // client's subclient-to-core association, emptying SharePoint subclient content after
            // a full crawl, and clearing GDPR proxy servers on a database instance; it returns
            // null when neither of the first two steps sets an error.
            var logKeyTag = "DataSourceConfigurationHelper:PostDeleteOperationForDS";
            LogUtil.getLogger().DebugLvl(logKeyTag, 1, String.Format("Performing post delete datasource process for id {0}", datasourceId));
            DM2ContentIndexingMsg.Error error = null;
            var archiverClient = DatasourceHandler.GetPropertyUtil(dsProperties,
                "createclient", null);
            var subclientId = DatasourceHandler.GetPropertyUtil(dsProperties,
                "subclientid", null);
            //PG client id no constant defined in SEValidProperty
            var pgPsuedoClientId = DatasourceHandler.GetPropertyUtil(dsProperties,
                "pseudoclientid");
            var crawlType = DatasourceHandler.GetPropertyUtil(dsProperties,
                "crawltype", null);

            // The association reset is attempted only for pseudo client data sources, and only
            // when a subclientid property is present and a data cube client was obtained from the
            // createclient value.
            if (!String.IsNullOrEmpty(pgPsuedoClientId))
            {
                if (iDatCubeClient == null)
                {
                    GetDataCubleClientInterface(archiverClient);
                }
                if (!String.IsNullOrEmpty(subclientId) && iDatCubeClient != null)
                {
                    if (!iDatCubeClient.resetSubclientToCoreAssociation(subclientId))
                    {
                        // A failed reset sets 10626 and, through the check below, also stops the
                        // SharePoint content step.
                        error = AddMsgError(10626,
                            "Error occurred resetting subclient to core association", logKeyTag);
                    }
                }
                else
                {
                    LogUtil.getLogger().DebugLvl(logKeyTag, 1,
                        String.Format("No Subclient association found for the current clientid [{0}], datasource [{1}]",
                            pgPsuedoClientId,
                            datasourceId));
                }
            }

            DCubeCrawlType dCubeCrawlType = default;
            // collectionInfo must not be null; only the first entry of its datasources list
            // decides the type, and a null or empty list gives SET_UNKNOWN, which skips the
            // SharePoint step.
            SEDSType datasourceType = collectionInfo.datasources?.Count > 0 ? collectionInfo.datasources[0].datasourceType : SEDSType.SET_UNKNOWN;
            int subclientIntValue = 0;
            // Enum.TryParse accepts either the member name or its numeric value and fails on null.
            // The step runs only for SharePoint with a full crawl and a positive numeric subclient
            // id, and its result replaces error, so even a success leaves a non-null Error.
            if ((error?.errorCode ?? 0) == 0 && datasourceType == SEDSType.SET_SHAREPOINT && Enum.TryParse(crawlType, out dCubeCrawlType) && dCubeCrawlType == DCubeCrawlType.DCCT_FULLCRAWL
                && int.TryParse(subclientId, out subclientIntValue) && subclientIntValue > 0)
            {
                error = EmptySPSubclientContent(userId, subclientIntValue);
            }

            string dbInstanceIdString = DatasourceHandler.GetPropertyUtil(dsProperties,
                "dbinstanceid", null);
            var retrievedInstanceId = 0;
            // GDPR proxy clean-up runs regardless of earlier errors; a non-numeric dbinstanceid
            // parses to 0, and it is skipped along with non-positive ids.
            if (!string.IsNullOrEmpty(dbInstanceIdString))
            {
                int.TryParse(dbInstanceIdString, out retrievedInstanceId);
                if (retrievedInstanceId > 0)
                {
                    var comServerHandler = new dmClient();
                    var existingProxies = comServerHandler.getInstancePropertyValue(retrievedInstanceId,
                        "GDPR Proxy Servers");
                    // The property is overwritten with an empty string only when it currently
                    // holds a value; a failed write is logged and does not change the returned
                    // error.
                    if (!string.IsNullOrEmpty(existingProxies) &&
                        !comServerHandler.SetInstanceProperty(retrievedInstanceId, "GDPR Proxy Servers", "", (int)SEA_DB_INSTANCE_PROPERTIES_TYPE.SEA_STRING_TYPE,
                            (int)SEA_DB_INSTANCE_PROPERTIES_RW_STATUS.SEA_ALL))
                    {
                        LogUtil.getLogger().DebugLvl(logKeyTag, 1,
                            $"Failed to update GDPR Proxy Servers for DB instance [{retrievedInstanceId}], datasource [{datasourceId}]");
                    }
                }
            }

            return error;
        }
        /*
        * Sets the data cube client based on the client type
        */

        public void GetDataCubleClientInterface(string clientType)
        {
            // Replaces any existing client with the one the factory builds for the given
            // createclient value.
            iDatCubeClient = DataCubeClientFactory.createAndReturnObj(clientType);
        }
        public void PostProcessDatasource(int userId, int datasourceId, SEDSType dsType, bool createMode, ref GetCollectionsResp collectionInformation)
        {
            var LOG_KEY_TAG = "DataSourceConfigurationHelper:PostProcessDatasource";
            using (new TimerLog(LogUtil.getLogger(), LOG_KEY_TAG, 1, "Post process call "))
            {
                try
                {
                    // Data blending sources get no default search handler; all other types get
                    // one, and a failure to create it is only logged.
                    if (dsType != SEDSType.SET_DATABLENDING)
                    {
                        var searchHandler = new SearchHandler();
                        var handlerInfResp = searchHandler.CreateDefaultHandlerObject(datasourceId, dsType, userId);
                        if (handlerInfResp != null && handlerInfResp.handlerInfos != null && handlerInfResp.handlerInfos.Any())
                        {
                            int handlerId = handlerInfResp.handlerInfos[0].handlerId;
                            LogUtil.getLogger().DebugLvl(LOG_KEY_TAG, 2, String.Format("Default handlerid for datasourceid {0} is {1}", datasourceId, handlerId));
                        }
                        else
                        {
                            LogUtil.getLogger().DebugLvl(LOG_KEY_TAG, 1, string.Format("Default handler couldn't be created for datasourceid [{0}], dstype [{1}], userId [{2}]", datasourceId, dsType, userId));
                        }
                    }

                    /* Creates A Pseudoclient and sets pg property with datasource id */
                    var createClient = dsHandler.GetDataSourceProperties(datasourceId, new List<String>() { "createclient", "crawltype", "clientgroupid" });
                    var archiverClient = DatasourceHandler.GetPropertyUtil(createClient,
                        "createclient", null);
                    // A missing or non-numeric clientgroupid gives 0, meaning no client group, and
                    // a missing or non-numeric crawltype counts as a full crawl.
                    var pseudoClientGrpId = int.TryParse(DatasourceHandler.GetPropertyUtil(createClient, "clientgroupid", null), out int groupID) ? groupID : 0;
                    var crawlType = int.TryParse(DatasourceHandler.GetPropertyUtil(createClient,
                        "crawltype", null), out int crawlTypeId) ? crawlTypeId : (int)DCubeCrawlType.DCCT_FULLCRAWL;
                    // Pseudo client work needs a createclient value and is skipped for share-file,
                    // OneDrive attribute and active full crawl types.
                    if (!string.IsNullOrEmpty(archiverClient) && crawlType != (int)DCubeCrawlType.DCCT_SHAREFILE && crawlType != (int)DCubeCrawlType.DCCT_ONEDRIVEFULLCRAWLATTRIBUTE && crawlType != (int)DCubeCrawlType.DCCT_ACTIVEFULLCRAWL)
                    {
                        LogUtil.getLogger().DebugLvl(LOG_KEY_TAG, 5, "createclient : archiverClient property found !!");

                        if (iDatCubeClient == null)
                        {
                            GetDataCubleClientInterface(archiverClient);
                        }
                        // Without a client group, the data cube client creates or updates the
                        // pseudo client from collectionInformation; with a group, the data source
                        // id is recorded as a property of that client group instead.
                        if (pseudoClientGrpId == 0)
                        {
                            GetCollectionsResp CollResp = iDatCubeClient.updateClient(collectionInformation, createMode);
                            // Only a positive error code counts as failure; the mapped code is
                            // written to collectionInformation.error, which the caller receives
                            // through ref.
                            if (CollResp != null && CollResp.error.errorCode > 0)
                            {
                                var exceptionCode = CollResp.error.errorCode;
                                if (CollResp.error.errorCode == DatasourceHandler.PseudoClientCreationFailed)
                                {
                                    LogUtil.getLogger().DebugLvl(LOG_KEY_TAG, 5, "Pseudoclient creation failed!. Deleting orphan datasource.");
                                    exceptionCode = 10648;
                                }
                                // In edit mode the code is always 10649; in create mode it is
                                // 10648 for response code 1002, and the response's own code for
                                // any other failure code.
                                if (!createMode)
                                {
                                    exceptionCode = 10649;
                                }
                                collectionInformation.error = AddMsgError(exceptionCode, "Error occurred while creating Pseudo Client", LOG_KEY_TAG);
                            }
                        }
                        else
                        {
                            var comServHandle = new dmClient();
                            // A failure here sets error 10626 on collectionInformation, while
                            // success leaves it untouched.
                            if (!comServHandle.SetClientGroupProperty(pseudoClientGrpId, "Indexing datasource id", datasourceId.ToString()))
                            {
                                collectionInformation.error = AddMsgError(10626, "Error occurred while associating datasource id to client group", LOG_KEY_TAG);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and not rethrown, so the caller sees only the errors
                    // placed in collectionInformation.
                    LogUtil.getLogger().logException(LOG_KEY_TAG, ex);
                }
            }
        }
        //------------------------------------------PRIVATE METHODS---------------------------------------------
        /**
         * Fetch the list of data blending templates and return a Dictionary of the template id vs DataRow for each id. If no records found return null.
         */
        private Dictionary<int, DataRow> GetTemplateDetailsFromDB(List<int> templateIds)
        {
            var templateDbHandler = new dbSETemplateHandler();
            DataTable templatesTable = templateDbHandler.GetTemplatesWithIds(new(templateIds));
            // Returns null when the query yields no table or no rows; an empty dictionary is still
            // possible when every row has a null TemplateId.
            if ((templatesTable != null) && (templatesTable.Rows.Count > 0))
            {
                Dictionary<int, DataRow> templateInfo = new();
                foreach (DataRow dataInfoRow in templatesTable.Rows)
                {
                    int templateId;
                    // Rows with a null TemplateId are skipped; two rows with the same id would
                    // make Dictionary.Add throw ArgumentException.
                    templateId = dataInfoRow.Field<int?>("TemplateId") ?? -1;
                    if (templateId != -1)
                    {
                        templateInfo.Add(templateId, dataInfoRow);
                    }
                }

                return templateInfo;
            }
            return null;
        }

        private Error EmptySPSubclientContent(int userId, int subclientId)
        {
            string RemoveEscapeCharacters(string xmlReq)
            {
                // Undoes the "&amp;" escaping added when the outer request is encoded, so the
                // already HTML-encoded inner content is not escaped twice.
                return xmlReq?.Replace("&amp;", "&");
            }
            var logTag = "DataSourceConfigurationHelper:EmptySPSubclientContent";
            var log = LogUtil.getLogger();
            // This object is always returned; its error code stays at its default when the request
            // succeeds.
            var responseError = new Error();
            try
            {
                // The item has every path empty and is sent with the Reset_All list operation for
                // the single subclient named in the association.
                var spnode = new SharePointItem
                {
                    contentPath = string.Empty,
                    fullPath = string.Empty,
                    siteCollectionPath = string.Empty,
                    relativePath = string.Empty
                };
                var stringRequest = RemoveEscapeCharacters(
                    XMLHelper.encode(
                        new UpdateSubClientPropertiesRequest
                        {
                            subClientProperties = new SubClientInfo
                            {
                                contentOperationType = ListOperationType.Reset_All,
                                content = new List<SubClientContents>
                                {
                                    new SubClientContents
                                    {
                                        sharepointContents = new SharePointContents
                                        {
                                            ContentPath = HttpUtility.HtmlEncode(XMLHelper.encode(spnode))
                                        }
                                    }
                                }
                            },
                            association = new Associations
                            {
                                entity = new List<GenericEntity>
                                {
                                    new GenericEntity
                                    {
                                        subclientId = subclientId
                                    }
                                }
                            }
                        })
                );
                log.DebugLvl(logTag, 10, $"Get backupSet request: [{stringRequest}]");

                string sResponseString = string.Empty;
                // The request string is passed by ref and the handler fills sResponseString; a
                // non-zero status is treated as failure.
                int status = DM2WebDB.CommServ.XMLHandler.HandleXMLReq((uint)userId, 0, CVApi.TMMSG_UPDATESUBCLIENTPROPERTIES_REQ, ref stringRequest, ref sResponseString);

                log.DebugLvl(logTag, 10, $"Get backupSet response: [{sResponseString}]");
                // A non-zero status becomes the error code, with the raw response text as the log
                // message.
                if (status != 0)
                {
                    responseError.errorCode = status;
                    responseError.errLogMessage = sResponseString;
                }
            }
            catch (Exception e)
            {
                log.logException(logTag, e);
                // Exceptions while building or sending the request become
                // EMPTY_SUBCLIENT_CONTENT_FAILED.
                responseError.errorCode = ExceptionCodes.EMPTY_SUBCLIENT_CONTENT_FAILED;
                responseError.errLogMessage = "Failed to empty sharepoint content";
            }
            return responseError;
        }
    }
}
