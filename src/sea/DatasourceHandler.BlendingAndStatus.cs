/*
 * Part of DatasourceHandler that copies chosen schema fields into a target data source, fills
 * webhook handler queries, and puts live crawl status and document counts on collection listings.
 * selectFieldsWithSchema fills a dictionary keyed by target field name, and
 * updateDsSchemaWithBlendingFields takes that kind of dictionary, drops fields the target already
 * has and sends the rest as a schema update. PopulateFileStatus gets job-manager status and Solr
 * counts per collection. PopulateStatus batches datasources by cloud, asks the search engine's
 * REST "/dsstatus" endpoint through fetchDSStatus, adds job-manager state, and writes failures
 * into collResp.error.
 */
using com.pelvevel.biz.common;
using static com.pelvevel.biz.common.utils;
using com.pelvevel.biz.sea.customobjects;
using cv.security;
using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2WebLib.Managers.DataSourceMgr;
using DM2WebLib.Utils;
using JobManagerDataContract;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.ServiceModel;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using CVSearch;
using SEAAuth;
using DM2WebLib.DM2WebAppBase_Lib;
using Error = DM2ContentIndexingMsg.Error;

namespace com.pelvevel.biz.sea
{
    public partial class DatasourceHandler
    {

        /// <summary>
        /// Adds one schema entry per selected field to fieldsToSchemaMap, keyed by the field's
        /// alias or its own name. The schema comes from schemaObj (field name to serialized
        /// CVSchemaFieldLocal JSON) or, if that is null, from the stored schema of dataSourceId.
        /// Any exception is logged and swallowed, so entries added before the failure stay in the
        /// map. Example: selectedFields "name,size" with aliasObj {"size":"fileSize"} adds "name"
        /// and "fileSize", and the second keeps size's schema under the new name.
        /// </summary>
        private void selectFieldsWithSchema(int userId, int dataSourceId, string selectedFields, JObject aliasObj, JObject schemaObj, Dictionary<string, CVSchemaFieldLocal> fieldsToSchemaMap)
        {
            try
            {
                // Plain split with no trimming: "a,b" gives ["a","b"], and "a, b" gives ["a","
                // b"].
                String[] selectedFieldsList = selectedFields.Split(',');
                // A schema passed by the caller is used as given. Only a null one is rebuilt from
                // the database.
                if (schemaObj == null)
                {
                    //Fetch schema from DB
                    SchemaConfigHandler schemaConfigHandler = new SchemaConfigHandler();
                    // Only the first collection returned for the data source supplies the schema.
                    DM2ContentIndexingMsg.GetCollectionsResp collResp = schemaConfigHandler.GetSchemaFieldForDataSource(userId, dataSourceId, true);
                    if (collResp.collections.Any())
                    {
                        SECollectionInfo sECollectionInfo = collResp.collections.First();
                        List<CVSchemaFieldLocal> schemaFieldList = schemaConfigHandler.ConvertSchema(sECollectionInfo.schema).schemaFields;
                        // With no schema fields there is nothing to copy, so the method returns
                        // before touching fieldsToSchemaMap.
                        if (schemaFieldList == null || !schemaFieldList.Any())
                        {
                            LogUtil.getLogger().DebugLvl("DatasourceHandler:selectFieldsWithSchema", (int)eLogFilter.INFO, "No schema fields selected to copy to target DS, proceeding with dynamic variable approach");
                            return;
                        }
                        // The rebuilt schemaObj has the same shape as a caller-supplied one: each
                        // selected field name maps to its field serialized as JSON.
                        schemaObj = new JObject();
                        schemaFieldList.ForEach(cvschemaField =>
                        {
                            String asIsField = cvschemaField.fieldName;
                            // Only fields named in selectedFields are kept, matched exactly,
                            // including case.
                            if (selectedFieldsList.Contains(asIsField))
                            {
                                schemaObj.Add(asIsField, SEACommonUtils.SerializeJson<CVSchemaFieldLocal>(cvschemaField));
                            }
                        });
                    }
                }
                // The lookup in schemaObj uses the field's own name. Only the key and fieldName of
                // the new entry use the alias.
                foreach (String asIsField in selectedFieldsList)
                {
                    //if alias exists for the field, We will take schema from asIsField
                    String alias = (string)aliasObj[asIsField] ?? asIsField;

                    // The first field to claim a target name wins, whether it was added here or
                    // earlier by the caller. Later duplicates are skipped and not overwritten.
                    if (fieldsToSchemaMap.ContainsKey(alias))
                        continue;

                    // Deserializing gives a fresh object for each field, so renaming it and
                    // clearing copyFields does not change schemaObj.
                    CVSchemaFieldLocal cvschemaFieldRef = SEACommonUtils.DeserializeJson<CVSchemaFieldLocal>((string)schemaObj[asIsField]);
                    cvschemaFieldRef.fieldName = alias;
                    // copyFields is cleared so the copied field carries no copy-field rules of the
                    // source into the target.
                    cvschemaFieldRef.copyFields = null;
                    fieldsToSchemaMap.Add(alias, cvschemaFieldRef);
                }
            }
            catch (Exception e)
            {
                LogUtil.getLogger().Error("DatasourceHandler:selectFieldsWithSchema", "Failed to process selected fields for schema update with error {0}", e);
            }

        }

