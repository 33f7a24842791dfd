/*
 * Builds Solr query strings, import-index parameter lists and update queries, and parses Solr JSON
 * responses into redaction flags or result items. Each constructor picks a Solr query layer from
 * QueryLayerFactory, and most query builders just route through it. When a user and datasource id
 * are given, the layer type and _dsType come from the datasource's type. Graph queries need
 * InitializeGraphQuery first, and the import-parameter methods read _dsId and _dsType. Field names
 * are resolved against a per-datasource map of "_idx" schema fields that is kept in the shared
 * cache.
 */
using System.Collections.Generic;
using System.Linq;

using DM2ContentIndexingMsg;
using static DM2WebLib.DM2Cache.CacheImpl;
using DM2WebLib;
using Pelvevel.InfoRetrieval;
using IRBooleanOperator = DM2ContentIndexingMsg.IRBooleanOperator;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.sea
{
    /// <summary>
    /// One instance is bound to one query layer and, optionally, one datasource. Its per-instance
    /// state (graph query, datasource id and type) makes an instance unsuitable for sharing across
    /// datasources.
    /// </summary>
    public class EdiscoveryQueryBuilder
    {
        /// <summary>
        /// Set by Initialize on every constructor path, so it is never null once construction
        /// returns; nearly every query-building method delegates to it.
        /// </summary>
        private IQueryLayer queryLayer;
        /// <summary>
        /// Stays null until InitializeGraphQuery runs; both graph builders then return an empty
        /// string instead of throwing.
        /// </summary>
        private DatacubeGraphQueryParameter graphQuery;
        /// <summary>
        /// Read by GetBasicImportIndexParams as the datasource whose "dcplanid" property is looked
        /// up and as the "solr.fm.ds" value. Only the two id-taking constructors set it, so it is 0
        /// otherwise.
        /// </summary>
        private int _dsId;
        /// <summary>
        /// Stored by the (userId, datasourceId) constructor only; no method shown reads it after
        /// construction.
        /// </summary>
        private int _userId;
        private EvDebugDM2Wrapper logger = global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger();
        /// <summary>
        /// Defaults to FILES and is replaced by the two datasource constructors. It picks the
        /// type-specific block in GetDefaultImportIndexParams and feeds the "withcontent" decision.
        /// </summary>
        private SEDSType _dsType = SEDSType.FILES;

        /// <summary>
        /// The layer type is chosen directly by the caller; no datasource is bound, so _dsId stays
        /// 0 and _dsType stays FILES.
        /// </summary>
        public EdiscoveryQueryBuilder(QueryLayerType type)
        {
            Initialize(type);
        }

        public EdiscoveryQueryBuilder() : this(QueryLayerType.Default)
        {
        }

        /// <summary>
        /// _dsId and _userId are assigned before the lookup. GetQueryLayerTypeFromDsId overwrites
        /// _dsType as a side effect, so both the layer and the import parameters follow the
        /// datasource's real type.
        /// </summary>
        public EdiscoveryQueryBuilder(int userId, int datasourceId)
        {
            this._dsId = datasourceId;
            this._userId = userId;
            Initialize(GetQueryLayerTypeFromDsId(userId, datasourceId));
        }

        /// <summary>
        /// Chains to the Default layer first and only then records the datasource, so the layer is
        /// never derived from datasourceType here. Only the import parameters reflect the given
        /// type.
        /// </summary>
        public EdiscoveryQueryBuilder(int datasourceId, SEDSType datasourceType):this(QueryLayerType.Default)
        {
            this._dsId = datasourceId;
            this._dsType = datasourceType;
        }

        private void Initialize(QueryLayerType type)
        {
            // Every layer created here uses the Solr provider; only the layer type varies between
            // instances.
            queryLayer = QueryLayerFactory.GetQueryLayer(SearchProvider.Solr, type);
        }

        /// <summary>
        /// Replaces any earlier graph query, so the last call wins for later BuildGraphQuery and
        /// BuildRawQueryWithMacro calls.
        /// </summary>
        public void InitializeGraphQuery(string from, string to, bool retRoot, string traversal, string edge, int level)
        {
            graphQuery = new DatacubeGraphQueryParameter(from, to, retRoot, traversal, edge, level);
        }
        public string BuildGraphQuery(string handlerFilter)
        {
            if (graphQuery == null)
                return string.Empty;
            return graphQuery.BuildRawQuery(handlerFilter);
        }
        /// <summary>
        /// Passes '$' as the macro marker, with the macro names "childQuery" and "parentQuery"
        /// bound to the two given values. How they are substituted is left to
        /// DatacubeGraphQueryParameter.
        /// </summary>
        public string BuildRawQueryWithMacro(string handlerFilter, string ChildQueryValue, string ParentQueryValue)
        {
            if (graphQuery == null)
                return string.Empty;
            return graphQuery.BuildRawQueryWithMacro(handlerFilter, '$', "childQuery", ChildQueryValue, "parentQuery", ParentQueryValue);
        }
        /// <summary>
        /// Builds a single-field clause with OR, unquoted, and then combines that one-element list
        /// with op. The operator is therefore whatever op says, not always NOT. For example, op NOT
        /// applied to ("author", "x") negates the single clause for author x through the layer's
        /// NOT form.
        /// </summary>
        public string BuildNOTOperator(string fieldName, string value, IRBooleanOperator op)
        {
            string query = queryLayer.BuildQuery(fieldName, value, QueryOperator.OR, false);
            var queries = new List<string>() { query };

            return BuildQuery(queries, op);
        }

        /// <summary>
        /// Combines the field clause with an optional content clause. For example, field "author",
        /// values ["a","b"] and contentSearch true give an OR of two clauses: the author clause
        /// over a and b, and the same values over "defaultSearchField".
        /// </summary>
        public string BuildQuery(string fieldName, List<string> value, bool contentSearch)
        {
            string query = queryLayer.BuildQuery(fieldName, value, QueryOperator.OR, false);
            var queries = new List<string>() { query };

            if (contentSearch)
            {
                // Uses the three-argument layer overload, without the explicit false quote flag
                // passed on the field clause above.
                queries.Add(queryLayer.BuildQuery("defaultSearchField", value, QueryOperator.OR));
            }
            // With contentSearch false the list holds one clause, and the layer still wraps it
            // with OR.
            return queryLayer.BuildQuery(queries, QueryOperator.OR);
        }

        /// <summary>The values ORed on the field, quoted as literals or not (generic only to stand beside the contentSearch form).</summary>
        public string BuildQuery<T>(string fieldName, List<string> value, T addQuote) => queryLayer.BuildQuery(fieldName, value, QueryOperator.OR, (bool)(object)addQuote);

        /// <summary>
        /// Maps the message-level operator to the layer operator through GetQueryOperator, so
        /// unrecognised values silently become OR.
        /// </summary>
        public string BuildQuery(List<string> subQueries, IRBooleanOperator op)
        {
            return queryLayer.BuildQuery(subQueries, GetQueryOperator(op));
        }

        /// <summary>
        /// NOT and AND map one to one; OR and any other enum value fall through to OR.
        /// </summary>
        private QueryOperator GetQueryOperator(IRBooleanOperator op)
        {
            var queryOp = QueryOperator.OR;
            logger.DebugLvl("EdiscoveryQueryBuilder:GetQueryOperator", 10, "Receive filter operator: [{0}]", op.ToString());
            switch (op)
            {
                case IRBooleanOperator.NOT:
                    queryOp = QueryOperator.NOT;
                    break;
                case IRBooleanOperator.AND:
                    queryOp = QueryOperator.AND;
                    break;
                case IRBooleanOperator.OR:
                default:
                    queryOp = QueryOperator.OR;
                    break;
            }
            return queryOp;
        }

        /// <summary>
        /// Decrypts the value, wraps it in double quotes so it is matched as one phrase, and builds
        /// a field query that by default also searches "defaultSearchField". An empty or null input
        /// only logs and returns an empty string.
        /// </summary>
        public string FormatEnCryptedValue(string entityName, string encryptedValue, bool enableContentSearch=true)
        {
            string formattedValue = string.Empty;
            if (!string.IsNullOrEmpty(encryptedValue))
            {
                // The decrypt call takes the length by ref, so it must be a local variable rather
                // than an expression.
                int enLenth = encryptedValue.Length;

                var val = dmConf.DecryptInputStringUTF16(encryptedValue, ref enLenth);
                // Double quotes are added here, around the plain value after decryption, and not
                // on the encrypted text.
                formattedValue = BuildQuery(entityName, new List<string> { string.Format("\"{0}\"", val) }, enableContentSearch);
            }
            else
            {
                logger.DebugLvl("EdiscoveryQueryBuilder:FormatEntityValue", 10, "Empty entity value for this entityName: [{0}]", entityName);
            }
            return formattedValue;
        }

        /// <summary>
        /// Swaps a field name for its "_idx" twin when the datasource schema has one. For example,
        /// "entity_email" becomes "entity_email_idx" if that name is in the map, and otherwise
        /// stays "entity_email". Empty or null input is returned unchanged.
        /// </summary>
        public string GetFieldIdxName(string inputFieldName, int datasourceId, SEDSType type, int userId)
        {
            string function = "EdiscoveryQueryBuilder:GetEntityName";
            var resultFieldName = inputFieldName;
            if (!string.IsNullOrEmpty(inputFieldName))
            {
                // A name that already ends in "_idx" is returned without a cache or schema lookup.
                if (inputFieldName.EndsWith("_idx"))
                {
                    resultFieldName = inputFieldName;
                }
                else
                {
                    string idxEntityName = inputFieldName + "_idx";
                    // The map holds only names that start with "entity_" and end with "_idx". Only
                    // inputs starting with "entity_" can be rewritten, and a null map (non-FILES
                    // type, empty schema or failure) leaves the input as is.
                    Dictionary<string, bool> IdxFieldMap = GetEntityMap(datasourceId, type, userId);
                    if (IdxFieldMap != null && IdxFieldMap.Count > 0 && IdxFieldMap.ContainsKey(idxEntityName))
                    {
                        resultFieldName = idxEntityName;
                        logger.DebugLvl(function, 10, "Found idx name: [{0}] for this entity name: [{1}], datasource: [{2}], datasource type: [{3}]",
                           idxEntityName, inputFieldName, datasourceId, type);
                    }
                    else
                    {
                        logger.DebugLvl(function, 10, "Could not find idx name: [{0}] for this entity name: [{1}], datasource: [{2}], datasource type: [{3}]",
                           idxEntityName, inputFieldName, datasourceId, type);
                    }
                }
            }
            else
            {
                logger.DebugLvl(function, 10, "Receive empty entity name: [{0}], datasource: [{1}], datasource type: [{2}]", inputFieldName, datasourceId, type);
            }
            return resultFieldName;
        }

        public string GetImportTargetUrl(int cloudId, int clientId, string coreName)
        {
            string functionName = "EdiscoveryQueryBuilder:GetImportSourceUrl";
            // A cloud id of zero or below, or a missing core name, fails with code 1001 before any
            // server lookup.
            if (cloudId <= 0 || string.IsNullOrEmpty(coreName))
                throw new CustomException(1001, string.Format("Invalid cloud id: [{0}] or coreName: [{1}]", cloudId, coreName));

            var ciServer = SEACommonUtils.getSEAServer(cloudId, clientId);
            // Covers both a null server and a non-positive cloudID on a returned server; either
            // throws code 10553.
            if (!(ciServer?.cloudID > 0))
                    throw new CustomException(10553, string.Format("Not able to fetch server for cloudID [{0}] ", cloudId));

            // Reachability is checked before the URL is built, so an unreachable server throws
            // 10571 instead of returning a URL.
            if (!SEACommonUtils.SeaPingCheck(ciServer))
            {
                throw new CustomException(10571, "Not able to reach server [" + ciServer.cIServerURL + "] ");
            }

            string targetUrl = ciServer.cIServerURL + "/solr/rest/" + coreName + "/import";

            logger.DebugLvl(functionName, 10, "Import targer url is [" + targetUrl + "]");
            return targetUrl;
        }

        public string GetSolrFieldName(string field)
        {
            return queryLayer.GetDefaultSolrFieldName(field);
        }

        /// <summary>
        /// Returns the "_idx" field map for a datasource from the cache, or builds it from the
        /// schema. Any exception, including a cast failure on an unexpected cached object, is
        /// logged and turns into a null result.
        /// </summary>
        private Dictionary<string, bool> GetEntityMap(int datasourceId, SEDSType datasourceType, int userId)
        {
            string function = "EdiscoveryQueryBuilder:GetEntityMap";
            Dictionary<string, bool> entityIdxFieldMap = null;
            try
            {
                // The cache key depends on the datasource type and id, so each datasource keeps
                // its own _idx map for 900 seconds.
                string cacheKey = string.Format("EDiscoveryDatasourceIdxFieldList_{0}_{1}", (int)datasourceType, datasourceId);
                object cachedEntityIdxFieldList = Get(cacheKey, CacheEntity.EDiscoveryFieldInfo);
                // A cache hit skips the type check, so whatever map was stored for this key is
                // returned.
                if (cachedEntityIdxFieldList != null)
                {
                    entityIdxFieldMap = (Dictionary<string, bool>)cachedEntityIdxFieldList;
                    logger.DebugLvl(function, 10, "Found list of entity_*_idx in cache for this datasource type [{0}]",datasourceType);
                }
                else if (CheckIfSchemaHasIdx(datasourceType))
                {
                    // Only a non-empty map is cached. A FILES datasource whose schema has no such
                    // fields is re-read from the schema handler on every call.
                    entityIdxFieldMap = GetEntityIdxFieldList(datasourceId, userId);
                    if (entityIdxFieldMap != null && entityIdxFieldMap.Count > 0)
                    {
                        AddWithExpiry(cacheKey, entityIdxFieldMap, CacheEntity.EDiscoveryFieldInfo, 900);
                    }
                    else
                    {
                        logger.DebugLvl(function, 10, "No entity_*_idx found for this datasource Id: [{0}]", datasourceId);
                    }
                }
                else
                {
                    logger.DebugLvl(function, 10, "This datasource type [{0}] does not support _idx", datasourceType);
                }               
            }
            catch(System.Exception ex)
            {
                logger.logException(function, ex);
            }
            return entityIdxFieldMap;
        }

        /// <summary>
        /// Only FILES datasources are looked up for "_idx" fields; every other type gets a null map
        /// from GetEntityMap.
        /// </summary>
        private bool CheckIfSchemaHasIdx(SEDSType type)
        {
            return type == SEDSType.FILES;
        }

        /// <summary>
        /// Merges the schema fields of every collection returned for the datasource into one list.
        /// Collections with a null or empty field list are skipped. On failure the exception is
        /// logged and the list holds whatever was added before it.
        /// </summary>
        private List<CVSchemaField> GetDatasourceSchemaFieldList(int datasourceId, int userId)
        {
            List<CVSchemaField> schemaFieldList = new List<CVSchemaField>();
            try
            {               
                var schemaHandler = new SchemaConfigHandler();
                // The two boolean arguments are passed as-is to GetSchemaFieldForDataSource; their
                // meaning is defined there.
                GetCollectionsResp schemaResponse = schemaHandler.GetSchemaFieldForDataSource(userId, datasourceId, true, false);
                if (schemaResponse?.collections != null && schemaResponse.collections.Count>0)
                {
                        schemaResponse.collections.ForEach(c =>
                        {
                            if (c.schema != null && c.schema.schemaFields != null && c.schema.schemaFields.Count > 0)
                            {
                                schemaFieldList.AddRange(c.schema.schemaFields);
                            }
                        });
                }
                else
                {
                    logger.DebugLvl("EdiscoveryQueryBuilder:GetDatasourceSchema", 10, "This datasource [{0}] has empty schema or empty collection", datasourceId);
                }
            }
            catch (System.Exception ex)
            {
                logger.logException("EdiscoveryQueryBuilder:GetDatasourceSchema", ex);
            }
            return schemaFieldList;
        }

        /// <summary>
        /// Keeps only field names of the form "entity_*_idx", each mapped to true, so the
        /// dictionary serves as a set. A name repeated across collections makes ToDictionary throw;
        /// the exception is logged and the method returns null.
        /// </summary>
        private Dictionary<string, bool> GetListOfIdx(List<CVSchemaField> schemaFieldList)
        {
            Dictionary<string, bool> entityIdxFieldList = null;
            try
            {
                entityIdxFieldList = schemaFieldList
                 .Where(f => !string.IsNullOrEmpty(f.fieldName) && f.fieldName.StartsWith("entity_") && f.fieldName.EndsWith("_idx"))
                 .Select(g => g.fieldName)
                 .ToDictionary(c => c, c => true);
            }
            catch (System.Exception ex)
            {
                logger.logException("EdiscoveryQueryBuilder:GetListOfIdx", ex);
            }
            return entityIdxFieldList;
        }

        /// <summary>
        /// Returns null rather than an empty map when the schema list is empty, and GetEntityMap
        /// treats both cases alike.
        /// </summary>
        private Dictionary<string, bool> GetEntityIdxFieldList(int datasourceId, int userId)
        {
            Dictionary<string, bool> foundFields = null;
            List<CVSchemaField> schemaFieldList = GetDatasourceSchemaFieldList(datasourceId, userId);
            if(schemaFieldList!=null && schemaFieldList.Count>0)
            {
                foundFields = GetListOfIdx(schemaFieldList);
            }
            return foundFields;
        }

        /// <summary>
        /// Builds the eight parameters common to every import. It throws if the datasource has no
        /// "dcplanid" property or if the plan's app type lookup returns -1.
        /// </summary>
        private List<NameValueMap> GetBasicImportIndexParams(EdiscoveryMappedParams opType, string queryValue, string importSourceUrl)
        {
            string function = "EdiscoveryQueryBuilder:GetBasicImportIndexParams";

            // Uses _dsId, so the instance must have been built with a datasource id for the lookup
            // to target a real datasource.
            var planId  = new DatasourceHandler().GetDataSourceProperty(_dsId, "dcplanid");
            if (string.IsNullOrEmpty(planId))
            {
                var msg = "Cannot get Plan ID from the datasource. Please verify the datasource id is accurate.";
                logger.DebugLvl(function, 1, msg);
                throw new System.Exception(msg);
            } 
            
            // int.Parse throws FormatException for a non-numeric plan id; that exception is not
            // caught here.
            var appType = new DM2WebDB.sea.dbEdiscovery().getDSTypeFromPlanID(int.Parse(planId));
            if (appType == -1)
            {
                var msg = "Error while getting app type.";
                logger.DebugLvl(function, 1, msg);
                throw new System.Exception(msg);
            }
            // "withcontent" becomes "false" only when the plan's app type is Exchange and _dsType
            // is FILES; every other combination sends "true".
            bool isExchangeMailBoxSearch = appType == (int)DMAppType.Exchange && _dsType == SEDSType.FILES;
            // The "operation_type" value comes from GetSolrParamName, so an opType missing from
            // the reverse map sends an empty string. The sort field is resolved through the query
            // layer's default field name for "CONTENTID".
            List<NameValueMap> paramList =
                    new List<NameValueMap>
                    {
                        new NameValueMap{name = "operation_type", value=GetSolrParamName(opType)},
                        new NameValueMap{name = "allFields", value="true"},
                        new NameValueMap{name ="sortField", value=queryLayer.GetDefaultSolrFieldName("CONTENTID")},
                        new NameValueMap{name="withcontent", value = isExchangeMailBoxSearch ?"false":"true" },
                        new NameValueMap{name="remoteSolrs", value=importSourceUrl},
                        new NameValueMap{name= "q" , value = queryValue},
                        new NameValueMap{name = "solr.fm.ds", value = _dsId.ToString()},
                        new NameValueMap{name = "solr.transformfieldoption.enableexclusionpatterns", value = "true" }
                    };
            return paramList;
        }

        /// <summary>
        /// Appends type-specific parameters to the common list. EXCHANGE and SHAREPOINT add seven,
        /// for fifteen in total; MAILBOX adds six, for fourteen; every other type adds four, for
        /// twelve.
        /// </summary>
        public List<NameValueMap> GetDefaultImportIndexParams(EdiscoveryMappedParams opType, string queryValue, string importSourceUrl)
        {
            var indexParamList = GetBasicImportIndexParams(opType, queryValue, importSourceUrl);

            switch (_dsType)
            {
                // These two types turn off zipped-field extraction and binary documents, use
                // edismax on the remote Solr, and map "body" to "content" through
                // "mailbox_mapping.ini".
                case SEDSType.EXCHANGE:
                case SEDSType.SHAREPOINT:
                    indexParamList.AddRange(new List<NameValueMap>
                    {
                        new NameValueMap{name="remotesolr.exclude", value="false"},
                        new NameValueMap{name="remotesolr.defType", value="edismax"},
                        new NameValueMap{name="extractZippedFieldsDocs", value="false"},
                        new NameValueMap{name="useBinDoc", value="false"},
                        new NameValueMap{name="solr.transformfieldoption.fieldsmapoverride", value="body:content"},
                        new NameValueMap{name="solr.transformfieldoption.skipallmergefields", value="true"},
                        new NameValueMap{name="solr.fieldmappingfile", value="mailbox_mapping.ini" }
                    });
                    break;                

                // MAILBOX shares the mapping file and the body-to-content override with the block
                // above, but enables zipped fields and binary documents and sets "nosort".
                case SEDSType.MAILBOX:
                    indexParamList.AddRange(new List<NameValueMap>
                    {
                        new NameValueMap{name="extractZippedFieldsDocs", value="true"},
                        new NameValueMap{name="useBinDoc", value="true"},
                        new NameValueMap{name="nosort", value="true"},
                        new NameValueMap{name="solr.transformfieldoption.fieldsmapoverride", value="body:content"},
                        new NameValueMap{name="solr.transformfieldoption.skipallmergefields", value="true"},
                        new NameValueMap{name="solr.fieldmappingfile", value="mailbox_mapping.ini" }
                    });
                    break;

                // FILES, the default _dsType, lands here along with any other type and uses
                // "fieldMappingFile.ini" with no field overrides.
                default:
                    indexParamList.AddRange(new List<NameValueMap>
                    {
                        new NameValueMap{name="extractZippedFieldsDocs", value="true"},
                        new NameValueMap{name="useBinDoc", value="true"},
                        new NameValueMap{name="nosort", value="true"},
                        new NameValueMap{name="solr.fieldmappingfile", value="fieldMappingFile.ini" },
                    });
                    break;
            }
            return indexParamList;
        }

        /// <summary>
        /// Adds the literal fields on top of the default import parameters. For example, literal
        /// {dept, HR} adds "cvliteral.dept"=HR, "excludeFields"=dept and "cvliteral"=true. With
        /// several literals their names are joined by commas, as in "dept,site".
        /// </summary>
        public List<NameValueMap> GetImportIndexParamsWithLiteral(List<NameValueMap> literalLists, EdiscoveryMappedParams opType, string queryValue, string importSourceUrl)
        {
            string functionName = "EdiscoveryQueryBuilder:GetImportIndexParamsWithDsProp";

            var indexParamList = GetDefaultImportIndexParams(opType,queryValue,importSourceUrl);

            logger.DebugLvl(functionName, 10, string.Format("ImportSourceUrl: [{0}]. List count: [{1}]", importSourceUrl, literalLists?.Count));
            // A null or empty literal list adds nothing and logs at level 2, so the default
            // parameters are returned as they are.
            if (literalLists?.Count>0)
            {
                indexParamList.AddRange(literalLists.Select(t => new NameValueMap { name = "cvliteral." + t.name, value = t.value }).ToList());

                string fieldList = string.Join(",", literalLists.Select(t => t.name).ToList());
                logger.DebugLvl(functionName, 10, "Exclude list: " + fieldList);
                indexParamList.Add(new NameValueMap { name = "excludeFields", value = fieldList });
                indexParamList.Add(new NameValueMap { name = "cvliteral", value="true" });
            }
            else
            {
                logger.DebugLvl(functionName, 2, "Empty literal property list");
            }
            return indexParamList;
        }

        /// <summary>
        /// Loads the datasource and maps its type to a query layer type. As a side effect it stores
        /// that type, or FILES if the datasource is null, in _dsType.
        /// </summary>
        private QueryLayerType GetQueryLayerTypeFromDsId(int userId, int datasourceId)
        {
            string function = "DataSourceHandler:GetQueryLayerTypeFromDsId";
            // default query layer
            QueryLayerType layerType = QueryLayerType.Default;           
            logger.DebugLvl(function, 10, string.Format("Received datasourceId: [{0}], userId: [{1}]",datasourceId,userId));
           
            //step 1: get datasource object
            var datasourceHandler = new DatasourceHandler();
            DCubeDataContract.DataSourceInfo ds = datasourceHandler.GetDataSourceInfo(userId, datasourceId);
            logger.DebugLvl(function, 10, "Datasource type: [" + ds?.dataSourceType.ToString() + "]");

            //step 2: convert to layer type
            _dsType = ds?.dataSourceType??SEDSType.FILES;
            logger.DebugLvl(function, 10, "Internal type: [" + _dsType.ToString() + "]");
            // Switching on the nullable type means a null datasource reaches default and keeps the
            // Default layer, even though _dsType was set to FILES just above. A real FILES
            // datasource gets AzureDevOps instead.
            switch (ds?.dataSourceType)
            {
                // Listed explicitly, but it still leaves the Default layer, like any type not
                // matched below.
                case SEDSType.BLOCK_LEVEL_BACKUP:
                    break;
                case SEDSType.FILES:
                    layerType = QueryLayerType.AzureDevOps;
                    break;
                case SEDSType.EXCHANGE:
                case SEDSType.SHAREPOINT:
                    layerType = QueryLayerType.FileTypeA;
                    break;
                case SEDSType.SQL_ONLINE:
                    layerType = QueryLayerType.Database;
                    break;
                case SEDSType.ONEDRIVE:
                    layerType = QueryLayerType.OneDrive;
                    break;
                case SEDSType.FILE_RECOVERY:
                    layerType = QueryLayerType.TeamDiscussion;
                    break;
                case SEDSType.CUSTOM_DOCUMENT:
                    layerType = QueryLayerType.File;
                    break;
                case SEDSType.MAILBOX:
                    layerType = QueryLayerType.Mailbox;
                    break;
                default:
                    break;
            }
            logger.DebugLvl(function, 10, "Returned querylayer type: [" + layerType.ToString() + "]");
            return layerType;
        }

        public string FormImportIndexSourceUrl(CIServer ciServer, string collectionName=null)
        {
            if (ciServer == null)
            {
                throw new CustomException(1001, "Invalid CI server");
            }            
            // An empty or null collection name falls back to "collection1".
            string coreName = string.IsNullOrEmpty(collectionName) ? "collection1" : collectionName;
            return (!string.IsNullOrEmpty(ciServer.cIServerURL) ? ciServer.cIServerURL : string.Format("http://{0}:{1}", ciServer.hostName, ciServer.basePort)) + "/solr/" + coreName;
        }

        /// <summary>
        /// Looks up a Solr parameter name such as "fq" and returns its enum value, or NONE when the
        /// name is unknown. A null name makes ContainsKey throw.
        /// </summary>
        public EdiscoveryMappedParams GetIntepretedQueryParamName(string paramName)
        {
            var outValue = EdiscoveryMappedParams.NONE;
            if(_querySolrEdiscoveryParamsMap.ContainsKey(paramName))
            {
                outValue = _querySolrEdiscoveryParamsMap[paramName];
            }
            logger.DebugLvl("EdiscoveryQueryBuilder:GetIntepretedQueryParamName", 10,
                                    string.Format("Input paramName: [{0}], Interpreted paramName: [{1}]", paramName, outValue));
            return outValue;
        }

        /// <summary>
        /// The reverse of GetIntepretedQueryParamName; an unmapped key gives an empty string, which
        /// GetBasicImportIndexParams would then send as "operation_type".
        /// </summary>
        public string GetSolrParamName(EdiscoveryMappedParams key)
        {
            var outValue = string.Empty;
            if (_queryEdiscoverySolrParamsMap.ContainsKey(key))
            {
                outValue = _queryEdiscoverySolrParamsMap[key];
            }
            logger.DebugLvl("EdiscoveryQueryBuilder:GetSolrParamName", 10,
                                    "Input key: [" + key.ToString() + "], Interpreted paramName: [" + outValue + "]");
            return outValue;
        }

        public string BuildQuery(string fieldName, List<string> values, EdiscoverQueryFormType type) => BuildQuery(fieldName, values, type, false);

        /// <summary>
        /// Builds a single-field query in one of three forms. FilterOR and FilterNOT go through the
        /// layer with the exactMatch flag, and Connect yields URL-style pairs. FilterAND is not
        /// supported for one field: it is logged as "Invalid logic" and gives an empty string.
        /// </summary>
        public string BuildQuery(string fieldName, List<string> values, EdiscoverQueryFormType type, bool exactMatch)
        {
            string function = "EdiscoveryQueryBuilder:BuildQuery";
            var query = string.Empty;
            // An empty field name, or a null or empty value list, gives an empty string without
            // calling the layer.
            if (!string.IsNullOrEmpty(fieldName) && values?.Count>0)
            {
                switch (type)
                {
                    case EdiscoverQueryFormType.FilterOR:
                        query = queryLayer.BuildQuery(fieldName, values, QueryOperator.OR, exactMatch);
                        break;
                    case  EdiscoverQueryFormType.FilterNOT:
                        query = queryLayer.BuildQuery(fieldName, values, QueryOperator.NOT, exactMatch);
                        break;
                    case EdiscoverQueryFormType.Connect:
                        // For example, field "fq" with values ["a:1","b:2"] gives "fq=a:1&fq=b:2".
                        // Values are joined as they are, with no escaping.
                        query = string.Join("&",values.Select(v =>fieldName+"=" + v).ToArray());
                        break;      
                    default:
                        logger.DebugLvl(function, 2, type == EdiscoverQueryFormType.FilterAND ? "Invalid logic" : "Undefined type: [" + type.ToString() + "]");
                        break;
                }
            }
            else
            {
                logger.DebugLvl("EdiscoveryQueryBuilder:BuildAmpersandQuery", 2, string.Format("Input fieldName: [{0}], Values: [{1}]",fieldName, values?.Count));
            }
            return query;
        }

        /// <summary>
        /// Combines ready-made subqueries. Unlike the single-field form, FilterAND is supported
        /// here. Connect joins the subqueries with "&amp;", and a null or empty list gives an empty
        /// string.
        /// </summary>
        public string BuildQuery(List<string> queries, EdiscoverQueryFormType type)
        {
            string function = "EdiscoveryQueryBuilder:BuildQuery";
            var query = string.Empty;
            if (queries?.Count>0)
            {
                switch (type)
                {
                    case EdiscoverQueryFormType.FilterOR:
                        query = queryLayer.BuildQuery(queries, QueryOperator.OR);
                        break;
                    case EdiscoverQueryFormType.FilterAND:
                        query = queryLayer.BuildQuery(queries, QueryOperator.AND);
                        break;
                    case EdiscoverQueryFormType.FilterNOT:
                        query = queryLayer.BuildQuery(queries, QueryOperator.NOT);
                        break;
                    case EdiscoverQueryFormType.Connect:
                        query = string.Join("&", queries);
                        break; 
                    default:
                        logger.DebugLvl(function, 2, "Undefined type: [" + type.ToString() + "]");
                        break;
                }
            }
            else
            {
                logger.DebugLvl("EdiscoveryQueryBuilder:BuildQuery", 2, "Empty queries list");
            }
            return query;
        }

        /// <summary>
        /// Adds four OneDrive-related names only for ONEDRIVE. The base list is created fresh on
        /// each call, so AddRange never changes another caller's list.
        /// </summary>
        public List<string> GetDefaultFieldNames(SEDSType dsType)
        {
            var fs = GetDefaultFieldNames();
            if(dsType== SEDSType.ONEDRIVE)
            {
                fs.AddRange(new List<string> { "OneDriveNodeId", "OneDriveNodeName", "OneDriveOwnerName", "CIJobId"});
            }
            return fs;
        }
         public List<string> GetDefaultFieldNames()
        {
            // These 21 names include the fallbacks ParseResponse reads, "conv" or "FileName" and
            // "Url", "url" or "FilePath", as well as "IsFile", which decides whether a document is
            // kept.
            return new List<string> { "contentid", "defaultSearchField", "FileName", "conv", "Url", "url", "FilePath", "CVTurboGUID",
                "IsProtected", "CommcellNumber", "ApplicationId", "AppType", "AchiveFileId", "ArchiveFileOffset", "JobId", "data_source",
                "IsFile", "CreatedTime", "ClientId", "ItemState", "cistate" };
        }

        /// <summary>
        /// Reads the redaction settings of a review set from the first returned document. For
        /// review set 7 it reads "RedactFor_7" as a string and "RedactMode_7_b" as a bool. The
        /// result is (false, null) when nothing matches and (false, "") when the first document
        /// lacks both fields.
        /// </summary>
        public System.Tuple<bool, string> ParseResponse(string response, out long totalHits, int reviewSetId)
        {
            bool redactMode = false;
            string redactValue = null;
            // Stays -1 when the response is blank, is not a JSON object, or has no "response"
            // node, which lets callers tell "no parse" apart from zero hits.
            totalHits = -1;
            if (!string.IsNullOrWhiteSpace(response))
            {
                try
                {
                    logger.DebugLvl("EdiscoveryQueryBuilder:ParseResponse", 10, "Search result: " + response);
                    if (response.StartsWith("{"))
                    {
                        var jsonResponse = JObject.Parse(response);
                        if (jsonResponse["response"] != null)
                        {
                            // A missing "numFound" makes this cast fail. The exception is caught
                            // below and rethrown as CustomException 1013, and the original message
                            // is only logged.
                            totalHits = (long)jsonResponse["response"]["numFound"];
                            if (totalHits > 0)
                            {
                                var docs = jsonResponse["response"]["docs"].Children().ToList();
                                if (docs != null && docs.Count > 0)
                                {
                                    // Only the first document is read, even when more are
                                    // returned.
                                    var firstDoc = docs[0];
                                    redactValue = firstDoc[string.Format("RedactFor_{0}", reviewSetId)] != null ? firstDoc[string.Format("RedactFor_{0}", reviewSetId)].ToObject<string>() : string.Empty;
                                    redactMode = firstDoc[string.Format("RedactMode_{0}_b", reviewSetId)] != null ? firstDoc[string.Format("RedactMode_{0}_b", reviewSetId)].ToObject<bool>() : false;
                                }
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    logger.DebugLvl("DataCubeSearchAuditReport:ParseResponse", 1, "Exception while parsing with message [{0}]", ex.Message);
                    throw new CustomException(1013, "Failed to parse search result");
                }
            }
            return System.Tuple.Create(redactMode, redactValue);
        }
        /// <summary>
        /// Converts Solr documents into result items and keeps only those whose "IsFile" is 1. The
        /// list is null unless numFound is positive, and it can be empty even with hits when no
        /// document is a file. Any parse or conversion error is rethrown as CustomException 1013.
        /// </summary>
        public List<DM2ContentIndexingDataContract.GResultItem> ParseResponse(string response, out long totalHits)
        {
            List<DM2ContentIndexingDataContract.GResultItem> resp = null;
            totalHits = -1;
            if (!string.IsNullOrWhiteSpace(response))
            {
                try
                {
                    logger.DebugLvl("EdiscoveryQueryBuilder:ParseResponse", 10, "Search result: " + response);
                    if (response.StartsWith("{"))
                    {
                        var jsonResponse = JObject.Parse(response);
                        if(jsonResponse["response"]!= null)
                        {
                            totalHits = (long)jsonResponse["response"]["numFound"];
                            if (totalHits > 0)
                            {
                                resp = new List<DM2ContentIndexingDataContract.GResultItem>();
                                var tempDsType = string.Empty;
                                var docs = jsonResponse["response"]["docs"].Children().ToList();
                                List<long> Ids = null;
                                // Every field lookup falls back to 0, false or an empty string
                                // when it is missing. A present value of the wrong JSON type makes
                                // ToObject throw, which ends the whole parse with code 1013.
                                var mailboxProperties = docs.Select(f =>
                                    new OnlineDataProperties
                                    {
                                        DatasourceId = f["data_source"] != null ? f["data_source"].ToObject<int>() : 0,
                                        DatasourceType = tempDsType = f["data_source_type"] != null ? f["data_source_type"].ToObject<string>() : string.Empty,
                                        Filename = FindFirstField(f, new List<string> { "conv", "FileName" }, out string matchedName) ? f[matchedName].ToObject<string>() : string.Empty,
                                        FilePath = FindFirstField(f, new List<string> { "Url", "url", "FilePath" }, out string urlMatchedName) ? f[urlMatchedName].ToObject<string>() : string.Empty,
                                        DocumentId = f["contentid"] != null ? f["contentid"].ToObject<string>() : string.Empty,
                                        JobId = f["JobId"] != null ? f["JobId"].ToObject<int>() : 0,
                                        CIJobId = f["CIJobId"] != null ? f["CIJobId"].ToObject<int>() : 0,
                                        IsProtected = f["IsProtected"] != null ? f["IsProtected"].ToObject<bool>() : false,
                                        IsFile = f["IsFile"] != null ? f["IsFile"].ToObject<int>() : 0,
                                        TurboGuid = f["CVTurboGUID"] != null ? f["CVTurboGUID"].ToObject<string>() : string.Empty,
                                        CommcellNumber = f["CommcellNumber"] != null ? f["CommcellNumber"].ToObject<int>() : 0,
                                        AppId = f["ApplicationId"] != null ? f["ApplicationId"].ToObject<int>() : 0,
                                        AppType = f["AppType"] != null ? f["AppType"].ToObject<int>() : 0,                           
                                        ArchiveFileId = f["AchiveFileId"] != null ? ((f["AchiveFileId"]) is JArray ? ((Ids = f["AchiveFileId"].ToObject<List<long>>()) != null && Ids.Count > 0 ? Ids[0] : 0 ) : f["AchiveFileId"].ToObject<long>() ) : 0,
                                        ArchiveFileOffset = f["ArchiveFileOffset"] != null ? f["ArchiveFileOffset"].ToObject<long>() : 0,
                                        ClientId = f["ClientId"] != null ? f["ClientId"].ToObject<int>() : 0,
                                        AppSpecificNodeId = f["OneDriveNodeId"] != null ? f["OneDriveNodeId"].ToObject<string>() : string.Empty,
                                        AppSpecificNodeName = f["OneDriveNodeName"] != null ? f["OneDriveNodeName"].ToObject<string>() : string.Empty,
                                        AppSpecificNodeOwnerId = f["OneDriveOwnerName"] != null ? f["OneDriveOwnerName"].ToObject<string>() : string.Empty,
                                    }).ToList();
                                // The second pass copies the collected values onto result items.
                                // Optional string properties go into customProperties only when
                                // they are non-empty.
                                mailboxProperties.ForEach(t =>
                                {
                                    if (t.IsFile == 1)
                                    {
                                        var result = new DM2ContentIndexingDataContract.GResultItem();
                                        var customProperties = new DM2ContentIndexingDataContract.NameValueMaps();
                                        customProperties.nameValues = new List<DM2ContentIndexingDataContract.NameValueMap>();
                                        result.documentId = t.DocumentId;
                                        result.fileName = t.Filename;
                                        result.filePath = t.FilePath;
                                        result.dataSourceId = t.DatasourceId;
                                        // A positive AppType is kept. Otherwise, with a positive
                                        // ClientId and IsUncPath true for the path, the user
                                        // file-system app type is used; all other cases get the
                                        // file-system agent type.
                                        result.appType = (t.AppType > 0 ? t.AppType :
                                        (t.ClientId > 0 && IsUncPath(t.FilePath, t.ClientId) ? (int)DM2ContentIndexing.CVContentIndexingApplicationType.CV_FILE_SYSTEM_APPTYPE_USER :  (int)DM2ContentIndexing.CVContentIndexingApplicationType.CV_FILE_SYSTEM_APPTYPE_FILESYSTEMAGENT));
                                        result.turboGuid = t.TurboGuid;
                                        result.commcellNo = t.CommcellNumber;
                                        result.appId = t.AppId;
                                        result.aFileId = t.ArchiveFileId;
                                        result.aFileOffset = t.ArchiveFileOffset;
                                        result.jobId = t.JobId;
                                        result.ciJobId = t.CIJobId;
                                        result.clientId = t.ClientId;
                                        if (!string.IsNullOrEmpty(t.DatasourceType))
                                        {
                                            customProperties.nameValues.Add(new DM2ContentIndexingDataContract.NameValueMap { name = "data_source_type", value = t.DatasourceType });
                                        }
                                        if (!string.IsNullOrEmpty(t.AppSpecificNodeId))
                                        {
                                            customProperties.nameValues.Add(new DM2ContentIndexingDataContract.NameValueMap { name = "APP_SPECIFIC_NODE_ID", value = t.AppSpecificNodeId });
                                        }
                                        if (!string.IsNullOrEmpty(t.AppSpecificNodeName))
                                        {
                                            customProperties.nameValues.Add(new DM2ContentIndexingDataContract.NameValueMap { name = "APP_SPECIFIC_NODE_NAME", value = t.AppSpecificNodeName });
                                        }
                                        if (!string.IsNullOrEmpty(t.AppSpecificNodeOwnerId))
                                        {
                                            customProperties.nameValues.Add(new DM2ContentIndexingDataContract.NameValueMap { name = "APP_SPECIFIC_OWNER_NAME", value = t.AppSpecificNodeOwnerId });
                                        }
                                        result.customProperties = customProperties;
                                        resp.Add(result);
                                    }
                                });
                            }
                        }                       
                    }
                }
                catch (System.Exception ex)
                {
                    logger.DebugLvl("DataCubeSearchAuditReport:ParseResponse", 1, "Exception while parsing with message [{0}]", ex.Message);
                    throw new CustomException(1013, "Failed to parse search result");
                }
            }
            return resp;
        }

        /// <summary>
        /// Always uses a fresh AzureDevOps layer rather than this instance's layer, so the
        /// "CISTATE" clause is built the same way whatever datasource the builder was made for.
        /// </summary>
        public string BuildItemStateQuery(List<string> values)
        {
            var schemaLayer = QueryLayerFactory.GetQueryLayer(SearchProvider.Solr, QueryLayerType.AzureDevOps);
            return schemaLayer.BuildQuery("CISTATE", values, QueryOperator.OR);
        }

        /// <summary>
        /// Removes a leading local-params tag from each filter query. For example,
        /// "{!tag=t1}type:pdf" becomes "type:pdf". A tagged query whose "}" is its last character
        /// is dropped, and untagged queries pass through unchanged. A null list gives an empty
        /// list.
        /// </summary>
        public List<string> ExtractFilterConditionFromFilterQuery(List<string> fqQueries)
        {
            List<string> queries = new List<string>();
            fqQueries?.ForEach(fq=>
            {
                logger.DebugLvl("EdiscoveryQueryBuilder:ExtractFilterConditionFromFilterQuery", 10, "fq query to parse: ["+ fq + "]");
                if(fq.StartsWith("{!tag"))
                {
                    var pos = fq.IndexOf("}");
                    // If a tagged query has no "}", pos is -1, the check passes and Substring(0)
                    // keeps the whole string including the tag.
                    if(pos < fq.Length-1)
                    {
                        queries.Add(fq.Substring(pos + 1));
                    }
                }
                else
                {
                    queries.Add(fq);
                }
            });
            return queries;
        }
        
        /// <summary>
        /// Splits a handler query string into a key-to-values map. For example,
        /// "fq=a&amp;q=x=y&amp;fq=b&amp;bad" gives fq:[a,b] and q:["x=y"], and "bad" is logged and
        /// skipped. A null or empty input gives an empty map.
        /// </summary>
        public Dictionary<string,List<string>> ParseRawQueryFromHandler(string rawQuery)
        {
            string function = "EdiscoveryQueryBuilder:ParseRawQueryFromHandler";
            logger.DebugLvl(function, 10, "Raw query to parse: [" + rawQuery + "]");
            Dictionary<string, List<string>> retDic = new Dictionary<string, List<string>>();
            if (!string.IsNullOrEmpty(rawQuery))
            {
                // Each pair is split at its first "=", so a value may itself contain "=". Pairs
                // without "=" are dropped. Values of a repeated key are collected in one list.
                rawQuery.Split("&".ToCharArray()).ToList().ForEach(s =>
                {
                    var sArgs = s.Split("=".ToCharArray(), 2);
                    if (sArgs.Length == 2)
                    {
                        if (retDic.ContainsKey(sArgs[0]))
                        {
                            retDic[sArgs[0]].Add(sArgs[1]);
                        }
                        else
                        {
                            retDic.Add(sArgs[0], new List<string> { sArgs[1] });
                        }
                    }
                    else
                    {
                        logger.DebugLvl(function, 2, s+" is in invalid format");
                    }
                });
            }
            return retDic;
        }

        public string BuildAtomicUpdateQuery(string field, string value)
        {
            return queryLayer.BuildAtomicUpdateQuery(field, value);
        }
        public string BuildUpdateQuery(List<string> subqueries)
        {
            return queryLayer.BuildUpdateQuery(subqueries);
        }

        /// <summary>
        /// The order matters: the layer first builds the inner atomic update from the update
        /// queries, the filter and the soft-commit flag, and only then wraps it with
        /// BuildFinalUpdateQuery.
        /// </summary>
        public string BuildAtomicUpdateQuery(List<string> updateQueries, string filterQuery, bool softCommit)
        {
            string function = "EdiscoveryQueryBuilder::BuildAtomicUpdateQuery";
            string innerQuery = queryLayer.BuildAtomicUpdateQuery(updateQueries, filterQuery, softCommit);
            string query = queryLayer.BuildFinalUpdateQuery(innerQuery);
            logger.DebugLvl(function, 10, "Update query: ["+query+"]");
            return query;
        }
        /**********************************************************************************************************************/
        private static Dictionary<string, EdiscoveryMappedParams> _querySolrEdiscoveryParamsMap = new Dictionary<string, EdiscoveryMappedParams> {
            {"q",EdiscoveryMappedParams.QUERY },
            {"rows",EdiscoveryMappedParams.ROWS },
            {"start",EdiscoveryMappedParams.START },
            { "stop",EdiscoveryMappedParams.STOP },
            { "sort",EdiscoveryMappedParams.SORT },
            {"fq",EdiscoveryMappedParams.FILTER_QUERY},
            {"fl", EdiscoveryMappedParams.FIELDS },
            {"facet", EdiscoveryMappedParams.FACET },
            {"facet.field", EdiscoveryMappedParams.FACET_FIELD },
            {"wt", EdiscoveryMappedParams.RETURN_TYPE },
            { "*", EdiscoveryMappedParams.SELECT_ALL}
        };

        /// <summary>
        /// Holds the same eleven pairs as the map above in reverse. An entry added to one map
        /// without the other makes the two lookups disagree.
        /// </summary>
        private static Dictionary<EdiscoveryMappedParams, string> _queryEdiscoverySolrParamsMap = new Dictionary<EdiscoveryMappedParams, string> {
            {EdiscoveryMappedParams.QUERY, "q" },
            {EdiscoveryMappedParams.ROWS, "rows" },
            {EdiscoveryMappedParams.START, "start" },
            { EdiscoveryMappedParams.STOP,"stop" },
            { EdiscoveryMappedParams.SORT, "sort"},
            {EdiscoveryMappedParams.FILTER_QUERY,"fq"},
            {EdiscoveryMappedParams.FIELDS,"fl" },
            {EdiscoveryMappedParams.FACET,"facet" },
            {EdiscoveryMappedParams.FACET_FIELD,"facet.field" },
            {EdiscoveryMappedParams.RETURN_TYPE,"wt" },
            {EdiscoveryMappedParams.SELECT_ALL, "*"}
        };

        /// <summary>
        /// Checks the names in list order and reports the first one present on the token. For
        /// ["Url","url","FilePath"], a document with both "url" and "FilePath" matches "url". With
        /// no match it returns false and matchedName is an empty string.
        /// </summary>
        static internal bool FindFirstField(Newtonsoft.Json.Linq.JToken token, List<string> fieldnames, out string matchedName)
        {
            bool outValue = false;
            matchedName = string.Empty;
            foreach (string fieldName in fieldnames)
            {
                if (token[fieldName] != null)
                {
                    matchedName = fieldName;
                    outValue = true;
                    break;
                }
            }
            return outValue;
        }
        /// <summary>
        /// ParseResponse uses this only to choose between the two file-system app types when a
        /// document has no positive AppType.
        /// </summary>
        static internal bool IsUncPath(string filepath, int clientId)
        {
            return !global::pelvevel.utils.WebUtilities.CheckUncPath(filepath);
        }

    }
}
