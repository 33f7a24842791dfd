/*
 * Validates and reshapes datasource requests, builds the JSON parameter object for create or
 * modify operations, runs follow-up work after a datasource is created or deleted, and forwards
 * searches to a datasource's audit server. processDataBlendingTemplateReq may write a lookupparams
 * property into the request. retrieveLookupSchemaAndDelete reads that property, pulls its schema
 * nodes into a merged object, and GetJsonObject takes that object as its schema input.
 * PostDeleteOperationForDS and PostProcessDatasource share the iDatCubeClient field and fill it
 * lazily through getDataCubleClientInterface before use. The audit methods run as a chain: read
 * the datasource's pseudo client and subclient ids, fetch the audit server URL for them, then pass
 * the search to getAuditCoreData.
 */
using DM2WebLib;
using DM2WebLib.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Net.Http;
using System.Linq;
using System.Xml;
using XmlManagedMsg;
using EVGuiMsg;
using CvEntitiesMsg;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebDB.sea;
using com.pelvevel.biz.common;
using System.Security.Cryptography.X509Certificates;
using com.pelvevel.biz.sea.DCubeDataContract;
using metadata.seaconstants.util;
using System.Runtime.ExceptionServices;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Runtime;

namespace com.pelvevel.biz.sea
{
    public partial class DatasourceHandler
    {
		/// <param name="datasourceId">Datasource Id</param>
		/// <param name="userId">User Id</param>
		/// <returns>Returns Error in case it can't update status else returns null</returns>
		public Error SetStatus(int datasourceId, int userId, String jsonData)
		{
			String functionName = "DatasourceHandler:SetStatus";
			// Stays null on success. Each failed input check returns its own Error at once, and
			// any exception is logged and becomes error 1003.
			Error error = null;
			try
			{
                if (userId <= 0)
                {
                    error = utils.AddMsgError(10551, string.Format("Input userinformation is emtpy"), functionName);
                    return error;
                }

                // Check if the data source id is valid
                if (datasourceId <= 0)
				{
					error = utils.AddMsgError(10627, String.Format("Invalid datasource id provided"), functionName);
					return error;
				}

				// The lookup runs as userId. A null result, or one whose id differs from the
				// request, is reported with 10627, the same code used for a non-positive id.
				DataSourceInfo cursDsInfo = GetDataSourceInfo(userId, datasourceId);

				if (cursDsInfo == null || cursDsInfo.dataSourceId != datasourceId)
				{
					error = utils.AddMsgError(10627, String.Format("Couldn't fetch Datasource information for id {0} and userid {1}", datasourceId, userId), functionName);
					return error;
				}
                
                // DoSetStatus gets the fetched DataSourceInfo rather than the raw id, and jsonData
                // is passed on unchecked.
                error = DoSetStatus(cursDsInfo, jsonData);
			}
			catch (Exception ex)
			{
				error = utils.AddMsgError(1003, "Error in populating datasource status.  Error Msg: " + ex.Message, functionName);
				LogUtil.getLogger().logException(functionName, ex);
			}

			return error;
		}