        /// <summary>
        /// Sends to the target data source's schema only those blendingFields entries whose keys
        /// are not already field names there. Matching entries are removed from the caller's
        /// dictionary, so afterwards it holds only the fields that were sent. If the target schema
        /// cannot be read or the update reports an error, the failure is only logged and nothing is
        /// returned.
        /// </summary>
        private void updateDsSchemaWithBlendingFields(int userId, int dataSourceId, String collectionName, Dictionary<string, CVSchemaFieldLocal> blendingFields)
        {
            // An empty dictionary means no schema lookup and no update call.
            if (blendingFields.Any()) // Update schema in target data source with blending fields
            {
                SchemaConfigHandler schemaConfigHandler = new SchemaConfigHandler();
                // The target schema is read so that fields it already has are not sent again.
                DM2ContentIndexingMsg.GetCollectionsResp collRespForDs = schemaConfigHandler.GetSchemaFieldForDataSource(userId, dataSourceId, true);
                if (collRespForDs.collections.Any())
                {
                    List<CVSchemaField> alrdySchemaFields = collRespForDs.collections.First().schema.schemaFields;

                    if (blendingFields.Any())
                    {
                        // Removal is by dictionary key, so a key equal to an existing fieldName is
                        // dropped. Example: if the target has "name" and blendingFields holds
                        // "name" and "fileSize", only "fileSize" is left.
                        alrdySchemaFields.ForEach(currentCVSchemaField => blendingFields.Remove(currentCVSchemaField.fieldName));
                    }

                    if (blendingFields.Any())
                    {
                        // Each local field is copied property by property into the CVSchemaField
                        // type that the update request carries.
                        List<CVSchemaField> lstCVSchemaField = blendingFields.Values.ToList()
                        .Select(field => new CVSchemaField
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
                            docValues = field.docValues,
                        }).ToList();

                        CVSchema cvSchema = new CVSchema();
                        cvSchema.schemaFields = lstCVSchemaField;

                        // The request holds only the new fields and is tied to the target through
                        // datasourceId.
                        ManageSchemaReq webSchemaReq = new ManageSchemaReq();
                        webSchemaReq.schema = cvSchema;
                        webSchemaReq.datasourceId = dataSourceId;
                        Error errorResp = schemaConfigHandler.UpdateSchema(userId, webSchemaReq, false);
                        // Only a positive errorCode counts as failure. A null result or a code of
                        // zero or less is logged as success.
                        if (errorResp != null && errorResp.errorCode > 0)
                        {
                            LogUtil.getLogger().Error("DatasourceHandler:updateDsSchemaWithBlendingFields", "Failed to update schema of the collection {0} with blending fields; reason : [{1}]; error code : [{2}]",
                                collectionName, errorResp.errLogMessage, errorResp.errorCode);
                        }
                        else
                        {
                            LogUtil.getLogger().DebugLvl("DatasourceHandler:updateDsSchemaWithBlendingFields", (int)eLogFilter.INFO, "Successfully copied the lookup fields in the target data source");
                        }
                    }
                    else
                    {
                        LogUtil.getLogger().DebugLvl("DatasourceHandler:updateDsSchemaWithBlendingFields", (int)eLogFilter.INFO, "All lookup fields are already present in the target data source, proceeding without copying the fields");
                    }
                }
                else
                {
                    LogUtil.getLogger().DebugLvl("DatasourceHandler:updateDsSchemaWithBlendingFields", (int)eLogFilter.INFO, "Could not get schema information of the collection {0}, continuing without copying blending fields to the schema", collectionName);
                }
            }
        }

