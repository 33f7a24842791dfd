/*
 * Builds the search objects and task properties behind eDiscovery document actions.
 * CreateFederatedSearchForAction picks the bulk path (clone the handler named in the request and
 * add grouped search params) or the regular path (clone the datasource's default handler and
 * restrict it to the listed documents). Both paths go through SubmitCreateSearchHandler and
 * CreateHandler, and the saved handler is then shared and wrapped in a federated search.
 * StoreRequiredActionInfoToTask writes per-operation values into _propDic, and
 * RestoreActionDetailInfoFromTask reads the same keys back into a new request, so key names and
 * string formats must stay in step. Other methods record execution status, validate the options
 * JSON and post document-decision updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using com.pelvevel.biz.sea;
using Newtonsoft.Json;
using com.pelvevel.biz.sea.DCubeDataContract;
using AppMsg;

namespace com.pelvevel.biz.Ediscovery
{
    public partial class TaskManager
    {
        #region private methods for for doc action
        /// <summary>
        /// Build federated search for doc action request
        /// </summary>
        /// <param name="ListShareUsers"></param>
        /// <returns></returns>
        private FederatedSearchInfo CreateFederatedSearchForAction(HashSet<string> ListShareUsers)
        {
            //build federated search
            FederatedSearchInfo results = null;
            // Declared outside the try so the catch block can see a handler that was already saved
            // and remove it when a later step fails.
            SearchHandlerInfo newHandler = null;
            try
            {
                //task name
                string taskName = this._actTaskReq.taskReq.tasks[0].taskInfo.summary;

                //start timer
                Stopwatch sw = new Stopwatch();
                sw.Start();

                // actionRequest.isBulkOperation picks the handler source: bulk clones the handler
                // named by actionRequest.handlerId and adds the search params, while regular
                // clones the datasource's default handler and restricts it to the listed
                // documents.
                logger.DebugLvl("TaskManager::BuildFederatedSearchForActionReq",
                    (int)DM2WebLib.EVDebugLvl.Medium,
                    actionRequest.isBulkOperation ? "It is a bulk operation" : "It is a regular operation");
                //build handler
                newHandler = actionRequest.isBulkOperation ? GenerateSearchHandlerForBulk() : GenerateSearchHandlerForRegular();

                // A null handler or one without a positive id counts as not created. This also
                // catches a saved handler whose returned id is not positive.
                if (newHandler == null || newHandler.handlerId <= 0)
                {
                    throw new EDiscoveryActionException(
                        (int)ErrorCode.CreateTaskFailedForInternalProcessing,
                        "Failed to create request's filter query");
                }

                //combine datasource name, dynamic query name and dynamic identifier
                string queryName = $"{taskName}_{newHandler.handlerName}_{newHandler.handlerId}";

                //combine data source id, filter query name, create time
                string fedSearchName = $"{newHandler.dataSourceId}_{newHandler.handlerId}_{DM2WebLib.Utilities.DateTimeToUnixTime(DateTime.Now)}";

                //share with globaladmin
                ShareHandlerWithUser(new List<SearchHandlerInfo> {
                        newHandler
                    }, ListShareUsers.ToList(), CurrentLoggedInUser.userId);

                //create federatedsearch
                results = helper.CreateFederatedDatasourceInfo(
                    fedSearchName,
                    null,
                    new List<SearchHandlerInfo>() { newHandler },
                    queryName);

                // A missing result or a non-positive federateSearchId aborts, and the catch then
                // deletes the handler created above. For summary "Review", client 7, handler 42
                // and datasource 5, the names are queryName "Review_Review_P7_42" and
                // fedSearchName "5_42_" followed by the current Unix time.
                if (results == null || results.federateSearchId <= 0)
                {
                    throw new EDiscoveryActionException(
                        (int)ErrorCode.CreateTaskFailedForInternalProcessing,
                        "Failed to create request's dynamic filter query");
                }

                // The elapsed time covers handler creation, sharing and federated search creation,
                // and it is logged only on success.
                sw.Stop();
                logger.DebugLvl("TaskManager::BuildFederatedSearchForActionReq",
                    (int)DM2WebLib.EVDebugLvl.Medium,
                    $"Took [{sw.ElapsedMilliseconds}] " + "ms to generate federated search info");
            }
            catch (Exception e)
            {
                //clean already created handler
                if (newHandler != null && newHandler.handlerId > 0)
                {
                    // Only a handler that reached a positive id is cleaned up, so a failure before
                    // or during handler creation leaves nothing to remove.
                    CleanEDiscoveryTaskHandlers(CurrentLoggedInUser.userId, new List<SearchHandlerInfo>() { newHandler });
                }
                // The exception is rethrown after cleanup, so callers still see the failure
                // whether it was an EDiscoveryActionException or any other error.
                throw e;
            }
            // Reached only when both the handler and the federated search have positive ids.
            return results;
        }
        /// <summary>
        /// Generate search handler for regular operation
        /// </summary>
        /// <returns></returns>
        private SearchHandlerInfo GenerateSearchHandlerForRegular()
        {
            // True for Tag, RemoveTag, UpdateAnnotationProperties and Redact.
            // ParseWorkflowFileJson receives this flag with the request and returns the files the
            // action applies to.
            bool isWorkFlowFileJson = actionRequest.operation == EDiscoveryOperation.Tag || 
                actionRequest.operation == EDiscoveryOperation.RemoveTag || 
                actionRequest.operation == EDiscoveryOperation.UpdateAnnotationProperties || 
                actionRequest.operation == EDiscoveryOperation.Redact;
            List<WorkflowFile> files = helper.ParseWorkflowFileJson(isWorkFlowFileJson, actionRequest);
            // Only the first file's DatasourceId is read. A non-numeric or non-positive value
            // becomes 0 and is rejected below: "abc" or "-3" give 0, while "12" gives 12.
            int datasourceId = int.TryParse(files.Select(t => t.DatasourceId).First(), out int tmpId) && tmpId > 0 ? tmpId : 0;
            if (datasourceId <= 0)
            {
                throw new EDiscoveryActionException(
                    (int)ErrorCode.CreateTaskFailedForBadInputParameters,
                    $"Invalid datasource id: [{datasourceId}]");
            }
            logger.DebugLvl("TaskManager:GenerateFederatedSearchForBulk",
                    (int)DM2WebLib.EVDebugLvl.Medium,
                    $"Datasource id: [{datasourceId}].");
            var handlerInstance = new SearchHandler();
            // The datasource's default handler serves as the template for the clone. The document
            // id list is added later, in SubmitCreateSearchHandler.
            SearchHandlerInfoResp handlerResp = handlerInstance.GetDefaultHandler(CurrentLoggedInUser.userId, datasourceId);

            return SubmitCreateSearchHandler(handlerResp, isBulk: false, files: files);

        }
        /// <summary>
        /// Generate search handler for bulk operation
        /// </summary>
        /// <returns></returns>
        private SearchHandlerInfo GenerateSearchHandlerForBulk()
        {
            // Bulk actions need an existing handler to clone, so a zero or negative handlerId is
            // rejected before any lookup.
            if (actionRequest.handlerId <= 0)
            {
                throw new EDiscoveryActionException(
                    (int)ErrorCode.CreateTaskFailedForBadInputParameters,
                    $"Invalid handler Id: [{actionRequest.handlerId}]");
            }
            var handlerInstance = new SearchHandler();
            // An empty or failed lookup response is turned into an exception by
            // SubmitCreateSearchHandler, not here.
            var handlerResp = handlerInstance.GetHandlers(CurrentLoggedInUser.userId, 0, actionRequest.handlerId);

            return SubmitCreateSearchHandler(handlerResp, isBulk: true);
        }
        /// <summary>
        /// Common submit function to create handler
        /// </summary>
        /// <param name="resp"></param>
        /// <param name="isBulk"></param>
        /// <param name="files">files for regular operation</param>
        /// <returns></returns>
        private SearchHandlerInfo SubmitCreateSearchHandler(SearchHandlerInfoResp resp, bool isBulk, List<WorkflowFile> files = null)
        {
            string funcName = "TaskManager:BuildSearchHandlerInfo";

            //check handler response
            if (resp == null || !(resp.handlerInfos?.Count > 0))
            {
                // The lookup response's own error code and message are used when present.
                // Otherwise the message names the default handler (regular) or the requested
                // handler id (bulk).
                throw new EDiscoveryActionException(
                    resp?.error != null ? resp.error.errorCode : (int)ErrorCode.CreateTaskFailedForBadInputParameters,
                    resp?.error != null ? resp.error.errLogMessage : $"Unable to find handler: [{(!isBulk ? "default handler" : actionRequest.handlerId.ToString())}]"
                    );
            }
            logger.DebugLvl(
                    funcName,
                    (int)DM2WebLib.EVDebugLvl.Medium,
                    $"BulkOperation: Found handler [{actionRequest.handlerId}]." + "Generating a clone handler and adding given searchParams to handler");

            //Create a clone handler
            SearchHandlerInfo newHandler = resp.handlerInfos[0];
            // The first returned handler is edited in place and becomes the clone. The query
            // builder is created for the current user and that handler's datasource.
            var querybuilder = new EdiscoveryQueryBuilder(CurrentLoggedInUser.userId, newHandler.dataSourceId);
            // For example, task summary "Review" with client id 7 gives the name "Review_P7".
            newHandler.handlerName = this._actTaskReq.taskReq.tasks[0].taskInfo.summary + "_" + $"P{this._actTaskReq.clientId}";
            // Resetting the id separates the clone from the fetched handler before CreateHandler
            // saves it. CreateFederatedSearchForAction then requires the saved copy to come back
            // with a positive id.
            newHandler.handlerId = 0;
            // handlerInfo must exist because AddToDic and FillUpHandlerInfo write into its
            // dictionaries without null checks.
            newHandler.handlerInfo = newHandler.handlerInfo ?? new HandlerInfo();
            // The default field names for the datasource type are then appended under the mapped
            // fields parameter, adding to any fields the template already listed.
            newHandler.handlerInfo.defaultParams = newHandler.handlerInfo.defaultParams ?? new Dictionary<string, List<string>>();

            //add field values
            AddToDic(
                    newHandler.handlerInfo.defaultParams,
                    querybuilder.GetSolrParamName(EdiscoveryMappedParams.FIELDS),
                    querybuilder.GetDefaultFieldNames(newHandler.datasourceType));
            // Bulk clones keep the template's query and add the user's search params; regular
            // clones are narrowed to the given document ids.
            if (isBulk)
            {
                //build search params
                var groupingParamsDic = GroupingSearchParams();
                // A missing or empty search param set is allowed. The clone then runs with only
                // the template query plus the item-state filter added below.
                if (groupingParamsDic?.Count > 0)
                {
                    logger.DebugLvl(funcName,
                        (int)DM2WebLib.EVDebugLvl.Medium,
                        "Search params" );
                    FillUpHandlerInfo(newHandler, groupingParamsDic);
                }
                else
                {
                    logger.DebugLvl(funcName,
                        (int)DM2WebLib.EVDebugLvl.Low,
                        "Empty search params");
                }
            }
            else
            {
                // Regular operations must name at least one file.
                if (!(files?.Count > 0))
                {
                    throw new EDiscoveryActionException(
                        (int)ErrorCode.CreateTaskFailedForBadInputParameters,
                        $"Empty files list");
                }

                List<string> fileIdLst = files.Select(f => f.DocumentId).ToList();

                // Builds a CONTENTID query over the document ids without quoting them.
                string queryByFileIdStr = querybuilder.BuildQuery(
                    "CONTENTID",
                    fileIdLst, addQuote: false);
                // This replaces, rather than extends, any appendParams the default handler had, so
                // only the id filter and the state filter below remain.
                newHandler.handlerInfo.appendParams = new Dictionary<string, List<string>>();
                AddToDic(
                    newHandler.handlerInfo.appendParams,
                    querybuilder.GetSolrParamName(EdiscoveryMappedParams.FILTER_QUERY),
                    new List<string> { queryByFileIdStr });
            }

            //file state of file should be valid
            var validFileState = new List<string> { "1" };
            // Restricts the action to items whose state matches the single value listed in
            // validFileState.
            string validFileStateQueryStr = querybuilder.BuildItemStateQuery(validFileState);
            // Bulk clones reach here with whatever appendParams the template had, which may still
            // be null when the search params were empty.
            newHandler.handlerInfo.appendParams = newHandler.handlerInfo.appendParams ?? new Dictionary<string, List<string>>();
            AddToDic(newHandler.handlerInfo.appendParams,
                querybuilder.GetSolrParamName(EdiscoveryMappedParams.FILTER_QUERY),
                new List<string> { validFileStateQueryStr });
            // All filter-query entries are collapsed into one AND-ed string stored as the only
            // entry. For a regular action these are the CONTENTID query and the state query; for
            // bulk, the template's filters and the state query. The key is sure to exist because
            // the state filter was just added.
            var filterStrLst = newHandler.handlerInfo.appendParams[querybuilder.GetSolrParamName(EdiscoveryMappedParams.FILTER_QUERY)];
            var filterStr = querybuilder.BuildQuery(filterStrLst, DM2ContentIndexingMsg.IRBooleanOperator.eAND);
            newHandler.handlerInfo.appendParams[querybuilder.GetSolrParamName(EdiscoveryMappedParams.FILTER_QUERY)]
                = new List<string> { filterStr };

            //Go create handler with dynamic title in DCube
            return CreateHandler(newHandler);
        }
        /// <summary>
        /// Check and group search params
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, List<string>> GroupingSearchParams()
        {
            // Returns null rather than an empty dictionary when there are no params; the caller
            // treats both cases the same.
            Dictionary<string, List<string>> paramsDic = null;
            // CheckIfSearchRequestValid runs before actionSearchParamsReq is read.
            CheckIfSearchRequestValid();
            if (actionSearchParamsReq?.searchParams?.Count > 0)
            {
                // Repeated keys are merged in input order: ("type","pdf"), ("type","doc"),
                // ("owner","a") becomes {type: [pdf, doc], owner: [a]}.
                paramsDic = actionSearchParamsReq.searchParams.GroupBy(t => t.key).ToDictionary(
                    g => g.Key,
                    g => g.Select(d => d.value).ToList()
                    );
            }
            return paramsDic;
        }
        /// <summary>
        /// Fillup parameters to handler info
        /// </summary>
        /// <param name="newHandler"></param>
        /// <param name="paramsDic"></param>
        private void FillUpHandlerInfo(SearchHandlerInfo newHandler, Dictionary<string, List<string>> paramsDic)
        {
            // The builder uses the clone's datasource, the same one used in
            // SubmitCreateSearchHandler.
            var querybuilder = new EdiscoveryQueryBuilder(CurrentLoggedInUser.userId, newHandler.dataSourceId);
            List<string> appendQueryList = new List<string>();
            newHandler.handlerInfo.appendParams = newHandler.handlerInfo.appendParams ?? new Dictionary<string, List<string>>();
            foreach (var p in paramsDic)
            {
                // Keys mapped to NONE or FIELDS go straight into defaultParams under the caller's
                // own key. Every other key becomes a query string collected in appendQueryList.
                var mappedParam = querybuilder.GetIntepretedQueryParamName(p.Key);
                if (mappedParam == EdiscoveryMappedParams.NONE || mappedParam == EdiscoveryMappedParams.FIELDS)
                {
                    //directly fill in field for defaultParams
                    //none indexed key is considered field, to directly search for content field in solr
                    AddToDic(newHandler.handlerInfo.defaultParams, p.Key, p.Value);
                }
                else
                {
                    //build relation query string with empty time range
                    string queryStr = querybuilder.BuildQuery(p.Key, p.Value, EdiscoverQueryFormType.Connect);
                    // Empty query strings are dropped so they add nothing to the combined query.
                    if (!string.IsNullOrEmpty(queryStr))
                    {
                        appendQueryList.Add(queryStr);
                    }
                }
            }
            //merge all appendParams into one param
            if (appendQueryList?.Count > 0)
            {
                newHandler.handlerInfo.rawAppendParams = newHandler.handlerInfo.rawAppendParams ?? new List<string>();
                // New queries come first, and any rawAppendParams already on the template follow
                // them.
                appendQueryList.AddRange(newHandler.handlerInfo.rawAppendParams);
                string rawAppendStr = querybuilder.BuildQuery(appendQueryList, EdiscoverQueryFormType.Connect);
                // All entries are joined in the Connect form into one string, so [q1, q2] plus an
                // existing [r1] becomes a single entry built from q1, q2 and r1.
                newHandler.handlerInfo.rawAppendParams = new List<string>() { rawAppendStr };
            }
        }
        /// <summary>
        /// Store required info inside request to task
        /// </summary>
        private void StoreRequiredActionInfoToTask()
        {
            string funcName = "TaskManager:StoreRequiredActionInfoToTask";
            // Only Delete, Export, UpdateRisk and UpdateExpiryDate store extra properties. Their
            // key names and formats must match what RestoreActionDetailInfoFromTask reads.
            switch (actionRequest.operation)
            {
                // The bool is stored via ToString ("True" or "False"), which bool.TryParse reads
                // back on restore.
                case EDiscoveryOperation.Delete:
                    {
                        //delete from backup
                        _propDic.Add("DeleteFromBackup", actionRequest.deleteFromBackup.ToString());
                    }
                    break;

                case EDiscoveryOperation.Export:
                    {
                        // Export needs both a destination and a username; the password is
                        // optional.
                        if (string.IsNullOrEmpty(actionRequest.newDestination) || string.IsNullOrEmpty(actionRequest.username))
                        {
                            throw new EDiscoveryActionException(
                                (int)ErrorCode.CreateTaskFailedForBadInputParameters,
                                $"Invalid destionation OR username");
                        }
                        _propDic.Add("NewDestination", actionRequest.newDestination);
                        _propDic.Add("UserName", actionRequest.username);
                        logger.DebugLvl(funcName,
                                (int)DM2WebLib.EVDebugLvl.Medium,
                                $"New destionation: [{actionRequest.newDestination}], username: [{actionRequest.username}]");

                        // The request carries the password in Base64. It is decoded and passed
                        // through dmConf.getEncryptedString before storing, and restore reverses
                        // both steps so the rebuilt request again holds Base64.
                        if (!string.IsNullOrEmpty(actionRequest.password))
                        {
                            //decode password
                            var decodePassword = DM2WebLib.dmConf.DecodeBase64(actionRequest.password);
                            //encode password with cv algorithm
                            _propDic.Add("Password", DM2WebLib.dmConf.getEncryptedString(decodePassword));
                        }
                    }
                    break;

                case EDiscoveryOperation.UpdateRisk:
                    {
                        //verify risk types
                        if (!actionRequest.ignoreAllRisks && !(actionRequest.ignoreRiskTypeList?.Count > 0))
                        {
                            // Rejected when risks are neither ignored wholesale nor listed by at
                            // least one risk type.
                            throw new EDiscoveryActionException((int)ErrorCode.CreateTaskFailedForBadInputParameters,
                                           $"Empty risk types list");
                        }

                        //Serialize as string
                        var ignoredRisksStr = actionRequest.ignoreAllRisks ? 
                            "0" : string.Join(",", actionRequest.ignoreRiskTypeList?.Select(t => (int)t).ToList());
                        // Stored as "0" for all risks, otherwise as the numeric risk type values
                        // joined by commas: types 3 and 5 give "3,5". On restore, a leading 0
                        // means all risks.
                        _propDic.Add("Set ignored risk", ignoredRisksStr);
                    }
                    break;

                case EDiscoveryOperation.UpdateExpiryDate:
                    {
                        //verify retention values
                        if (actionRequest.numOfDaysRemain == 0 && actionRequest.numOfMonthsRemain == 0 && actionRequest.numOfYearsRemain == 0)
                        {
                            // At least one of years, months or days must be nonzero.
                            throw new EDiscoveryActionException((int)ErrorCode.CreateTaskFailedForBadInputParameters,
                                           $"Invalid num of days: 0, months: 0, years: 0");
                        }

                        //Serialize as string
                        string retentionValueStr = string.Join(",", new List<int> { actionRequest.numOfYearsRemain, actionRequest.numOfMonthsRemain, actionRequest.numOfDaysRemain });
                        // The order is years, months, days: 1 year, 0 months, 15 days gives
                        // "1,0,15". Restore reads exactly three values in that order.
                        _propDic.Add("Set expiry date", retentionValueStr);
                    }
                    break;

                // Every other operation stores nothing here.
                default:
                    break;
            }
        }
        /// <summary>
        /// GetTask
        /// </summary>
        /// <param name="taskId"></param>
        /// <returns></returns>
        private EDiscoveryActionReq RestoreActionDetailInfoFromTask(int taskId)
        {
            string funcName = "TaskManager:RestoreActionDetailInfoFromTask";

            // This local shadows the actionRequest field, so the field stays untouched and a
            // separate object is built and returned.
            EDiscoveryActionReq actionRequest = new EDiscoveryActionReq();
            
            //get properties of task
            var propertyDic = GetPropertiesDictionary(CurrentLoggedInUser.userId, taskId);
            // A task with no properties cannot be restored and fails as bad input.
            if (!(propertyDic?.Count > 0))
            {
                throw new EDiscoveryActionException(
                    (int)ErrorCode.CreateTaskFailedForBadInputParameters,
                    $"No properties found for this task: [{taskId}]");
            }

            //get type
            string actionTypeStr = propertyDic.ContainsKey("type") ? propertyDic["type"] : string.Empty;
            // The "type" property selects the operation through taskActionMap; a missing or
            // unknown value is rejected.
            if (string.IsNullOrEmpty(actionTypeStr))
            {
                throw new EDiscoveryActionException(
                    (int)ErrorCode.CreateTaskFailedForBadInputParameters,
                    $"No action type found for this task: [{taskId}]");
            }

            //Get operation
            if (taskActionMap.ContainsKey(actionTypeStr))
            {
                actionRequest.operation = taskActionMap[actionTypeStr];
                logger.DebugLvl(funcName,
                           (int)DM2WebLib.EVDebugLvl.Medium,
                           $"Action type: [{actionRequest.operation}], task Id: [{taskId}]");
            }
            else
            {
                throw new EDiscoveryActionException
                    ((int)ErrorCode.CreateTaskFailedForBadInputParameters,
                    "Undefined action type in task: [" + actionTypeStr + "]");
            }

            //integrity assurance according to action type
            switch (actionRequest.operation)
            {
                case EDiscoveryOperation.Delete:
                    {
                        //delete from backup
                        if (propertyDic.ContainsKey("DeleteFromBackup"))
                        {
                            // An unparsable value counts as false, and a missing key leaves the
                            // new request's default.
                            actionRequest.deleteFromBackup = bool.TryParse(
                                propertyDic["DeleteFromBackup"], out bool result) ? result : false;
                        }
                    }
                    break;

                case EDiscoveryOperation.Export:
                    {
                        actionRequest.newDestination = propertyDic.ContainsKey("NewDestination") ? propertyDic["NewDestination"] : string.Empty;
                        actionRequest.username = propertyDic.ContainsKey("UserName") ? propertyDic["UserName"] : string.Empty;
                        // The stored password is decrypted and Base64-encoded again to match the
                        // form StoreRequiredActionInfoToTask received. Missing properties become
                        // empty strings.
                        actionRequest.password = propertyDic.ContainsKey("Password") ? DM2WebLib.dmConf.EncodeBase64(DM2WebLib.dmConf.getDecryptedString(propertyDic["Password"])) : string.Empty;
                        // Restore enforces the same destination and username rule that applied
                        // when storing.
                        if (string.IsNullOrEmpty(actionRequest.newDestination) || string.IsNullOrEmpty(actionRequest.username))
                        {
                            throw new EDiscoveryActionException(
                                (int)ErrorCode.CreateTaskFailedForBadInputParameters,
                                $"Action [{EDiscoveryOperation.Export.ToString()}]needs valid destionation: [{actionRequest.newDestination}]" +
                                $"or username: [{actionRequest.username}]");
                        }
                    }
                    break;

                case EDiscoveryOperation.UpdateRisk:
                    {
                        string ignoreRiskTypeStr = propertyDic.ContainsKey("Set ignored risk") ? propertyDic["Set ignored risk"] : string.Empty;
                        if (string.IsNullOrEmpty(ignoreRiskTypeStr))
                        {
                            throw new EDiscoveryActionException(
                                (int)ErrorCode.CreateTaskFailedForBadInputParameters,
                                $"Action [{EDiscoveryOperation.UpdateRisk.ToString()}]needs valid risk types list: [{ignoreRiskTypeStr}]");
                        }
                        //extract id
                        List<int> typeIdLst = ignoreRiskTypeStr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(int.Parse).ToList();
                        // Each comma-separated piece goes through int.Parse, so a non-numeric
                        // piece throws before this check. Empty pieces are skipped, so "3,,5"
                        // gives [3, 5].
                        if (typeIdLst?.Count <= 0)
                        {
                            throw new EDiscoveryActionException(
                                (int)ErrorCode.CreateTaskFailedForBadInputParameters,
                                $"Action [{EDiscoveryOperation.UpdateRisk.ToString()}]needs valid risk types list: [{ignoreRiskTypeStr}]");
                        }
                        //set all risks
                        actionRequest.ignoreAllRisks = typeIdLst[0] == 0;

                        // A first value of 0 (the "0" written when storing) means ignore all
                        // risks. Otherwise every value is cast to EDiscoveryRiskType.
                        if (!actionRequest.ignoreAllRisks)
                        {
                            //ignore specific risks
                            actionRequest.ignoreRiskTypeList = typeIdLst.Select(t => (EDiscoveryRiskType)t).ToList();
                            if (actionRequest.ignoreRiskTypeList?.Count <= 0)
                            {
                                throw new EDiscoveryActionException(
                                    (int)ErrorCode.CreateTaskFailedForBadInputParameters,
                                    $"Action [{EDiscoveryOperation.UpdateRisk.ToString()}]needs valid risk types list: [{ignoreRiskTypeStr}]");
                            }
                        }
                    }
                    break;

                case EDiscoveryOperation.UpdateExpiryDate:
                    {
                        string retentionValueString = propertyDic.ContainsKey("Set expiry date") ? propertyDic["Set expiry date"] : string.Empty;
                        if (string.IsNullOrEmpty(retentionValueString))
                        {
                            throw new EDiscoveryActionException(
                                (int)ErrorCode.CreateTaskFailedForBadInputParameters,
                                $"Action [{EDiscoveryOperation.UpdateExpiryDate.ToString()}]needs valid retention values list: [{retentionValueString}]");
                        }
                        //extract value
                        List<int> retentionValueList = retentionValueString.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(int.Parse).ToList();
                        // Exactly three values are required, read as years, months, days. "1,0,15"
                        // restores 1 year, 0 months and 15 days, while "1,0" is rejected.
                        if (retentionValueList?.Count != 3)
                        {
                            throw new EDiscoveryActionException(
                                (int)ErrorCode.CreateTaskFailedForBadInputParameters,
                                $"Action [{EDiscoveryOperation.UpdateExpiryDate.ToString()}]needs valid retention values list: [{retentionValueString}]");
                        }
                        actionRequest.numOfYearsRemain = retentionValueList[0];
                        actionRequest.numOfMonthsRemain = retentionValueList[1];
                        actionRequest.numOfDaysRemain = retentionValueList[2];

                    }
                    break;

                default:
                    break;
            }

            // Only operation and the fields of that operation are set; all other request fields
            // keep their defaults.
            return actionRequest;
        }
        /// <summary>
        /// Create handler on business layer
        /// </summary>
        /// <param name="handler"></param>
        private SearchHandlerInfo CreateHandler(SearchHandlerInfo handler)
        {
            string funcName = "TaskManager:CreateHandler";
            SearchHandlerInfo result = null;
            // Saves the clone for the current user, and the first handler in the response is taken
            // as the created one.
            var handlerResp = new SearchHandler().saveHandlerInfo(CurrentLoggedInUser.userId, handler);
            if (handlerResp != null && handlerResp.handlerInfos?.Count > 0)
            {
                result = handlerResp.handlerInfos[0];
                logger.DebugLvl(funcName,
                    (int)DM2WebLib.EVDebugLvl.Medium,
                    $"Created handler [{result.handlerId}], name [{result.handlerName}] " +
                    $"for datasource [{result.dataSourceId}], dsname [{result.dataSourceName}]");
            }
            else
            {
                // With no handler in the response, the response's own error code and message are
                // used when present. Otherwise an internal-processing error names the handler.
                throw new EDiscoveryActionException(
                        handlerResp?.error != null ? handlerResp.error.errorCode : (int)ErrorCode.CreateTaskFailedForInternalProcessing,
                        handlerResp?.error != null ? handlerResp.error.errLogMessage : $"Failed to create handler: [{handler.handlerName}]");
            }
            return result;

        }
        #endregion
        #region helper functions
        /// <summary>
        /// Appends to an existing key's list, or stores the given list object itself for a new key.
        /// Later appends under that key therefore also change the caller's list.
        /// </summary>
        private void AddToDic(Dictionary<string, List<string>> dic, string key, List<string> values)
        {
            if (dic.ContainsKey(key))
            {
                dic[key].AddRange(values);
            }
            else
            {
                dic.Add(key, values);
            }
        }
        /// <summary>
        /// Parse request from d' html string
        /// </summary>
        /// <returns></returns>
        private RequestForActionInfo ParseRequestJson()
        {
            string funcName = "TaskManager:ParseFileJson";

            RequestForActionInfo requestInfo = null;
            // actionRequest.options must hold the request details as JSON, and empty input fails
            // before deserializing.
            if (string.IsNullOrEmpty(actionRequest.options))
            {
                throw new EDiscoveryActionException((int)ErrorCode.CreateTaskFailedForBadInputParameters,
                              $"Empty request details");
            }
            logger.DebugLvl(funcName,
                            (int)DM2WebLib.EVDebugLvl.Medium,
                            $"Request details : [{actionRequest.options}]");
            // JsonConvert returns null for input such as "null", while malformed JSON makes it
            // throw instead of reaching the check below.
            requestInfo = JsonConvert.DeserializeObject<RequestForActionInfo>(actionRequest.options);
            if (requestInfo == null)
            {
                throw new EDiscoveryActionException((int)ErrorCode.CreateTaskFailedForBadInputParameters,
                              $"Request details is in incorrect format");
            }

            //Verify 
            if (string.IsNullOrEmpty(requestInfo.TaskName) || string.IsNullOrEmpty(requestInfo.Reviewers) || requestInfo.ClientId <= 0)
            {
                // TaskName and Reviewers must be non-empty and ClientId must be positive.
                throw new EDiscoveryActionException((int)ErrorCode.CreateTaskFailedForBadInputParameters,
                              $"Invalid request details info: request name: [{requestInfo.TaskName}]," +
                              $"reviewers: [{requestInfo.Reviewers}]," +
                              $"project Id: [{requestInfo.ClientId}]");
            }
            return requestInfo;
        }
        /// <summary>
        /// Update action execute status to task,and periodly fetch
        /// </summary>
        /// <param name="resp"></param>
        /// <param name="taskId"></param>
        /// <param name="workflowJobId"></param>
        /// <param name="isBulkOperationWithoutRequest"></param>
        /// <param name="deleteTask"></param>
        /// <param name="handlerId"></param>
        private void UpdateActionExecuteStatus(EDiscoveryActionResp resp, int taskId, long workflowJobId, bool isBulkOperationWithoutRequest, bool deleteTask, int handlerId = 0)
        {
            string funcName = "TaskManager:UpdateActionExecuteStatus";
            int errorCode = resp.errorCode;
            string errorMsg = resp.errorMsg;
            // The WorkflowId property written below comes from resp.jobId, while workflowJobId is
            // only logged.
            long jobId = resp.jobId;
            int userId = CurrentLoggedInUser.userId;
            try
            {
                logger.DebugLvl(funcName,
                                (int)DM2WebLib.EVDebugLvl.Medium,
                                $"Update action task [{taskId}] with this errorcode [{errorCode}], " +
                                $"errormessage [{errorMsg}], and workflowJobId [{workflowJobId}]");

                // ErrorCode is always written; ErrorMsg is written only when non-empty.
                var dic = new Dictionary<string, string>();
                dic.Add("ErrorCode", errorCode.ToString());
                if (!string.IsNullOrEmpty(errorMsg))
                {
                    dic.Add("ErrorMsg", errorMsg);
                }

                dic.Add("WorkflowId", jobId.ToString());
                // Bulk actions without a request record the handler's datasource as "dsid"; all
                // other actions are marked completed.
                if (isBulkOperationWithoutRequest)
                {
                    var handlerInstance = new SearchHandler();
                    var handlerResp = handlerInstance.GetHandlers(userId, 0, handlerId);
                    // If the handler is not found or has no positive datasource id, nothing is
                    // written to the task and only a log line remains.
                    if (handlerResp != null && handlerResp.handlerInfos?.Count > 0 && handlerResp != null && handlerResp.handlerInfos[0].dataSourceId > 0)
                    {
                        int datasourceId = handlerResp.handlerInfos[0].dataSourceId;
                        logger.DebugLvl(funcName,
                               (int)DM2WebLib.EVDebugLvl.Medium,
                               $"BulkOperation: Adding datasourceId [{datasourceId}] to the action task [{taskId}]");
                        //fill in validated datasourceId
                        dic.Add("dsid", datasourceId.ToString());
                        //update action task with basic execute status
                        UpdateEDiscoveryTaskProperties(userId, taskId, dic);
                    }
                    else
                    {
                        logger.DebugLvl(funcName,
                                 (int)DM2WebLib.EVDebugLvl.Low,
                                 $"Unable to find this handler Id in DB: [{handlerId}]");
                    }
                }
                else
                {
                    //Update progress so ActionSummaryCache can fetch
                    dic.Add("progress", WebReportMsg.EDiscoveryTaskProgress.eCompleted_Success.ToString());
                    // The progress value is written as the enum member's name.
                    UpdateEDiscoveryTaskProperties(userId, taskId, dic);
                    // Deletion comes after the property update, so the completion status is
                    // written before the task is removed.
                    if (deleteTask)
                    {
                        DeleteTask(taskId.ToString()); //Directly delete action task after request is submitted
                    }
                }
            }
            catch (CreateTaskException ce)
            {
                // Failures are logged and swallowed, so a status update error never reaches the
                // caller of this method.
                logger.DebugLvl(funcName, (int)DM2WebLib.EVDebugLvl.Bad, "Failed to update task with action status. Errorcode [{0}], ErrorMessage [{1}]", ce.errorCode, ce.errorMessage);
            }
            catch (Exception e)
            {
                logger.logException(funcName, e);
            }
        }
        /// <summary>
        /// Use for updating items document decision in task
        /// </summary>
        /// <param name="strTaskId"></param>
        /// <param name="list"></param>
        private void UpdateTaskDocumentDecision(string strTaskId, List<AppMsg.NameValueMap> list)
        {
            string function = "TaskManager::UpdateTaskDocumentDecision";
            List<AppMsg.NameValueMap> updateList = new List<AppMsg.NameValueMap>();
            string filterQuery = string.Empty;
            int datasourceId = 0;
            bool accepted = false;

            int intTaskId;
            // A task id of 0 passes; only non-numeric or negative ids are rejected.
            if (!int.TryParse(strTaskId, out intTaskId) || intTaskId < 0)
                throw new CreateTaskException((int)ErrorCode.CreateTaskFailedForBadInputParameters, "Invalid task Id: [" + strTaskId + "]");
            // An empty list is refused with the same invalid-task-id message.
            if (list == null || list.Count <= 0)
                throw new CreateTaskException((int)ErrorCode.CreateTaskFailedForBadInputParameters, "Invalid task Id: [" + strTaskId + "]");

            //Check privilege
            CheckUserPrivilegeForTask(intTaskId, WebReportMsg.ProfileTaskOperationType.ePeek, TaskPermissionCacheValue.View, TaskPermissionCacheValue.ViewChecked, (int)EDiscoveryPrivilege.Modify);

            //Separate params
            list.ForEach((AppMsg.NameValueMap item) =>
            {
                // Name comparisons are case-sensitive, and a later datasourceId or filter item
                // overwrites an earlier one.
                if (string.Compare(item.name, "datasourceId") == 0)
                {
                    // An invalid datasourceId throws out of the ForEach lambda and aborts the
                    // whole update.
                    if (!int.TryParse(item.value, out datasourceId) || datasourceId <= 0)
                        throw new CreateTaskException((int)ErrorCode.CreateTaskFailedForBadInputParameters, "Invalid datasource Id: [" + item.value + "]");
                }
                else if (string.Compare(item.name, "q") == 0 || string.Compare(item.name, "fq") == 0)
                {
                    // A match-all query, such as " *:* " after whitespace removal, is ignored. q
                    // and fq share one slot, and the last other value wins.
                    if (RemoveWhiteSpace(item.value) != "*:*")
                        filterQuery = item.value;
                }
                else if (!string.IsNullOrWhiteSpace(item.name) && !string.IsNullOrWhiteSpace(item.value))
                {
                    updateList.Add(item);
                    // Any field whose name contains "ConsentFor" also sets accepted from its
                    // value. A value bool.TryParse cannot read sets it to false.
                    if (item.name.Contains("ConsentFor"))
                    {
                        bool.TryParse(item.value, out accepted);
                    }
                }
                else
                {
                    // Items with a blank name or value are logged and skipped, not rejected.
                    logger.DebugLvl(function, (int)DM2WebLib.EVDebugLvl.Bad, "Invalid item: name:[" + item.name + "], value: [" + item.value + "]");
                }
            }
            );

            // The task owner's id drives the handler lookup, the query builder and the post; the
            // current user appears only in the audit call.
            int ownerId = GetTaskOwnerId(intTaskId);

            //Get decision handler information
            List<string> filterLst = GetFilterQueryFromHandler(ownerId, intTaskId);

            //Build query
            EdiscoveryQueryBuilder querybuilder = new EdiscoveryQueryBuilder(ownerId, datasourceId);
            // Handler filters are AND-ed, then AND-ed again with the caller's filter and a
            // data_source clause. If no datasourceId item was sent, that clause uses 0.
            string filter = querybuilder.BuildQuery(filterLst, EdiscoverQueryFormType.FilterAND);
            string finalfq = querybuilder.BuildQuery(new List<string>{ filterQuery,filter, querybuilder.BuildQuery("data_source",
                        new List<string> { datasourceId.ToString() }, addQuote: false)} ,
                        EdiscoverQueryFormType.FilterAND);
            var updateStrLst = new List<string>();
            updateList.ForEach(u =>
            {
                // Each remaining name/value pair becomes one atomic-update term, and the list
                // overload then wraps the terms with finalfq.
                updateStrLst.Add(querybuilder.BuildAtomicUpdateQuery(u.name, u.value));
            });
            string queryStr = querybuilder.BuildAtomicUpdateQuery(updateStrLst, finalfq);
            logger.DebugLvl(function, 4, $"Updating task information[{queryStr}] for taskid[{intTaskId}] ownerid[{ownerId}]");

            //Post data
            var handlerInstance = new PostDataHandler();
            // Any HTTP status other than 200 raises a plain Exception with the response's error
            // message, and the audit step is skipped.
            PostDataResp resp = handlerInstance.PostXMLData(ownerId, datasourceId, queryStr);
            if (resp.httpStatus != 200)
                throw new Exception(resp.error.errLogMessage);

            // The audit records both the acting user and the owner, with the final filter and the
            // consent flag.
            logger.DebugLvl(function, 4, "Successfully updated taskid[{0}]", strTaskId);

            // Auditing done trigger review doc by user
            AuditDocReview(CurrentLoggedInUser.userId, ownerId, intTaskId, datasourceId, finalfq, accepted);
        }
        #endregion
    }
}
