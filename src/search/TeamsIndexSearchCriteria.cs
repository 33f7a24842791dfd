/*
 * Adapts a central-index search criteria to Teams items held in a Solr index, overriding the base
 * class hooks for search, data aging, path updates, soft deletes and retention, and adding helpers
 * that list team GUIDs and gather size and count statistics. Most methods set up the shared
 * QueryLayer (Fields, cached filters, collapse filters, stats) before calling Execute, so setup
 * must come before execution, and settings made by one method stay on the layer until something
 * resets them. UpdatePath finds every indexed document under moved items, rewrites its path prefix
 * and re-inserts it. DeleteItems turns each request item into an atomic soft-delete update and
 * sends them all in one request. The retention methods build the filters that select soft-deleted
 * Teams items for pruning and the updates that expire them.
 */
using AppMsg;
using NameValueMap = AppMsg.NameValueMap;
using Pelvevel;
using Pelvevel.InfoRetrieval;
using Pelvevel.Utils;
using CommCell;
using com.pelvevel.biz.legacy;

using ClientLite;
using DM2ContentIndexingMsg;
using DM2WebLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Xml.Serialization;
using System.ServiceModel.Channels;



namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Teams-specific criteria built on the point-in-time-versions central index criteria; apid is
    /// the application id used in every APPID filter below.
    /// </summary>
    public class TeamsIndexSearchCriteria : CentralIndexSearchCriteriaPITVersions
    {
        /// <summary>
        /// Passes the application id and the content-index servers to the base class.
        /// </summary>
        public TeamsIndexSearchCriteria(int apid, List<CIServer> listOfCIServer) : base(apid, listOfCIServer)
        {
        }


        public TeamsIndexSearchCriteria() : base()
        {
            
        }

        internal protected override QueryLayerType GetQueryLayerType()
        {
            return QueryLayerType.CV;
        }

        /// <summary>
        /// Insert-time adjustment of custom properties is requested for every index core type
        /// except EDGE.
        /// </summary>
        protected override bool ShouldAdjustCustomPropertiesForInsert(CVCentralIndexItemReq req)
        {
            return req.indexingOptions.coreType != IndexCoreType.EDGE;
        }

        /// <summary>
        /// Supplies no cloud routing key for Teams indexes.
        /// </summary>
        protected override StringBuilder GetCloudRoutingKey()
        {
            return null;
        }

        /// <summary>
        /// A DELETE_FOREVER request clears needSafetyCheckForDataAging before the aging query is
        /// built, so the builder runs with the check off. Nothing here sets it back to true, so it
        /// stays off for later calls on this instance. A null request skips the check and is still
        /// handed to BuildDataAgingQuery.
        /// </summary>
        protected override void PerformDataAgingOperation(CVCentralIndexItemReq req)
        {
            if (req != null && req.opType == IndexOperationType.DELETE_FOREVER)
            {
                needSafetyCheckForDataAging = false;
            }

            String solrQuery = BuildDataAgingQuery(req);
            SubmitDeleteQuery(solrQuery, true);

            GlobalInitializer.getLogger().DebugLvl("TeamsIndexSearchCriteria:PerformDataAgingOperation", 2, "Successfully deleted items from Teams index", null);
        }

        /// <summary>
        /// Left empty, so no data-type restriction is added to Teams searches.
        /// </summary>
        protected override void BuildDataTypeCriteria()
        {
            
        }

        /// <summary>
        /// Post-processing reads the response produced by the base search, so it has to run after
        /// base.InitiateSearch returns.
        /// </summary>
        public override void InitiateSearch()
        {
            base.InitiateSearch();
            PostProcessResponse();
        }
        
        /// <summary>
        /// The request is prepared first, and the deleted-only clause is added before the base
        /// class composes the final query string.
        /// </summary>
        protected override string InitiateSearchQuery()
        {
            PrepareSearchRequest();
            if (showonlyDeleted)
            {
                BuildShowOnlyDeletedItemsQuery();
            }
            return base.InitiateSearchQuery();
        }

        /// <summary>
        /// Re-homes moved items and everything beneath them. First it collects the distinct GUIDs
        /// and request data, then it looks up each GUID's current indexed path. After that it pages
        /// through all descendants, rewrites their path prefixes and appends them to
        /// req.indexItems. The original request items stay in the list, so they are inserted
        /// together with the rewritten descendants. subclientName and guid stay empty strings for
        /// the conversion.
        /// </summary>
        public override void UpdatePath(CVCentralIndexItemReq req, bool excludeDeletedItems = false, bool copyPermissions = false)
        {
            List<string> ids = new List<string>();
            Dictionary<string, List<string>> previousData = new Dictionary<string, List<string>>();

            uint commcellNo = 0;
            long jobId = 0;
            string guid = "", clientName = "", instanceName = "", subclientName = "";

            foreach (CVCentralIndexItem item in req.indexItems)
            {
                // A CV_OBJECT_GUID custom property overrides item.guid. If there are several, the
                // last one wins.
                foreach (var nameVal in item.customProperties.nameValues)
                {
                    if (nameVal.name == "CV_OBJECT_GUID")
                    {
                        item.guid = nameVal.value;
                    }
                }

                GlobalInitializer.getLogger().DebugLvl("TeamsIndexSearchCriteria:UpdatePath", 3, "Updating the item with object guid [{0}] with path [{1}]", item.guid, item.itemPath);
                // Items left without a GUID are logged and never reach ids, so they take no part
                // in the lookups below.
                if (String.IsNullOrWhiteSpace(item.guid))
                {
                    GlobalInitializer.getLogger().DebugLvl("TeamsIndexSearchCriteria:UpdatePath", 1, "Cannot update the item with no GUID specified");
                    continue;
                }

                // Only the first item seen for a GUID is used. Later items with the same GUID are
                // dropped, along with their paths.
                if (!ids.Contains(item.guid))
                {
                    ids.Add(item.guid);

                    // Index 0 holds the request's BACKUPTIME, null when the item has none.
                    previousData[item.guid] = new List<string> { null };
                    // commcellNo, jobId, clientName and instanceName are shared by all items, so
                    // the last item that carries each property sets the value used for every
                    // converted result. A non-numeric COMMCELLNO or JOBID makes int.Parse or
                    // long.Parse throw.
                    foreach (var nameVal in item.customProperties.nameValues)
                    {
                        switch (nameVal.name)
                        {
                            case "COMMCELLNO":
                                commcellNo = (uint)int.Parse(nameVal.value);
                                break;
                            case "JOBID":
                                jobId = long.Parse(nameVal.value);
                                break;
                            case "BACKUPSET_GUID":
                                clientName = nameVal.value;
                                break;
                            case "SRC_APP_GUID":
                                instanceName = nameVal.value;
                                break;
                            case "BACKUPTIME":
                                previousData[item.guid][0] = nameVal.value;
                                break;
                        }
                    }

                    // Index 1 holds the new path from the request. Index 2 is added later from the
                    // index.
                    previousData[item.guid].Add(item.itemPath);
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl("TeamsIndexSearchCriteria:UpdatePath", 2, "Ignoring this item [{0}] as same guid has already been added", item.guid);
                    continue;
                }
            }

            List<string> query = new List<string>();
            // Finds the current indexed copy of each moved GUID, restricted to data type 4 and
            // this application.
            query.Add(QueryLayer.BuildQuery("CV_OBJECT_GUID", ids, QueryOperator.OR, false));
            query.Add(QueryLayer.BuildQuery("DATA_TYPE", 4.ToString(), QueryOperator.AND, false));
            query.Add(QueryLayer.BuildQuery("APPID", apid.ToString(), QueryOperator.AND, false));


            // The collapse keeps one document per CV_OBJECT_GUID, the one with the highest
            // BACKUPTIME, so each GUID yields at most one current path.
            QueryLayer.CacheSolrFilters = true;
            // Collapse required to avoid any stale item 
            QueryLayer.BuildCollapseQueryFilter("CV_OBJECT_GUID", "BACKUPTIME desc", NullPolicy.NONE);

            // get fields for necessary data from items to be inserted
            QueryLayer.Fields = new List<string>() { "CI_URL", "CV_OBJECT_GUID" };

            // Rows are capped at ids.Count because the collapse returns at most one document per
            // GUID.
            var folderResp = QueryLayer.Execute(QueryLayer.BuildQuery(query, QueryOperator.AND), (uint)ids.Count);

            foreach (var resItem in folderResp.searchResult.resultItem)
            {
                // Stores the indexed CI_URL as index 2, the old path that the paging loop below
                // replaces.
                previousData[resItem.cvObjectGuid].Add(resItem.filePath);
            }

            // Build update query
            string idsQuery = QueryLayer.BuildQuery("CV_OBJECT_GUID", ids, QueryOperator.OR);
            // The graph query starts at the moved GUIDs, follows PARENT_GUID and CV_OBJECT_GUID
            // links and is limited by the APPID query, so it reaches the items and their
            // descendants.
            string appidQuery = QueryLayer.BuildQuery("APPID", apid.ToString(), QueryOperator.AND);
            idsQuery = QueryLayer.BuildGraphQueryParameter("PARENT_GUID", "CV_OBJECT_GUID", idsQuery, false, appidQuery);

            // Applied as a filter so that the match-all queries in the loop below only page
            // through this subtree.
            QueryLayer.BuildQueryFilter(idsQuery);

            // get fields for necessary data from updated items to be inserted
            QueryLayer.Fields = new List<string> { "CI_URL",
                "BACKUPTIME", "SIZEINKB", "MODIFIEDTIME", "CONTENTID", "CV_TURBO_GUID", "AFILEID", "AFILEOFFSET", "COMMCELLNO", "FILE_NAME", "FILE_FOLDER", "CVSTUB",
                "DATA_TYPE", "APPID", "BACKUPTIME", "IdxMetaData", "JOBID", "CISTATE", "DATE_DELETED", "IdxFlags", "CV_OBJECT_GUID", "PARENT_GUID", "SIZE_ON_DISK",
                "OwnerID", "OwnerName", "TEAMS_ITEM_TYPE", "TEAMS_NAME", "TEAMS_SMTP", "TEAMS_GUID", "TEAMS_ITEM_ID", "TEAMS_ITEM_NAME", "TEAMS_GROUP_SMTP",
                "TEAMS_GROUP_VISIBILITY", "TEAMS_CHANNEL_TYPE", "TEAMS_TAB_TYPE", "TEAMS_TAB_CANVAS_ID", "TEAMS_CONV_ITEM_TYPE", "TEAMS_CONV_MESSAGE_TYPE", "TEAMS_CONV_SUBJECT",
                "TEAMS_CONV_IMPORTANCE", "TEAMS_CONV_SENDER_TYPE", "TEAMS_CONV_SENDER_ID", "TEAMS_CONV_SENDER_NAME", "TEAMS_CONV_ATTACHMENT_LIST", "TEAMS_CONV_ATTACHMENT_COUNT",
                "TEAMS_CONV_HAS_REPLIES", "TEAMS_CONV_HAS_HOSTED_CONTENT", "TEAMS_FILE_CREATOR_TYPE", "TEAMS_FILE_CREATOR_ID", "TEAMS_FILE_CREATOR_NAME", "TEAMS_FILE_MODIFIER_TYPE", "TEAMS_FILE_MODIFIER_ID", "TEAMS_FILE_MODIFIER_NAME", "TEAMS_FILE_MIME_TYPE" };
            // Paging offset, advanced by 500 per round trip.
            ulong start = 0;
            // Converts search results back into request items. The cast throws if the factory
            // returns a different parser type.
            TeamsActionLogParser teamsActionLogParser = (TeamsActionLogParser)BaseCollectFileParser.Create(CollectType.TEAMS_ACTION_LOG, (int)apid);
            // A single SHA256 instance is reused for every documentId hash in the loop.
            SHA256 sha256 = SHA256.Create();

            // Ends at the first page that comes back empty. Every non-empty page is converted and
            // appended, whether or not any of its paths changed.
            while (true)
            {
                // Fetch chunk of records
                var updateResponse = QueryLayer.Execute("*:*", 500, start);
                start += 500;

                if (updateResponse.searchResult.resultItem.Count == 0)
                {
                    break;
                }

                foreach (GResultItem resItem in updateResponse.searchResult.resultItem)
                {
                    // Each result is tested against every moved GUID, so when one old path
                    // contains another, both replacements can apply in turn, starting from the
                    // last GUID.
                    for (int i = ids.Count - 1; i >= 0; i--)
                    {
                        String guidNeedUpdate = ids[i];
                        // Each result path is matched against every moved item's old path (index
                        // 2: BACKUPTIME, then new request path, then the indexed CI_URL, from the
                        // order of adds). A match swaps that old prefix for the new path and
                        // stamps the request's backup time. Example: old "/T/ch1", new "/T/ch9",
                        // indexed "/T/ch1/msg" becomes "/T/ch9/msg". A guid not yet in the index has
                        // no old path and matches nothing; an item with no BACKUPTIME keeps its own.
                        if (previousData[guidNeedUpdate].Count > 2 && resItem.filePath.Contains(previousData[guidNeedUpdate][2]))
                        {
                            resItem.filePath = resItem.filePath.Replace(previousData[guidNeedUpdate][2], previousData[guidNeedUpdate][1]);
                            resItem.backupTime = previousData[guidNeedUpdate][0] != null ? int.Parse(previousData[guidNeedUpdate][0]) : resItem.backupTime;
                        }
                    }

                    // The document id is rebuilt from the GUID and the possibly new backup time,
                    // then hashed. Example: GUID "abc" with backupTime 1700 hashes "abc1700". A
                    // changed backup time therefore gives an id that differs from the indexed
                    // copy's.
                    resItem.documentId = resItem.cvObjectGuid + resItem.backupTime.ToString();
                    resItem.documentId = CryptographyUtil.GetSha256Hash(resItem.documentId, sha256);
                }

                // Convert response item to original request item type once again and sent update request to solr server
                req.indexItems.AddRange(
                    teamsActionLogParser.ConvertGResultItems(commcellNo, jobId,
                        clientName, instanceName,
                        subclientName, guid,
                        updateResponse.searchResult.resultItem));
            }

            // Called once paging is done, after the fields, filters and collapse set above are no
            // longer needed.
            QueryLayer.Initialize();

            // The count includes the original request items, so any request that still has items
            // is inserted even if no descendants were found.
            if (req.indexItems.Count > 0)
            {
                GlobalInitializer.getLogger().DebugLvl("TeamsIndexSearchCriteria:UpdatePath", 3, "Insert items count [{0}]", req.indexItems.Count.ToString());
                InsertNewItems(req, false, true);
            }
        }

        /// <summary>
        /// Soft-deletes items with atomic updates. Each item becomes a match query plus a set of
        /// field updates: CISTATE set to soft-deleted, followed by the item's custom properties.
        /// The HashSet drops identical update queries, and everything is sent as one final update.
        /// </summary>
        public override void DeleteItems(CVCentralIndexItemReq req)
        {
            List<string> ids = new List<string>();
            HashSet<string> query = new HashSet<string>();

            foreach (CVCentralIndexItem item in req.indexItems)
            {
                GlobalInitializer.getLogger().DebugLvl("TeamsIndexSearchCriteria:DeleteItems", 2, "Deleting the item with object guid [{0}]", item.guid);
                string matchQuery = string.Empty;

                // Without a GUID, documents are matched on the item's old properties. If those are
                // absent too, the whole request fails with an exception before anything is
                // submitted.
                if (string.IsNullOrWhiteSpace(item.guid))
                {
                    // GUID is empty, we need to search search documents matching old properties
                    if (item.oldProperties == null || item.oldProperties.nameValues == null || item.oldProperties.nameValues.Count == 0)
                    {
                        throw new Exception("GUID and old propertis are missing");
                    }

                    matchQuery = BuildMatchQueryFromOldProperties(item.oldProperties);
                    // Add DATE_DELETED to custom property for soft deleted use case
                    CentralIndexHelper.addProp(item, "DATE_DELETED", CentralIndexHelper.getProp(item, "DATE_DELETED"));
                }
                else
                {
                    // Repeated GUIDs are skipped. Items matched by old properties are not checked
                    // against ids, but identical queries still collapse in the HashSet.
                    if (ids.Contains(item.guid))
                    {
                        GlobalInitializer.getLogger().DebugLvl("TeamsIndexSearchCriteria:DeleteItems", 2, "Ignoring this item [{0}] as same guid has already been added", item.guid);
                        continue;
                    }

                    if (item.datatype == (int)(BackupDataType.TEAM_ARCHIVER_DATA))
                    {
                        // Delete all members and attachments associated with a team
                        string guidQuery = QueryLayer.BuildQuery("CV_OBJECT_GUID", item.guid, QueryOperator.OR);
                        matchQuery = QueryLayer.BuildGraphQueryParameter("PARENT_GUID", "CV_OBJECT_GUID", guidQuery, true);
                    }
                    else
                    {
                        // Any data type other than team archiver data matches only the document
                        // with that exact GUID, with no descendants.
                        matchQuery = QueryLayer.BuildQuery("CV_OBJECT_GUID", item.guid, QueryOperator.OR);
                    }

                    ids.Add(item.guid);
                }

                List<string> custProps = new List<string>();

                // Every matched document gets CISTATE set to soft-deleted, whichever way it was
                // matched.
                custProps.Add(
                    QueryLayer.BuildAtomicUpdateQuery(
                        "CISTATE", Constants.CI_STATE_SOFT_DELETED, string.Empty));

                // The null-conditional chain lets items without custom properties fall through
                // with only the state change.
                if (item?.customProperties?.nameValues?.Count > 0)
                {
                    custProps.AddRange(BuildCustomQuery(item.customProperties, false, true));
                }

                query.Add(QueryLayer.BuildAtomicUpdateQuery(custProps, matchQuery, false, true));
            }

            // All per-item updates are merged into a single request, so the batch is submitted
            // once instead of per item.
            string finalQuery = QueryLayer.BuildFinalAtomicUpdateQuery(query.ToList());

            // Commits unless the request sets noCommit, and passes the request's version flag
            // through.
            SubmitUpdateQuery(finalQuery, (!req.noCommit), req.indexingOptions.versionFlag);
        }

        /// <summary>
        /// Left empty, so Teams requests skip request-level validation. Per-item checks happen in
        /// DeleteItems and UpdatePath.
        /// </summary>
        public override void ValidateRequest(CVCentralIndexItemReq req)
        {

        }

        /// <summary>
        /// Lists team GUIDs for this application from visible team-level documents (TEAMS_ITEM_TYPE
        /// 1 under the fixed PARENT_GUID), reading 1000 per page. Example: 2500 matches are read as
        /// pages of 1000, 1000 and 500, and the short page stops the loop. Exactly 2000 matches
        /// take a third, empty page before stopping. Duplicates are not removed.
        /// </summary>
        public List<string> getTeamsGUIDs()
        {
            String tag = "TeamsIndexSearchCriteria:getTeamsGUIDs";
            List<string> mailboxGUIDs = new List<string>();

            // Get all File Index Documents belonging to this Index
            List<string> queryTerms = new List<string>();

            uint maxCount = 1000;
            uint startIndex = 0;
            queryTerms.Add(QueryLayer.BuildQuery("APPID", apid.ToString(), QueryOperator.AND));
            queryTerms.Add(QueryLayer.BuildQuery("PARENT_GUID", "00000000000000000000000000000001", QueryOperator.AND));
            queryTerms.Add(QueryLayer.BuildQuery("TEAMS_ITEM_TYPE", 1.ToString(), QueryOperator.AND));
            queryTerms.Add(QueryLayer.BuildQuery("IS_VISIBLE", "TRUE", QueryOperator.AND));
            QueryLayer.Fields = new List<string>();
            QueryLayer.Fields.Add("CV_OBJECT_GUID");
            QueryLayer.Fields.Add("TEAMS_GUID");

            // Caching is on only while the collapse filter is built and is switched off before the
            // paged queries run.
            QueryLayer.CacheSolrFilters = true;
            // Collapse required to avoid any stale item 
            QueryLayer.BuildCollapseQueryFilter("CV_OBJECT_GUID", "BACKUPTIME desc", NullPolicy.NONE);
            QueryLayer.CacheSolrFilters = false;

            do
            {
                var updateResponse = QueryLayer.Execute(QueryLayer.BuildQuery(queryTerms, QueryOperator.AND), maxCount, startIndex);
                startIndex += maxCount;
                // A short page sets maxCount to 0, which ends the do-while after this page's items
                // are collected.
                if (updateResponse.searchResult.resultItem.Count < maxCount)
                    maxCount = 0;
                if (updateResponse != null && updateResponse.searchResult != null && updateResponse.searchResult.resultItem != null && updateResponse.searchResult.resultItem.Count > 0)
                {
                    foreach (GResultItem item in updateResponse.searchResult.resultItem)
                    {
                        mailboxGUIDs.Add(item.appSpecific.teamsItem.srcTeamInfo.srcTeamGUID);
                        TeamsIndexLogger.info(tag, "Teams GUID: " + item.appSpecific.teamsItem.srcTeamInfo.srcTeamGUID);
                    }
                }
            } while (maxCount > 0);
            // Clears the two-field list so later queries on the shared layer do not inherit it.
            // The collapse filter is not cleared here.
            QueryLayer.Fields = null;
            return mailboxGUIDs;
        }

        /// <summary>
        /// Fills scIdxStats from a single stats-only query over visible, successfully indexed
        /// documents of this application, collapsed to the latest version per GUID. The SIZEINKB
        /// sum and count give applicationSize and noOfItemsIndexed. The CI_STATUS group whose value
        /// equals the completed protection status gives noOfItemsContentIndexed.
        /// </summary>
        public void ProcessIdxSCStatsReq(IdxStats scIdxStats)
        {
            List<string> statsQuery = new List<string>();
            statsQuery.Add(QueryLayer.BuildQuery("APPID", apid.ToString(), QueryOperator.AND));
            statsQuery.Add(QueryLayer.BuildQuery("IS_VISIBLE", "true", QueryOperator.AND));
            statsQuery.Add(QueryLayer.BuildQuery("CISTATE", Constants.CI_STATE_SUCCESS_EDGE, QueryOperator.AND));

            databrowseMsg.StatsInfo statsCountAndSum = new databrowseMsg.StatsInfo
            {
                statsField = "SIZEINKB",
                responseFields = new List<string> { "sum", "count" }
            };
            databrowseMsg.StatsInfo statsMsgIntemsIdexed = new databrowseMsg.StatsInfo
            {
                statsField = "CI_STATUS",
                responseFields = new List<string> { "count" },
                statsGroup = new List<databrowseMsg.StatsGroup> { new databrowseMsg.StatsGroup { groupName = ("CI_STATUS"), sortField = "count", sortStyle = "desc" } }
            };
            QueryLayer.AddStats(statsCountAndSum);
            QueryLayer.AddStats(statsMsgIntemsIdexed);

            QueryLayer.CacheSolrFilters = true;
            // Collapse required to avoid any stale item
            QueryLayer.BuildCollapseQueryFilter("CV_OBJECT_GUID", "BACKUPTIME desc", NullPolicy.NONE);
            QueryLayer.CacheSolrFilters = false;
            // Zero rows from offset zero, so only the stats facets come back, not documents.
            var updateResponse = (CVSearchResp)QueryLayer.Execute(SearchType.IDX_SC_STATS, QueryLayer.BuildQuery(statsQuery, QueryOperator.AND), 0, 0);
            TeamsIndexLogger.error("TeamsIndexSearchCriteria::ProcessIdxSCStatsReq", updateResponse);
            updateResponse?.facetResults?.statsResult?.ForEach(statsResult =>
            {

                switch (statsResult?.statsField)
                {
                    case "SIZEINKB":
                        scIdxStats.noOfItemsIndexed = (long)statsResult?.statistics?.count;
                        scIdxStats.applicationSize = (long)statsResult?.statistics?.sum;
                        break;
                    case "CI_STATUS":
                        statsResult?.statsGroup?.ForEach(statsGroup =>
                        {
                            
                            if (statsGroup.groupName == "CI_STATUS")
                            {
                                statsGroup?.groupItem.ForEach(groupItem =>
                                {
                                    // Group names are parsed as integers, so a non-numeric
                                    // CI_STATUS value makes Convert.ToInt32 throw.
                                    if (Convert.ToInt32(groupItem.groupItemDisplayName) == (int)DataProtectionStatus.DATA_PROTECTION_STATUS_COMPLETED)
                                    {
                                        scIdxStats.noOfItemsContentIndexed = (long)groupItem?.statistics?.count;
                                    }
                                });
                            }
                        });
                        break;
                }
                
            });
        }

        /// <summary>
        /// Fills the caller's per-team IdxStats entries, keyed by team GUID. It runs one stats
        /// query limited to those GUIDs and groups the SIZEINKB sum and count by TEAMS_GUID. Unlike
        /// the subclient stats, this query has no collapse filter, so every matching version is
        /// counted.
        /// </summary>
        public void ProcessIdxTeamsStatsReq(Dictionary<string, IdxStats> teamGUIDs)
        {
            List<string> statsQuery = new List<string>();
            statsQuery.Add(QueryLayer.BuildQuery("APPID", apid.ToString(), QueryOperator.AND));
            statsQuery.Add(QueryLayer.BuildQuery("IS_VISIBLE", "true", QueryOperator.AND));
            statsQuery.Add(QueryLayer.BuildQuery("CISTATE", Constants.CI_STATE_SUCCESS_EDGE, QueryOperator.AND));
            statsQuery.Add(QueryLayer.BuildQuery("TEAMS_GUID", teamGUIDs.Keys.ToList(), QueryOperator.OR));

            databrowseMsg.StatsInfo statsInfo = new databrowseMsg.StatsInfo
            {
                statsField = "SIZEINKB",
                responseFields = new List<string> { "sum", "count" },
                statsGroup = new List<databrowseMsg.StatsGroup> { new databrowseMsg.StatsGroup { groupName = ("TEAMS_GUID"), sortField = "sum", sortStyle = "desc" } }
            };
            QueryLayer.AddStats(statsInfo);

            var updateResponse = (CVSearchResp)QueryLayer.Execute(SearchType.IDX_SC_STATS, QueryLayer.BuildQuery(statsQuery, QueryOperator.AND), 0, 0);
            TeamsIndexLogger.error("TeamsIndexSearchCriteria::ProcessIdxMailboxStatsReq", updateResponse);
            updateResponse?.facetResults?.statsResult?.ForEach(statsResult =>
            {
                if (statsResult?.statsField == "SIZEINKB")
                {
                    statsResult?.statsGroup?.ForEach(statsGroup =>
                    {
                        if (statsGroup.groupName == "TEAMS_GUID")
                        {
                            statsGroup?.groupItem.ForEach(groupItem =>
                            {
                                IdxStats stat;
                                teamGUIDs.TryGetValue(groupItem.groupItemDisplayName, out stat);
                                // mailboxGUID is set to the team GUID from the group name.
                                stat.mailboxGUID = groupItem.groupItemDisplayName;
                                stat.applicationSize = (long)groupItem?.statistics?.sum;
                                stat.noOfItemsIndexed = (long)groupItem?.statistics?.count;
                            });
                        }
                    });
                }
            });
            // Removes the stats request so later queries on the shared layer do not repeat this
            // facet.
            QueryLayer.RemoveStats(statsInfo);
            return;
        }

        /// <summary>
        /// Adds two updates to the base retention updates: EXPIRED_TIME set to the current local
        /// time as Unix time, and RETENTION_TYPE set to 0.
        /// </summary>
        protected override List<string> GetRetentionUpdateQueries()
        {
            // Get the default retention queries
            List<String> retentionInfo = base.GetRetentionUpdateQueries();

            // As as Teams items which directly touch retention will remain in soft deleted state after pruning, hence we need 
            // to expire an item as well
            retentionInfo.Add(QueryLayer.BuildAtomicUpdateQuery("EXPIRED_TIME", Utils.Helpers.DateTimeToUnixTimeAsString(DateTime.Now)));
            retentionInfo.Add(QueryLayer.BuildAtomicUpdateQuery("RETENTION_TYPE", 0.ToString()));

            return retentionInfo;
        }

        /// <summary>
        /// Builds the filter that selects pruning candidates. IDX_RETENTION_DAYS adds a
        /// DATE_DELETED range with no lower bound, up to the cutoff, plus a soft-deleted CISTATE
        /// test. IDX_RETENTION_GUID values are collected as team GUIDs.
        /// </summary>
        protected override List<string> BuildRetentionQueries(List<NameValueMap> nameValues)
        {
            List<String> retentionInfo = new List<string>();
            List<String> appQuery = new List<string>();
            StringBuilder retentionPolicyString = new StringBuilder(); // for logging only
            foreach (var nameVal in nameValues)
            {
                var name = nameVal.name;
                switch (name)
                {
                    case "IDX_RETENTION_DAYS":
                        string timestamp = GetDaysInUnixTime(nameVal.value);
                        // When no timestamp can be derived from the days value, that entry adds
                        // nothing.
                        if (String.IsNullOrEmpty(timestamp))
                            break;
                        retentionInfo.Add(QueryLayer.BuildRangeQuery("DATE_DELETED", string.Empty, GetFormattedTime(timestamp, false, false), false, false));
                        retentionInfo.Add(QueryLayer.BuildQuery("CISTATE", Constants.CI_STATE_SOFT_DELETED, QueryOperator.AND, false));
                        retentionPolicyString.AppendFormat("DateDeleted retention with numDays [" + nameVal.value + "]");
                        break;
                    case "IDX_RETENTION_GUID":
                        appQuery.Add(nameVal.value);
                        break;
                }
            }

            // Add the app specific queries if any
            if (appQuery?.Count > 0 && retentionInfo?.Count > 0)
            {
                AppLogger.DebugLvl("TeamsIndexSearchCriteria:BuildRetentionQueries", 2, string.Format("Subclient:[{0}] Processing [{1}] entities for {2} ", apid,
                    appQuery.Count, retentionPolicyString.ToString()));

                // The team filter is added only when a days rule exists. Without one, the list
                // comes back empty even if GUIDs were given. Days without GUIDs apply to all Teams
                // items of the application. Example: 30 days and two GUIDs give three queries.
                retentionInfo.Add(QueryLayer.BuildQuery("TEAMS_GUID", appQuery, QueryOperator.OR, false));
            }

            return retentionInfo;
        }
    }
}