        /// <summary>
        /// Takes a JSON array of webhook objects and adds to each a "handlerQuery" holding the
        /// query text from the search handler named by its "handlerId". Returns the compact JSON
        /// string. On any exception it logs and returns an empty string, even if some items were
        /// already filled in.
        /// </summary>
        private string getWebhookProcessedValue(int userId, string propertyValue)
        {
            JArray webhookJson = null;
            string functionName = "getWebhookProcessedValue";
            string processedValue = string.Empty;
            try
            {
                // propertyValue must be a JSON array. An object or invalid JSON throws here and
                // leads to the empty result.
                webhookJson = JArray.Parse(propertyValue);
                SearchHandler searchManager = new SearchHandler();
                string columns = string.Empty;
                global::com.pelvevel.biz.sea.customobjects.CustomSearchViewGenericResp searchResponse = null;
                // Children<JObject>() gives only the object elements, so strings or numbers in the
                // array are passed over unchanged.
                foreach (var webhookItem in webhookJson.Children<JObject>())
                {
                    // ToString() then Int32.Parse accepts either a number or a numeric string,
                    // such as 5 or "5". A missing key or non-numeric text throws.
                    int handlerId = Int32.Parse(webhookItem["handlerId"].ToString());
                    // The query text comes back through the columns out parameter. Each call
                    // writes it again, so it always belongs to the current handler.
                    searchManager.getSearchQuery(userId, handlerId, DCubeSearch.DCubeSearchType.Handler, null, out columns, out searchResponse);

                    LogUtil.getLogger().DebugLvl(functionName, (int)eLogFilter.INFO, "Handler query is {0}", columns);
                    webhookItem["handlerQuery"] = columns;
                }
                // Formatting.None writes the array with no whitespace between tokens.
                processedValue = webhookJson.ToString(Formatting.None);
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException(functionName, e);
            }

            return processedValue;
        }

