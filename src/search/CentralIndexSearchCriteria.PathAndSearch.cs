/*
 * Moves index items under new folders and runs searches against the content index, building every
 * request through the shared QueryLayer. UpdatePath reads the items' current paths in batches and
 * drops any folder being moved under its own descendant. It orders the rest with PathCompare, then
 * queues an atomic update per item plus a recursive update for each moved folder's children. Items
 * that have another moved item beneath them are flushed at once, and paths are reloaded before
 * later items run. InitiateSearch, when all versions are searched, leaves permission fields out of
 * the main query and copies them afterwards from the container index core. Most methods overwrite
 * QueryLayer.Fields, flags or extended parameters and leave them set, so the order of calls
 * decides what the next query sees.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using Pelvevel.InfoRetrieval;
using AppMsg;
using DM2WebLib.Utils;
using DM2ContentIndexingMsg;
using Constants = com.pelvevel.biz.search.ContentIndexConstants;

namespace com.pelvevel.biz.search
{
	using GlobalInitializer = global::com.pelvevel.biz.legacy.GlobalInitializer;
	using Constants = global::com.pelvevel.biz.search.ContentIndexConstants;

	public partial class CentralIndexSearchCriteria : SolrBaseSearchCriteria
    {
        #region Public Methods

        /// <summary>
        /// Moves items to be placed under new folder
        /// </summary>
        /// <param name="req"></param>
        /// <param name="excludeDeletedItems"></param>
        /// <param name="copyPermissions"></param>
        public virtual void UpdatePath(CVCentralIndexItemReq req, bool excludeDeletedItems = false, bool copyPermissions = false)
        {
            string query = string.Empty;
            // A set, so identical update strings collapse into one entry before they are submitted
            // together.
            HashSet<string> updateQueries = new HashSet<string>();
            // Collects item guids and their distinct parent guids for the metadata lookup. The
            // list is never cleared and is reused later to reload paths.
            List<string> tempGuids = new List<string>();
            // Maps a document id to its current file path in the index. Every later lookup uses
            // item or parent guids as keys.
            Dictionary<string, string> currentPaths = new Dictionary<string, string>();
            // Reassigned on each metadata retrieval, so after the first loop it holds only the
            // result of the last call.
            Dictionary<string, GResultItem> guidMetadata = new Dictionary<string, GResultItem>();
            // Keys that PathCompare ranks equal share one slot, and the later item replaces the
            // earlier.
            SortedDictionary<PathItem, CVCentralIndexItem> sortedDictionary = new SortedDictionary<PathItem, CVCentralIndexItem>(new PathCompare());
            int count = 0;
            List<string> fields = new List<string>();
            fields.Add(ContentIndexConstants.ContentIndexFields.CI_URL);
            // Permissions are copied only when the caller asks for it and the helper reports them
            // enabled for this app id.
            bool isPermissionEnabled = copyPermissions && PermissionHelper.IsPermissionsEnabled(apid);
            if (isPermissionEnabled)
            {
                // The inherit flag and permission fields are fetched so the share details of items
                // and their new parents can be read when updates are built.
                fields.Add(Constants.ContentIndexFields.INHERIT_FROM_PARENT);
                fields.AddRange(PermissionHelper.PermissionFields);
            }
            foreach (CVCentralIndexItem item in req.indexItems)
            {
                count++;
                // A parent guid is added once, so its current path is available for the
                // containment check and for computing the new location.
                if (!string.IsNullOrEmpty(item.parentGuid) && !tempGuids.Contains(item.parentGuid))
                {
                    tempGuids.Add(item.parentGuid);
                }
                tempGuids.Add(item.guid);
                if (tempGuids.Count > 0)
                {
                    // Metadata is fetched when the list holds exactly 1000 guids or at the last
                    // item. For example, three items sharing one parent give four guids, and the
                    // single retrieval happens at the third item.
                    if (tempGuids.Count == 1000 || count == req.indexItems.Count)
                    {
                        guidMetadata = RetrieveCurrentMetadata(tempGuids, null, fields);
                        foreach (string guid in tempGuids)
                        {
                            //Empty documentid will means that this documentid is not present in incex already.
                            //Which should never be the case.
                            currentPaths[guidMetadata[guid].documentId] = guidMetadata[guid].filePath;
                        }
                    }
                }
            }
            // Second pass: only items whose current path was found go on to be moved. The others
            // are skipped without an update.
            foreach (CVCentralIndexItem item in req.indexItems)
            {
                bool flag = true;
                if (currentPaths.ContainsKey(item.guid))
                {
                    if (!string.IsNullOrEmpty(item.parentGuid))
                    {
                        // Both paths get a trailing separator so the prefix test matches whole
                        // segments. Parent "/a/bc/" does not start with child "/a/b/", but parent
                        // "/a/b/x/" does, and so does the folder itself as its own parent.
                        string child = currentPaths[item.guid] + pathImpl.PathSeparator;
                        string parent = currentPaths[item.parentGuid] + pathImpl.PathSeparator;
                        if (parent.IndexOf(child, StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            // A media agent request fails the whole call. Any other request logs
                            // the case and skips only this item.
                            if (req.opType == IndexOperationType.MEDIA_AGENT)
                            {
                                throw new Exception($"A folder :{child} can not be moved under it's child folder:{currentPaths[item.parentGuid]}");
                            }
                            else
                            {
                                Logger.Error("CentralIndexSearchCriteria:UpdatePath", "Ignoring the case where parent is getting moved under it's child, Parent:{0}, Child:{1}", parent, child);
                                flag = false;
                            }
                        }
                    }
                    if (flag)
                    {
                        // The key pairs the current path with the requested path as it was before
                        // any rewriting below.
                        sortedDictionary[new PathItem(currentPaths[item.guid], item.itemPath)] = item;
                    }
                }
            }

            foreach (KeyValuePair<PathItem, CVCentralIndexItem> keyValuePair in sortedDictionary)
            {
                // True when another queued item's old path contains this old path plus a
                // separator, or its new path contains this new path plus a separator. In other
                // words, some other moved item lies beneath this one. Example: with old paths "/a"
                // and "/a/b", "/a" is hierarchical and "/a/b" is not, unless the new paths say
                // otherwise. Contains matches anywhere in the string, not only at the start.
                bool isHierarchical = sortedDictionary.Keys.Any(l => l.OldPath.Contains(keyValuePair.Key.OldPath + pathImpl.PathSeparator)) ||
                    (!string.IsNullOrEmpty(keyValuePair.Key.NewPath) && sortedDictionary.Keys.Any(l => !string.IsNullOrEmpty(l.NewPath) && l.NewPath.Contains(keyValuePair.Key.NewPath + pathImpl.PathSeparator)));
                CVCentralIndexItem item = keyValuePair.Value;
                bool inheritFromParent = false;                
                // Permissions can come from the parent only when its metadata was in the last
                // retrieved batch.
                bool isValidParent = !string.IsNullOrEmpty(item.parentGuid) && guidMetadata.ContainsKey(item.parentGuid);
                bool hasPermission = false;
                if (isPermissionEnabled && guidMetadata.ContainsKey(item.guid))
                {
                    // Counts as inheriting only when the flag is explicitly true. Missing share
                    // details or permissions give false.
                    inheritFromParent = guidMetadata[item.guid].shareDetails?.permissions?.inheritFromParent == true;
                    // Marks an item that has its own allow or deny list. This is passed to
                    // BuildPermissionUpdateQuery together with the parent's share details.
                    hasPermission = guidMetadata[item.guid].shareDetails?.permissions?.allow != null ||
                        guidMetadata[item.guid].shareDetails?.permissions?.deny != null;
                }
                if (currentPaths.ContainsKey(item.guid))
                {
                    // With no requested path, the item keeps its name and moves under the parent's
                    // current path, when a known parent is given. For example, parent "/x/y" and
                    // item "/a/b/c.txt" give "/x/y/c.txt".
                    if (string.IsNullOrEmpty(item.itemPath))
                    {
                        if (!string.IsNullOrEmpty(item.parentGuid) && currentPaths.ContainsKey(item.parentGuid))
                        {
                            item.itemPath = pathImpl.CombinePath(new[] { currentPaths[item.parentGuid], pathImpl.GetFileName(currentPaths[item.guid]) });
                        }
                    }
                    else
                    {
                        // With a requested path, only its file name is kept. The folder comes from
                        // the parent's current path, or from the item's own current folder when
                        // there is no parent, which renames it in place. Example: request
                        // "/z/new.txt", no parent, current "/a/b/c.txt" gives "/a/b/new.txt".
                        string currentDirectory = string.Empty;
                        if (!string.IsNullOrEmpty(item.parentGuid))
                        {
                            currentDirectory = currentPaths[item.parentGuid];
                        }
                        else
                        {
                            currentDirectory = pathImpl.GetDirectoryName(currentPaths[item.guid]);
                        }
                        item.itemPath = pathImpl.CombinePath(new[] { currentDirectory, pathImpl.GetFileName(item.itemPath) });
                    }
                }
                
                // Files get a single atomic update for their own document, matched by content id.
                if (item.datatype != (int)CommonDefines.DataType.DATA_TYPE_FOLDER)
                {
                    string contentIdQuery = QueryLayer.BuildQuery(DM2_CIConstants.ContentIndexFields.CONTENTID, item.guid, QueryOperator.AND, false, false);
                    List<string> file_items = new List<string>();
                    if (IsCloudMode)
                        file_items.Add(QueryLayer.BuildUpdateQuery(ContentIndexFields.APPID, apid.ToString()));
                    // Path fields are written only when a new path was resolved. Otherwise only
                    // the parent guid, custom properties and permissions change.
                    if (!String.IsNullOrWhiteSpace(item.itemPath))
                    {
                        file_items.Add(QueryLayer.BuildAtomicUpdateQuery(ContentIndexFields.FILE_NAME, pathImpl.GetFileName(item.itemPath)));
                        file_items.Add(QueryLayer.BuildAtomicUpdateQuery(ContentIndexFields.CI_URL, item.itemPath));
                        file_items.Add(QueryLayer.BuildAtomicUpdateQuery(ContentIndexFields.FILE_FOLDER, pathImpl.GetDirectoryName(item.itemPath)));
                        file_items.Add(QueryLayer.BuildAtomicUpdateQuery(ContentIndexFields.TRANS_CLIENT_ID, item.tranClientId.ToString()));
                    }
                    if (IsCloudMode)
                        file_items.Add(QueryLayer.BuildUpdateQuery(ContentIndexFields.APPID, apid.ToString()));
                    if (!string.IsNullOrWhiteSpace(item.parentGuid))
                    {
                        file_items.Add(QueryLayer.BuildAtomicUpdateQuery(ContentIndexFields.PARENT_GUID, item.parentGuid));
                    }
                    file_items.AddRange(BuildCustomQuery(item.customProperties, true, true));
                    // Share details are copied from the new parent only when the item inherits and
                    // the parent's metadata is known.
                    if (isPermissionEnabled && inheritFromParent && isValidParent)
                    {
                        GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteria:UpdatePath", 5, "Copying permissions from new parent...");
                        file_items.AddRange(BuildPermissionUpdateQuery(guidMetadata[item.parentGuid].shareDetails, hasPermission));
                    }
                    updateQueries.Add(QueryLayer.BuildAtomicUpdateQuery(file_items, contentIdQuery, isHierarchical, req.indexingOptions.increaseTicks));
                }
                else
                {
                    // A folder's own document is updated like a file, except FILE_FOLDER receives
                    // the folder's full new path instead of its directory.
                    string contentIdQuery = QueryLayer.BuildQuery(DM2_CIConstants.ContentIndexFields.CONTENTID, item.guid, QueryOperator.AND, false, false);
                    List<string> folder_items = new List<string>();
                    if (IsCloudMode)
                    {
                        folder_items.Add(QueryLayer.BuildUpdateQuery(ContentIndexFields.APPID, apid.ToString()));
                    }
                    if (!string.IsNullOrWhiteSpace(item.itemPath))
                    {
                        folder_items.Add(QueryLayer.BuildAtomicUpdateQuery(ContentIndexFields.FILE_FOLDER, item.itemPath));
                        folder_items.Add(QueryLayer.BuildAtomicUpdateQuery(ContentIndexFields.CI_URL, item.itemPath));
                        folder_items.Add(QueryLayer.BuildAtomicUpdateQuery(ContentIndexFields.FILE_NAME, pathImpl.GetFileName(item.itemPath)));
                        folder_items.Add(QueryLayer.BuildAtomicUpdateQuery(ContentIndexFields.TRANS_CLIENT_ID, item.tranClientId.ToString()));
                    }
                    if (!string.IsNullOrWhiteSpace(item.parentGuid))
                    {
                        folder_items.Add(QueryLayer.BuildAtomicUpdateQuery(ContentIndexFields.PARENT_GUID, item.parentGuid));
                    }
                    folder_items.AddRange(BuildCustomQuery(item.customProperties, true, true));
                    if (isPermissionEnabled && inheritFromParent && isValidParent)
                    {
                        GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteria:UpdatePath", 5, "Copying permissions from new parent...");
                        folder_items.AddRange(BuildPermissionUpdateQuery(guidMetadata[item.parentGuid].shareDetails, hasPermission));
                    }
                    updateQueries.Add(QueryLayer.BuildAtomicUpdateQuery(folder_items, contentIdQuery, isHierarchical, req.indexingOptions.increaseTicks));
                    // Checked again because currentPaths may have been reloaded by an earlier
                    // hierarchical flush.
                    if (currentPaths.ContainsKey(item.guid))
                    {
                        // Children are selected by their PARENT_GUID being this folder's guid and
                        // updated through a recursive query.
                        string parentGuidQuery = QueryLayer.BuildQuery(ContentIndexFields.PARENT_GUID, item.guid, QueryOperator.AND, false, false);
                        List<string> file_items = new List<string>();

                        if (IsCloudMode)
                        {
                            file_items.Add(QueryLayer.BuildUpdateQuery(ContentIndexFields.APPID, apid.ToString()));
                        }

                        if (!string.IsNullOrWhiteSpace(item.itemPath))
                        {
                            string oldFolderPath = currentPaths[item.guid];
                            // The builder receives both the new path and the folder's old path for
                            // the children's FILE_FOLDER and CI_URL fields.
                            file_items.Add(QueryLayer.BuildAtomicUpdateQuery(ContentIndexFields.FILE_FOLDER, item.itemPath, oldFolderPath));
                            file_items.Add(QueryLayer.BuildAtomicUpdateQuery(ContentIndexFields.CI_URL, item.itemPath, oldFolderPath));
                            file_items.Add(QueryLayer.BuildAtomicUpdateQuery(ContentIndexFields.TRANS_CLIENT_ID, item.tranClientId.ToString()));
                        }
                        // Custom properties are passed down to children only when the item asks
                        // for it with PassDownFlag.YES.
                        if (item.customProperties != null && item.passDownFlag == PassDownFlag.YES)
                        {
                            file_items.AddRange(BuildCustomQuery(item.customProperties, true, true));
                        }
                        // The query string is built here, so the permission fields added to
                        // file_items afterwards reach only the second recursive query.
                        updateQueries.Add(QueryLayer.BuildRecursiveUpdateQuery(file_items, parentGuidQuery, string.Empty, isHierarchical, req.indexingOptions.increaseTicks));
                        if (isPermissionEnabled && inheritFromParent && isValidParent)
                        {
                            // The second recursive query carries the same path fields plus the
                            // parent's permissions. It is limited to children whose inherit flag
                            // is true, and passes false for both hierarchical and ticks.
                            string hasInheritPermission = QueryLayer.BuildQuery(Constants.ContentIndexFields.INHERIT_FROM_PARENT, TRUE_STRING, QueryOperator.AND, false, false);
                            file_items.AddRange(BuildPermissionUpdateQuery(guidMetadata[item.parentGuid].shareDetails, hasPermission));
                            updateQueries.Add(QueryLayer.BuildRecursiveUpdateQuery(file_items, parentGuidQuery, hasInheritPermission, false, false));
                        }
                    }
                }
                // Queued updates are submitted now without a commit, the queue is emptied, and
                // paths are reloaded for all collected guids. Items later in the sorted order then
                // read the reloaded paths.
                if (isHierarchical)
                {
                    query = QueryLayer.BuildFinalAtomicUpdateQuery(updateQueries.ToList());
                    SubmitUpdateQuery(query, false, req.indexingOptions.versionFlag,
                        Pelvevel.InfoRetrieval.Constants.EdgeOperationName.UPDATE);
                    query = string.Empty;
                    updateQueries.Clear();
                    currentPaths = FetchCurrentPaths(tempGuids);
                }
            }
            // Whatever is still queued is sent in one request, with a commit unless the request
            // sets noCommit.
            query = QueryLayer.BuildFinalAtomicUpdateQuery(updateQueries.ToList());
            SubmitUpdateQuery(query, !req.noCommit, req.indexingOptions.versionFlag,
                Pelvevel.InfoRetrieval.Constants.EdgeOperationName.UPDATE);
        }

        /// <summary>
        /// Reselects content index servers for this app id with cloud id 0 and a role derived from
        /// the app id. It reinitialises the search engine, so every later query goes to the chosen
        /// core.
        /// </summary>
        protected void RepickServers(AppMsg.IndexCoreType coreType)
        {
            List<CIServer> ciServers = SearchImpl.GetCIServer(apid, 0, SearchUtils.GetRoleName(apid), coreType);
            InitSearchEngine(ciServers);
        }

        /// <summary>
        /// Same as above, but the subclient, cloud id and role type are given by the caller.
        /// </summary>
        protected void RepickServers(int subclientId, AppMsg.IndexCoreType coreType, int cloudId, AppMsg.AnalyticsEngineType roleType)
        {
            List<CIServer> ciServers = SearchImpl.GetCIServer(subclientId, cloudId, SearchUtils.GetRoleName(roleType), coreType);
            InitSearchEngine(ciServers);
        }

        /// <summary>
        /// Content id is added so each version row can later be matched to its document. The
        /// permission fields are removed from the query because they are filled afterwards from the
        /// container core. This changes the list passed in, but InitiateSearch hands over a
        /// separate copy.
        /// </summary>
        protected void PrepareVersionQueryForACL(List<string> permissionFields)
        {
            if (!QueryLayer.Fields.Contains(ContentIndexConstants.ContentIndexFields.CONTENTID))
            {
                QueryLayer.Fields.Add(ContentIndexConstants.ContentIndexFields.CONTENTID);
            }
            foreach (string field in permissionFields)
            {
                QueryLayer.Fields.Remove(field);
            }
        }

        protected void PostProcessResponseForACL(List<string> permissionFields)
        {
            // Runs only when permission fields were requested and the search returned rows.
            if (permissionFields?.Count() > 0 && searchResponse?.searchResult?.resultItem?.Count() > 0)
            {
                GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteria:PostProcessResponseForACL", 2, "Fetching ACL fields from main core ");
                Dictionary<string, List<GResultItem>> versionResults = new Dictionary<string, List<GResultItem>>();
                // Rows are grouped by document id, because several versions of one document share
                // that id.
                searchResponse.searchResult.resultItem.ForEach(delegate (GResultItem result)
                {
                    if (!versionResults.ContainsKey(result.documentId))
                    {
                        versionResults[result.documentId] = new List<GResultItem>();
                    }
                    versionResults[result.documentId].Add(result);
                });
                // Switches the engine to the container index core. It is not switched back here.
                RepickServers(AppMsg.IndexCoreType.CONTAINER_INDEX);
                List<string> queries = new List<string>();
                queries.Add(QueryLayer.BuildQuery(DM2_CIConstants.ContentIndexFields.CONTENTID, versionResults.Keys.ToList(), QueryOperator.AND, false, false));
                queries.Add(QueryLayer.BuildQuery(Constants.ContentIndexFields.IS_VISIBLE, TRUE_STRING, QueryOperator.AND, false, false));
                queries.Add(QueryLayer.BuildQuery(Constants.ContentIndexFields.APPID, apid.ToString(), QueryOperator.AND, false, false));
                // The caller's permission field list becomes the field list itself, so adding
                // content id also changes that list.
                QueryLayer.Fields = permissionFields;
                QueryLayer.Fields.Add(ContentIndexConstants.ContentIndexFields.CONTENTID);
                // At most one row is requested per distinct document id.
                CVSearchResp response = QueryLayer.Execute(QueryLayer.BuildQuery(queries, QueryOperator.OR), (uint)versionResults.Count);
                if (response != null && response.searchResult?.resultItem?.Count > 0)
                {
                    response.searchResult.resultItem.ForEach(delegate (GResultItem item)
                    {
                        if (versionResults.ContainsKey(item.documentId))
                        {
                            // Each container hit's share details are assigned to every version row
                            // of that document. Rows with no hit keep their own values.
                            versionResults[item.documentId].ForEach(versionItem => versionItem.shareDetails = item.shareDetails);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// This function initiates search. 
        /// It fires query on the core and stores results in searchResponse.
        /// </summary>
        /// <exception cref="CvSearchException">If function fails to through exception</exception>
        public override void InitiateSearch()
        {
            // Requested fields that are also permission fields. The list is null when no fields
            // were set.
            bool postSearchForACL = false;
            List<string> permissionFields = null;
            if (QueryLayer.Fields?.Count > 0)
            {
                permissionFields = QueryLayer.Fields.Intersect(PermissionHelper.PermissionFields)?.ToList();
            }
            // The ACL split applies only when all versions are searched and at least one
            // permission field was requested. Preparation must run before the base search and
            // post-processing after it.
            if (enableAllVersions && permissionFields != null && permissionFields.Count() > 0)
            {
                postSearchForACL = true;
                PrepareVersionQueryForACL(permissionFields);
            }

            base.InitiateSearch();

            if (postSearchForACL)
            {
                PostProcessResponseForACL(permissionFields);
            }
        }

        /// <summary>
        /// Hook run before a search query is built. It does nothing here, and subclasses may read
        /// the additional parameters.
        /// </summary>
        protected virtual void SetAdditionalParams(Dictionary<string, string> additionalParams)
        {
        }

        /// <summary>
        /// Search index.
        /// </summary>
        /// <param name="req"></param>
        /// <param name="fields"></param>
        /// <param name="start"></param>
        /// <param name="count"></param>
        /// <param name="getTotalSize"></param>
        /// <param name="additionalParams"></param>
        /// <returns>Response</returns>
        public DM2ContentIndexingMsg.CVSearchResp Search(DM2ContentIndexingMsg.CVSearchGroup req, List<string> fields, int start, int count,
            bool getTotalSize = false, Dictionary<string, string> additionalParams = null)
        {

            // At least one of filters or filter is required. When both are present, each becomes
            // one clause and they are joined by the request's inter-group operator.
            if (req == null || (req.filters == null && req.filter == null)) throw new ArgumentException("Invalid input");
            SetAdditionalParams(additionalParams);
            List<string> queries = new List<string>();
            if (req.filters != null)
            {
                foreach (DM2ContentIndexingMsg.CVSearchFilter filter in req.filters)
                {
                    queries.Add(BuildCriteriaForFilters(filter));
                }
            }
            if (req.filter != null)
            {
                queries.Add(BuildCriteriaForFilters(req.filter));
            }
            if (getTotalSize) SetExtendedParamTotalSizeByKey();
            StringBuilder cloudRoutingKey = GetCloudRoutingKeyForSearch();
            // The routing key is set only when one exists, and it stays in the extended parameters
            // for later queries on this QueryLayer.
            if (cloudRoutingKey != null)
                QueryLayer.ExtendedSearchParameters[Pelvevel.InfoRetrieval.Constants.ExtendedParams.CLOUD_ROUTING_KEY.ToString()] = new List<string> { cloudRoutingKey.ToString() };
            QueryLayer.Fields = fields;
            string query = QueryLayer.BuildQuery(queries, ConvertIROperatorToQueryOperator(req.interGroupOP));
            // The count is passed first and the start offset second, as row limit and offset.
            return QueryLayer.Execute(query, (uint)count, (ulong)start);
        }

        /// <summary>
        /// Find indexed items that match the old properties of the given items.
        /// </summary>
        /// <param name="req">Items to be replaced</param>
        /// <param name="count"></param>
        /// <param name="offset"></param>
        /// <returns>Response</returns>
        public DM2ContentIndexingMsg.CVSearchResp FindItemsForCI(AppMsg.CVCentralIndexItemReq req, int count, int offset)
        {
            // Describes folder rows with AFILEID "0". When items are given, this is added below in
            // negated form.
            List<string> queries = new List<string>();
            queries.Add(QueryLayer.BuildQuery(DM2_CIConstants.ContentIndexFields.AFILEID, "0",
                QueryOperator.AND, false, false));
            queries.Add(QueryLayer.BuildQuery(DM2_CIConstants.ContentIndexFields.DATA_TYPE, ((int)CommonDefines.DataType.DATA_TYPE_FOLDER).ToString(),
                QueryOperator.AND, false, false));
            string folderQuery = QueryLayer.BuildQuery(queries, QueryOperator.AND);

            queries = new List<string>();
            // Base clauses: app id, edge success state, any AFILEID, and successful content
            // indexing status.
            queries.Add(QueryLayer.BuildQuery(DM2_CIConstants.ContentIndexFields.APPID, apid.ToString(),
                QueryOperator.OR, false, false));
            queries.Add(QueryLayer.BuildQuery(DM2_CIConstants.ContentIndexFields.CISTATE, DM2_CIConstants.CI_STATE_SUCCESS_EDGE,
                QueryOperator.OR, false, false));
            queries.Add(QueryLayer.BuildQuery(DM2_CIConstants.ContentIndexFields.AFILEID, "*",
                QueryOperator.AND, false, false));
            queries.Add(QueryLayer.BuildQuery(DM2_CIConstants.ContentIndexFields.CI_STATUS, 
                ((int)CommonDefines.CI_STATUS_JOB.CONTENTINDEXING_SUCCESS).ToString(),
                QueryOperator.AND, false, false));

            // Item clauses and the folder exclusion are added only when the request has items.
            if (req.indexItems != null && req.indexItems.Count > 0)
            {
                List<string> itemQueries = new List<string>();
                foreach(CVCentralIndexItem item in req.indexItems)
                {
                    List<string> mapQueries = new List<string>();
                    // Each item's old name/value pairs form one group of clauses. An item without
                    // old properties contributes an empty group.
                    if (item.oldProperties != null && item.oldProperties.nameValues != null)
                    {
                        foreach (AppMsg.NameValueMap keyPair in item.oldProperties.nameValues)
                        {
                            mapQueries.Add(QueryLayer.BuildQuery(keyPair.name, keyPair.value,
                                QueryOperator.AND, false, false));
                        }
                    }
                    itemQueries.Add(QueryLayer.BuildQuery(mapQueries, QueryOperator.OR));
                }
                queries.Add(QueryLayer.BuildQuery(itemQueries, QueryOperator.AND));
                queries.Add(QueryLayer.BuildQuery(folderQuery, QueryOperator.NOT));
            }
            string query = QueryLayer.BuildQuery(queries, QueryOperator.OR);

            //Set conditions
            QueryLayer.Fields = new List<string>() { DM2_CIConstants.ContentIndexFields.CONTENTID,
                DM2_CIConstants.ContentIndexFields.FILE_NAME,
                DM2_CIConstants.ContentIndexFields.COMMCELLNO,
                DM2_CIConstants.ContentIndexFields.AFILEID,
                DM2_CIConstants.ContentIndexFields.CV_TURBO_GUID,
                DM2_CIConstants.ContentIndexFields.APPID,
                DM2_CIConstants.ContentIndexFields.AFILEOFFSET};
            // Asks the engine to also return each row's indexed path.
            QueryLayer.ExtendedSearchParameters[Pelvevel.InfoRetrieval.Constants.ExtendedParams.fetchSolrIndexedPath.ToString()] = new List<string> { "true" };
            return QueryLayer.Execute(query, (uint)count, (ulong)offset);
        }

        protected virtual void BuildFolderLevelQuery(ref List<string> queries, string levelBasedPath)
        {
            // Adds clauses for the level-prefixed path on folder and file path data types.
            queries.Add(QueryLayer.BuildQuery(ContentIndexFields.FILE_FOLDER_PATH_DATATYPE, pathImpl.FormatPath(levelBasedPath)));
            queries.Add(QueryLayer.BuildQuery(ContentIndexFields.FILE_PATH_DATATYPE, pathImpl.FormatPath(levelBasedPath)));
            // For a case-sensitive app, FIFO, block device and character device types are matched
            // too. When apid is 0, the database lookup is skipped.
            if (apid != 0 && new DM2WebDB.dmClient().GetCaseSensitivity(apid))
            {
                queries.Add(QueryLayer.BuildQuery(ContentIndexFields.FILE_FIFO_DATATYPE, pathImpl.FormatPath(levelBasedPath)));
                queries.Add(QueryLayer.BuildQuery(ContentIndexFields.FILE_BLOCK_DEVICE_DATATYPE, pathImpl.FormatPath(levelBasedPath)));
                queries.Add(QueryLayer.BuildQuery(ContentIndexFields.FILE_CHAR_DEVICE_DATATYPE, pathImpl.FormatPath(levelBasedPath)));
            }
        }

        protected virtual string BuildFolderLevelQuery(string path, bool excludeCurrentFolder = false)
        {
            // The path is normalised to forward slashes without outer slashes and prefixed with
            // its depth. Example: "\a\b\c\" becomes "a/b/c", which has two slashes and gives
            // "2/a/b/c". A root "/" gives "0/".
            string levelBasedPath = path.Replace('\\', '/');
            levelBasedPath = levelBasedPath.Trim('/');
            int level = levelBasedPath.Count(f => f == '/');
            levelBasedPath = level.ToString() + "/" + levelBasedPath;
            List<string> queries = new List<string>();
            BuildFolderLevelQuery(ref queries, levelBasedPath);
            List<string> finalquery = new List<string>();
            finalquery.Add(QueryLayer.BuildQuery(queries, QueryOperator.AND));
            // When requested, a negated clause on this folder's sort path or the folder data type
            // is added alongside the level clauses.
            if (excludeCurrentFolder)
            {
                List<string> additionalqueries = new List<string>()
                {
                    QueryLayer.BuildQuery(DM2_CIConstants.ContentIndexFields.FILE_FOLDER_SORT, pathImpl.FormatPath(path)),
                    QueryLayer.BuildQuery(DM2_CIConstants.ContentIndexFields.DATA_TYPE, ((int)CommonDefines.DataType.DATA_TYPE_FOLDER).ToString(), QueryOperator.AND, false, false)
                };        
                finalquery.Add(QueryLayer.BuildQuery(QueryLayer.BuildQuery(additionalqueries, QueryOperator.OR), QueryOperator.NOT));
            }
            return QueryLayer.BuildQuery(finalquery, QueryOperator.OR);
        }

        /// <summary>
        /// Returns the value of the first custom name/value pair on the first hit, without matching
        /// its name, or an empty string when there is none. Highlighting and default facets stay
        /// off afterwards, and the field list stays replaced.
        /// </summary>
        private string RetrieveCustomField(string field, string id)
        {
            QueryLayer.EnableHighlighting = false;
            QueryLayer.EnableDefaultFacets = false;
            QueryLayer.Fields = new List<string>();
            QueryLayer.Fields.Add(field);
            string fieldValue = string.Empty;
            CVSearchResp searchResp = QueryLayer.Execute(QueryLayer.BuildQuery(DM2_CIConstants.ContentIndexFields.CONTENTID, id, QueryOperator.AND, false, false), 1, 0);
            if (searchResp != null)
            {
                if (searchResp.searchResult?.resultItem?.Count > 0)
                {
                    if (searchResp.searchResult.resultItem[0].customProperties?.nameValues?.Count > 0)
                    {
                        fieldValue = searchResp.searchResult.resultItem[0].customProperties.nameValues[0].value;
                    }
                }
            }
            return fieldValue;
        }

        /// <summary>
        /// Fetches one row by content id and returns its parent guid, or an empty string when
        /// nothing matches. The query layer settings stay changed, as in RetrieveCustomField.
        /// </summary>
        private string RetrieveParentGuid(string id)
        {
            QueryLayer.EnableHighlighting = false;
            QueryLayer.EnableDefaultFacets = false;
            QueryLayer.Fields = new List<string>();
            QueryLayer.Fields.Add(ContentIndexFields.PARENT_GUID);
            string parentGuid = string.Empty;
            CVSearchResp searchResp = QueryLayer.Execute(QueryLayer.BuildQuery(DM2_CIConstants.ContentIndexFields.CONTENTID, id, QueryOperator.AND, false, false), 1, 0);
            if (searchResp != null && searchResp.searchResult != null && searchResp.searchResult.resultItem != null && searchResp.searchResult.resultItem.Count > 0)
            {
                parentGuid = searchResp.searchResult.resultItem[0].parentGuid;
            }
            return parentGuid;
        }

        /// <summary>
        /// Get Item Row for Root i.e. Parent Guid = sync root guid
        /// </summary>
        /// <returns></returns>
        public GResultItem GetRootItem()
        {
            // Looks up a single item whose parent guid is the sync root guid, requesting only its
            // content id and file name. Only the first hit is returned.
            List<string> fields = new List<string>();
            fields.Add(DM2_CIConstants.ContentIndexFields.CONTENTID);
            fields.Add(DM2_CIConstants.ContentIndexFields.FILE_NAME);
            return GetItemProperties(null, fields, QueryLayer.BuildQuery(DM2_CIConstants.ContentIndexFields.PARENT_GUID, global::Constants.SYNC_ROOT_GUID, QueryOperator.OR, false, false));
        }

        private GResultItem GetItemProperties(string guid, List<string> fields, string query = "")
        {
            // Guid and query are both optional, while the app id clause is always added. A single
            // row is fetched, and the result is null when nothing matches.
            List<string> queries = new List<string>();
            if (!string.IsNullOrEmpty(guid))
            {
                queries.Add(QueryLayer.BuildQuery(DM2_CIConstants.ContentIndexFields.CONTENTID, guid, QueryOperator.AND, false, false));
            }
            if (!string.IsNullOrEmpty(query))
            {
                queries.Add(query);
            }
            queries.Add(QueryLayer.BuildQuery(Constants.ContentIndexFields.APPID, apid.ToString(), QueryOperator.OR, false, false));
            QueryLayer.EnableHighlighting = false;
            QueryLayer.EnableDefaultFacets = false;
            QueryLayer.Fields = fields;
            GResultItem result = null;
            CVSearchResp searchResp = QueryLayer.Execute(QueryLayer.BuildQuery(queries, QueryOperator.AND), 1, 0);
            if (searchResp != null && searchResp.searchResult != null && searchResp.searchResult.resultItem != null && searchResp.searchResult.resultItem.Count > 0)
            {
                result = searchResp.searchResult.resultItem[0];
            }
            return result;
        }

        protected string BuildQueryForUpdateItem(DM2ContentIndexingMsg.CVSearchGroup searchGroup)
        {
            // Wraps the single group in a list so it can be passed to BuildCriteria.
            List<DM2ContentIndexingMsg.CVSearchGroup> searchGroups = new List<DM2ContentIndexingMsg.CVSearchGroup>();
            searchGroups.Add(searchGroup);
            return BuildCriteria(searchGroups);
        }
        #endregion
    }
}