        public bool isValidUrlForHttpDs(String url, ref Error error) {
            bool returnValue = true;
            try
            {                                
                // A relative or malformed URL makes the Uri constructor throw, and the catch turns
                // that into false with error 10999.
                Uri uri = new Uri(url);                
                // Empty entries are dropped, so leading, trailing or doubled slashes don't shift
                // the segment positions.
                var pathSegments = uri.AbsolutePath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                // A path with only one segment, such as '/solr' or '/CvContentPreviewGenApp', has
                // length 1 and is never checked, so it is accepted.
                if (pathSegments.Length > 1)
                {                    
                    string app = pathSegments[0];
                    if (string.Equals(app, "solr", StringComparison.OrdinalIgnoreCase))
                    {
                        var collectionName = pathSegments[1];                        
                        dbCollectionHandler dbCollectionHandler = new dbCollectionHandler();
                        // 'admin' is matched case-insensitively first, and only otherwise is the
                        // database asked whether a collection with that name exists.
                        if (collectionName.Equals("admin", System.StringComparison.OrdinalIgnoreCase) || dbCollectionHandler.IsCollectionExists(collectionName))
                        {
                            LogUtil.getLogger().DebugLvl("DatasourceHandler:isValidUrlForHttpDs", 2, "Index server url {0} is prohibited", url);
                            error = utils.AddMsgError(10998, "Index server url usage prohibited for security reasons", "DatasourceHandler:isValidUrlForHttpDs");
                            returnValue = false;
                        }
                    } else if (string.Equals(app, "CvContentPreviewGenApp", StringComparison.OrdinalIgnoreCase)) {
                        // Any path under this app with at least one further segment is rejected,
                        // whatever the rest of the path is.
                        returnValue = false;
                        error = utils.AddMsgError(10998, "Given url usage prohibited for security reasons", "DatasourceHandler:isValidUrlForHttpDs");
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException("DatasourceHandler:isValidUrlForHttpDs", ex);
                error = utils.AddMsgError(10999, "Error while validating the url", "DatasourceHandler:isValidUrlForHttpDs");
                returnValue = false;
            }

            return returnValue;
        }

        /// <summary>
        /// Hands the lookup by cloud id and one property name/value pair to the database handler,
        /// logs the result, and returns it unchanged.
        /// </summary>
        public int GetDataSourceByCloudId(int cloudId, String propertyName, String propertyValue)
        {
            dbDatasourceHandler dataSourceHandler = new dbDatasourceHandler();

            int retVal = dataSourceHandler.GetDataSourceByCloudId(cloudId, propertyName, propertyValue);

            LogUtil.getLogger().DebugLvl("DataSourceHandler:GetDataSourceByCloudId", 2, "For Cloud id [{0}], Data Source Id is: [{1}] ", cloudId, retVal);

            return retVal;
        }

        public bool isValidCreateRequest(SEDataSource ds, ref Error error)
        {
            bool returnValue = true;

            // Only HTTP datasources with a non-empty property list are checked; every other
            // request counts as valid.
            if (ds.datasourceType == SEDSType.SEDST_HTTP &&
                    null != ds.properties &&
                    ds.properties.Any())
            {
                // Single throws when there is no webUrl property or more than one, and this method
                // doesn't catch it.
                String url = ds.properties.Single(property => property.propertyName == "webUrl").propertyValue;

                returnValue = isValidUrlForHttpDs(url, ref error);
            }

            return returnValue;
        }

        /// <summary>
        /// Rewrites ds.properties in place. The datablendingtemplateconfig property, a JSON array
        /// of objects with templateId and dsId, is removed, and any lookupparams property is
        /// replaced by one built from the accepted templates. A template is accepted only when its
        /// database row exists, its type is DATA_BLENDING, its source type equals
        /// ds.datasourceType, and the destination datasource exists for the user with the
        /// template's destination type. Exceptions are logged and swallowed, so the caller is not
        /// told.
        /// </summary>
        public void processDataBlendingTemplateReq(int userId, SEDataSource ds)
        {
            try {
                if (ds != null && ds.properties != null && ds.properties.Any())
                {
                    //Prepare data blending parameters
                    int index = ds.properties.FindIndex(prop => prop.propertyName.Equals(SeaConstants.CommonProperties.datablendingtemplateconfig.ToString()));
                    //datablendingtemplateconfig parameter exists
                    if (index != -1)
                    {
                        // Collects one JSON object per accepted template; the array becomes the
                        // new lookupparams value.
                        JArray result = new JArray();
                        JArray jlist = JArray.Parse(ds.properties.ElementAt(index).propertyValue);
                        // Only entries that carry templateId add an id to the database query.
                        List<int> templateIdsList = jlist.Where(jobject => jobject[CommonConstants.templateId] != null)
                                                            .Select(jobject => jobject.Value<int>(CommonConstants.templateId)).ToList();
                        // Maps template id to its database row. The row supplies SourceDsType,
                        // TemplateType, DestinationDsType and TemplateProperties.
                        Dictionary<int, DataRow> dbConfigPropsList = getTemplateDetailsFromDB(templateIdsList);
                                                
                        if (dbConfigPropsList != null && dbConfigPropsList.Any())
                        {
                            // Each element is cast to JObject, so a non-object element throws and
                            // the whole request falls to the catch before any property is removed.
                            foreach (JObject requestProps in jlist.Children())
                            {
                                JToken requestTokens = (JToken)requestProps;
                                int id = requestTokens.Value<int>(CommonConstants.templateId);
                                // dsId names the destination datasource. It is stored below as the
                                // lookup entry's value.
                                int dsId = requestTokens.Value<int>(CommonConstants.dsId);
                                if (dbConfigPropsList.ContainsKey(id))
                                {
                                    DataRow configPropsRow = dbConfigPropsList[id];
                                    DM2ContentIndexingMsg.SEDSType sourceDSTypeParsed = ParseDataSourceType(configPropsRow.Field<int>("SourceDsType").ToString());
                                    DM2ContentIndexingMsg.SETemplateType templateTypeParsed = SEACommonUtils.ParseTemplateType(configPropsRow.Field<int>("TemplateType").ToString());

                                    // A failed check skips only this template and logs why; the
                                    // loop moves on to the next entry.
                                    if (!templateTypeParsed.Equals(DM2ContentIndexingMsg.SETemplateType.DATA_BLENDING))
                                    {
                                        LogUtil.getLogger().DebugLvl("processDataBlendingTemplateReq", 2, "Invalid template with id [{0}] of [{1}] type", id, templateTypeParsed);
                                        continue;
                                    }

                                    if (!sourceDSTypeParsed.Equals(ds.datasourceType))
                                    {
                                        LogUtil.getLogger().DebugLvl("processDataBlendingTemplateReq", 2, "Data blending template with id [{0}] not valid for source type [{1}]", id, sourceDSTypeParsed);
                                        continue;
                                    }

                                    DM2ContentIndexingMsg.SEDSType destinationDSTypeParsed = ParseDataSourceType(configPropsRow.Field<int>("DestinationDsType").ToString());

                                    // The destination is looked up as the requesting user. A null
                                    // result or a different id rejects this template.
                                    DataSourceInfo destinationDSInfo = GetDataSourceInfo(userId, dsId);
                                    if (destinationDSInfo == null || destinationDSInfo.dataSourceId != dsId)
                                    {
                                        LogUtil.getLogger().DebugLvl("processDataBlendingTemplateReq", 2, "Data source with id [{0}] does not exist for data blending template with id [{1}]", dsId, id);
                                        continue;
                                    }

                                    if (!destinationDSTypeParsed.Equals(destinationDSInfo.dataSourceType))
                                    {
                                        LogUtil.getLogger().DebugLvl("processDataBlendingTemplateReq", 2, "Data blending template with id [{0}] not valid for destination data source type [{1}]", id, destinationDSTypeParsed);
                                        continue;
                                    }

                                    //Data blending template is valid
                                    String templProperties = configPropsRow.Field<string>("TemplateProperties") ?? "";
                                    // A template that passes every check but has no stored
                                    // properties adds no lookup entry.
                                    if (!string.IsNullOrEmpty(templProperties))
                                    {
                                        XmlDocument xmlDoc = new XmlDocument();
                                        xmlDoc.LoadXml(templProperties);
                                        // The XML becomes JSON and its blendingProperties element
                                        // is taken. Example:
                                        // <blendingProperties><a>x</a></blendingProperties> yields
                                        // {"a":"x"}, to which value and templateId are then added.
                                        JObject configObj = (JObject)JObject.Parse(JsonConvert.SerializeXmlNode(xmlDoc))["blendingProperties"];
                                        configObj["value"] = dsId;
                                        configObj["templateId"] = id;
                                        result.Add(configObj);
                                    }
                                }
                                else
                                {
                                    LogUtil.getLogger().DebugLvl("processDataBlendingTemplateReq", 2, "Data blending template with id [{0}] doesn't exist", id);
                                }
                            }
                        }
                        else
                        {
                            LogUtil.getLogger().DebugLvl("processDataBlendingTemplateReq", 2, "No entries found in DB for the data blending template ids {0}", String.Join(",", templateIdsList));
                        }

                        // The config property is removed whether or not any template was accepted.
                        // lookupIndex is searched after this removal because RemoveAt shifts the
                        // later indexes.
                        ds.properties.RemoveAt(index);
                        // When any data blending template parameters are supplied in the request, we remove the CIHandler's lookup parameters and 
                        // replace with the parameters from the data blending template.
                        int lookupIndex = ds.properties.FindIndex(prop => prop.propertyName.Equals(SeaConstants.CommonProperties.lookupparams.ToString()));
                        if (lookupIndex != -1)
                        {
                            ds.properties.RemoveAt(lookupIndex);
                        }
                        // If no template was accepted, the request ends up with neither property,
                        // so any lookup parameters it carried are dropped.
                        if (result.Any())
                        {
                            ds.properties.Add(new SEProperty() { propertyName = SeaConstants.CommonProperties.lookupparams.ToString(), propertyNameSEA = SeaConstants.CommonProperties.lookupparams.ToString(), propertyValue = SEACommonUtils.SerializeJson(result) });
                        }
                    }
                }
            } catch(Exception ex) {
                LogUtil.getLogger().logException("processDataBlendingTemplateReq", ex);
            }
        }

        /// <summary>
        /// Takes the schema node out of each lookupparams entry and returns the nodes keyed by the
        /// entry's value, a datasource id. Entries whose datasource is found also get url set to
        /// that datasource's core URL and sourceType set to solr. When any entry changed, the
        /// lookupparams property is replaced by the reserialized array, which moves it to the end
        /// of the list. Returns an empty object when there are no properties or no lookupparams.
        /// </summary>
        public JObject retrieveLookupSchemaAndDelete(int userId, SEDataSource ds)
        {
            // Sets a token on the object, adding it when absent and overwriting it when present.
            void UpdateToken (JObject jsonObj, String tokenName, JToken value) {
                if (jsonObj[tokenName] == null)
                {
                    jsonObj.Add(tokenName, value);
                }
                else
                {
                    jsonObj[tokenName] = value;
                }
            }

            JObject schema = new JObject();
			if (ds != null && ds.properties != null && ds.properties.Any())			{
				int index = ds.properties.FindIndex(prop => prop.propertyName.Equals(SeaConstants.CommonProperties.lookupparams.ToString()));
				if (index != -1)
				{
				    // There is no try/catch in this method, so invalid JSON in lookupparams throws
				    // to the caller.
				    JArray jlist = JArray.Parse(ds.properties.ElementAt(index).propertyValue);
                    if (jlist.Any())
                    {
                        bool hasSchemaField = false;
                        // The cast requires every array element to be a JSON object.
                        foreach (JObject jobj in jlist.Children().Cast<JObject>())
                        {
                            JObject schemaNode = (JObject)jobj["schema"];
                            String value = (String)jobj[CommonConstants.value];
                            String dpType = (String)(jobj[CommonConstants.type] ?? String.Empty);

                            // int.Parse throws on a missing or non-numeric value, so every entry
                            // must name a datasource id. The lookup runs for every entry, with or
                            // without a schema.
                            DataSourceInfo dsInfo = GetDataSourceInfo(userId,int.Parse(value));

                            if (schemaNode != null)
                            {                            
                                JObject schemaObj = (JObject)schema[value];
                                //For a give datasource id, there could be multiple schema defintions and hence we merge into a one object
                                if (schemaObj != null)
                                {
                                    //For a given property, we maintain the first schema definition
                                    foreach (KeyValuePair<String, JToken> properties in schemaNode)
                                    {
                                        // Example: two entries for datasource 7 with schemas
                                        // {a:1,b:2} and {b:3,c:4} give schema["7"] =
                                        // {a:1,b:2,c:4}; b keeps its first definition.
                                        if (schemaObj[properties.Key] == null)
                                        {
                                            schemaObj[properties.Key] = properties.Value;
                                        }
                                    }
                                }
                                // On the first entry for an id, schemaObj is null, so the node
                                // itself is stored and later entries merge into it.
                                schema[value] = schemaObj ?? schemaNode;
                                // The schema is taken out of the entry so that only the remaining
                                // fields are written back into lookupparams.
                                jobj.Remove(CommonConstants.schema);
                                hasSchemaField = true;
                            }

                            if (dsInfo != null)
                            {
                                // The core URL is built from the datasource's cloud id, collection
                                // name and client id.
                                String solrurl = SEACommonUtils.getSolrCoreURL(dsInfo.cloudID, CollectionHandler.GetCollectionName(dsInfo), dsInfo.clientId);
                                UpdateToken(jobj, CommonConstants.url, solrurl);
                                UpdateToken(jobj, "sourceType", "solr");
                                hasSchemaField = true;
                            }
                        }
                        // hasSchemaField also becomes true when only a URL was added, so the
                        // property is rewritten whenever any entry changed.
                        if (hasSchemaField)
                        {
                            ds.properties.RemoveAt(index);
                            ds.properties.Add(new SEProperty() { propertyName = SeaConstants.CommonProperties.lookupparams.ToString(), propertyNameSEA = SeaConstants.CommonProperties.lookupparams.ToString(), propertyValue = SEACommonUtils.SerializeJson(jlist) });
                        }
                    }
				}
			}
			return schema;
		}

        /// <summary>
        /// This function is used to get the SEAParameters JSON to initiate an operation
        /// </summary>
        /// <param name="dsInfo">Context specific datasource information</param>
        /// <param name="ds">The current datasource information object</param>
        /// <param name="connProp">Conenction Properties of the datasource</param>
        /// <param name="isCreateMode">Is the request to create a datasoure object?</param>
        /// <returns>JObject</returns>
        public JObject GetJsonObject(DataSourceInfo dsInfo, SEDataSource ds, SEConnectionProperty connProp, 
                                          Boolean isCreateMode, int userId, JObject schmeaObj)
        {
            string functionName = "DatasourceHandler:GetJsonObject";
            // Starts from the request properties, each keyed by its SEA name when one is set. It
            // then overwrites name, type and corename, adds the id with operationtype, and finally
            // adds the connection fields.
            JObject jsonObjData = new JObject();
            if ((null != ds.properties) && (ds.properties.Count > 0))
            {
                foreach (SEProperty property in ds.properties)
                {
                    var propertyName = property.propertyNameSEA ?? property.propertyName;
                    var propertyValue = property.propertyValue ?? String.Empty;

                    // Each value may first be rewritten by updateJsonSEAPropertyValue, using the
                    // user, datasource id, collection name and the schema object from
                    // retrieveLookupSchemaAndDelete.
                    propertyValue = updateJsonSEAPropertyValue(propertyName, propertyValue, userId, ds.datasourceId, CollectionHandler.GetCollectionName(dsInfo), schmeaObj);
                    
                    // Names listed by IsSkipJsonParse keep the raw string; all other values go
                    // through getJsonParsedObject.
                    jsonObjData[propertyName] = IsSkipJsonParse(propertyName) ? (JToken)propertyValue : getJsonParsedObject(propertyValue);

                    // A commcellId property above 1 pulls in extra keys built from that commcell's
                    // SQL access info, host and instance. These keys can overwrite earlier
                    // properties, and later properties with the same name can overwrite them.
                    if (propertyName.Equals("commcellId"))
                    {
                        var commcellId = Convert.ToInt32(propertyValue ?? "0");
                        if (commcellId > 1) {
                            var response = new SECommcellHandler().GetSECommcell(userId, commcellId, false, false);
                            if (response == null) {
                                LogUtil.getLogger().DebugLvl(functionName, 1, "Response is null for retrival of commcell for userId {0}", userId);
                            } else if (response.error != null) {
                                LogUtil.getLogger().DebugLvl(functionName, 1, "Error in retrival of commcell {0}", response.error.errLogMessage);
                            } else if (response.commcellList != null && response.commcellList.Any()) {
                                // Only the first commcell in the response is used.
                                var commcellInfo = response.commcellList[0];
                                Dictionary<String, String> propertyDictionary = SEACommonUtils.GetPopulatedCommcellDetails(commcellInfo.sqlAccessInfo, commcellInfo.CCHostName, commcellInfo.sqlInstance);
                                foreach(string key in propertyDictionary.Keys) {
                                    jsonObjData[key] = propertyDictionary[key];
                                }
                            }
                        }
                    }
                }
            }

            // These are set after the loop, so they replace any request properties with the same
            // names.
            jsonObjData[SeaConstants.CommonProperties.name.ToString()] = ds.datasourceName;
            jsonObjData[SeaConstants.CommonProperties.type.ToString()] = DataSourceTypeInfo.getDataSourceTypeName(ds.datasourceType.ToString());
            jsonObjData[SeaConstants.CommonProperties.corename.ToString()] = CollectionHandler.GetCollectionName(dsInfo);

            if (isCreateMode)
            {
                // JObject.Add throws when the key already exists. A request property named
                // customNewId, id or operationtype makes this method throw, and the same applies
                // below to domain and url.
                jsonObjData.Add(SeaConstants.CommonProperties.customNewId.ToString(), ds.datasourceId.ToString());
                jsonObjData.Add(SeaConstants.CommonProperties.operationtype.ToString(), "CREATE");
            }
            else
            {
                // Modify requests carry the id under id, while create requests use customNewId.
                jsonObjData.Add(SeaConstants.CommonProperties.id.ToString(), ds.datasourceId.ToString());
                jsonObjData.Add(SeaConstants.CommonProperties.operationtype.ToString(), "MODIFY");
            }

            // Username, password, host, domain properties
            if (null != connProp)
            {
                // atm if it is empty don't add
                if (!String.IsNullOrWhiteSpace(connProp.username))
                {
                    // Blank or whitespace-only connection fields are not added, so any request
                    // property of the same name is kept.
                    jsonObjData[SeaConstants.CommonProperties.username.ToString()] = connProp.username;
                                      
                }

                if (!String.IsNullOrWhiteSpace(connProp.password))
                {
                    // The stored password is decoded with dmConf.decodePass before it is placed in
                    // the JSON.
                    String origPwd = dmConf.decodePass(connProp.password);
                    
                     jsonObjData[SeaConstants.CommonProperties.password.ToString()] = origPwd;
                    
                }

                if (!String.IsNullOrWhiteSpace(connProp.domain))
                {
                
                    jsonObjData.Add(SeaConstants.CommonProperties.domain.ToString(), connProp.domain);
                }

                if (!String.IsNullOrWhiteSpace(connProp.url))
                {
                    jsonObjData.Add(SeaConstants.CommonProperties.url.ToString(), connProp.url);
                }
            }

            return jsonObjData;
        }

        /// <summary>
        /// Does post deletion work such as removing Pseudoclient and clean-up of subclient associations.
        /// </summary>
        /// <returns>The error, if any, from the post delete steps</returns>
        public Error PostDeleteOperationForDS(int userId, int datasourceId, Dictionary<String, String> dsProperties , SECollectionInfo collectionInfo)
        {
            String functionName = "DatasourceHandler:PostDeleteOperationForDS";
            LogUtil.getLogger().DebugLvl(functionName, 1, "Performing post delete datasource process for id {0}", datasourceId);

            // Starts as an empty Error rather than null; the check further down treats errorCode 0
            // as success.
            Error error = new Error();
            // Each lookup passes null as the fallback for an absent key.
            String createClient = GetPropertyUtil(dsProperties, "createclient", null);
            String subclientId = GetPropertyUtil(dsProperties,"subclientid", null);
            String pseudoClientId = GetPropertyUtil(dsProperties, "pseudoclientid", null);
            String crawlTypeProp = GetPropertyUtil(dsProperties, "crawltype",null);

			// Schedule removal and the subclient reset happen only when a pseudo client id was
			// stored.
			if (!String.IsNullOrEmpty(pseudoClientId))
            {
                // The client interface is created from the createclient property and kept in the
                // shared field for later calls.
                if (iDatCubeClient == null)
                {
                    //Data Cube Client object is set here
                    getDataCubleClientInterface(createClient);
                }

				// A null interface counts as a failed deletion here, but a failed schedule
				// deletion is only logged, not returned.
				if (!(iDatCubeClient?.deleteSchedule(pseudoClientId) ?? false))
				{
					LogUtil.getLogger().DebugLvl(functionName, 1, "Failed to delte schedule for the current pseudoclientid [{0}], datasource [{1}]", pseudoClientId, datasourceId);
				}

				if (!String.IsNullOrEmpty(subclientId) && iDatCubeClient != null)
				{
       
                        // Only this reset failure sets an error (10626), and that error blocks the
                        // SEDST_SHP content step below.
                        if (!iDatCubeClient.resetSubclientToCoreAssociation(subclientId))
                        {
                            error = utils.AddMsgError(10626, "Error occurred resetting subclient to core association", functionName);
                        }
                }
                else
                {
					// This is logged both when there is no subclient id and when no client
					// interface could be obtained.
					LogUtil.getLogger().DebugLvl(functionName, 1, "No Subclient association found for the current clientid [{0}], datasource [{1}]", pseudoClientId, datasourceId);
				}

            }

            DCubeCrawlType crtype = DCubeCrawlType.NONE;
            // The type comes from the first datasource in the collection. A null or empty list
            // gives SEDST_UNKNOWN, which skips the step.
            SEDSType indexingDsType = (collectionInfo.datasources?.Count > 0) ? collectionInfo.datasources[0].datasourceType : SEDSType.SEDST_UNKNOWN;
            int subCid = 0;
            if (error == null || error.errorCode == 0) {
                // All four conditions must hold. Example: crawltype 'HUO2' and subclientid '42' on
                // an SEDST_SHP collection empty subclient 42; a missing crawltype makes TryParse
                // fail and skips the step.
                if (indexingDsType == SEDSType.SEDST_SHP 
                                && Enum.TryParse(crawlTypeProp, out crtype)
                                && crtype == DCubeCrawlType.HUO2
                                && int.TryParse(subclientId, out subCid) && subCid > 0) {
                    // Its result becomes the returned error. The instance step below runs
                    // regardless and never changes error.
                    error = EmptySPSubclientContent(userId, subCid);
                }
            }

            String dbInstanceId = GetPropertyUtil(dsProperties, "dbinstanceid", null);
            if (!string.IsNullOrEmpty(dbInstanceId)) {
                int instanceId = 0;
                // A non-numeric value leaves instanceId at 0, which skips the update.
                int.TryParse(dbInstanceId, out instanceId);

                if (instanceId > 0) {
                    dmClient dmClientObj = new dmClient();
                    // perform update only if instance is set
                    if (!string.IsNullOrEmpty(dmClientObj.getInstancePropertyValue(instanceId, "GDPR Proxy Servers"))) {
                        if (!dmClientObj.SetInstanceProperty(instanceId, "GDPR Proxy Servers", "", 1, 0)) {
                            LogUtil.getLogger().DebugLvl(functionName, 1, "Failed to update GDPR Proxy Servers for DB instance [{0}], datasource [{1}]", instanceId, datasourceId);
                        }
                    }
                }
            }
            return error;
        }

        public void PostProcessDatasource(int userId, int datasourceId, DM2ContentIndexingMsg.SEDSType dsType, bool createMode, ref DM2ContentIndexingMsg.GetCollectionsResp collectionInformation)
        {
            // Runs inside a TimerLog scope. Every exception is logged and swallowed, so the caller
            // learns of failures only through collectionInformation.error.
            String functionName = "DatasourceHandler:PostProcessDatasource";

            using (global::com.pelvevel.biz.common.TimerLog timerLogLocal = new global::com.pelvevel.biz.common.TimerLog(LogUtil.getLogger(), functionName, 1, "Post process call ", true))
            {
                try
                {
                    // Web service datasources get no default search handler. For the others, the
                    // outcome of handler creation is only logged.
                    if (dsType != DM2ContentIndexingMsg.SEDSType.SEDST_WEBSERVICE)
                    {
                        // Since we always enable searching by default we need to 
                        // create a default user handler and associate it with the datasourec post
                        SearchHandler searchHandler = new SearchHandler();
                        SearchHandlerInfoResp handlerObject = searchHandler.CreateDefaultHandlerObject(datasourceId, dsType, userId);
                        if (null != handlerObject && null != handlerObject.handlerInfos && handlerObject.handlerInfos.Any())
                        {
                            int defaultHandlerId = handlerObject.handlerInfos[0].handlerId;
                            LogUtil.getLogger().DebugLvl(functionName, 2, "Default handlerid for datasourceid {0} is {1}", datasourceId, defaultHandlerId);
                        }
                        else
                        {
                            LogUtil.getLogger().DebugLvl(functionName, 1, "Default handler couldn't be created for datasourceid [{0}], dstype [{1}], userId [{2}]", datasourceId, dsType, userId);
                        }
                    }
                    //Updating the ClientGroupID value if group id is not found
                    String createClient = GetDataSourceProperty(datasourceId, "createclient");
                    // A missing or non-numeric crawltype counts as 1, and clientgroupid as 0.
                    // Example: crawltype '2' or '3' skips all client work even when createclient
                    // is set.
                    Int32 crawlType = Int32.TryParse(GetDataSourceProperty(datasourceId, "crawltype"), out var crawlTypeValue) ? crawlTypeValue : 1;
                    Int32 clientGroupId = Int32.TryParse(GetDataSourceProperty(datasourceId, "clientgroupid"), out var clientGroupIdValue) ? clientGroupIdValue : 0;
                    if (!String.IsNullOrEmpty(createClient) && crawlType != 2 && crawlType != 3)
                    {
                        LogUtil.getLogger().DebugLvl(functionName, 5, "createclient : archiverClient property found !!");
                        if (iDatCubeClient == null)
                        {
                            getDataCubleClientInterface(createClient);
                        }
                        // With no client group, the pseudo client is updated through the data cube
                        // client; otherwise the datasource id is recorded as a property on the
                        // client group.
                        if (clientGroupId == 0) {
                            // collectionInformation is passed by ref, so the error set below
                            // reaches the caller.
                            GetCollectionsResp res = iDatCubeClient.updateClient(collectionInformation, createMode);

                            if (res != null && res.error.errorCode > 0)
							{
								int errorCode = res.error.errorCode;

								// On pseudo client creation failure, the first collection is
								// deleted as an orphan and the code becomes 10648.
								if (res.error.errorCode == PseudoClientCreationFailed)
								{
									//First we delete the orphan data source
									LogUtil.getLogger().DebugLvl(functionName, 5, "Pseudoclient creation failed!. Deleting orphan datasource.");

									SECollectionInfo collectionInfo = collectionInformation.collections.First();
									DeleteOrphanCollection(userId, collectionInfo.coreId);

									//The flow does not continue to subsequent steps in this case.We just return the internal error code
									errorCode = 10648;
								}

								//Append to Error Message
								if (!createMode)
									errorCode = 10649;

								// Example: create mode with PseudoClientCreationFailed gives
								// 10648, any failure in modify mode gives 10649 even after the
								// orphan delete, and other create failures keep the client's own
								// code.
								collectionInformation.error = utils.AddMsgError(errorCode, "Error occurred while creating Pseudo Client", functionName);
							}

                        } else {
                            dmClient dmclient = new dmClient();                             
                            var resp = dmclient.SetClientGroupProperty(clientGroupId, "Indexing datasource id", datasourceId.ToString());
                            if (resp == false) {
                                collectionInformation.error = utils.AddMsgError(10626, "Error occurred while associating datasource id to client group", functionName);
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    LogUtil.getLogger().logException(functionName, ex);
                }
            }
        }

        /// <summary>
        /// Reads pseudoclientid and subclientid. A missing key sets that ref to null, but when the
        /// lookup returns null or an empty result, both refs keep their incoming values.
        /// </summary>
        public void GetCvEntityFromAuditDS(int dataSourceId, ref String clientId, ref String subClientId)
        {
            Dictionary<String, String> cvEntityValues = GetDataSourceProperties(dataSourceId, new List<String> {
                "pseudoclientid",
                "subclientid"
            });

            if (cvEntityValues != null && cvEntityValues.Count > 0)
            {
                clientId = cvEntityValues.ContainsKey("pseudoclientid") ? cvEntityValues["pseudoclientid"] : null;
                subClientId = cvEntityValues.ContainsKey("subclientid") ? cvEntityValues["subclientid"] : null;
            }
        }

        /// <summary>
        /// Gets the audit host and port information from the CS.
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="clientId">Pseudo Client Id</param>
        /// <param name="subclientId">Subclient Id </param>
        /// <returns> GetClientDataSourceResp </returns>
        public GetClientDataSourceResp GetAuditCoreDetails(int userId, String clientId, String subclientId)
        {
            SubClientEntity subClientEntity = new SubClientEntity();
            // int.Parse throws for empty or non-numeric ids, so both ids must be numeric strings.
            subClientEntity.subclientId = int.Parse(subclientId);
            GetClientDataSourceReq getClientDataSourceRequest = new GetClientDataSourceReq();
            getClientDataSourceRequest.subcliententity = subClientEntity;
            getClientDataSourceRequest.clientId = int.Parse(clientId);
            // The request is encoded as XML, and the database handler answers with XML that is
            // decoded into the response.
            String getClientDataSourceRequestXmlMsg = XMLHelper.encode(getClientDataSourceRequest);

            dbDatasourceHandler dsHandler = new dbDatasourceHandler();
            String auditAnalyticsRespStr = dsHandler.GetAuditCoreUrl(userId, getClientDataSourceRequestXmlMsg);
            
            // An empty answer yields a new response object with unset fields rather than null, so
            // callers check its members.
            GetClientDataSourceResp getClientDataSourceResp = new GetClientDataSourceResp();
            if (!String.IsNullOrEmpty(auditAnalyticsRespStr))
            {
                XMLDecoder.Unserialize(auditAnalyticsRespStr, getClientDataSourceResp);
            }
            return getClientDataSourceResp;
        }

        public Error PopulateAuditCoreDetails(int userId, int dataSourceId, DCubeSearchRequest searchRequest, ref String queryResponse)
        {
            String functionName = "DatasourceHandler:PopulateAuditCoreDetails";
            // Null on success, or whatever getAuditCoreData returns; getAuditCoreData also fills
            // queryResponse.
            Error error = null;
            try
            {
                String clientId = null;
                String subClientId = null;
                GetCvEntityFromAuditDS(dataSourceId, ref clientId, ref subClientId);

                // Both ids are required before the audit server is asked; a missing one returns
                // 10661 without any remote call.
                if (String.IsNullOrEmpty(clientId) || String.IsNullOrEmpty(subClientId))
                {
                    error = utils.AddMsgError(10661, "Client Id or Subclient Id is empty", functionName);
                    LogUtil.getLogger().DebugLvl(functionName, 2, error);
                    return error;
                }

                GetClientDataSourceResp auditAnalyticsResp = GetAuditCoreDetails(userId, clientId, subClientId);
                if (auditAnalyticsResp.auditServerInfo != null && !string.IsNullOrEmpty(auditAnalyticsResp.auditServerInfo.auditURL))
                {
                    String auditIp = auditAnalyticsResp.auditServerInfo.auditURL;
                    // auditURL is passed on as the audit server address for the search.
                    error = getAuditCoreData(userId, auditIp, searchRequest, ref queryResponse);
                }
                else
                {
                    // No audit server info or an empty URL gives 1001 and leaves queryResponse
                    // untouched.
                    error = utils.AddMsgError(1001, "Audit core URL is empty.", functionName);
                    LogUtil.getLogger().DebugLvl(functionName, 2, error);
                    return error;
                }
            }
            catch (Exception ex)
            {
                // An exception is logged and returned as error 1003.
                LogUtil.getLogger().logException(functionName, ex);
                error = utils.AddMsgError(1003, "Error in populating audit core details.  Error Msg: " + ex.Message, functionName);
                LogUtil.getLogger().DebugLvl(functionName, 1, "Failed to get file monitoring info from audit core!");
            }
            return error;
        }
    }
}