        /// <summary>
        /// Fills status on each datasource of the given collections. The state comes from the job
        /// manager's running, displayable crawl jobs, and totalcount is the Solr document count of
        /// the owning collection's core. Returns an error only if the shared job lookup or setup
        /// throws. Null or empty input, and failures inside a single collection, return null.
        /// </summary>
        private Error PopulateFileStatus(int userId, List<SECollectionInfo> collections)
        {
            string functionName = "DatasourceHandler:PopulateFileStatus";
            Error error = null;
            if (collections != null && collections.Count > 0)
            {
                try
                {
                    // IDs from all collections go into one list so the job manager is asked only
                    // once, not once per collection.
                    List<int> allDsIds = collections
                    .Where(item => item.datasources?.Count > 0)
                    .SelectMany(item => item.datasources)
                    .ToList()
                    .Select(item => item.datasourceId)
                    .ToList();

                    Dictionary<int, List<SEDSStatus>> iDataSourceJMJobResp = GetDataSourceOnlineCrawlJobInfo(allDsIds.ToList(), (int)SEDSState.Running, JobListCategory.Displayable);

                    // Collections are processed concurrently, up to MaxParallelism at a time. Each
                    // task only reads the shared job dictionary and writes to the datasources of
                    // its own collection.
                    Parallel.ForEach(collections, new ParallelOptions { MaxDegreeOfParallelism = MaxParallelism }, (collection) =>
                    {
                        try
                        {
                            if (collection.datasources?.Count > 0)
                            {
                                foreach (SEDataSource dataSourceItem in collection.datasources)
                                {
                                    // A datasource with running jobs takes the first status in its
                                    // list. Any other datasource gets a new, empty SEDSStatus.
                                    dataSourceItem.status = iDataSourceJMJobResp?.ContainsKey(dataSourceItem.datasourceId) == true ? iDataSourceJMJobResp[dataSourceItem.datasourceId]?.FirstOrDefault() : new SEDSStatus();
                                    // The count is for the whole collection core, so every
                                    // datasource of one collection gets the same totalcount,
                                    // queried again for each datasource.
                                    dataSourceItem.status.totalcount = GetNumberOfDocsFromSolr(collection.cloudId, collection.computedCoreName, collection.clientId);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // A failure is logged at DETAIL1 only. It stops the rest of that
                            // collection's datasources but not the other collections, and it does
                            // not set the returned error.
                            LogUtil.getLogger().DebugLvl(functionName, (int)eLogFilter.DETAIL1, "Failed to get status for collection " + collection.computedCoreName + " with error " + e.Message);
                        }
                    });
                }
                catch (Exception e)
                {
                    // Only failures outside the per-collection tasks reach here and become an
                    // INTERNAL_ERROR_CODE error.
                    error = utils.AddMsgError((int)DM2ErrorCode.INTERNAL_ERROR_CODE, "Error while populating response. Error Msg: " + e.Message, functionName);
                    LogUtil.getLogger().logException(functionName, e);
                }
            }
            return error;
        }

        /// <summary>
        /// Sets status on datasources from the search engine's per-datasource report, working one
        /// cloudId group at a time so each cloud gets a single REST call. Failures for a group are
        /// written to collResp.error and the next group is processed. Each assignment replaces the
        /// last, so only the last failing group's error remains.
        /// </summary>
        private bool PopulateStatus(int userId, List<SECollectionInfo> collections, GetCollectionsResp collResp)
        {
            string functionName = "DatasourceHandler:PopulateStatus";
            bool jobListIsRequired = false;
            // Collections with no datasources are left out, and the rest are grouped by cloudId.
            // groupDS turns each group's datasource lists into dataSourceList, and the loop below
            // works through it.
            if (collections != null && collections.Count > 0)
            {
                //Fetch status and count details from the search engine using Rest API
                foreach (var group in collections
                        .Where(collection => collection.datasources != null && collection.datasources.Count > 0)
                        .GroupBy(collection => collection.cloudId, collection => collection.datasources)
                        .Select(grpDS => new { cloudId = grpDS.Key, dataSourceList = groupDS(grpDS) }))
                {

                    // Database-only datasource types are kept out of the REST request. They stay
                    // in dataSourceList, but they only get a status if the response has an entry
                    // for their ID.
                    List<int> datasourceIds = group.dataSourceList.Where(item => !DataSourceTypeInfo.IsDBOnlyDataSourceType((item.datasourceType).ToString())).Select(item => item.datasourceId).ToList();
                    if (datasourceIds == null || datasourceIds.Count == 0)
                    {
                        LogUtil.getLogger().DebugLvl(functionName, (int)eLogFilter.FUNCTION, "No datasource status sync required for {0}", group.cloudId);
                        continue;
                    }

                    // Cloud mode changes where counts for job-manager datasources come from: a
                    // second request by name, not the ID-keyed response.
                    bool isCloudMode = AnalyticsEngineImpl.IsCloudMode(group.cloudId);

                    //get one of the search engine server to get the status information
                    CIServer ciServer = SEACommonUtils.getSEAServer(group.cloudId);

                    // Without a server for the cloud, the group is skipped and no error is
                    // recorded.
                    if (ciServer == null)
                    {
                        LogUtil.getLogger().DebugLvl(functionName, (int)eLogFilter.INFO, "CIServer returned null for group cloudId {0}", group.cloudId);
                        continue;
                    }

                    string exception = string.Empty;
                    string responseString = string.Empty;

                    responseString = fetchDSStatus(ciServer, datasourceIds, out exception);

                    // The level check comes first so the ID list is only joined and the response
                    // formatted when DETAIL2 logging is on.
                    if (LogUtil.getLogger().GetLogLevel() >= (int)eLogFilter.DETAIL2)
                    {
                        LogUtil.getLogger().DebugLvl(functionName, (int)eLogFilter.DETAIL2, "GetDSStatus with request [{0}] and Response [{1}] ", string.Join(",", datasourceIds.ToArray()), SEACommonUtils.GetUnformattedPrintString(responseString));
                    }
                    try
                    {
                        int errorCode = 0;
                        JObject respObject = string.IsNullOrWhiteSpace(responseString) ? null : JObject.Parse(responseString);
                        // An empty body or any exception text from the HTTP call is reported as
                        // the server being unreachable, with AWS_CONNECTION_FAIL.
                        if (respObject == null || !String.IsNullOrWhiteSpace(exception))
                        {
                            string info = string.IsNullOrWhiteSpace(exception) ? "Response object is null or errorResp exists" : SEACommonUtils.GetUnformattedPrintString(exception);
                            LogUtil.getLogger().DebugLvl(functionName, (int)eLogFilter.ERROR, "Error: [{0}]", info);
                            info = "Server '" + ciServer.clientName + "'is not reachable.";
                            collResp.error = utils.AddMsgError((int)DM2ErrorCode.AWS_CONNECTION_FAIL, info, functionName);
                        }
                        else
                        {
                            // A missing errorCode counts as 0.
                            errorCode = (int)(respObject[SeaConstants.SEARESTRespConsts.errorCode.ToString()] ?? 0);
                            // Success needs both an errorCode of 0 or less and an httpCode of
                            // exactly 200. Anything else goes to the error branch further down.
                            if (errorCode <= 0 && !SEACommonUtils.IsJTokenNullOrEmpty(respObject[SeaConstants.SEARESTRespConsts.httpCode.ToString()]) && (int)respObject[SeaConstants.SEARESTRespConsts.httpCode.ToString()] == 200)
                            {
                                // The "response" object is keyed by datasource ID. Each value is a
                                // name-to-value map, and integer JSON values come back boxed as
                                // long, which the (long) casts below depend on.
                                Dictionary<int, Dictionary<string, object>> allDataSourcesStatus = respObject[SeaConstants.SEARESTRespConsts.response.ToString()].ToObject<Dictionary<int, Dictionary<string, object>>>();
                                Dictionary<SEDSType, List<int>> dsTypeTrackerForJMStatus = new Dictionary<SEDSType, List<int>>();
                                List<string> lstDSNamesForStatus = new List<string>();

                                foreach (var dataSourceItem in group.dataSourceList)
                                {
                                    SEDSType dsType = dataSourceItem.datasourceType;
                                    int iDatasourceId = dataSourceItem.datasourceId;
                                    // FILE_SYSTEM datasources are always collected. DA_TOOLKIT
                                    // ones are collected only when IsJMAllowed is true. Their
                                    // names feed the cloud-mode count request, and their IDs feed
                                    // the job lookups that follow.
                                    if (dsType == SEDSType.FILE_SYSTEM || (dsType == SEDSType.DA_TOOLKIT && IsJMAllowed(iDatasourceId, dsType)))
                                    {
                                        lstDSNamesForStatus.Add(dataSourceItem.datasourceName);

                                        if (dsTypeTrackerForJMStatus.ContainsKey(dsType))
                                        {
                                            List<int> datasources = dsTypeTrackerForJMStatus[dsType];
                                            datasources.Add(iDatasourceId);
                                            dsTypeTrackerForJMStatus[dsType] = datasources;
                                        }
                                        else
                                        {
                                            dsTypeTrackerForJMStatus.Add(dataSourceItem.datasourceType, new List<int> { iDatasourceId });
                                        }
                                    }
                                }

                                Dictionary<int, List<SEDSStatus>> iDataSourceJMJobResp = null;
                                if (dsTypeTrackerForJMStatus.Any())
                                {
                                    // Each type present is asked about, and the jobs of both
                                    // types are merged into one dictionary.
                                    if (dsTypeTrackerForJMStatus.ContainsKey(SEDSType.FILE_SYSTEM))
                                    {
                                        // File-system jobs and toolkit jobs come from different
                                        // lookups. Both are limited to running jobs in the
                                        // displayable category.
                                        iDataSourceJMJobResp = GetDataSourceOnlineCrawlJobInfo(dsTypeTrackerForJMStatus[SEDSType.FILE_SYSTEM], (int)SEDSState.Running, JobListCategory.Displayable);
                                    }
                                    if (dsTypeTrackerForJMStatus.ContainsKey(SEDSType.DA_TOOLKIT))
                                    {
                                        Dictionary<int, List<SEDSStatus>> toolkitJobResp = GetDataSourceDAToolkitJobInfo(userId, dsTypeTrackerForJMStatus[SEDSType.DA_TOOLKIT], SEDSType.DA_TOOLKIT, (int)SEDSState.Running, JobListCategory.Displayable);
                                        if (iDataSourceJMJobResp == null)
                                        {
                                            iDataSourceJMJobResp = toolkitJobResp;
                                        }
                                        else if (toolkitJobResp != null)
                                        {
                                            foreach (var toolkitJob in toolkitJobResp)
                                            {
                                                // If an ID appears in both results, the toolkit
                                                // entry replaces the file-system one.
                                                iDataSourceJMJobResp[toolkitJob.Key] = toolkitJob.Value;
                                            }
                                        }
                                    }
                                }
                                foreach (var dataSourceItem in group.dataSourceList)
                                {
                                    // A datasource with no entry in the response keeps whatever
                                    // status it had before.
                                    if (allDataSourcesStatus.ContainsKey(dataSourceItem.datasourceId))
                                    {
                                        Dictionary<string, object> datasourceStatus = allDataSourcesStatus[dataSourceItem.datasourceId];
                                        // A datasource the engine reports with hasError is logged
                                        // and skipped, and its earlier status is left as it was.
                                        if (datasourceStatus.ContainsKey(SeaConstants.GetDSStatusConsts.hasError.ToString()) && (bool)datasourceStatus[SeaConstants.GetDSStatusConsts.hasError.ToString()])
                                        {
                                            var error = datasourceStatus[SeaConstants.GetDSStatusConsts.error.ToString()];
                                            if (error != null)
                                            {
                                                LogUtil.getLogger().DebugLvl(functionName, (int)eLogFilter.INFO, "Error returned for dsId {0} with {1}", dataSourceItem.datasourceId, SEACommonUtils.GetUnformattedPrintString(error.ToString()));
                                            }
                                            continue;
                                        }

                                        dataSourceItem.status = new SEDSStatus();
                                        // A FILE_SYSTEM or DA_TOOLKIT datasource handled by the
                                        // job manager takes its state from the job data. All
                                        // others take state and times from the engine's report
                                        // further down.
                                        if (dataSourceItem.datasourceType == SEDSType.FILE_SYSTEM || dataSourceItem.datasourceType == SEDSType.DA_TOOLKIT)
                                        {
                                            if (this.IsJMAllowed(dataSourceItem.datasourceId, dataSourceItem.datasourceType))
                                            {
                                                // A datasource with no running job shows
                                                // AwaitingCrawl and not an empty status.
                                                dataSourceItem.status = iDataSourceJMJobResp?.ContainsKey(dataSourceItem.datasourceId) == true ? iDataSourceJMJobResp[dataSourceItem.datasourceId]?.FirstOrDefault() : new SEDSStatus { state = SEJobState.AwaitingCrawl };

                                                // In cloud mode the count is left unset here, and
                                                // the by-name request below fills it in.
                                                if (!isCloudMode)
                                                {
                                                    dataSourceItem.status.totalcount = datasourceStatus.ContainsKey(SeaConstants.GetDSStatusConsts.count.ToString()) ? (long)datasourceStatus[SeaConstants.GetDSStatusConsts.count.ToString()] : 0;
                                                }
                                                // Skips the engine-reported state and times, which
                                                // would overwrite the job-manager state.
                                                continue;
                                            }
                                        }

                                        // A missing count is stored as 0.
                                        dataSourceItem.status.totalcount = datasourceStatus.ContainsKey(SeaConstants.GetDSStatusConsts.count.ToString()) ? (long)datasourceStatus[SeaConstants.GetDSStatusConsts.count.ToString()] : 0;
                                        SEJobState crawlState = SEJobState.Pending;
                                        string stateFromSolr = !datasourceStatus.ContainsKey(SeaConstants.GetDSStatusConsts.crawlState.ToString()) ? "" : (string)datasourceStatus[SeaConstants.GetDSStatusConsts.crawlState.ToString()];
                                        // Enum.IsDefined is case-sensitive, so a name differing
                                        // only in case is rejected and the state stays Pending,
                                        // even though Enum.Parse would ignore case.
                                        if (!string.IsNullOrWhiteSpace(stateFromSolr) && Enum.IsDefined(typeof(SEJobState), stateFromSolr))
                                        {
                                            crawlState = (SEJobState)Enum.Parse(typeof(SEJobState), stateFromSolr, true);
                                        }
                                        dataSourceItem.status.state = crawlState;
                                        // A missing or null value turns into an empty string, and
                                        // then no start time is set.
                                        string startTimeFromSolr = ((datasourceStatus.ContainsKey(SeaConstants.GetDSStatusConsts.crawlStartUTC.ToString()) ? datasourceStatus[SeaConstants.GetDSStatusConsts.crawlStartUTC.ToString()] : null) ?? "").ToString();
                                        if (!string.IsNullOrWhiteSpace(startTimeFromSolr))
                                        {
                                            // Convert.ToDateTime parses with the current culture.
                                            // A value without a zone is treated as local time when
                                            // converted to UTC, and the result is stored as Unix
                                            // time.
                                            DateTime modUTCTime = Convert.ToDateTime(startTimeFromSolr).ToUniversalTime();
                                            dataSourceItem.status.startUTCTime = Utilities.getUnixTimeFromDateTime(modUTCTime);
                                        }
                                        string endTimeFromSolr = ((datasourceStatus.ContainsKey(SeaConstants.GetDSStatusConsts.crawlStopUTC.ToString()) ? datasourceStatus[SeaConstants.GetDSStatusConsts.crawlStopUTC.ToString()] : null) ?? "").ToString();
                                        if (!string.IsNullOrWhiteSpace(endTimeFromSolr))
                                        {
                                            DateTime modUTCTime = Convert.ToDateTime(endTimeFromSolr).ToUniversalTime();
                                            dataSourceItem.status.endUTCTime = Utilities.getUnixTimeFromDateTime(modUTCTime);
                                        }
                                    }
                                }

                                // Counts for the job-manager datasources collected above are asked
                                // for again by name, and any datasource named in the reply gets
                                // its totalcount replaced.
                                if (isCloudMode)
                                {
                                    string responseFromDSDetails = string.Empty;
                                    string responseExceptionString = string.Empty;

                                    responseFromDSDetails = fetchDSStatusByDSNames(ciServer, lstDSNamesForStatus, out responseExceptionString);

                                    JObject dsDetailsObject = string.IsNullOrWhiteSpace(responseFromDSDetails) ? null : JObject.Parse(responseFromDSDetails);
                                    // A missing body or "response" object leaves counts unchanged.
                                    JObject response = (JObject)dsDetailsObject?[SeaConstants.SEARESTRespConsts.response.ToString()];

                                    if (response != null)
                                    {
                                        Dictionary<string, Dictionary<string, object>> allDsStatusByName = response.ToObject<Dictionary<string, Dictionary<string, object>>>();
                                        foreach (var dataSourceItem in group.dataSourceList)
                                        {
                                            if (allDsStatusByName.ContainsKey(dataSourceItem.datasourceName))
                                            {
                                                Dictionary<string, object> datasourceStatus = allDsStatusByName[dataSourceItem.datasourceName.ToString()];
                                                // This writes to the status object assigned earlier
                                                // in this pass, so it assumes that datasource got a
                                                // status above.
                                                dataSourceItem.status.totalcount = datasourceStatus.ContainsKey(SeaConstants.GetDSStatusConsts.count.ToString()) ? (long)datasourceStatus[SeaConstants.GetDSStatusConsts.count.ToString()] : 0;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // The failure code comes from SeaErrorCodeUtil.GetErrorCode, given
                                // the response's code and AWS_CONNECTION_FAIL.
                                errorCode = SeaErrorCodeUtil.GetErrorCode(errorCode, (int)DM2ErrorCode.AWS_CONNECTION_FAIL);
                                string errorMessages = (string)respObject[SeaConstants.SEARESTRespConsts.errorMsg.ToString()];
                                // An empty or missing errorMsg is replaced with a generic message
                                // so the error is never blank.
                                if (string.IsNullOrWhiteSpace(errorMessages))
                                {
                                    errorMessages = "failed to fetch datasource status";
                                }
                                collResp.error = utils.AddMsgError(errorCode, SEACommonUtils.GetUnformattedPrintString(errorMessages), functionName);
                                continue;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Parse and cast failures for a group are reported as INTERNAL_ERROR_CODE,
                        // and the loop moves on to the next cloud.
                        collResp.error = utils.AddMsgError((int)DM2ErrorCode.INTERNAL_ERROR_CODE, "Error while parsing response. Error Msg: " + e.Message, functionName);
                        LogUtil.getLogger().logException(functionName, e);
                    }
                }
            }
            else
            {
                LogUtil.getLogger().DebugLvl(functionName, (int)eLogFilter.DETAIL1, "No collection found to procesing");
                jobListIsRequired = false;
            }
            return jobListIsRequired;
        }
        /// <summary>
        /// POSTs the datasource IDs to the server's "/dsstatus" REST endpoint. Returns the raw
        /// response body and passes out any exception text. Both are null if the HTTP helper
        /// returns null. The request is logged but the response is not, and the timeout comes from
        /// GetDCubeStatusTimeOut().
        /// </summary>
        private string fetchDSStatus(CIServer ciserver, List<int> dsIds, out string exception)
        {
            NameValueCollection queryParams = new NameValueCollection();
            // A null or empty list sends the request with no dsId parameters.
            if (dsIds != null && (dsIds.Count > 0))
            {
                foreach (var dsId in dsIds)
                {
                    // Each ID is added under the same key. For example, [3,7] gives "dsId" the two
                    // values "3" and "7".
                    queryParams.Add("dsId", dsId.ToString());
                }
            }

            string restUrl = SEACommonUtils.getRestBaseURL(ciserver.cIServerURL) + "/dsstatus";
            HttpUtil.HttpResp httpResp = HttpUtil.HttpPostCollection(new HttpUtil.HttpReq { inputUrl = restUrl, logReq = true, logResp = false, urlParams = queryParams, timeOut = GetDCubeStatusTimeOut() });
            // The caller checks this text to decide whether the server was reachable, so it must
            // be read together with the response.
            exception = httpResp?.exceptionStr;
            return httpResp?.responseString;
        }
    }
}
