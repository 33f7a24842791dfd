/*
 * Turns browse, exact-path and find-by-GUID requests into index queries, rebuilds full file paths
 * for their results, and runs the deletes used for data aging and pruning. Folder paths are
 * resolved one segment at a time: each segment runs a query for the child with that name under the
 * GUID found so far, and the last GUID becomes the PARENT_GUID criteria. When FAST_URL is
 * requested, init swaps it for CONTENTID, PARENT_GUID and FILE_NAME, and InitiateSearch then fills
 * each result's filePath from parent links, using graph queries or recursive per-level queries
 * depending on IsCloudMode. Data aging and pruning repick the live, version or extent core before
 * each delete, so the order of RepickServers and SubmitDeleteQuery calls decides which core each
 * delete reaches. A true CASE_INSENSITIVE parameter switches name lookups from FILE_NAME_STRING to
 * FILE_NAME_SORT.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Data;
using System.Reflection;
using System.Runtime.CompilerServices;
using com.pelvevel.biz.legacy;
using Pelvevel.InfoRetrieval;
using CvMoreLinq;
using DM2WebLib.CustomExtensions;
using DM2WebLib.CustomGen;

using DM2WebLib;
using DM2WebDB;
using AppMsg;
using DM2ContentIndexingMsg;
using DMIndexReqRespStrings;

namespace com.pelvevel.biz.search {
    using DataType = AppMsg.DataType;
    /// <summary>
    /// The fields below are set in init and HandleSearchParameter and read later by the criteria
    /// builders and InitiateSearch.
    /// </summary>
    public class NFSIndexSearchCriteria: CentralIndexSearchCriteriaCloud
    {
        public NFSIndexSearchCriteria() : base() { }
        public NFSIndexSearchCriteria(int apid, List<CIServer> listOfCIServer) : base(apid, listOfCIServer ) { }

        /// <summary>
        /// Set in init when the requested field list contains FAST_URL; InitiateSearch rebuilds
        /// paths only when it is true.
        /// </summary>
        private bool FullPathRequested;
        /// <summary>
        /// First CONTENTID filter found in the request's file filters, or null; together with
        /// non-cloud mode it selects the find-by-GUID path rebuild.
        /// </summary>
        private FieldValue findByGUIDFilter;
        /// <summary>
        /// Page size the caller asked for, saved before PrepareParametersForFullPath raises it to
        /// 500. If it is never saved it stays 1, which lets no same-GUID duplicates be appended in
        /// ProcessSearchFullPathByGuid.
        /// </summary>
        private int OriginalPageSize = 1;

        /// <summary>
        /// Set only by a true CASE_INSENSITIVE parameter and never reset in this class; it picks
        /// FILE_NAME_SORT instead of FILE_NAME_STRING for name matches.
        /// </summary>
        protected bool isCaseInsenstiveLookup = false;


        /// <summary>
        /// Builds a PARENT_GUID OR clause over the GUIDs of the folders named by the browse paths,
        /// so the index returns entries whose parent is one of those folders.
        /// </summary>
        protected override string BuildCriteriaForBrowse(FieldValue field, QueryOperator interFieldOp)
        {
            string query = String.Empty;

            //Since we dont use any joins, the folder query has to be matched fully resulting in 2 queries executed to the Index.
            //1. Query to get PARENT_GUID so that the second query can use it to get the filelist.
            if (field != null && field.fieldValues != null)
                {
                    List<string> parentGuidList = new List<string>();

                    List<BrowsePathItem> browsePathItems = new List<BrowsePathItem>();
                    string delimiter = new DM2WebDB.dmClient().GetDelimiter(apid);
                    foreach (string fp in field.fieldValues.values)
                    {
                        browsePathItems.Add(new BrowsePathItem(fp, delimiter));
                    }

                    // Costs one index query per path segment. A path that fails to resolve is
                    // dropped rather than failing the whole call.
                    parentGuidList = FindGUIDsForPath(browsePathItems);

                    // If no path resolved, INVALID_GUID keeps a PARENT_GUID term in the query
                    // instead of returning an empty string.
                    if (parentGuidList == null || parentGuidList.Count == 0)
                    {
                        parentGuidList = parentGuidList ?? new List<string>();
                        parentGuidList.Add(Constants.INVALID_GUID);
                    }

                    query = QueryLayer.BuildQuery("PARENT_GUID", parentGuidList, QueryOperator.OR);
                }
            return query;
        }

        /// <summary>
        /// Resolves each path to the GUID of its last segment by walking down from the item's
        /// starting ObjectGuid. Each step queries for an entry whose PARENT_GUID is the current
        /// GUID and whose name equals the next token, then moves ObjectGuid to the match's
        /// documentId. For tokens a and b, query (start, "a") returns G1, then query (G1, "b")
        /// returns G2, so G2 is returned. A missing segment blanks ObjectGuid and stops that path,
        /// and only non-blank GUIDs reach the list.
        /// </summary>
        private List<string> FindGUIDsForPath(List<BrowsePathItem> items)
        {
            List<string> list = new List<string>();
            // Maps parent GUID, then token, to the path items waiting on that lookup, so each
            // result can be routed back by its own parentGuid and the queried token.
            var cacheGUIDQueryMap = new Dictionary<string, Dictionary<string, List<BrowsePathItem>>>();
            string itemField = isCaseInsenstiveLookup ? "FILE_NAME_SORT" : "FILE_NAME_STRING";
            
            foreach (var item in items)
            {
                while(!item.EndOfToken)
                {
                    var list2 = new List<string>();
                    var list1 = new List<string>();
                    // Each pass of the loop consumes one segment of the path.
                    var itemValue = item.GetNextToken();
                    // Query for parent guid
                    list1.Add(QueryLayer.BuildQuery("PARENT_GUID", item.ObjectGuid));
                    // Query for file name of the Path
                    list1.Add(QueryLayer.BuildQuery(itemField, $"\"{ itemValue }\"", QueryOperator.OR, true));
                    // Add to Query List
                    list2.Add(QueryLayer.BuildQuery(list1));

                    // The map outlives the inner loop, so one parent and token pair can gather
                    // several items, and all of them get the matching GUID.
                    if(!cacheGUIDQueryMap.ContainsKey(item.ObjectGuid))
                        cacheGUIDQueryMap[item.ObjectGuid] = new Dictionary<string, List<BrowsePathItem>>();
                    if (!cacheGUIDQueryMap[item.ObjectGuid].ContainsKey(itemValue))
                        cacheGUIDQueryMap[item.ObjectGuid][itemValue] = new List<BrowsePathItem>();
                    cacheGUIDQueryMap[item.ObjectGuid][itemValue].Add(item);

                    // Now single query in OR condition
                    var query = QueryLayer.BuildQuery(list2, QueryOperator.OR);
                    // list2 holds a single clause here, so the OR above wraps only that clause and
                    // list2.Count passed here is 1.
                    var resultSet = QueryLayer.Execute(query, (uint)list2.Count, 0);
                    if (resultSet != null && resultSet.searchResult != null && resultSet.searchResult.resultItem != null && resultSet.searchResult.resultItem.Count > 0)
                    {
                        foreach (var result in resultSet.searchResult.resultItem)
                        {
                            // The query pinned PARENT_GUID to item.ObjectGuid, so
                            // result.parentGuid is a key the map already holds.
                            var itemList = cacheGUIDQueryMap[result.parentGuid][itemValue];
                            foreach (var eachItem in itemList)
                                eachItem.ObjectGuid = result.documentId;
                            // Clearing the bucket keeps a later lookup of the same parent and
                            // token from resetting items that have already moved deeper down their
                            // paths.
                            itemList.Clear();
                        }
                    }
                    else
                    {
                        // Blanking the GUID marks the whole path as unresolved so the loop below
                        // skips it, even when earlier segments matched.
                        item.ObjectGuid = String.Empty;
                        break;
                    }                    
                }
            }            

            foreach( var item in items)
            {
                if( !string.IsNullOrWhiteSpace( item.ObjectGuid ) )
                    list.Add( item.ObjectGuid );
            }            
            return list;
        }

        /*
         * Deletion is supported by this core type
         */
        protected override string GetDateTimeDeleted(CVCentralIndexItem item)
        {
            string dateTimeDeleted = CentralIndexHelper.getProp(item, "DATE_DELETED", null);
            if (string.IsNullOrEmpty(dateTimeDeleted))
                return String.Empty;
            return dateTimeDeleted;
        }
        /// <summary>
        /// Matches items whose DATE_DELETED lies in a range with an empty lower bound and the
        /// cutoff from GetRetentionTime(days) as the upper bound; the two false flags are passed
        /// straight to BuildRangeQuery.
        /// </summary>
        protected override string BuildRetentionQueryForDeletedItems(int days)
        {
            var retentionTime = GetRetentionTime(days);
            return QueryLayer.BuildRangeQuery("DATE_DELETED", String.Empty, retentionTime, false, false);
        }
        protected override string GetVersionFieldForRetention()
        {
            return "VTIME_SEC";
        }
        protected override Tuple<string, string> GetUniqueKeyForVersion(CVCentralIndexItem item)
        {
            Tuple<string, string> uniqueKeyForVersion = null;
            // In cloud mode, versions are keyed by the CV_TURBO_GUID custom property instead of
            // the base key. The tuple pairs the field name with the item's value, read with null
            // as getProp's fallback.
            if (IsCloudMode)
            {
                uniqueKeyForVersion = new Tuple<string, string>("CV_TURBO_GUID", CentralIndexHelper.getProp(item.customProperties, "CV_TURBO_GUID", null));
            }
            else
            {
                uniqueKeyForVersion = base.GetUniqueKeyForVersion(item);
            }
            return uniqueKeyForVersion;
        }

        /// <summary>
        /// Deletes aged items from the extent core first, then pruned items from the live and
        /// version cores through DeletePrunedItems. RepickServers comes before each delete because
        /// the delete goes to the servers picked last.
        /// </summary>
        protected override void PerformDataAgingOperation(CVCentralIndexItemReq req)
        {
            RepickServers(IndexCoreType.eIndexCoreExtent);
            var query = BuildDataAgingQuery(req);
            SubmitDeleteQuery(query, true);
            GlobalInitializer.getLogger().DebugLvl("NFSIndexSearchCriteria:PerformDataAgingOperation", 2, $"Successfully deleted aged items from extent core. Submitting delete to latest and version core");

            DeletePrunedItems();
        }
        /// <summary>
        /// Submits one subclient delete query three times. The first submission goes to the servers
        /// already picked when the call starts, which the log calls the latest core. The next two
        /// go to the version core and then the extent core, each picked with the request's
        /// subclient, cloud id and role type.
        /// </summary>
        protected override void PerformDataAgingDeleteSubclientOp(CVCentralIndexItemReq req)
        {
            GlobalInitializer.getLogger().DebugLvl("NFSIndexSearchCriteira:PerformDataAgingDeleteSubclientOp", 1, "Deleting entries for subclient {0}", req.appId.subclientId);
            var query = BuildDataAgingDeleteSubclientQuery(req);
            SubmitDeleteQuery(query, true);
            GlobalInitializer.getLogger().DebugLvl("NFSIndexSearchCriteira:PerformDataAgingDeleteSubclientOp", 2, $"Successfully deleted items from latest core. Submitting delete to version core");

            RepickServers(req.appId.subclientId, IndexCoreType.eIndexCoreVersion, req.cloudId, req.roleType);
            SubmitDeleteQuery(query, true);
            GlobalInitializer.getLogger().DebugLvl("NFSIndexSearchCriteira:PerformDataAgingDeleteSubclientOp", 2, $"Successfully deleted items from version core. Submitting delete to extent core");

            RepickServers(req.appId.subclientId, IndexCoreType.eIndexCoreExtent, req.cloudId, req.roleType);
            SubmitDeleteQuery(query, true);
            GlobalInitializer.getLogger().DebugLvl("NFSIndexSearchCriteira:PerformDataAgingDeleteSubclientOp", 2, $"Successfully deleted items from extent core");

            GlobalInitializer.getLogger().DebugLvl("NFSIndexSearchCriteira:PerformDataAgingDeleteSubclientOp", 1, "Deleted entries for subclient {0}", req.appId.subclientId);
        }
        /// <summary>
        /// Removes this app's entries that are both hidden (IS_VISIBLE false) and marked IS_PRUNED,
        /// first from the live core and then from the version core; the extent core is left to the
        /// caller.
        /// </summary>
        protected void DeletePrunedItems()
        {
            var criteria = new List<string>();
            criteria.Add(QueryLayer.BuildQuery("APPID", apid.ToString()));
            criteria.Add(QueryLayer.BuildQuery("IS_VISIBLE", CentralIndexSearchCriteria.FALSE_STRING));
            criteria.Add(QueryLayer.BuildQuery("IS_PRUNED", CentralIndexSearchCriteria.TRUE_STRING));
            string query = QueryLayer.BuildQuery(criteria, QueryOperator.AND);
            RepickServers(IndexCoreType.eIndexCoreLive);
            SubmitDeleteQuery(query, true);
            GlobalInitializer.getLogger().DebugLvl("NFSIndexSearchCriteria:DeletePrunedItems", 2, $"Successfully deleted pruned items from latest core. Submitting delete to version core");

            RepickServers(IndexCoreType.eIndexCoreVersion);
            SubmitDeleteQuery(query, true);
            GlobalInitializer.getLogger().DebugLvl("NFSIndexSearchCriteria:DeletePrunedItems", 2, $"Successfully deleted pruned items from version core");


        }
        /// <summary>
        /// Flags retention submissions as boolean updates by adding an entry to the shared
        /// extended-parameter dictionary.
        /// </summary>
        protected override void FillExtendedParamsForRetention(ref Dictionary<string, string> extendedParams)
        {
            extendedParams[Pelvevel.InfoRetrieval.Constants.EdgeExtendedParams.eEdgeParamBooleanUpdateForRetention.ToString()] = CentralIndexSearchCriteria.TRUE_STRING;
        }
        /// <summary>
        /// Runs the base version pruning. When maxVersions is 0, it also sends an atomic update
        /// built from updateQuery and deleteQuery to the live core, without waiting for sync.
        /// </summary>
        protected override void SubmitDeleteVersionQuery(string deleteQuery, string updateQuery, int maxVersions)
        {

            base.SubmitDeleteVersionQuery(deleteQuery, updateQuery, maxVersions);
            if (maxVersions == 0)
            {
                GlobalInitializer.getLogger().DebugLvl("NFSIndexSearchCriteria:SubmitDeleteVersionQuery",2, $"Successfully submitted prune versions query. Explicitly prune items from latest core since maxVersion is 0");

                // Points the following submission at the live core, which the log line calls the
                // latest core.
                RepickServers(IndexCoreType.eIndexCoreLive);
                var queryList = new List<string>();
                // The single atomic update is wrapped in a list because
                // BuildFinalAtomicUpdateQuery takes a list of them.
                queryList.Add(QueryLayer.BuildAtomicUpdateQuery(new List<string>() { updateQuery }, deleteQuery));
                var updateRequestStr = QueryLayer.BuildFinalAtomicUpdateQuery(queryList.ToList());
                SubmitUpdateQuery(updateRequestStr, skipWaitForSync: true);
            };

        }

        /// <summary>The update is committed, so the call waits for the index to sync it, unless skipWaitForSync.</summary>
        private void SubmitUpdateQuery(string updateString, bool skipWaitForSync)
        {
            // Inverts the flag for the base overload, so skipWaitForSync true becomes false there,
            // and passes VersionFlags.NONE.
            SubmitUpdateQuery(updateString, !skipWaitForSync, AppMsg.VersionFlags.NONE);
        }

        /// <summary>
        /// DATE_DELETED is grouped as a range and VTIME_SEC as a date-time; every other field keeps
        /// the base grouping.
        /// </summary>
        protected override GroupType GetGroupType(string fieldName)
        {
            GroupType groupType = GroupType.Default;
            switch (fieldName)
            {
                case  "DATE_DELETED":
                    groupType = GroupType.Range;
                    break;
                case  "VTIME_SEC":
                    groupType = GroupType.DateTime;
                    break;
                default:
                    groupType = base.GetGroupType(fieldName);
                    break;
            }
            return groupType;
        }
        /// <summary>
        /// Builds one clause per exact path, combining PARENT_GUID with the leaf name, and ORs the
        /// clauses, so only entries with that name inside the resolved folder match.
        /// </summary>
        protected override string BuildCriteriaForExactPath(FieldValue field, QueryOperator interFieldOp)
        {
            string query = String.Empty;

            //Since we dont use any joins, the folder query has to be matched fully resulting in 2 queries executed to the Index.
            //1. Query to get PARENT_GUID so that the second query can use it to get the filelist.
            if (field != null && field.fieldValues != null)
            {
                List<BrowsePathItem> browsePathItems = new List<BrowsePathItem>();
                string delimiter = new DM2WebDB.dmClient().GetDelimiter(apid);
                foreach (string fp in field.fieldValues.values)
                {
                    browsePathItems.Add(new BrowsePathItem(fp, delimiter));
                }
                List<string> parentGuidList = FillQueryParentGuidsAndItemName(browsePathItems);

                // With nothing resolved, a PARENT_GUID clause on INVALID_GUID gives the OR below a
                // term instead of an empty list.
                if (parentGuidList == null || parentGuidList.Count == 0)
                {
                    parentGuidList = parentGuidList ?? new List<string>();
                    parentGuidList.Add(QueryLayer.BuildQuery("PARENT_GUID", Constants.INVALID_GUID));
                }

                query = QueryLayer.BuildQuery(parentGuidList, QueryOperator.OR);
            }
            return query;
        }
        /// <summary>
        /// Returns the key field for each core type: APPID for live, CONTENTID for version and
        /// PARENT_GUID for extent. Any other core type gets null.
        /// </summary>
        protected override string GetRoutingKey(IndexCoreType coreType)
        {
            string key = null;
            switch( coreType )
            {
                case IndexCoreType.eIndexCoreLive:
                    key = "APPID";
                    break;
                case IndexCoreType.eIndexCoreVersion:
                    key = "CONTENTID";
                    break;
                case IndexCoreType.eIndexCoreExtent:
                    key = "PARENT_GUID";
                    break;
                default:
					break;					
            }
            return key;

        }
        /// <summary>
        /// Works like FindGUIDsForPath, but stops before the last segment and also requires
        /// DATA_TYPE eBrowse at each step, so only browse-type entries are followed. Once the
        /// parent folder is found, the last token becomes a clause of PARENT_GUID equal to that
        /// folder plus the file name, and that clause, not a GUID, goes into the returned list. For
        /// a/b/c.txt it runs two lookups (a, then b under a) and returns one clause for c.txt under
        /// b.
        /// </summary>
        private List<string> FillQueryParentGuidsAndItemName(List<BrowsePathItem> items)
        {
            var list = new List<string>();
            var cacheGUIDQueryMap = new Dictionary<string, Dictionary<string, List<BrowsePathItem>>>();
            string itemField = isCaseInsenstiveLookup ? "FILE_NAME_SORT" : "FILE_NAME_STRING";
            
            foreach (var item in items)
            {
                //Resolve till leaf
                while(!item.IsLeaf())
                {
                    var list2 = new List<string>();
                    var list1 = new List<string>();
                    var itemValue = item.GetNextToken();
                    // Query for parent guid
                    list1.Add(QueryLayer.BuildQuery("PARENT_GUID", item.ObjectGuid));
                    // Query for file name of the Path
                    list1.Add(QueryLayer.BuildQuery(itemField, $"\"{ itemValue }\"", QueryOperator.OR, true));
                    // Query for object type == browse
                    list1.Add(QueryLayer.BuildQuery("DATA_TYPE", ((uint)DataType.eBrowse).ToString()));
                    // Add to Query List
                    list2.Add(QueryLayer.BuildQuery(list1));

                    if(!cacheGUIDQueryMap.ContainsKey(item.ObjectGuid))
                        cacheGUIDQueryMap[item.ObjectGuid] = new Dictionary<string, List<BrowsePathItem>>();
                    if (!cacheGUIDQueryMap[item.ObjectGuid].ContainsKey(itemValue))
                        cacheGUIDQueryMap[item.ObjectGuid][itemValue] = new List<BrowsePathItem>();
                    cacheGUIDQueryMap[item.ObjectGuid][itemValue].Add(item);

                    // Now single query in OR condition
                    var query = QueryLayer.BuildQuery(list2, QueryOperator.OR);
                    var resultSet = QueryLayer.Execute(query, (uint)list2.Count, 0);
                    if (resultSet != null && resultSet.searchResult != null && resultSet.searchResult.resultItem != null && resultSet.searchResult.resultItem.Count > 0)
                    {
                        foreach (var result in resultSet.searchResult.resultItem)
                        {
                            var itemList = cacheGUIDQueryMap[result.parentGuid][itemValue];
                            foreach (var eachItem in itemList)
                                eachItem.ObjectGuid = result.documentId;
                        }
                    }
                    else
                    {
                        // A missing folder blanks the GUID, so no leaf clause is added for this
                        // path.
                        item.ObjectGuid = String.Empty;
                        break;
                    }                    
                }
                if( !string.IsNullOrWhiteSpace( item.ObjectGuid ) )
                {
                    // Last item (File name for including in query) - Query for file name of the Path
                    var eachQueryList = new List<string>();
                    string itemValue = item.GetNextToken();
                    eachQueryList.Add(QueryLayer.BuildQuery("PARENT_GUID", item.ObjectGuid));
                    eachQueryList.Add(QueryLayer.BuildQuery(itemField, $"\"{ itemValue }\"", QueryOperator.OR, true));
                    list.Add(QueryLayer.BuildQuery(eachQueryList, QueryOperator.AND));
                }
            }            

            return list;
        }

        /// <summary>
        /// The field check must follow base.init, because it reads the QueryLayer field list that
        /// init leaves behind.
        /// </summary>
        internal override void init(CVSearchReq req)
        {
            base.init(req);
            
            /* FAST_URL is the filed tat will be requested by NFS Browse (and Search) and this flag will make sure that full path should be filled
            */
            FullPathRequested = this.QueryLayer.Fields != null && this.QueryLayer.Fields.Contains("FAST_URL");
            if (FullPathRequested)
            {
                this.PrepareParametersForFullPath();
            }
        }

        /* Does following operations
        *     - Remove the field FAST_URL from the Solr request as Solr doesnt understand this field
        *     - Add PARENT_GUID, FILE_NAME and CONTENTID as needed fields to calculate full path
        *     - If its non-cloud mode, find FindByGUID filter to get the full path
        */
        protected void PrepareParametersForFullPath()
        {
            // Must run before the branch below, which reads the findByGUIDFilter that this call
            // sets.
            this.ProcessSearchRequest();

            // FAST_URL is not a valid field for solr
            this.QueryLayer.Fields.Remove("FAST_URL");
            // PARENT_GUID and CONTENTID are essential for full path
            if (!this.QueryLayer.Fields.Contains("CONTENTID"))
            {
                this.QueryLayer.Fields.Add("CONTENTID");
            }
            if (!this.QueryLayer.Fields.Contains("PARENT_GUID"))
            {
                this.QueryLayer.Fields.Add("PARENT_GUID");
            }
            // FILE_NAME is essential if full path without having leaf name
            if (!this.QueryLayer.Fields.Contains("FILE_NAME"))
            {
                this.QueryLayer.Fields.Add("FILE_NAME");
            }

            // For findByGuid with large number of GUIDs perform graph query with 'CONTENTID' -> 'PARENT_GUID'
            if (!IsCloudMode && findByGUIDFilter != null)
            {
                // Add the parent in graph query
                QueryLayer.AddGraphQueryParameter("CONTENTID", "PARENT_GUID");
                // We also need to query the parents for which children are present in the first page
                // Create Original Search Request with first page of data which was previously being ignored
                // Save the original page size, not more than 500 as solr might have custom configuration
                OriginalPageSize = (int)this.searchRequest.searchProcessingInfo.pageSize;
                // The caller's page size is saved so ProcessSearchFullPathByGuid can cap same-GUID
                // duplicates. The larger page leaves room for the parent entries needed alongside
                // the first page.
                this.searchRequest.searchProcessingInfo.pageSize = 500u;
            }
        }

        /* Finds the FindByGUID filter in the request if exists**/
        protected void ProcessSearchRequest()
        {
            // Only file filters are searched. The first group holding a CONTENTID filter wins, and
            // later groups are ignored.
            List<CVSearchGroup> searchGroup = searchRequest?.advSearchGrp?.fileFilter;
            if (searchGroup != null)
            {
                foreach (CVSearchGroup group in searchGroup)
                {
                    if (group?.filter?.filters != null)
                    {
                        findByGUIDFilter = GetLeafFilterForFullPath(group.filter.filters);
                        if (findByGUIDFilter != null)
                        {
                            return;
                        }
                    }
                }
            }
        }
        /**
         * Performs search.
         **/
        public override void InitiateSearch()
        {
            base.InitiateSearch();

            // Paths are rebuilt only after the base search has filled searchResponse.
            if (FullPathRequested)
            {
                PostProcessSearchResponseForFullPath();
            }
        }

        /*
         * For non cloud mode - 
         * 1. Get all items with /CONTENTID filter. the other items are not used in full path
         * 2. If there are other items fetch the parent items for them
         * Process the search response (getting fullpath from the info fetched from solr)
         * */
        protected void PostProcessSearchResponseForFullPath()
        {
            try
            {
                // With an empty page nothing is rebuilt, and the response stays as the base search
                // returned it.
                if (searchResponse?.searchResult?.resultItem?.Count > 0)
                {
                    // Non-cloud find-by-GUID requests rebuild paths from the enlarged graph-query
                    // page. All other requests look up parent paths with separate queries.
                    if (!IsCloudMode && findByGUIDFilter != null)
                    {
                        ProcessSearchResponseForFindByGUID();
                    }
                    else
                    {
                        List<GResultItem> cvDocsList = searchResponse?.searchResult?.resultItem;
                        // Get parent directory path
                        Dictionary<string, string> parentPathDict = GetFullParentPath(cvDocsList);
                        foreach (GResultItem svr in cvDocsList)
                        {
                            // An item whose parent path was not produced fails the whole response
                            // through the catch below instead of getting a partial path.
                            if (!parentPathDict.ContainsKey(svr.parentGuid))
                            {
                                GlobalInitializer.getLogger().DebugLvl("NFSIndexSearchCriteria:PostProcessSearchResponseForFullPath", 1, "Missing parent for item {0}", svr.documentId);
                                throw new Exception("Could not find parent for item " + svr.documentId);
                            }

                            svr.filePath = pathImpl.CombinePath(new string[2] { parentPathDict[svr.parentGuid], svr.fileName });
                            GlobalInitializer.getLogger().DebugLvl("NFSIndexSearchCriteria:PostProcessSearchResponseForFullPath", 5, "Setting filePath as [{0}] for item {1}", svr.filePath, svr.documentId);

                        }
                    }

                    // Remove '/' from the beginning of the file path and set '\' as path seperator
                    if (!QueryLayer.IsNonWindowsSystem)
                    {
                        // If the separator is "/", then "/dir/file" becomes "dir\file": leading
                        // separators are trimmed and the remaining ones are swapped for
                        // backslashes.
                        searchResponse.searchResult.resultItem.ForEach(item =>
                        {
                            if (!String.IsNullOrEmpty(item.filePath))
                            {
                                item.filePath = item.filePath.TrimStart(pathImpl.PathSeparator.ToCharArray()).Replace(pathImpl.PathSeparator, "\\");
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("NFSIndexSearchCriteria:PostProcessSearchResponseForFullPath", ex);
                // On any failure the response gets error 3001 with the exception message, and its
                // results and totalHits are cleared so no half-built paths are returned.
                var error = new Error();
                error.errorCode = 3001;
                error.errLogMessage = ex.Message;
                /*
                 * Getting the parent should not fail unless the data DB is involved (which is not available in non-cloud)
                 * It will happen if actual () data is not available and metadata returns children and parent also not present in the first page (Not handling that)
                 **/
                searchResponse.errList = searchResponse.errList ?? new List<Error>();
                searchResponse.errList.Add(error);
                // Remove the data which is not needed due to app layer error
                if( searchResponse.searchResult != null && searchResponse.searchResult.resultItem != null )
                {
                    searchResponse.searchResult.resultItem.Clear();
                    searchResponse.proccessingInfo.totalHits = 0;
                }
            }
        }

        /// <summary>
        /// Chooses the per-level cloud lookup or the single graph-query lookup; both return a map
        /// from parent GUID to path that includes the sync root.
        /// </summary>
        protected Dictionary<string, string> GetFullParentPath(List<GResultItem> items)
        {

            Dictionary<string, string> parentPath = new Dictionary<string, string>();
            if (IsCloudMode)
                parentPath = GetFullParentPathInCloudMode(items);
            else
                parentPath = GetFullParentPathInNonCloudMode(items);

            return parentPath;
        }

        /// <summary>
        /// Fetches the parents of all items with one batched query plus a CONTENTID-to-PARENT_GUID
        /// graph parameter, then builds each parent's path by walking parentGuid links through the
        /// fetched map. GetFullPath throws if any ancestor below the sync root is missing from that
        /// map, so the result depends on the graph query returning ancestors. The sync root maps to
        /// an empty string, so top-level items are joined with nothing.
        /// </summary>
        protected Dictionary<string, string> GetFullParentPathInNonCloudMode(List<GResultItem> items)
        {
            Dictionary<string, string> parentPath = new Dictionary<string, string>();
            parentPath[Constants.SYNC_ROOT_GUID] = String.Empty;

            if (items?.Count > 0)
            {
                List<string> parentIds = items.Select(item => item.parentGuid).Distinct().ToList();
                // Remove root as it wont be present in the Core
                parentIds.RemoveAll(guid => String.Equals(guid, Constants.SYNC_ROOT_GUID));

                if (parentIds.Any())
                {
                    // Overwrites the shared QueryLayer field list, so any later query on
                    // QueryLayer asks only for these three fields.
                    QueryLayer.Fields = new List<string>() { "CONTENTID", "PARENT_GUID", "FILE_NAME" };
                    string query = QueryLayer.BuildQuery("CONTENTID", parentIds.ToList(), QueryOperator.OR);
                    QueryLayer.AddGraphQueryParameter("CONTENTID", "PARENT_GUID");

                    // BatchQuery is drained with Next until it returns null; a document id seen
                    // twice keeps its last row.
                    BatchQuery b = new BatchQuery(QueryLayer, query);

                    GResultItem resultItem = null;
                    Dictionary<string, GResultItem> parentItems = new Dictionary<string, GResultItem>();
                    while ((resultItem = b.Next()) != null)
                    {
                        parentItems[resultItem.documentId] = resultItem;
                    }

                    parentIds.ForEach(guid =>
                    {
                        // A parent that another parent's walk already added keeps its entry.
                        if (!parentPath.ContainsKey(guid))
                        {
                            parentPath[guid] = GetFullPath(guid, parentItems);
                        };
                    });

                }
            }

            return parentPath;
        }

        /// <summary>
        /// Builds parent paths one tree level per call: it fetches the items' parents, recurses on
        /// those parents to get their own parent paths, then joins each parent's path with its
        /// name. Recursion ends when every parent is the sync root or the fetch returns nothing.
        /// For a file under A/B, the first call fetches B, the next fetches A, and the third finds
        /// only the root and returns {root: ""}. Then A's path is CombinePath("", "A"), and B's
        /// path is A's path joined with "B".
        /// </summary>
        protected Dictionary<string, string> GetFullParentPathInCloudMode(List<GResultItem> items)
        {
            Dictionary<string, string> parentPath = new Dictionary<string, string>();
            parentPath[Constants.SYNC_ROOT_GUID] = String.Empty;

            if (items?.Count > 0)
            {
                List<string> parentIds = items.Select(item => item.parentGuid).Distinct().ToList();
                // Remove root as it wont be present in the Core
                parentIds.RemoveAll(guid => String.Equals(guid, Constants.SYNC_ROOT_GUID));

                if (parentIds.Any())
                {
                    QueryLayer.Fields = new List<string>() { "CONTENTID", "PARENT_GUID", "FILE_NAME" };
                    string query = QueryLayer.BuildQuery("CONTENTID", parentIds.ToList(), QueryOperator.OR);
                    BatchQuery b = new BatchQuery(QueryLayer, query);

                    GResultItem resultItem = null;
                    List<GResultItem> parentItems = new List<GResultItem>();
                    while ((resultItem = b.Next()) != null)
                    {
                        parentItems.Add(resultItem);
                    }

                    // If no parents came back, only the root entry is returned, and the caller
                    // throws for any item whose parent is missing.
                    if (parentItems.Any())
                    {
                        Dictionary<string, string> parentParentPath = GetFullParentPathInCloudMode(parentItems);
                        foreach (GResultItem item in parentItems)
                        {
                            if( !parentParentPath.ContainsKey( item.parentGuid ) )
                            {
                                GlobalInitializer.getLogger().DebugLvl("NFSIndexSearchCriteria:GetFullParentPathInCloudMode", 1, "Missing parent for item {0}", item.documentId);
                                throw new Exception("Could not find parent for item " + item.documentId);
                            }
                            parentPath[item.documentId] = pathImpl.CombinePath(new string[2] { parentParentPath[item.parentGuid], item.fileName });
                            GlobalInitializer.getLogger().DebugLvl("NFSIndexSearchCriteria:GetFullParentPathInCloudMode", 5, "Setting filePath as {0} for item {1}", parentPath[item.documentId], item.documentId);
                        }
                    }
                }
            }

            return parentPath;
        }


        /// <summary>
        /// Recursively prefixes each ancestor's name until SYNC_ROOT_GUID, which contributes an
        /// empty string; a GUID missing from items throws.
        /// </summary>
        protected String GetFullPath(string documentId, Dictionary<string, GResultItem> items)
        {
            if (documentId == Constants.SYNC_ROOT_GUID)
            {
                return String.Empty;
            }

            if (items.ContainsKey(documentId))
            {
                string parentPath = GetFullPath(items[documentId].parentGuid, items);
                return pathImpl.CombinePath(new string[2] { parentPath, items[documentId].fileName });
            }
            else
            {
                throw new Exception("Could not find item " + documentId + " to get full path");
            }
        }

        protected void ProcessSearchResponseForFindByGUID()
        {
            // With no filter, the page is cleared and totalHits zeroed, since there are no GUIDs
            // to rebuild the page from.
            if (findByGUIDFilter != null)
            {
                ProcessSearchFullPath(findByGUIDFilter);
            }
            else
            {
                // No item found with the filter given
                searchResponse.searchResult.resultItem.Clear();
                searchResponse.proccessingInfo.totalHits = 0;
            }
        }

        /// <summary>
        /// Returns the first filter whose field is CONTENTID, or null; the second check just leaves
        /// the loop once one is found.
        /// </summary>
        protected FieldValue GetLeafFilterForFullPath(List<FieldValue> FieldValueList)
        {
            FieldValue findbyGUIDFilter = null;
            foreach (FieldValue filter in FieldValueList)
            {
                if (filter.field == "CONTENTID")
                {
                    findbyGUIDFilter = filter;
                }
                if (findbyGUIDFilter != null)
                {
                    break;
                }
            }

            return findbyGUIDFilter;
        }

        /// <summary>
        /// Only CONTENTID filters are handled, and any other filter leaves the response unchanged.
        /// </summary>
        protected void ProcessSearchFullPath(FieldValue filterInfo)
        {
            if (filterInfo.field == "CONTENTID")
            {
                ProcessSearchFullPathByGuid(filterInfo);
            }
        }

        /// <summary>
        /// Gathers every hit into itemMap keyed by documentId, keeping later rows with an
        /// already-seen GUID in sameGuidItemMap, and finds the root entry whose parent is
        /// SYNC_ROOT_GUID. It then rebuilds each entry's filePath from its parent chain. The page
        /// is rebuilt from the GUIDs listed in the CONTENTID filter, in filter order, and totalHits
        /// is set to the new count.
        /// </summary>
        protected void ProcessSearchFullPathByGuid(FieldValue filterInfo)
        {
            try
            {
                long totalHits = searchResponse.proccessingInfo.totalHits;
                int currentHits = searchResponse.searchResult.resultItem.Count;
                var currentResultList = searchResponse.searchResult.resultItem;
                Dictionary<string, GResultItem> itemMap = new Dictionary<string, GResultItem>();
                // SameGuidItemMap is added for Deduped items which might have same GUID nut different path
                Dictionary<string, List<GResultItem>> sameGuidItemMap = new Dictionary<string, List<GResultItem>>();
                GResultItem root = null;

                // Batch Query Modified to support graph query, so always 'CONTENTID' must be in fl field to get the data
                if (currentHits < totalHits)
                {
                    string query = InitiateSearchQuery();
                    BatchQuery b = new BatchQuery(QueryLayer, query, currentHits);

                    GResultItem item = null;
                    while ((item = b.Next()) != null)
                    {
                        if (itemMap.ContainsKey(item.documentId))
                        {
                            if (sameGuidItemMap.ContainsKey(item.documentId))
                            {
                                sameGuidItemMap[item.documentId].Add(item);
                            }
                            else
                            {
                                List<GResultItem> list = new List<GResultItem>();
                                list.Add(item);
                                sameGuidItemMap.Add(item.documentId, list);
                            }
                        } else
                        {
                            itemMap.Add(item.documentId, item);
                        }
                        // A root found in the batch is replaced by each later match; the page rows
                        // below supply a root only if the batch had none.
                        if (item.parentGuid == Constants.SYNC_ROOT_GUID) 
                        {
                            root = item;
                        }
                    }
                }

                // Fetch the leaf items which are necessary to be returned
                currentResultList.ForEach(t =>
                {
                    if (itemMap.ContainsKey(t.documentId))
                    {
                        if (sameGuidItemMap.ContainsKey(t.documentId))
                        {
                            sameGuidItemMap[t.documentId].Add(t);
                        }
                        else
                        {
                            List<GResultItem> list = new List<GResultItem>();
                            list.Add(t);
                            sameGuidItemMap.Add(t.documentId, list);
                        }
                    } else
                    {
                        itemMap.Add(t.documentId, t);
                    }
                    if (root == null && t.parentGuid == Constants.SYNC_ROOT_GUID)
                    {
                        root = t;
                    }
                });

                // Without a root no path can be anchored; the exception is logged and rethrown to
                // PostProcessSearchResponseForFullPath, which clears the page.
                if (root == null)
                {
                    GlobalInitializer.getLogger().DebugLvl("NFSIndexSearchCriteria:ProcessSearchFullPathByGuid", 2, "No root found");
                    throw new Exception("Could not find root folder");
                }
                // The root's path is the separator plus its name; SetItemFilePath and
                // GetItemParentPath treat any path starting with it as already resolved.
                root.filePath = pathImpl.PathSeparator + root.fileName;

                foreach (KeyValuePair<String, GResultItem> entry in itemMap)
                {

                    // Figure out the path. 
                    SetItemFilePath(itemMap, entry.Value, root);

                    // Save path to be used by similar items
                    String filePath = entry.Value.filePath;

                    // Resolve Path for duplicated items (GUID of items are same but path are different)
                    if(sameGuidItemMap.ContainsKey(entry.Value.documentId))
                    {
                        // Duplicates take the primary's path rather than resolving their own
                        // parent chain.
                        sameGuidItemMap[entry.Value.documentId].ForEach(t =>
                        {
                            // No need to check for root node
                            t.filePath = filePath;
                        });
                    }
                }

                // The list is emptied in place because it is the same list object the response
                // holds.
                currentResultList.Clear();
                currentResultList.Clear();

                // filterInfo.fieldValues.values will always be guid
                // Resolve the leaf items from cache
                filterInfo.fieldValues.values.ForEach(t =>
                {
                    if (itemMap.ContainsKey(t))
                    {
                        GResultItem item = itemMap[t];
                        currentResultList.Add(item);

                        /*
                        * Support same GUIDs with different paths
                        * This could have happened with Dedupe where different files with the same dataa moved to same folder
                        **/
                        // Pagesize is 1 + teh same GUIDs to be included
                        int currentSize = OriginalPageSize - 1;
                        if (sameGuidItemMap.ContainsKey(t) && currentSize > 0)
                        {
                            List<GResultItem> items = sameGuidItemMap[t];
                            for (int i = 0; currentSize > 0 && i < items.Count; i++, currentSize--)
                            {
                                currentResultList.Add(items[i]);
                            }
                        }
                    }
                });

                // For full path processing, the hits calculated could be different
                if (searchResponse.proccessingInfo == null)
                {
                    searchResponse.proccessingInfo = new GProcessingInfo();
                }
                // totalHits is replaced with the size of the rebuilt page, not the graph query's
                // hit count.
                searchResponse.proccessingInfo.totalHits = currentResultList.Count;
            }
            catch ( Exception ex)
            {
                GlobalInitializer.getLogger().logException("NFSIndexSearchCriteria:ProcessSearchFullPathByGuid", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Skips top-level items, which keep whatever filePath they came with, and items whose
        /// filePath already starts with the root's path. Otherwise filePath becomes the parent's
        /// path joined with the name, or the separator plus the name when the parent is not in
        /// itemMap.
        /// </summary>
        protected void SetItemFilePath(Dictionary<String, GResultItem> itemMap, GResultItem item, GResultItem root)
        {
            if (item.parentGuid == Constants.SYNC_ROOT_GUID)
            {
                return;
            }

            // We need to be careful here - Full path is already constructed for some shadow items in Cloud mode
            // For some it is added as Parent guid Sync_Root, so check if filPath is pointing to expected file
            if (!String.IsNullOrWhiteSpace(item.filePath) && item.filePath.StartsWith(root.filePath))
            {
                return;
            }

            // Set the filePath
            item.filePath = (!itemMap.ContainsKey(item.parentGuid)) ?
                pathImpl.PathSeparator + item.fileName: // No parent in the map - List made of leafs only and parent attributes are useless
                pathImpl.CombinePath(GetItemParentPath(itemMap, itemMap[item.parentGuid], root), item.fileName); // Filpath = Parentpath + Filename
        }

        /// <summary>
        /// Returns the parent's path, computing it and storing it on the parent when it is empty or
        /// not under the root, so each folder is resolved once and reused by its other children. A
        /// parent directly under the root joins the root's path. A deeper one recurses to its own
        /// parent, and one whose parent is not in itemMap falls back to the separator plus its
        /// name.
        /// </summary>
        protected string GetItemParentPath(Dictionary<String, GResultItem> itemMap, GResultItem parent, GResultItem root)
        {
            if (String.IsNullOrWhiteSpace(parent.filePath) || !parent.filePath.StartsWith(root.filePath)) // Item with child have absolute Path availble in Solr item
            {
                if (parent.parentGuid == root.documentId)
                {
                    parent.filePath = pathImpl.CombinePath(root.filePath, parent.fileName);
                }
                else
                {
                    parent.filePath = itemMap.ContainsKey(parent.parentGuid) ?
                    pathImpl.CombinePath(GetItemParentPath(itemMap, itemMap[parent.parentGuid], root), parent.fileName) :
                    pathImpl.PathSeparator + parent.fileName;
                }
            }
            return parent.filePath;
        }

        protected override void SetExtendedParamsForSubmitTransaction(
            Dictionary<string, string> extendedParams,
            string transactionId,
            bool commit,
            VersionFlags versionFlag,
            bool isSynthFull
        ) {
            // The base parameters are set first, so the handler name added below replaces any
            // value the base put under that key.
            base.SetExtendedParamsForSubmitTransaction(
                extendedParams,
                transactionId,
                commit,
                versionFlag,
                isSynthFull
            );
            extendedParams[Pelvevel.InfoRetrieval.Constants.EdgeExtendedParams.eEdgeParamStringHandlerName.ToString()] = "/update";
        }

        protected override void BuildDataTypeCriteria()
        {
            // The ENABLE_EXTENT_SEARCH query parameter, matched case-insensitively against "true",
            // skips the data-type filter. Any other value, or a missing request, keeps the base
            // criteria.
            if (String.Equals(searchRequest?.GetQueryParam("ENABLE_EXTENT_SEARCH"), "true", StringComparison.InvariantCultureIgnoreCase))
            {
                GlobalInitializer.getLogger().DebugLvl("NFSIndexSearchCriteria:BuildDataTypeCriteria", 5, "Extent core search, Skipping Datatype Criteria");
                return;
            }

            base.BuildDataTypeCriteria();
        }

        protected override void HandleSearchParameter(SearchParameters eachParam)
        {
            // CASE_INSENSITIVE is consumed here and not passed to the base. A false value leaves
            // an earlier true setting in place.
            if (eachParam.param == "CASE_INSENSITIVE")
            {
                if (SearchUtils.ConvertParamValueToBool(eachParam.value) is var tmp && tmp == true)
                {
                    isCaseInsenstiveLookup = true;
                }
                return;
            }
            base.HandleSearchParameter(eachParam);
        }
    }
}
