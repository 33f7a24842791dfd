/*
 * Keeps an index collection's schema and configuration in step with the built-in definition for
 * its data source's source type and sub source type, and records every applied change in the
 * database. The sync entry points check a cache keyed by cloud and collection or by datasource id.
 * They then resolve the datasource and its source types and run CreateUpdateSchema, which takes a
 * role-based schema object through a pre-schema config edit, a schema edit and a post-schema
 * config edit by calling UpdateConfig and UpdateSchema with apiCall false. Both update methods
 * send the edit to the schema module first, and only when that succeeds do they persist the
 * entries through UpdateToDataBase, whose hashes come from the static GetRequestInfoHash
 * overloads. GetSchema reads the live schema back, and FetchSchemaDevMode replays the three steps
 * against a caller-given URL without writing to the database.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CVRecall.Messaging;
using DM2WebLib;
using com.pelvevel.biz;
using DM2WebLib.Utils;
using CVWebService;
using DM2WebLib.DM2Cache;
using DM2WebDB;
using static DM2WebDB.dbIndexing;
using com.pelvevel.biz.common;
using CVInfoRetrievalService;
using Pelvevel.InfoRetrieval;
using Newtonsoft.Json.Linq; 
using DM2ContentIndexingMsg;
using System.Security.Cryptography;
using CVInfoRetrievalService.DataContract;
using com.pelvevel.biz.sea;
using com.pelvevel.biz.sea.DCubeDataContract;
using System.Net;
using AppMsg;
using com.pelvevel.biz.indexing.datacontract;
using com.pelvevel.biz.indexing.role; 
using com.pelvevel.biz.indexing.util;
using System.ServiceModel.Web;

namespace com.pelvevel.biz.indexing
{
    /// <summary>
    /// Declares no fields. Each method creates its own handlers and database objects, so calls
    /// share state only through CacheImpl and the database.
    /// </summary>
    public class CloudSchemaManager
    {
        /// <summary>
        /// Entry point for callers that know the cloud and collection rather than the datasource
        /// id. It checks its own cache key first and otherwise resolves the id and delegates to the
        /// datasource overload, which does the real work and fills both cache keys.
        /// </summary>
        public ErrorInfo SyncSchemaInfo(int userId, int cloudId, String collectionName, bool forceSync = false)
        {
            string funcName = "CloudSchemaManager:SyncSchemaInfo";
            ErrorInfo error = null;
            // For cloudId 7 and collection "docs" the key is "SCHEMA_CLID_7_COLL_docs". The
            // datasource overload writes the same pattern using dsInfo.cloudID and
            // dsInfo.actualCoreName, so a hit needs collectionName to equal the datasource's
            // actual core name.
            String cacheKey = "SCHEMA_CLID_" + cloudId + "_COLL_" + collectionName;
            // With forceSync the cache is not read at all, so a null here is treated the same as a
            // miss and the sync always runs.
            object cached = forceSync ? null : CacheImpl.Get(cacheKey, CacheImpl.CacheEntity.SchemaInfo);
            if(cached == null)
            {
                DatasourceHandler dsHandler = new DatasourceHandler();
                // A value of zero or below means no datasource matched this user, cloud and
                // collection, which is reported as error 10640 without touching the cache.
                int dataSourceId = dsHandler.GetDataSourceId(userId, cloudId, collectionName);
                if (dataSourceId > 0)
                {
                    error = SyncSchemaInfo(userId, dataSourceId, forceSync);
                }
                else
                {
                    error = IndexingUtil.GetErrorObj(funcName, 10640, "Failed to fetch datasource information for input cloudId [" + cloudId + "] and collection name [" + collectionName + "]");
                }
            }
            else
            {
                // The cached object is the bool stored by the datasource overload, so the logged
                // status is True or False. Both values count as already synced.
                LogUtil.getLogger().DebugLvl(funcName, 5, "Schema already synced for cloud [{0}], collection [{1}], userid [{2}] with status [{3}]", 
                    cloudId, collectionName, userId, cached);
            }

            // Callers always receive a non-null object. On success it is an ErrorInfo built with
            // its defaults, so checks should look at errorCode rather than at null.
            return error ?? new ErrorInfo();
        }


        /// <summary>
        /// Syncs the built-in schema for one datasource at most once per cache lifetime unless
        /// forceSync is set. Failures from CreateUpdateSchema are returned and not cached, so the
        /// next call tries again.
        /// </summary>
        public ErrorInfo SyncSchemaInfo(int userId, int datasourceId, bool forceSync = false)
        {
            string funcName = "CloudSchemaManager:SyncSchemaInfo";
            ErrorInfo error = null;
            try
            {
                String cacheKey = "SCHEMA_DSID_" + datasourceId;
                // Any non-null cached value skips the sync, including a stored false.
                object cached = forceSync ? null : CacheImpl.Get(cacheKey, CacheImpl.CacheEntity.SchemaInfo);
                if (cached == null)
                {
                    DatasourceHandler dsHandler = new DatasourceHandler();
                    // Schema work is carried out for the datasource owner. The input userId is
                    // used only for the owner lookup and in log messages.
                    int ownerUserId = dsHandler.GetDSOwnerInfo(datasourceId, userId);
                    DataSourceInfo dsInfo = dsHandler.GetDataSourceInfo(ownerUserId, datasourceId);
                    // A missing record or a non-positive id leads to error 10627 and no cache
                    // write.
                    if (dsInfo != null && dsInfo.dataSourceId > 0)
                    {
                        bool inMemCache = false, isCreateUpdateSchemaFailure = false;
                        CloudSourceType sourceType;
                        CloudSubSourceType subSourceType;

                        List<string> requests = new List<string>()
                        {
                            "sourcetype",
                            "subsourcetype"
                        };
                        // Both property names must come back. The same list is reused below to
                        // check that each key is present.
                        Dictionary<string, string> sourceInfo = dsHandler.GetDataSourceProperties(datasourceId, requests);

                        // The || chain short-circuits, so sourceInfo["..."] is indexed only after
                        // both keys are known to exist. Parsing ignores case, and a parsed source
                        // type of NONE is rejected like a parse failure. For example, a datasource
                        // with a sourcetype property but no subsourcetype property fails at the
                        // Exists test.
                        if (sourceInfo == null || requests.Exists(item => !sourceInfo.ContainsKey(item)) ||
                            !Enum.TryParse(sourceInfo["sourcetype"], true, out sourceType) ||
                            sourceType == CloudSourceType.NONE  ||
                            !Enum.TryParse(sourceInfo["subsourcetype"], true, out subSourceType))
                        {
                            error = IndexingUtil.GetErrorObj(funcName, 10640, "Failed to fetch source and subsourcetype for input datasourceId [" + datasourceId + "]");
                            // The failure flag stays false on this branch, so the block below
                            // still caches false under both keys. Later calls without forceSync
                            // then return early while those entries are present.
                            inMemCache = false;
                        }
                        else
                        {
                            // CreateUpdateSchema returns null both when every step succeeded and
                            // when no built-in schema exists for the type pair. Either case leads
                            // to the success branch.
                            error = CreateUpdateSchema(ownerUserId, dsInfo, sourceType, subSourceType);                            
                            if (error != null && error.errorCode > 0)
                            {
                                LogUtil.getLogger().Error(funcName, "Failed to sync schema for datasource [{0}], user [{1}], srcType [{2}], subSrcType [{3}] and input user [{4}], with error code [{5}] and message [{6}]", 
                                    dsInfo.dataSourceId, ownerUserId, sourceType, subSourceType, userId, error.errorCode, error.errorMsg);
                                // Setting this flag skips the cache write, so a failed schema sync
                                // is retried on the next call instead of being remembered.
                                isCreateUpdateSchemaFailure = true;
                                // The original code is kept but the message is rewrapped to name
                                // the input datasource id.
                                error = IndexingUtil.GetErrorObj(funcName, error.errorCode, "Failed to sync schema information for datasourceId [" + datasourceId + "], with error [" + error.errorMsg + "]");
                            }
                            else
                            {
                                LogUtil.getLogger().Error(funcName, "Successfully synced schema for datasource [{0}], user [{1}], srcType [{2}], subSrcType [{3}] and input user [{4}]", 
                                    dsInfo.dataSourceId, ownerUserId, sourceType, subSourceType, userId);
                                inMemCache = true;
                            }
                        }

                        if (!isCreateUpdateSchemaFailure)
                        {
                            // Both keys are written so that either SyncSchemaInfo overload finds
                            // the entry. The second key uses the datasource's own cloud id and
                            // actual core name, not the caller's input.
                            CacheImpl.Add(cacheKey, inMemCache, CacheImpl.CacheEntity.SchemaInfo);
                            CacheImpl.Add("SCHEMA_CLID_" + dsInfo.cloudID + "_COLL_" + dsInfo.actualCoreName, inMemCache, CacheImpl.CacheEntity.SchemaInfo);
                        }
                           
                    }
                    else
                    {
                        error = IndexingUtil.GetErrorObj(funcName, 10627, "Failed to fetch datasource information for input datasourceId [" + datasourceId + "]");
                    }
                }
                else
                {
                    LogUtil.getLogger().DebugLvl(funcName, 5, "Schema already synced for datasource [{0}], userid [{1}] with status [{2}]",
                        datasourceId, userId, cached);
                }                        
            }
            catch (Exception exe)
            {
                // An exception skips the cache writes above and becomes error 12609 with the
                // exception message.
                error = IndexingUtil.GetErrorObj(funcName, 12609, "Failed to sync schema information for datasourceId [" + datasourceId + "], with error [" + exe.Message + "]");
                LogUtil.getLogger().logException(funcName, exe);
            }

            return error ?? new ErrorInfo();
        }



        /// <summary>
        /// Looks up the datasource for this user and either returns a response that carries only
        /// the lookup error or delegates to the DataSourceInfo overload.
        /// </summary>
        public SchemaResponse GetSchema(int userId, int datasourceId)
        {
            string funcName = "CloudSchemaManager:GetSchema";            
            SchemaResponse schResponse = null;

            Error err = new Error();
            DataSourceInfo dsInfo = new DatasourceHandler().GetDataSourceInfo(userId, datasourceId,ref err);
            // A positive errorCode set through the ref argument means the lookup failed. The
            // error's log message is copied into the response.
            if (err.errorCode > 0)
            {
                schResponse = new SchemaResponse();
                schResponse.error = IndexingUtil.GetErrorObj(funcName, err.errorCode, err.errLogMessage);
            }
            else
            {
                schResponse = GetSchema(dsInfo);
            }

            return schResponse;
        }
        
        /// <summary>
        /// Reads the live schema of the datasource's core through the query layer. dsInfo must be
        /// non-null because its cloud id, core name and datasource id are all read.
        /// </summary>
        public SchemaResponse GetSchema(DataSourceInfo dsInfo)
        {
            SchemaResponse response = new SchemaResponse();

            String solrUrl = SEACommonUtils.getSolrCoreURL(dsInfo.cloudID, dsInfo.actualCoreName);
            IQueryLayer queryLayer = QueryLayerFactory.GetQueryLayer(SearchProvider.CVIndex, QueryLayerType.NON_PARTITIONED, false, false);
            // This flag is set before Initialize, so the layer is already configured to fetch the
            // schema through Luke when it connects to the single host below.
            queryLayer.GetSchemaUsingLuke = true;
            queryLayer.Initialize(new List<HostInfo>() { new HostInfo() { URL = solrUrl, IsCloud = true } });

            dbIndexing dbIndexing = new dbIndexing();
            // Only Field entities are requested, so the map at most holds field entries for this
            // datasource.
            EntityInfoByGroup groupEntities = dbIndexing.GetEntityHashInfos(dsInfo.dataSourceId, SchEntityType.Field);
            if (groupEntities != null && groupEntities.entityToNamedHashMap.ContainsKey(SchEntityType.Field))
            {
                Dictionary<string, HashAdditionalInfo> fieldToInfo = groupEntities.entityToNamedHashMap[SchEntityType.Field];                
                // Only fields whose stored status is not exactly 1 are passed as custom field
                // names, and status 1 is the value UpdateSchema treats as a system field. For
                // stored fields a with status 0, b with status 1 and c with status 2, the list is
                // [a, c].
                queryLayer.CustomFieldName = fieldToInfo.Where(i=>i.Value.status != 1).Select(i => i.Key).ToList();
            }

            // The response's error stays unset on this path, so a successful read is recognised by
            // an empty error.
            response.schemaInfo = queryLayer.GetSchema();
            return response;
        }

        /// <summary>
        /// Applies field, dynamic field and copy field changes to a collection's schema and then
        /// records them in the database. The datasource can be given by id or by cloud id plus
        /// collection name. Validation errors and CustomException codes end up in the returned
        /// SchemaError instead of being thrown.
        /// </summary>
        public SchemaError UpdateSchema(int userId, SchemaRequest schRequest, bool apiCall = true)
        {
            string funcName = "CloudSchemaManager:UpdateSchema";
            // Starts as OK with no error. This object is replaced entirely by the module's result
            // when an edit is sent.
            SchemaError schError = new SchemaError() { httpErrorCode = HttpStatusCode.OK };
            try
            {
                LogUtil.getLogger().DebugLvl(funcName, 5, "Schema request received from user [{0}] and api [{1}] with value [{2}]", userId, apiCall, JsonHelper.SerializeJson(schRequest));
                // Rejected with 1001 when the request is null, or when the datasource id is zero
                // or below and either the cloud id is 0 or the collection name is blank. For
                // example, datasourceId 0, cloudId 5 and collectionName "  " is rejected, while
                // the same request with "docs" goes on to the lookup.
                if (schRequest == null || (schRequest.datasourceId <= 0 && (schRequest.cloudId == 0 || string.IsNullOrWhiteSpace(schRequest.collectionName))))
                {
                    schError.error = IndexingUtil.GetErrorObj(funcName, 1001, "Input request is null or datasource information is not provided.");
                }
                else
                {
                    // datasource is not given however cloudid and collectionName is given, fetch datasourceId
                    if (schRequest.datasourceId == 0)
                    {
                        // The resolved id is written back into the request, so the module and
                        // UpdateToDataBase below see the real datasource id.
                        schRequest.datasourceId = new DatasourceHandler().GetDataSourceId(userId, schRequest.cloudId, schRequest.collectionName);
                        // A zero result sets error 10640. The block below is then skipped because
                        // the id is not positive.
                        if (schRequest.datasourceId == 0)
                        {
                            schError.error = IndexingUtil.GetErrorObj(funcName, 10640, "Failed to fetch datasource information for input cloudId [" + schRequest.cloudId + "] and collection name [" + schRequest.collectionName + "]");
                        }
                    }

                    // fetch datasource information
                    if (schRequest.datasourceId > 0)
                    {
                        Error error = new Error();
                        // Requests the datasource with EDIT capability, so a user who cannot edit
                        // it gets the handler's error code instead of a schema change.
                        DataSourceInfo dsInfo = new DatasourceHandler().GetDataSourceInfo(userId, schRequest.datasourceId, DCubeCapability.EDIT, (int)GetAllCollections.NO, ref error);
                        if (error.errorCode > 0)
                        {
                            schError.error = IndexingUtil.GetErrorObj(funcName, error.errorCode, error.errLogMessage);
                        }
                        else if ((schRequest.fieldObjects == null || schRequest.fieldObjects.Count == 0) &&
                            (schRequest.dynamicFieldObjects == null || schRequest.dynamicFieldObjects.Count == 0) &&
                            (schRequest.copyFieldObjects == null || schRequest.copyFieldObjects.Count == 0))
                        {
                            LogUtil.getLogger().DebugLvl(funcName, 1, "Empty request passed for datasource {0}, no operation required.", schRequest.datasourceId);
                        }
                        else
                        {
                            // The system-field guard runs only for API calls, and only when the
                            // enableSystemConfigEdit setting is true. Internal calls from
                            // CreateUpdateSchema pass apiCall false and are never checked here.
                            if (apiCall && dmConf.GetGenericBoolValWithCache("enableSystemConfigEdit", false))
                            {
                                dbIndexing dbIndexing = new dbIndexing();
                                // All entity types are loaded, because the three checks below each
                                // read their own entry of entityToNamedHashMap.
                                EntityInfoByGroup groupEntities = dbIndexing.GetEntityHashInfos(dsInfo.dataSourceId);
                                if(groupEntities != null)
                                {
                                    if (schRequest.fieldObjects != null && schRequest.fieldObjects.Count > 0 && groupEntities.entityToNamedHashMap.ContainsKey(SchEntityType.Field))
                                    {
                                        Dictionary<string, HashAdditionalInfo> fieldToInfo = groupEntities.entityToNamedHashMap[SchEntityType.Field];
                                        // Matches requested names whose stored entry has status
                                        // equal to 1. Names with no stored entry are allowed
                                        // through.
                                        IEnumerable<string> systemFields = schRequest.fieldObjects.Where(i => fieldToInfo.ContainsKey(i.fieldName) && 
                                            fieldToInfo[i.fieldName].status == 1).Select(i => i.fieldName);

                                        if(systemFields != null && systemFields.Any())
                                        {
                                            // Thrown before anything is sent to the module, so a
                                            // rejected request changes neither the collection nor
                                            // the database. The catch below turns it into error
                                            // 12610 with this message.
                                            throw new CustomException(12610, string.Format("Request contains system fields [{0}] that can not be updated", string.Join(",", systemFields.ToArray())));
                                        }
                                    }

                                    // Same check as for fields, against the stored DynamicField
                                    // entries and keyed by the dynamic field name.
                                    if (schRequest.dynamicFieldObjects != null && schRequest.dynamicFieldObjects.Count > 0 && groupEntities.entityToNamedHashMap.ContainsKey(SchEntityType.DynamicField))
                                    {
                                        Dictionary<string, HashAdditionalInfo> fieldToInfo = groupEntities.entityToNamedHashMap[SchEntityType.DynamicField];
                                        IEnumerable<string> systemFields = schRequest.dynamicFieldObjects.Where(i => fieldToInfo.ContainsKey(i.fieldName) &&
                                            fieldToInfo[i.fieldName].status == 1).Select(i => i.fieldName);

                                        if (systemFields != null && systemFields.Any())
                                        {
                                            throw new CustomException(12610, string.Format("Request contains system dynamic fields [{0}] that can not be updated", string.Join(",", systemFields.ToArray())));
                                        }
                                    }

                                    // Same check against the stored CopyField entries, keyed by
                                    // the copy field's fieldName.
                                    if (schRequest.copyFieldObjects != null && schRequest.copyFieldObjects.Count > 0 && groupEntities.entityToNamedHashMap.ContainsKey(SchEntityType.CopyField))
                                    {
                                        Dictionary<string, HashAdditionalInfo> fieldToInfo = groupEntities.entityToNamedHashMap[SchEntityType.CopyField];
                                        IEnumerable<string> systemFields = schRequest.copyFieldObjects.Where(i => fieldToInfo.ContainsKey(i.fieldName) &&
                                            fieldToInfo[i.fieldName].status == 1).Select(i => i.fieldName);

                                        if (systemFields != null && systemFields.Any())
                                        {
                                            throw new CustomException(12610, string.Format("Request contains system copy fields [{0}] that can not be updated", string.Join(",", systemFields.ToArray())));
                                        }
                                    }
                                }                                
                            }

                            // The core URL and the API flag reach the module through this JSON
                            // context. bool.ToString gives "True" or "False".
                            String solrUrl = SEACommonUtils.getSolrCoreURL(dsInfo.cloudID, dsInfo.actualCoreName);
                            ISchemaModule module = SchemaFactoryModule.GetInstance();                            
                            JObject context = new JObject();
                            context["SolrUrl"] = solrUrl;
                            context["IsAPICall"] = apiCall.ToString();

                            // The module's SchemaError replaces the initial one, including its
                            // HTTP code, so whatever it reports is what the caller sees.
                            schError = module.SchemaEdit(schRequest, context);
                            if (schError != null && schError.error != null && schError.error.errorCode > 0)
                            {
                                LogUtil.getLogger().DebugLvl(funcName, 1, "Error occurred during schema edit. Msg: [{0}]", schError.error.errorMsg);
                            }
                            else
                            {
                                // The database is written only after the module reports no error.
                                // A failure here is returned in schError.error even though the
                                // module has already applied the edit.
                                schError.error = UpdateToDataBase(userId, schRequest.datasourceId, schRequest, null, apiCall);
                            }
                        }
                    }
                }

            }
            catch (CustomException cusExe)
            {
                // A CustomException keeps its own error code and message, and is not logged as an
                // exception.
                schError = schError ?? new SchemaError();
                schError.error = IndexingUtil.GetErrorObj(funcName, cusExe.ErrorCode, cusExe.Message);                    
            }
            catch (Exception exe)
            {
                schError = schError ?? new SchemaError();
                // Any other exception becomes code 12605 and is logged with its stack.
                schError.error = IndexingUtil.GetErrorObj(funcName, 12605, "Exception occurred during create collection operation with message " + exe.Message);
                LogUtil.getLogger().logException(funcName, exe);
            }

            return schError;
        }

        /// <summary>
        /// Applies component and property changes to a collection's configuration and then records
        /// them in the database. It mirrors UpdateSchema, but accepts only a datasource id and has
        /// no system-entry guard.
        /// </summary>
        public SchemaError UpdateConfig(int userId, ConfigRequest configRequest, bool apiCall = true)
        {
            string funcName = "CloudSchemaManager:UpdateConfig";
            SchemaError ce = new SchemaError();
            try
            {
                // There is no cloud and collection fallback here. A missing or non-positive
                // datasource id gives error 1001.
                if (configRequest == null || configRequest.datasourceId <= 0)
                {
                    ce.error = IndexingUtil.GetErrorObj(funcName, 1001, "Input request is null or datasource information is not provided.");
                }
                else if (configRequest.requestWrapper == null ||
                    ((configRequest.requestWrapper.componentRequest == null || configRequest.requestWrapper.componentRequest.Count == 0) &&
                     (configRequest.requestWrapper.propertiesRequest == null || configRequest.requestWrapper.propertiesRequest.Count == 0)))
                {
                    LogUtil.getLogger().DebugLvl(funcName, 1, "Empty request passed for datasource {0}, no operation required.", configRequest.datasourceId);
                }
                else                 
                {
                    Error error = new Error();
                    // Needs EDIT capability, exactly as UpdateSchema does.
                    DataSourceInfo dsInfo = new DatasourceHandler().GetDataSourceInfo(userId, configRequest.datasourceId, DCubeCapability.EDIT, (int)GetAllCollections.NO, ref error);
                    if (error.errorCode > 0)
                    {
                        ce.error = IndexingUtil.GetErrorObj(funcName, error.errorCode, error.errLogMessage);
                    }
                    else
                    {
                        String solrUrl = SEACommonUtils.getSolrCoreURL(dsInfo.cloudID, dsInfo.actualCoreName);
                        ISchemaModule module = SchemaFactoryModule.GetInstance();                        
                        JObject context = new JObject();
                        context["SolrUrl"] = solrUrl;
                        context["IsAPICall"] = apiCall.ToString();

                        // The module result replaces ce, so the caller sees the module's
                        // SchemaError as returned.
                        ce = module.ConfigEdit(configRequest.requestWrapper, context);
                        if (ce != null && ce.error != null && ce.error.errorCode > 0)
                        {
                            LogUtil.getLogger().DebugLvl(funcName, 1, "Error occurred during config edit. Message: [{0}]", ce.error.errorMsg);
                        }
                        else
                        {
                            // Only the config request is passed, so UpdateToDataBase records
                            // components and properties and no schema entries.
                            ce.error = UpdateToDataBase(userId, configRequest.datasourceId, null, configRequest, apiCall);
                        }
                    }
                }
            }
            catch (Exception exe)
            {
                // Any exception, including ones raised by the module, becomes error 12605 and is
                // logged.
                ce = ce ?? new SchemaError();
                ce.error = IndexingUtil.GetErrorObj(funcName, 12605, "Exception occurred during create collection operation with message " + exe.Message);
                LogUtil.getLogger().logException(funcName, exe);
            }

            return ce;
        }

        /// <summary>
        /// Runs the built-in schema for one datasource's type pair in three ordered steps: a config
        /// change before the schema edit, the schema edit itself, and a config change after it.
        /// Both update calls pass apiCall false, so system entries can be changed and their stored
        /// status keeps bit 1. Returns null on success or when there is no built-in schema.
        /// </summary>
        public ErrorInfo CreateUpdateSchema(int userId, DataSourceInfo dsInfo, CloudSourceType srcType, CloudSubSourceType subSrcType)
        {
            string funcName = "CloudSchemaManager:CreateUpdateSchema";
            ErrorInfo error = null;
            // The timer wraps the whole run, including the early returns below, and is disposed on
            // every exit path.
            using (TimerLog timer = new TimerLog(LogUtil.getLogger(), funcName, 2, "Sync schema for input datasource [" + dsInfo.dataSourceId + "], SourceType [" + srcType.ToString() + "], SubSourceType [" + subSrcType.ToString() + "] and input userid [" + userId + "]", true))
            {
                try
                {
                    // A null from the factory means no built-in schema exists for this source and
                    // sub source type. That case is only logged, and the method returns null.
                    IRoleBaseSchema roleBaseSchema = RoleBasedSchemaFactory.GetInstance(srcType, subSrcType);

                    if (roleBaseSchema != null)
                    {
                        dbIndexing dbIndexing = new dbIndexing();
                        // The stored entity hashes for all entity types are handed to the role
                        // schema through Init, which must run before any of the three step calls.
                        EntityInfoByGroup groupEntities = dbIndexing.GetEntityHashInfos(dsInfo.dataSourceId);

                        String solrUrl = CloudAPI.GetCollectionUrl(dsInfo.cloudID, dsInfo.actualCoreName);
                        roleBaseSchema.Init(new RoleSchemaReqInfo()
                        {
                            dsInfo = dsInfo,
                            srcType = srcType,
                            subSrcType = subSrcType,
                            solrUrl = solrUrl,
                            entityInfos = groupEntities
                        });

                        // With IsConfigFailureSoft true, errors from any step are ignored and the
                        // later steps still run. With it false, the first failing step returns its
                        // code and the later steps are skipped. For example, a step 1 failure with
                        // code 12605 returns 12605 and never sends the schema request.
                        bool failSoft = dmConf.GetGenericBoolValWithCache("IsConfigFailureSoft", false);

                        // Step 1 - Pre Schema ConfigChange
                        ConfigRequestWrapper configRequest = roleBaseSchema.PreSchemaConfigChange();
                        SchemaError ce = UpdateConfig(userId, new ConfigRequest() { datasourceId = dsInfo.dataSourceId, requestWrapper = configRequest }, false);
                        if (!failSoft && ce != null && ce.error != null && ce.error.errorCode > 0)
                        {
                            error = IndexingUtil.GetErrorObj(funcName, ce.error.errorCode, ce.error.errorMsg);
                            return error;
                        }

                        // Step 2 - Schema Edit
                        SchemaRequest request = roleBaseSchema.GetSchemaRequest();
                        // Setting the id here makes UpdateSchema skip its cloud and collection
                        // lookup.
                        request.datasourceId = dsInfo.dataSourceId;

                        // The index server language comes from the cloud's properties and is sent
                        // along with the schema request.
                        IndexServerLanguage serverLanguage = IndexingUtil.GetCloudLanguageProp(dsInfo.cloudID);
                        request.indexServerLanguage = serverLanguage;

                        SchemaError se = UpdateSchema(userId, request, false);
                        if (!failSoft && se != null && se.error != null && se.error.errorCode > 0)
                        {
                            error = IndexingUtil.GetErrorObj(funcName, se.error.errorCode, se.error.errorMsg);
                            return error;
                        }

                        // Step 3 - Post Schema ConfigChange
                        configRequest = roleBaseSchema.PostSchemaConfigChange();
                        // The post-schema config change runs only after the schema edit succeeded,
                        // or after it failed under fail-soft.
                        ce = UpdateConfig(userId, new ConfigRequest() { datasourceId = dsInfo.dataSourceId, requestWrapper = configRequest }, false);
                        if (!failSoft && ce != null && ce.error != null && ce.error.errorCode > 0)
                        {
                            error = IndexingUtil.GetErrorObj(funcName, ce.error.errorCode, ce.error.errorMsg);
                            return error;
                        }
                    }
                    else
                    {
                        LogUtil.getLogger().DebugLvl(funcName, 1, "Inbuilt schema doesn't exists for source type {0}, sub source type {1}", srcType, subSrcType);
                    }

                }
                catch (Exception exe)
                {
                    LogUtil.getLogger().logException(funcName, exe);
                    // Exceptions from the factory, Init or any step become error 1003 with the
                    // exception message.
                    error = IndexingUtil.GetErrorObj(funcName, 1003, exe.Message);
                }
            }
            return error;
        }

        /// <summary>
        /// Applies a type's built-in schema directly to the given URL, for development clouds only.
        /// There is no datasource record, no permission lookup and no database write. The source
        /// types are still read from the datasourceId's properties.
        /// </summary>
        public ErrorInfo FetchSchemaDevMode(int userId, int datasourceId, string url)
        {
            string funcName = "CloudSchemaManager:FetchSchemaDevMode";
            ErrorInfo error = null;
            try
            {
                // Gated by EnableDevCloud, which is read here without the cached variant used
                // elsewhere in this class. When the setting is off the request is refused with
                // 403.
                if(dmConf.GetGenericBoolVal("EnableDevCloud", false))
                {
                    using (TimerLog timer = new TimerLog(LogUtil.getLogger(), funcName, 2, "FetchSchemaDevMode schema for input url [" + url + "], datasourceId [" + datasourceId + "] and input userid [" + userId + "]", true))
                    {
                        CloudSourceType srcType;
                        CloudSubSourceType subSrcType;

                        List<string> requests = new List<string>()
                        {
                            "sourcetype",
                            "subsourcetype"
                        };
                        DatasourceHandler handler = new DatasourceHandler();
                        Dictionary<string, string> sourceInfo = handler.GetDataSourceProperties(datasourceId, requests);

                        // The same source type checks as in SyncSchemaInfo. A missing or
                        // unparsable property, or a NONE source type, gives error 10640.
                        if (sourceInfo == null || requests.Exists(item => !sourceInfo.ContainsKey(item)) ||
                            !Enum.TryParse(sourceInfo["sourcetype"], true, out srcType) ||
                            srcType == CloudSourceType.NONE ||
                            !Enum.TryParse(sourceInfo["subsourcetype"], true, out subSrcType))
                        {
                            error = IndexingUtil.GetErrorObj(funcName, 10640, "Failed to fetch source and subsourcetype for input datasourceId [" + datasourceId + "]");
                        }
                        else
                        {
                            IRoleBaseSchema roleBaseSchema = RoleBasedSchemaFactory.GetInstance(srcType, subSrcType);
                            string solrUrl = url;
                            // dsInfo and entityInfos are null, so the role schema works only from
                            // the types and the caller's URL.
                            roleBaseSchema.Init(new RoleSchemaReqInfo()
                            {
                                dsInfo = null,
                                srcType = srcType,
                                subSrcType = subSrcType,
                                solrUrl = solrUrl,
                                entityInfos = null
                            });


                            ISchemaModule module = SchemaFactoryModule.GetInstance();
                            JObject context = new JObject();
                            context["SolrUrl"] = solrUrl;
                            // The module is called directly with IsAPICall "False", which bypasses
                            // UpdateConfig and UpdateSchema together with their validation and
                            // database writes.
                            context["IsAPICall"] = false.ToString();

                            // Step 1 - Pre Schema ConfigChange
                            ConfigRequestWrapper configRequest = roleBaseSchema.PreSchemaConfigChange();
                            // Each step runs only if the previous one reported no error, and the
                            // fail-soft setting is not consulted here.
                            SchemaError ce = module.ConfigEdit(configRequest, context);
                            if (ce != null && ce.error != null && ce.error.errorCode > 0)
                            {
                                LogUtil.getLogger().DebugLvl(funcName, 1, "Error occurred during config edit. Msg: [{0}]", ce.error.errorMsg);
                            }
                            else
                            {
                                // Step 2 - Schema Edit
                                SchemaRequest request = roleBaseSchema.GetSchemaRequest();
                                ce = module.SchemaEdit(request, context);
                                if (ce != null && ce.error != null && ce.error.errorCode > 0)
                                {
                                    LogUtil.getLogger().DebugLvl(funcName, 1, "Error occurred during config edit. Msg: [{0}]", ce.error.errorMsg);
                                }
                                else
                                {
                                    // Step 3 - Post Schema ConfigChange
                                    configRequest = roleBaseSchema.PostSchemaConfigChange();
                                    ce = module.ConfigEdit(configRequest, context);
                                    if (ce != null && ce.error != null && ce.error.errorCode > 0)
                                    {
                                        LogUtil.getLogger().DebugLvl(funcName, 1, "Error occurred during config edit. Msg: [{0}]", ce.error.errorMsg);
                                    }
                                }
                            }

                            // ce always holds the result of the last step that ran, so this single
                            // check reports the first failure or success.
                            if (ce != null && ce.error != null && ce.error.errorCode > 0)
                            {
                                error = IndexingUtil.GetErrorObj(funcName, ce.error.errorCode, ce.error.errorMsg);
                            }
                            else
                            {
                                // Success returns an ErrorInfo with no code set and a message
                                // naming the URL that was updated.
                                error = new ErrorInfo()
                                {
                                    errorMsg = "Updated information in " + solrUrl
                                };
                            }
                        }
                    }
                }
                else
                {
                    // This needs an active web operation context. It sets the HTTP status to 403
                    // on the outgoing response, and the returned ErrorInfo carries code 1010.
                    WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.Forbidden;
                    WebOperationContext.Current.OutgoingResponse.StatusDescription = "Unauthorized access";
                    error = new ErrorInfo()
                    {
                        errorCode = 1010,
                        errorMsg = "Unauthorized access."
                    };
                }
            }
            catch (Exception exe)
            {
                // Any exception, including one raised while setting the HTTP status, becomes error
                // 12605.
                error = IndexingUtil.GetErrorObj(funcName, 12605, "Exception occurred during dev-mode sync collection operation with message " + exe.Message);
                LogUtil.getLogger().logException(funcName, exe);
            }

            return error;            
        }


        /// <summary>
        /// Turns an applied schema request or config request into one database update. Entries to
        /// store or refresh go in infos, and entries to remove go in deleteInfos. Either request
        /// may be null. Returns null on success, or error 12606 if building or saving fails.
        /// </summary>
        private ErrorInfo UpdateToDataBase(int userId, int datasourceId, SchemaRequest schRequest, ConfigRequest configRequest, bool isApi)
        {
            string funcName = "CloudSchemaManager:UpdateToDatabase";
            ErrorInfo err = null;
            try
            {
                DM2WebDB.dbIndexing.DBSchemaInfo dbSchemaInfo = new dbIndexing.DBSchemaInfo();
                dbSchemaInfo.datasourceId = datasourceId;
                dbSchemaInfo.userId = userId;
                dbSchemaInfo.infos = new List<dbIndexing.EntityInfo>();
                dbSchemaInfo.deleteInfos = new List<dbIndexing.EntityInfo>();

                // A single SHA256 instance is passed to every GetRequestInfoHash call below.
                SHA256 shObj = SHA256.Create(); // create this object once to save time for generating hashinfo

                if(configRequest != null && configRequest.requestWrapper != null)
                {
                    if (configRequest.requestWrapper.componentRequest != null && configRequest.requestWrapper.componentRequest.Count > 0)
                    {
                        // Only ENABLE and DISABLE component operations that have componentInfo are
                        // recorded. Each gets its mapped entity type, the full serialized request,
                        // an adjusted status and a hash. All other operation types are left out of
                        // the database update.
                        dbSchemaInfo.infos.AddRange(configRequest.requestWrapper.componentRequest
                            .Where(a => a.componentInfo != null && (a.operationType == ApiOperationType.ENABLE || a.operationType == ApiOperationType.DISABLE))
                            .Select(a => new DM2WebDB.dbIndexing.EntityInfo() 
                            {
                                entityName = a.componentInfo.name,
                                entityType = (int)GetEntityFromCompName(a.configComponent),
                                requestInfo = SEACommonUtils.SerializeJson(a),
                                status = GetFieldStatus(a.status, isApi),
                                hashInfo = GetRequestInfoHash(shObj, a)
                            }).ToList());
                    }

                    // Unlike the component branch there is no Count check, but an empty list
                    // simply adds nothing.
                    if (configRequest.requestWrapper.propertiesRequest != null)
                    {
                        dbSchemaInfo.infos.AddRange(configRequest.requestWrapper.propertiesRequest
                            .Where(a => a.componentInfo != null && (a.operationType == ApiOperationType.ENABLE || a.operationType == ApiOperationType.DISABLE))
                            .Select(a => new DM2WebDB.dbIndexing.EntityInfo()
                            {
                                entityName = a.componentInfo.name,
                                entityType = (int)GetEntityFromPropType(a.configPropertyType),
                                requestInfo = SEACommonUtils.SerializeJson(a),
                                status = GetFieldStatus(a.status, isApi),
                                hashInfo = GetRequestInfoHash(shObj, a)
                            }).ToList());

                        // DELETE property operations are recorded by name and entity type only,
                        // with no request text, status or hash.
                        dbSchemaInfo.deleteInfos.AddRange(configRequest.requestWrapper.propertiesRequest
                            .Where(a => a.operationType == ApiOperationType.DELETE)
                            .Select(a => new DM2WebDB.dbIndexing.EntityInfo()
                            {
                                entityName = a.componentInfo.name,
                                entityType = (int)GetEntityFromPropType(a.configPropertyType)
                            }).ToList());
                    }
                }

                if (schRequest != null)
                {
                    if (schRequest.fieldObjects != null)
                    {
                        // ADD and UPDATE fields are stored in full. DELETE fields go to the delete
                        // list by name, and any other operation value is not recorded at all.
                        dbSchemaInfo.infos.AddRange(schRequest.fieldObjects
                            .Where(a => a.operation == FieldOperationType.ADD || a.operation == FieldOperationType.UPDATE)
                            .Select(a => new DM2WebDB.dbIndexing.EntityInfo()
                            {
                                entityName = a.fieldName,
                                entityType = (int)SchEntityType.Field,
                                requestInfo = SEACommonUtils.SerializeJson(a),
                                status = GetFieldStatus(a.status, isApi),
                                hashInfo = GetRequestInfoHash(shObj, a)
                            }).ToList());

                        dbSchemaInfo.deleteInfos.AddRange(schRequest.fieldObjects
                            .Where(a => a.operation == FieldOperationType.DELETE)
                            .Select(a => new DM2WebDB.dbIndexing.EntityInfo()
                            {
                                entityName = a.fieldName,
                                entityType = (int)SchEntityType.Field
                            }).ToList());
                    }

                    // Dynamic fields follow the same split as fields, under the DynamicField
                    // entity type.
                    if (schRequest.dynamicFieldObjects != null)
                    {
                        dbSchemaInfo.infos.AddRange(schRequest.dynamicFieldObjects
                            .Where(a => a.operation == FieldOperationType.ADD || a.operation == FieldOperationType.UPDATE)
                            .Select(a => new DM2WebDB.dbIndexing.EntityInfo()
                            {
                                entityName = a.fieldName,
                                entityType = (int)SchEntityType.DynamicField,
                                requestInfo = SEACommonUtils.SerializeJson(a),
                                status = GetFieldStatus(a.status, isApi),
                                hashInfo = GetRequestInfoHash(shObj, a)
                            }).ToList());

                        dbSchemaInfo.deleteInfos.AddRange(schRequest.dynamicFieldObjects
                            .Where(a => a.operation == FieldOperationType.DELETE)
                            .Select(a => new DM2WebDB.dbIndexing.EntityInfo()
                            {
                                entityName = a.fieldName,
                                entityType = (int)SchEntityType.DynamicField
                            }).ToList());
                    }


                    if (schRequest.copyFieldObjects != null)
                    {
                        // Copy fields are split by their destination lists rather than by an
                        // operation. A copy field with both added and removed destinations appears
                        // in both lists under the same source field name.
                        dbSchemaInfo.infos.AddRange(schRequest.copyFieldObjects
                            .Where(a => a.addDestFieldNames != null && a.addDestFieldNames.Any())
                            .Select(a => new DM2WebDB.dbIndexing.EntityInfo()
                            {
                                entityName = a.fieldName,
                                entityType = (int)SchEntityType.CopyField,
                                requestInfo = SEACommonUtils.SerializeJson(a),
                                status = GetFieldStatus(a.status, isApi),
                                hashInfo = GetRequestInfoHash(shObj, a)
                            }).ToList());

                        dbSchemaInfo.deleteInfos.AddRange(schRequest.copyFieldObjects
                            .Where(a => a.removeDestFieldNames != null && a.removeDestFieldNames.Any())
                            .Select(a => new DM2WebDB.dbIndexing.EntityInfo()
                            {
                                entityName = a.fieldName,
                                entityType = (int)SchEntityType.CopyField
                            }).ToList());
                    }
                }

                // The whole set is serialized to XML and saved in one call, so stored and deleted
                // entries go to the database together.
                String updateInfo = IndexingUtil.GetXMLString(dbSchemaInfo);
                new DM2WebDB.dbIndexing().UpdateSolrConfigInfo(updateInfo);
            }
            catch (Exception exe)
            {
                err = IndexingUtil.GetErrorObj(funcName, 12606, "Exception occurred during saving information to database for user [" + userId + "], datasource [" + datasourceId + "] with message [" + exe.Message + "]");
                LogUtil.getLogger().logException(funcName, exe);
            }

            return err;
        }

        /// <summary>
        /// For API calls this clears bit 1, the value that marks a system entry, so API callers
        /// cannot store entries as system ones. For example, status 3 from an API call becomes 2,
        /// status 2 stays 2, and status 3 from an internal call stays 3.
        /// </summary>
        private int GetFieldStatus(int status, bool isApi)
        {
            if (isApi && (status & 1) > 0)
            {
                status = status ^ 1;
            }
            return status;
        }


        #region Static Methods

        /// <summary>
        /// Maps a config component to the entity type it is stored under. Any component not listed
        /// returns NONE.
        /// </summary>
        public static SchEntityType GetEntityFromCompName(ConfigComponentName componentName)
        {
            SchEntityType type = SchEntityType.NONE;
            switch (componentName)
            {
                case ConfigComponentName.CoreUpdateHandler:
                    type = SchEntityType.CcSolrUpdateHandler;
                    break;
                case ConfigComponentName.CoreIndexConfig:
                    type = SchEntityType.CcSolrIndexConfig;
                    break;
                case ConfigComponentName.MergeModule:
                    type = SchEntityType.CcSolrMergeModule;
                    break;
                case ConfigComponentName.MergeScheduler:
                    type = SchEntityType.CcSolrMergeScheduler;
                    break;
                case ConfigComponentName.DirectoryFactory:
                    type = SchEntityType.CcSolrDirectoryFactory;
                    break;
                case ConfigComponentName.BackupHandler:
                    type = SchEntityType.ApClAutoBackup;
                    break;
            }

            return type;
        }

        /// <summary>
        /// Maps a config property type to its stored entity type. Any other property type returns
        /// NONE.
        /// </summary>
        public static SchEntityType GetEntityFromPropType(ConfigPropertyType propertyType)
        {
            SchEntityType type = SchEntityType.NONE;
            switch (propertyType)
            {
                case ConfigPropertyType.ApClFSInfoAndContentIndexing:
                    type = SchEntityType.ApClConfigAndIndexing;
                    break;
                case ConfigPropertyType.ApClUpdateProperty:
                    type = SchEntityType.ApClUserProperty;
                    break;
            }

            return type;
        }


        /// <summary>
        /// Hashes the component request with its operation type temporarily set to NONE, then
        /// restores it. The same component content therefore hashes the same whether it is enabled
        /// or disabled, while the stored requestInfo still includes the operation.
        /// </summary>
        public static String GetRequestInfoHash(SHA256 shaObj, ComponentRequestWrapper component)
        {
            ApiOperationType opType = component.operationType;
            component.operationType = ApiOperationType.NONE;
            String requestInfo = SEACommonUtils.SerializeJson(component);
            component.operationType = opType;

            return CryptographyUtil.GetSha256Hash(requestInfo, shaObj);
        }

        /// <summary>
        /// Same as the component overload for property requests: the operation type is left out of
        /// the hash and restored afterwards.
        /// </summary>
        public static String GetRequestInfoHash(SHA256 shaObj, PropertyRequestWrapper property)
        {
            ApiOperationType opType = property.operationType;
            property.operationType = ApiOperationType.NONE;
            String requestInfo = SEACommonUtils.SerializeJson(property);
            property.operationType = opType;

            return CryptographyUtil.GetSha256Hash(requestInfo, shaObj);
        }

        /// <summary>
        /// Hashes the field definition with its operation set to NONE, so an ADD and an UPDATE of
        /// an identical field give the same hash. The operation is restored afterwards.
        /// </summary>
        public static String GetRequestInfoHash(SHA256 shaObj, FieldObject field)
        {
            FieldOperationType op = field.operation;
            field.operation = FieldOperationType.NONE;
            String requestInfo = SEACommonUtils.SerializeJson(field);
            field.operation = op;

            return CryptographyUtil.GetSha256Hash(requestInfo, shaObj);
        }

        /// <summary>
        /// Copy fields are serialized whole with nothing cleared, so their add and remove
        /// destination lists are part of the hash.
        /// </summary>
        public static String GetRequestInfoHash(SHA256 shaObj, CopyFieldObject field)
        {
            return CryptographyUtil.GetSha256Hash(SEACommonUtils.SerializeJson(field), shaObj);
        }

        #endregion
    }
}
