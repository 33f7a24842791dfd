/*
 * Runs SharePoint-specific index operations on top of FSIndexSearchCriteria by building query
 * strings through QueryLayer and sending them as searches, stats requests, atomic updates or
 * deletes. Retention sets IS_VISIBLE to false on matching soft-deleted documents, data aging
 * deletes by query, and DeleteItems soft-deletes each requested GUID together with what a graph
 * query reaches from it. UpdatePath reads the moved folders' stored paths, pages through their
 * descendants 500 at a time, rewrites paths, SPObjectURL values and turbo GUIDs, soft-deletes
 * moved items whose parent changed, and then inserts the rewritten items. Many methods set shared
 * QueryLayer state (Fields, collapse filters, stats, CacheSolrFilters) before a query, and only
 * some reset it afterwards, so the order of calls on QueryLayer matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AppMsg;
using NameValueMap = AppMsg.NameValueMap;
using NameValueMaps = AppMsg.NameValueMaps;
using com.pelvevel.biz.legacy;
using DM2ContentIndexingMsg;
using Pelvevel.InfoRetrieval;

using static com.pelvevel.biz.legacy.GlobalInitializer;
using databrowseMsg;
using System.Data;
using Pelvevel.Utils;
using System.Security.Cryptography;

namespace com.pelvevel.biz.search
{
    using DataType = AppMsg.DataType;
    using Constants = Pelvevel.InfoRetrieval.Constants;
    /// <summary>
    /// SharePoint variant of the file-system index criteria; it overrides retention, deletion, data
    /// aging, stats and path-update handling, and its only shared state is what it sets on the
    /// inherited QueryLayer and server list.
    /// </summary>
    public class SharePointIndexSearchCriteria : FSIndexSearchCriteria
    {
        /// <summary>
        /// The apid and server list go to the base class; the servers are read later by
        /// GetQueryLayerType and by GetHostInfo when child pages are fetched for UpdatePath.
        /// </summary>
        public SharePointIndexSearchCriteria(int apid, List<CIServer> listOfCIServer) : base(apid, listOfCIServer) { }

        public SharePointIndexSearchCriteria() : base() { }

        /// <summary>
        /// Only the first server decides the layer type. SPOnline is returned when that server has
        /// a positive dataSourceId, is either SharePoint Online server type and has
        /// multiNodeDataSourceId 0; every other case returns SharePoint. Example: dataSourceId 5,
        /// MicrosoftSharePointOnlineVersion2 and multiNodeDataSourceId 3 gives SharePoint.
        /// </summary>
        protected internal override QueryLayerType GetQueryLayerType()
        {
            var retVal = QueryLayerType.SharePoint;
            // With a null server list, servers?.Count is null and the comparison is false, so no
            // index into the list happens and the default stays in place.
            if (servers?.Count > 0 && servers[0].dataSourceId > 0)
            {
                if (servers[0].serverType == CloudServerType.MicrosoftSharePointOnline ||
                    servers[0].serverType == CloudServerType.MicrosoftSharePointOnlineVersion2)
                {
                    if (servers[0].multiNodeDataSourceId == 0)
                    {
                        retVal = QueryLayerType.SPOnline;
                    }
                }
            }

            return retVal;
        }

        #region Abstract Methods

        /// <summary>
        /// Returns null outside cloud mode or when indexRoutingKey is null or empty; otherwise a
        /// new StringBuilder holding the key, so the caller can change it without touching the
        /// field.
        /// </summary>
        protected override StringBuilder GetCloudRoutingKey()
        {
            StringBuilder retVal = null;
            if (IsCloudMode)
            {
                retVal = string.IsNullOrEmpty(indexRoutingKey) ? null : new StringBuilder(indexRoutingKey);
            }
            return retVal;
        }

        /// <summary>
        /// Uses the same rules as GetCloudRoutingKey, so search and indexing routing resolve to the
        /// same key.
        /// </summary>
        protected override StringBuilder GetCloudRoutingKeyForSearch()
        {
            StringBuilder retVal = null;
            if (IsCloudMode)
            {
                retVal = string.IsNullOrEmpty(indexRoutingKey) ? null : new StringBuilder(indexRoutingKey);
            }
            return retVal;
        }

        /// <summary>
        /// Submit update query after atomic operations
        /// </summary>
        /// <param name="updateString"> update string</param>
        /// <returns>number of records updated</returns>
        private long SubmitUpdateQuery(string updateString, bool commit)
        {
            // Differs from the four-argument base SubmitUpdateQuery used by DeleteItems: this one
            // passes only the commit flag and returns the updated row count.
            string tag = "SharePointIndexSearchCriteria:SubmitUpdateQuery";
            long recordUpdated = 0;

            // The commit flag reaches the query layer as an extended parameter keyed by
            // CommitOperation, with the text "True" or "False" that bool.ToString produces.
            Dictionary<string, string> extendParams = new Dictionary<string, string>()
            {
                { Constants.EdgeExtendedParams.CommitOperation.ToString() , commit.ToString() }
            };

            CVSearchResp searchResp = QueryLayer.UpdateDocuments(updateString, extendParams);
            // A null response or missing processing info leaves the count at 0, and nothing is
            // logged in that case.
            if (searchResp != null && searchResp.proccessingInfo != null)
            {
                getLogger().DebugLvl(tag, 5, "Retention atomic update query{0}", updateString);
                getLogger().DebugLvl(tag, 5, "Atomic update Total Hits: {0}, UpdatedRows: {1}", searchResp.proccessingInfo.totalHits, searchResp.proccessingInfo.updatedRows);
                // Zero or negative updatedRows are not added, so the method never returns a
                // negative count.
                if (searchResp.proccessingInfo.updatedRows > 0)
                {
                    recordUpdated += searchResp.proccessingInfo.updatedRows;
                }
            }
            return recordUpdated;
        }

        /// <summary>
        /// Gathers common filter clauses plus per-item retention groups, then sends a single atomic
        /// update that sets IS_VISIBLE to false on every match. Documents are hidden rather than
        /// removed, and nothing is submitted before every item has been checked.
        /// </summary>
        public override void ProcessRetentionRules(CVCentralIndexItemReq req)
        {
            // A null request or item list is rejected before any query is built.
            if (req == null || req.indexItems == null)
            {
                throw new ArgumentException("No rules specified");
            }

            // Data aging requests skip the retention rules entirely and are handled by a delete
            // query in PerformDataAgingOperation.
            if (req != null  && req.opType == IndexOperationType.DataAging)
            {
                PerformDataAgingOperation(req);
                return;
            }

            // Despite its name, this list holds every top-level clause; it is joined with
            // QueryOperator.None only once at least one per-item group exists.
            List<string> anyOfGuidQueries = new List<string>();

            // File and folder data types, turned into an OR over DATA_TYPE below.
            List<int> fileDataTypes = new List<int>()
                {
                    (int)DataType.DT_FILE,
                    (int)DataType.DT_FOLDER
                };

            // Gets one grouped clause per item that has both a positive retention period and at
            // least one GUID; the groups are later joined with Or.
            List<string> fileContentQueries = new List<string>();
            // File and SharePoint item types, passed to an ObjectType clause built with
            // QueryOperator.And.
            List<int> listItemDataTypes = new List<int>()
                {
                    (int)DataType.DT_FILE,
                    (int)DataType.DT_SPITEM
                };

            anyOfGuidQueries.Add(QueryLayer.BuildQuery("DATA_TYPE", fileDataTypes.Select(dataType => dataType.ToString()).ToList(), QueryOperator.Or, false, false));
            // Restricts the update to documents already in the soft-deleted state, which is the
            // state DeleteItems writes into CISTATE.
            anyOfGuidQueries.Add(QueryLayer.BuildQuery("CISTATE", Constants.CI_STATE_SOFT_DELETED, QueryOperator.None));
            anyOfGuidQueries.Add(QueryLayer.BuildQuery("IS_VISIBLE", CentralIndexSearchCriteria.TRUE_STRING));
            anyOfGuidQueries.Add(QueryLayer.BuildQuery("ObjectType", listItemDataTypes.Select(objectType => objectType.ToString()).ToList(), QueryOperator.And));

            foreach (CVCentralIndexItem item in req.indexItems)
            {
                // An item with no custom properties or an empty list aborts the whole request;
                // since the update is sent only after the loop, no item is hidden in that case.
                if (item.customProperties == null || item.customProperties.nameValues.Count == 0)
                {
                    throw new ArgumentException("No rules specified");
                }

                List<string> fileContentQuery = new List<string>();
                List<string> guidList = new List<string>();
                string retniRetGUIDQuery;
                bool skipRetention = false;

                foreach (NameValueMap nameValuePair in item.customProperties.nameValues)
                {
                    switch (nameValuePair.name)
                    {
                        case Constants.INDEX_CUSTOM_PROP_DATE_RETENTION_DAYS:
                            // int.TryParse writes 0 when parsing fails, so a missing, non-numeric,
                            // zero or negative value adds no date clause for this item.
                            int retnDays = -1;
                            int.TryParse(nameValuePair.value, out retnDays);

                            if (retnDays > 0)
                            {
                                // Example: 30 retention days gives a cutoff 30 days before the
                                // current local time, turned into a Unix-time string; the range
                                // query has an empty lower bound and that cutoff as its upper
                                // bound on DATE_DELETED.
                                string dateRetnCrit = Helpers.DateTimeToUnixTimeAsString(DateTime.Now.AddDays(0 - retnDays));
                                fileContentQuery.Add(QueryLayer.BuildRangeQuery(DataColumns.DATE_DELETED, string.Empty, GetFormattedTime(dateRetnCrit, false, false), false, false));
                            }
                            break;
                        // Plain GUID entries are used only if the same item also gives a positive
                        // retention period.
                        case Constants.INDEX_CUSTOM_PROP_GUID_RETENTION:
                            guidList.Add(nameValuePair.value);
                            break;
                        // One skip entry sets the flag for the whole item, so every GUID of that
                        // item, including plain GUID entries, takes the skip path below.
                        case Constants.INDEX_CUSTOM_PROP_GUID_RETENTION_SKIP_QUERY:
                            skipRetention = true;
                            guidList.Add(nameValuePair.value);
                            break;
                    }
                }

                if (guidList.Count > 0)
                {
                    // Skip path: the item's GUIDs become an OR over SPWebGUID added as a top-level
                    // And clause, and any date clause from the same item is dropped.
                    if (skipRetention)
                    {
                        retniRetGUIDQuery = QueryLayer.BuildQuery(DataColumns.SPWebGUID, guidList, QueryOperator.Or, false, false);
                        anyOfGuidQueries.Add(QueryLayer.BuildQuery(retniRetGUIDQuery, QueryOperator.And));
                    }
                    else
                    {
                        // Without a date clause the item's GUIDs are discarded, so such an item
                        // changes nothing.
                        if (fileContentQuery.Count > 0)
                        {
                            retniRetGUIDQuery = QueryLayer.BuildQuery(DataColumns.SPWebGUID, guidList, QueryOperator.Or, false, false);
                            // The SPWebGUID clause is added to the same list as the date clause,
                            // so the group needs both the deletion-date range and a matching site.
                            fileContentQuery.Add(retniRetGUIDQuery);
                            fileContentQueries.Add(QueryLayer.BuildQuery(fileContentQuery, QueryOperator.None));
                        }
                    }
                }
            }

            // Items on the skip path alone never cause an update; at least one item must produce a
            // date-and-GUID group.
            if (fileContentQueries.Count > 0)
            {
                // The APPID clause limits the update to this application's documents.
                anyOfGuidQueries.Add(QueryLayer.BuildQuery("APPID", this.apid.ToString()));
                anyOfGuidQueries.Add(QueryLayer.BuildQuery(fileContentQueries, QueryOperator.Or));

                List<string> atomicCmds = new List<string>();
                List<string> atomicData = new List<string>();
                string queryString = QueryLayer.BuildQuery(anyOfGuidQueries, QueryOperator.None);

                // The only atomic command sets IS_VISIBLE to the false string, so matching
                // documents stay in the index but are hidden.
                atomicCmds.Add(QueryLayer.BuildAtomicUpdateQuery(DataColumns.IS_VISIBLE, CentralIndexSearchCriteria.FALSE_STRING));

                atomicData.Add(QueryLayer.BuildAtomicUpdateQuery(atomicCmds, queryString, false, true));
                string updateCmd = QueryLayer.BuildFinalAtomicUpdateQuery(atomicData);
                // The update is sent with commit set to false.
                long recordUpdated = SubmitUpdateQuery(updateCmd, false);

                getLogger().DebugLvl("SharePointIndexSearchCriteria:ProcessRetentionRules", 2, "Removed {0} items from index as retention is met.",
                    recordUpdated);
            }
        }

        /// <summary>
        /// The flag is cleared before BuildDataAgingQuery runs, so the query is built with it
        /// false. The delete is then sent with true as its second argument.
        /// </summary>
        protected override void PerformDataAgingOperation(CVCentralIndexItemReq req)
        {
            needSafetyCheckForDataAging = false;
            string deleteQuery = BuildDataAgingQuery(req);
            
            SubmitDeleteQuery(deleteQuery, true);
            getLogger().DebugLvl("SharePointIndexSearchCriteria:PerformDataAgingOperation", 2,
                "Successfully deleted items from SharePoint index");
        }


        /// <summary>
        /// Each distinct GUID becomes one atomic update whose target is a graph query seeded by
        /// that GUID. All updates are combined and sent in a single request at the end.
        /// </summary>
        public override void DeleteItems(CVCentralIndexItemReq req)
        {
            /*-----------------------------------------------------------------------------------
            1) Mark the Item Soft Deleted so that deleted items in the index are not viewable.
            2) Update "date_deleted" property of the Item Soft Deleted for Data Aging mechanism
            3) To avoid solr full reindex upon deletion, used atomic update solr operation.
            -----------------------------------------------------------------------------------*/

            string deletionDateTime;
            // Tracks GUIDs already handled so that a repeated GUID in the request is processed
            // once; the first occurrence wins.
            List<string> deletedItemGuids = new List<string>();
            // Collects the per-item atomic updates; as a set it drops any two identical update
            // strings.
            HashSet<string> atomicOperationFinalData = new HashSet<string>();

            foreach (CVCentralIndexItem item in req.indexItems)
            {
                string guidCriteria = string.Empty;

                // A missing GUID throws a plain Exception; updates built for earlier items are
                // dropped with it because nothing has been sent yet.
                if (string.IsNullOrEmpty(item.guid))
                {
                    throw new Exception("Missing GUID for delete");
                }

                if (!deletedItemGuids.Contains(item.guid))
                {                    
                    getLogger().DebugLvl("SharePointIndexSearchCriteria:DeleteItems", 2,
                            "Deleting the item with object guid [{0}]", item.guid);

                    var anyOfMatchQueries = new List<string>();

                    // The CISTATE and job ID clauses are each built once and reused in both the
                    // seed query and the traversal filter.
                    string cistateQuery = QueryLayer.BuildQuery(DataColumns.CISTATE, Constants.CI_STATE_SOFT_DELETED, QueryOperator.And);
                    string jobIdQuery = QueryLayer.BuildQuery(DataColumns.JOBID, req.jobId.ToString(), QueryOperator.And);

                    anyOfMatchQueries.Add(cistateQuery);
                    anyOfMatchQueries.Add(jobIdQuery);
                    // The seed combines the soft-deleted CISTATE clause, this request's job ID
                    // clause and the item's CV_OBJECT_GUID clause using QueryOperator.None.
                    anyOfMatchQueries.Add(QueryLayer.BuildQuery(DataColumns.CV_OBJECT_GUID, item.guid, QueryOperator.Or));

                    string checkForAllGuidQueryString = QueryLayer.BuildQuery(anyOfMatchQueries, QueryOperator.None);

                    List<string> anyBelongsToTreeQueries = new List<string>();
                    // The match-all query joined with the job and CISTATE clauses becomes the
                    // filter for the graph traversal.
                    anyBelongsToTreeQueries.Add("*:*");
                    anyBelongsToTreeQueries.Add(jobIdQuery);
                    anyBelongsToTreeQueries.Add(cistateQuery);
                    string allFilesBelongsToGivenDeletedJobIdQuery = QueryLayer.BuildQuery(anyBelongsToTreeQueries, QueryOperator.None);
                   
                    // The graph query goes between CV_OBJECT_GUID and PARENT_GUID from the seed,
                    // so the update target can reach documents under the item as well as the item
                    // itself.
                    guidCriteria = QueryLayer.BuildGraphQueryParameter(DataColumns.PARENT_GUID, DataColumns.CV_OBJECT_GUID,
                        checkForAllGuidQueryString, true, allFilesBelongsToGivenDeletedJobIdQuery);

                    // The GUID is recorded only after its criteria are built; a later duplicate
                    // takes the else branch and skips the permission check and the update.
                    deletedItemGuids.Add(item.guid);
                }
                else
                {
                    getLogger().DebugLvl("SharePointIndexSearchCriteria:DeleteItems", 2,
                            "Ignoring this item [{0}] as same guid has already been added", item.guid);
                    continue;
                }

                // The permission check gets the same graph query that the update will target, so
                // it covers the same set of documents.
                if (req.indexingOptions.checkPermission)   
                {
                    CanUserEdit(new PermissionInput { query = guidCriteria, permType = PermissionCheckType.Item });
                }

                // The deletion time is attached to the item as DATE_DELETED before its custom
                // properties are turned into atomic commands.
                deletionDateTime = GetDateTimeDeleted(item);

                // The "N" format is 32 hex digits without hyphens; a fresh value per item puts a
                // distinct DELETION_SEED on every deletion.
                string deletionSeed = System.Guid.NewGuid().ToString("N");
                List<string> atomicCmds = new List<string>();

                // CISTATE is set to the soft-deleted state that ProcessRetentionRules later
                // filters on together with DATE_DELETED.
                atomicCmds.Add(QueryLayer.BuildAtomicUpdateQuery(DataColumns.CISTATE, Constants.CI_STATE_SOFT_DELETED));
                atomicCmds.Add(QueryLayer.BuildAtomicUpdateQuery(DataColumns.TRANS_CLIENT_ID, item.tranClientId.ToString()));
                atomicCmds.Add(QueryLayer.BuildAtomicUpdateQuery(DataColumns.DELETION_SEED, deletionSeed));

                DM2WebLib.CentralIndexHelper.addProp(item, DataColumns.DATE_DELETED, deletionDateTime, false);

                // Custom properties are converted only when present; the other three commands are
                // always sent.
                if (item.customProperties != null && item.customProperties.nameValues != null && item.customProperties.nameValues.Count > 0)
                {
                   atomicCmds.AddRange(BuildCustomQuery(item.customProperties, false, true));                    
                }                

                // All of this item's commands are bound to its graph query as one atomic update
                // entry.
                atomicOperationFinalData.Add(QueryLayer.BuildAtomicUpdateQuery(atomicCmds, guidCriteria, false, true));
            }

            // HashSet enumeration order is not defined, so the combined update does not have to
            // follow request order.
            string updateCmd = QueryLayer.BuildFinalAtomicUpdateQuery(atomicOperationFinalData.ToList());
            // The base overload commits unless noCommit is set and also gets the version flag and
            // the Delete operation name.
            base.SubmitUpdateQuery(updateCmd, !req.noCommit, req.indexingOptions.versionFlag, Constants.EdgeOperationName.Delete);
        }

        /// <summary>
        /// Pages through visible site rows of this application, 1000 per query, and returns their
        /// CV_OBJECT_GUID values. Example: 2500 sites read offsets 0, 1000 and 2000; the third page
        /// has 500 rows, which sets the page size to 0 and ends the loop after that page. With
        /// exactly 1000 sites, a second query at offset 1000 returns nothing and stops the loop.
        /// </summary>
        public List<string> GetSiteGUIDs()
        {
            string tag = "SharePointIndexSearchCriteria:GetSiteGUIDs";

            List<string> retVal = new List<string>();
            List<string> subClientStatsCriteria = new List<string>();

            uint NUM_MAILBOXES_PER_PAGE = 1000;
            uint mailboxOffset = 0;

            subClientStatsCriteria.Add(QueryLayer.BuildQuery(DataColumns.APPID, this.apid.ToString())); //Must specify the application id

            subClientStatsCriteria.Add(QueryLayer.BuildQuery(DataColumns.ObjectType, ((int)DataType.DT_SPSite).ToString())); //Specify we only want to see site rows

            subClientStatsCriteria.Add(QueryLayer.BuildQuery(DataColumns.IS_VISIBLE, "TRUE")); //Specify we only want to see non-deleted rows

            // Only CV_OBJECT_GUID is requested; Fields is set back to null before returning so
            // later queries on the shared QueryLayer are not limited to it.
            QueryLayer.Fields = new List<string>();
            QueryLayer.Fields.Add(DataColumns.CV_OBJECT_GUID);

            // Collapses rows on CV_OBJECT_GUID, keeping the top row by Version and then BACKUPTIME
            // descending, so each site appears once even if it has several versions.
            BuildLatestVersionFilterWithCache();

            do
            {
                CVSearchResp searchResp = QueryLayer.Execute(QueryLayer.BuildQuery(subClientStatsCriteria, QueryOperator.None), NUM_MAILBOXES_PER_PAGE, mailboxOffset);
                mailboxOffset += NUM_MAILBOXES_PER_PAGE;

                // A short page shows that the data is used up; page size 0 both ends the loop and
                // marks the last pass.
                if (searchResp.searchResult.resultItem.Count < NUM_MAILBOXES_PER_PAGE)
                    NUM_MAILBOXES_PER_PAGE = 0;

                if (searchResp != null && searchResp.searchResult != null && searchResp.searchResult.resultItem != null && searchResp.searchResult.resultItem.Count > 0)
                {
                    foreach (GResultItem resultItem in searchResp.searchResult.resultItem)
                    {
                        foreach (var keyValuePair in resultItem.customProperties.nameValues)
                        {
                            if (keyValuePair.name == DataColumns.CV_OBJECT_GUID)
                            {
                                retVal.Add(keyValuePair.value);
                                getLogger().DebugLvl(tag, 2, "Site GUID: " + keyValuePair.value);
                            }
                        }
                    }
                }
            } while (NUM_MAILBOXES_PER_PAGE > 0);

            QueryLayer.Fields = null; 
            return retVal;
        }

        /* builds queries required to perform stats operation for given sites of SharePoint; */
        protected List<string> BuildSiteStatsQueries(Dictionary<string, IdxStats> siteStats)
        {
            List<int> fileDataTypes = new List<int>()
                {
                    (int)DataType.DT_FILE,
                    (int)DataType.DT_FOLDER
                };

            List<int> listItemDataTypes = new List<int>()
                {
                    (int)DataType.DT_SPITEM,
                    (int)DataType.DT_SPSITE
                };

            // Clauses for the site stats query; the keys of siteStats become an OR over SPWebGUID,
            // so only the requested sites are counted. ProcessSiteIdxStatsReq joins these clauses
            // into one query.
            List<string> queries = new List<string>
            {
                QueryLayer.BuildQuery(DataColumns.APPID, apid.ToString()),
                QueryLayer.BuildQuery(DataColumns.IS_VISIBLE, "TRUE"),
                QueryLayer.BuildQuery(DataColumns.CISTATE, Constants.CI_STATE_SUCCESS_EDGE),
                QueryLayer.BuildQuery(DataColumns.DATA_TYPE, fileDataTypes.Select(o => o.ToString()).ToList(), QueryOperator.Or),
                QueryLayer.BuildQuery(DataColumns.SPWebGUID, siteStats.Keys.ToList(), QueryOperator.Or),
                QueryLayer.BuildQuery(DataColumns.ObjectType, listItemDataTypes.Select(o => o.ToString()).ToList(), QueryOperator.And)
            };

            return queries;
        }

        /// <summary>
        /// Adds a stats request to QueryLayer that sums and counts SIZEINKB per value of
        /// contentField, with groups sorted by sum in descending order. The returned object has to
        /// be passed to RemoveStats afterwards, or the stats request stays on later queries.
        /// </summary>
        protected virtual databrowseMsg.StatsInfo AddSiteStatsReq(string contentField)
        {
            databrowseMsg.StatsInfo sizeStatsInfo = new databrowseMsg.StatsInfo
            {
                statsField = DataColumns.SIZEINKB,
                responseFields = new List<string> { "sum", "count" },
                statsGroup = new List<StatsGroup> { new StatsGroup { groupName = contentField, sortField = "sum", sortStyle = "desc" } }
            };

            QueryLayer.AddStats(sizeStatsInfo);
            return sizeStatsInfo;
        }

        /*Process search response for SharePoint site wise stats*/ 
        protected virtual void ProcessSiteStatsResp(CVSearchResp searchResp, Dictionary<string, IdxStats> siteStats)
        {
            // Reads only SIZEINKB stats grouped by SPWebGUID. Each group item's display name is
            // used as the siteStats key, and the IdxStats found there gets the GUID, the summed
            // size and the document count. The sum is cast to long, so 2048.7 becomes 2048.
            searchResp?.facetResults?.statsResult?.ForEach((statsResult) =>
            {
                if (statsResult?.statsField == DataColumns.SIZEINKB)
                {
                    statsResult?.statsGroup?.ForEach((statsGroup) =>
                    {
                        if (string.Equals(statsGroup.groupName, DataColumns.SPWebGUID))
                        {
                            statsGroup?.groupItem.ForEach(groupItem =>
                            {
                                siteStats.TryGetValue(groupItem.groupItemDisplayName, out IdxStats stat);
                                stat.mailboxGUID = groupItem.groupItemDisplayName;
                                stat.applicationSize = (long)(groupItem?.statistics?.sum).Value;
                                stat.noOfItemsIndexed = (groupItem?.statistics?.count).Value;
                            });
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Order matters: build the clauses, add the stats request, run the stats query over HTTP
        /// POST, log the encoded response, fill siteStats, then remove the stats request from
        /// QueryLayer.
        /// </summary>
        public void ProcessSiteIdxStatsReq(Dictionary<string, IdxStats> siteStats)
        {
            List<string> queries = BuildSiteStatsQueries(siteStats);
            StatsInfo sizeStatsInfo = AddSiteStatsReq(DataColumns.SPWebGUID);
            var response = (CVSearchResp)QueryLayer.Execute(SearchType.HttpPostForStats, QueryLayer.BuildQuery(queries));
            getLogger().DebugLvl("SharePointIndexSearchCriteria::ProcessSiteIdxStatsReq", 2,
                "ProcessSiteIdxStatsReq query response: [{0}]", XmlManagedMsg.XMLEncoder.encode(response));
            ProcessSiteStatsResp(response, siteStats);
            QueryLayer.RemoveStats(sizeStatsInfo);
        }

        /// <summary>
        /// Builds the latest-version collapse filter with CacheSolrFilters on. When the flag was
        /// off it is turned on just for this filter and then turned off again; when it was already
        /// on it is left on.
        /// </summary>
        protected void BuildLatestVersionFilterWithCache()
        {
            if (!QueryLayer.CacheSolrFilters)
            {
                QueryLayer.CacheSolrFilters = true;
                QueryLayer.BuildCollapseQueryFilter(DataColumns.CV_OBJECT_GUID, $"{DataColumns.Version} desc, {DataColumns.BACKUPTIME} desc", NullPolicy.Collapse);
                QueryLayer.CacheSolrFilters = false;
            }
            else
            {
                BuildLatestVersionFilter();
            }
        }

        /// <summary>
        /// Same collapse filter as above, but it leaves CacheSolrFilters as it is.
        /// </summary>
        protected void BuildLatestVersionFilter()
        {
            QueryLayer.BuildCollapseQueryFilter(DataColumns.CV_OBJECT_GUID, $"{DataColumns.Version} desc, {DataColumns.BACKUPTIME} desc", NullPolicy.Collapse);
        }

        /// <summary>
        /// Adds the file/folder DATA_TYPE clause and the SharePoint ObjectType clause to the base
        /// sub-client stats clauses, and collapses to the latest version so each object is counted
        /// once.
        /// </summary>
        protected override List<string> BuildSubclientStatsReqQueries()
        {
            var siteStatsCriteria = base.BuildSubclientStatsReqQueries();

            var fileDataTypes = new List<int>()
            {
                (int)DataType.DT_FILE,
                (int)DataType.DT_FOLDER
            };

            siteStatsCriteria.Add(QueryLayer.BuildQuery(DataColumns.DATA_TYPE, fileDataTypes.Select(o => o.ToString()).ToList(), QueryOperator.Or));

            var listItemDataTypes = new List<int>()
                {
                    (int)DataType.DT_SPITEM,
                    (int)DataType.DT_SPSITE
                };

            siteStatsCriteria.Add(QueryLayer.BuildQuery(DataColumns.ObjectType, listItemDataTypes.Select(o => o.ToString()).ToList(), QueryOperator.And));

            BuildLatestVersionFilterWithCache();

            return siteStatsCriteria;
        }

        #endregion

        /// <summary>
        /// The override does not call the base class, so every request passes validation here.
        /// </summary>
        public override void ValidateRequest(CVCentralIndexItemReq req)
        {
            // No specific implementation for SharePoint index
        }

        /// <summary>
        /// Per-GUID record for a path update: the new values come from the request and the old
        /// values from the index, and UpdatePath uses both to rewrite children. backupTime is
        /// stored as text and parsed with int.Parse when it is applied.
        /// </summary>
        public class SharePointIndexRenameParam
        {
            public string backupTime { get; set; }
            public string oldFolderPath { get; set; }
            public string newFolderPath { get; set; }
            public string newParentGUID { get; set; }
            public string oldParentGUID { get; set; }
            public string oldSPObjectURL { get; set; }
            public string newSPObjectURL { get; set; }
        }

        /// <summary>
        /// Values taken from request custom properties and shared by all items; they are passed to
        /// the parser when fetched results are converted back into index items.
        /// </summary>
        public class SharePointIndexRenameCommonParams
        {
            public uint commcellNumber { get; set; }
            public long jobID { get; set; }
            public string backupsetGUID { get; set; }
            public string appGUID { get; set; }
            public string viewID { get; set; }
            public string componentID { get; set; }
        }

        /// <summary>
        /// Validates each item, creates one rename record per distinct GUID and fills it with the
        /// new path, parent GUID, backup time and SPObjectURL. Shared values go into commonParams
        /// and are overwritten by each item that carries them, so the last item wins.
        /// </summary>
        private void FillRenameParamsFromUpdatePathReq(
            CVCentralIndexItemReq req,
            List<string> guidList,
            Dictionary<string, SharePointIndexRenameParam> guidFolderConversionMap,
            SharePointIndexRenameCommonParams commonParams)
        {
            foreach (CVCentralIndexItem item in req.indexItems)
            {
                // A blank GUID, path or parent GUID throws at that item; records made for earlier
                // items stay in the map, but nothing is sent yet.
                if (string.IsNullOrWhiteSpace(item.guid) || string.IsNullOrWhiteSpace(item.itemPath)
                    || string.IsNullOrWhiteSpace(item.parentGuid))
                {
                    throw new ArgumentException("Request missing one or more required parameters for updating path.");
                }

                // Repeated GUIDs are logged and skipped, so a GUID's first occurrence sets its
                // record.
                if (!guidList.Contains(item.guid))
                {
                    guidFolderConversionMap[item.guid] = new SharePointIndexRenameParam();
                    guidList.Add(item.guid);

                    // customProperties is read without a null check, unlike the checks in
                    // ProcessRetentionRules and DeleteItems.
                    foreach (NameValueMap nm in item.customProperties.nameValues)
                    {
                        switch (nm.name)
                        {
                            case "COMMCELLNO":
                                // int.Parse and long.Parse throw on non-numeric text, which aborts
                                // the whole path update.
                                commonParams.commcellNumber = (uint)int.Parse(nm.value);
                                break;
                            case "JOBID":
                                commonParams.jobID = long.Parse(nm.value);
                                break;
                            case "BACKUPSET_GUID":
                                commonParams.backupsetGUID = nm.value;
                                break;
                            case "IdxViewId": //only valid for PaperClipServers
                                commonParams.viewID = nm.value;
                                break;
                            case "IdxComponentId": //only valid for PaperClipServers
                                commonParams.componentID = nm.value;
                                break;
                            case DataColumns.SRC_APP_GUID:
                                commonParams.appGUID = nm.value;
                                break;
                            case DataColumns.BACKUPTIME:
                                guidFolderConversionMap[item.guid].backupTime = nm.value;
                                break;
                            case DataColumns.SPObjectURL:
                                guidFolderConversionMap[item.guid].newSPObjectURL = nm.value;
                                break;
                        }
                    }
                    // Path and parent GUID come from the item fields rather than custom properties
                    // and are set for every new record.
                    guidFolderConversionMap[item.guid].newFolderPath = item.itemPath;
                    guidFolderConversionMap[item.guid].newParentGUID = item.parentGuid;
                    getLogger().DebugLvl("SharePointIndexSearchCriteria:FetchUpdatedParamsFromUpdatePathReq", 3,
                        "Updating the item with object guid [{0}] with path [{1}]", item.guid, item.itemPath);
                }
                else
                {
                    getLogger().DebugLvl("SharePointIndexSearchCriteria:FetchUpdatedParamsFromUpdatePathReq", 2,
                                    "Ignoring this item [{0}] as same guid has already been added", item.guid);
                }
            }
        }

        /// <summary>
        /// Builds the smallest item DeleteItems accepts: the GUID plus a single DATE_DELETED custom
        /// property holding the given value.
        /// </summary>
        private CVCentralIndexItem FormDeleteRequestForItem(string objectGUID, string dateDeleted)
        {
            CVCentralIndexItem deleteReqItem = new CVCentralIndexItem()
            {
                guid = objectGUID,
                customProperties = new NameValueMaps()
            };
            List<NameValueMap> dateDeletedProperty = new List<NameValueMap>();
            NameValueMap dateDeletedNameValuePair = new NameValueMap();
            dateDeletedNameValuePair.name = "DATE_DELETED";
            dateDeletedNameValuePair.value = dateDeleted;
            dateDeletedProperty.Add(dateDeletedNameValuePair);
            deleteReqItem.customProperties.nameValues = dateDeletedProperty;
            return deleteReqItem;
        }

        /// <summary>
        /// Looks up the latest indexed folder document for each requested GUID in this application
        /// and stores its current path, SPObjectURL and parent GUID in the rename map. The list is
        /// cleared and refilled with only the GUIDs that came back, so requested items that are not
        /// indexed folders drop out of the child rewrite and the delete step.
        /// </summary>
        private void FetchOldPropertiesForUpdatePathReq(
            CVCentralIndexItemReq req,
            ref List<string> guidList,
            Dictionary<string, SharePointIndexRenameParam> guidFolderConversionMap)
        {
            List<string> anyMatchGuid = new List<string>();
            var fileDataTypes = new List<int>() { (int)DataType.DT_FOLDER };

            anyMatchGuid.Add(QueryLayer.BuildQuery(DataColumns.CV_OBJECT_GUID, guidList, QueryOperator.Or));
            // Only DT_FOLDER is matched, so files given in the request get no stored old values.
            anyMatchGuid.Add(QueryLayer.BuildQuery(DataColumns.DATA_TYPE, fileDataTypes.Select(dataType => dataType.ToString()).ToList(), QueryOperator.Or));
            anyMatchGuid.Add(QueryLayer.BuildQuery(DataColumns.APPID, apid.ToString()));

            // CacheSolrFilters is turned on and left on; the child fetch turns it on again after
            // re-initializing QueryLayer.
            QueryLayer.CacheSolrFilters = true;
            QueryLayer.BuildCollapseQueryFilter(DataColumns.CV_OBJECT_GUID, $"{DataColumns.Version} desc, {DataColumns.BACKUPTIME} desc", NullPolicy.Collapse);
            QueryLayer.Fields = new List<string> { DataColumns.FAST_URL,  DataColumns.FILE_NAME,  DataColumns.FILE_FOLDER,  DataColumns.DATA_TYPE,
                                                   DataColumns.APPID,  DataColumns.BACKUPTIME,  DataColumns.CV_OBJECT_GUID, DataColumns.SPObjectURL,
                                                   DataColumns.PARENT_GUID};

            // The row count equals the number of GUIDs and the offset is 0, which fits one
            // collapsed row per GUID.
            CVSearchResp oldIndexGuidResp = QueryLayer.Execute(QueryLayer.BuildQuery(anyMatchGuid), (uint)guidList.Count, 0);
            // Any reported error stops the update, with the first error's code and message in the
            // exception.
            if (oldIndexGuidResp.errList != null && oldIndexGuidResp.errList.Count != 0)
            {
                throw new ArgumentException(string.Format("Failed to fetch old properties for update path request. Error code {0}, error message {1}", 
                    oldIndexGuidResp.errList.First().errorCode, oldIndexGuidResp.errList.First().errLogMessage));
            }

            guidList.Clear();
            foreach (GResultItem gri in oldIndexGuidResp.searchResult.resultItem)
            {
                string guid = "";
                string oldSPObject = "";

                foreach (var nm in gri.customProperties.nameValues)
                {
                    if (nm.name == DataColumns.CV_OBJECT_GUID)
                    {
                        guid = nm.value;
                    }
                    else if (nm.name == DataColumns.SPObjectURL)
                    {
                        oldSPObject = nm.value;
                    }
                }
                
                // Old values come from the stored document: its filePath, its SPObjectURL property
                // and its parentGuid.
                guidFolderConversionMap[guid].oldFolderPath = gri.filePath;
                guidFolderConversionMap[guid].oldSPObjectURL = oldSPObject;
                guidFolderConversionMap[guid].oldParentGUID = gri.parentGuid;

                guidList.Add(guid);
            }
        }

        /// <summary>
        /// Fetches one page of up to 500 documents reached by a graph query from the folders being
        /// moved, keeping only the latest BACKUPTIME per CV_TURBO_GUID. QueryLayer is
        /// re-initialized with the servers' host info on every call, and its filters and fields are
        /// built again each time.
        /// </summary>
        private CVSearchResp FetchChildrenToUpdateForUpdatePathReq(
            CVCentralIndexItemReq req,
            List<string> guidList,
            ulong offset)
        {
            QueryLayer.Initialize(GetHostInfo(servers));
            QueryLayer.CacheSolrFilters = true;
            QueryLayer.BuildCollapseQueryFilter(DataColumns.CV_TURBO_GUID, DataColumns.BACKUPTIME + " desc", NullPolicy.Collapse);

            // The seed joins this job's ID clause with an OR over the folder GUIDs; the traversal
            // filter joins this application's ID with the same job clause.
            string jobIdQuery = QueryLayer.BuildQuery(DataColumns.JOBID, req.jobId.ToString(), QueryOperator.And);
            List<string> atLeastOneMatchListQueries = new List<string>();
            atLeastOneMatchListQueries.Add(jobIdQuery);
            atLeastOneMatchListQueries.Add(QueryLayer.BuildQuery(DataColumns.CV_OBJECT_GUID, guidList, QueryOperator.Or));
            string checkForAllGuidQueryString = QueryLayer.BuildQuery(atLeastOneMatchListQueries, QueryOperator.None);

            List<string> anyBelongsToTreeQueries = new List<string>();
            anyBelongsToTreeQueries.Add(QueryLayer.BuildQuery(DataColumns.APPID, apid.ToString()));
            anyBelongsToTreeQueries.Add(jobIdQuery);

            string allFilesBelongsToGivenHierarchy = QueryLayer.BuildQuery(anyBelongsToTreeQueries, QueryOperator.None);

            string guidCriteria = QueryLayer.BuildGraphQueryParameter(DataColumns.PARENT_GUID, DataColumns.CV_OBJECT_GUID, checkForAllGuidQueryString, false, allFilesBelongsToGivenHierarchy);
            // The graph query is added as a filter, so the main query can match everything and
            // still return only reached documents.
            QueryLayer.BuildQueryFilter(guidCriteria);
            QueryLayer.Fields = new List<string> { DataColumns.FAST_URL, DataColumns.BACKUPTIME, DataColumns.SIZEINKB, DataColumns.MODIFIEDTIME, DataColumns.CONTENTID, DataColumns.CV_TURBO_GUID,
                                               DataColumns.AFILEID, DataColumns.AFILEOFFSET, DataColumns.COMMCELLNO, DataColumns.FILE_NAME, DataColumns.FILE_FOLDER,
                                               DataColumns.CVSTUB, DataColumns.DATA_TYPE, DataColumns.APPID, DataColumns.BACKUPTIME, DataColumns.IdxMetaData, DataColumns.JOBID,
                                               DataColumns.CISTATE, DataColumns.DATE_DELETED, DataColumns.IdxFlags, DataColumns.CV_OBJECT_GUID, DataColumns.PARENT_GUID,
                                               DataColumns.SIZE_ON_DISK, DataColumns.OwnerName, DataColumns.SPObjectURL };

            // Page size 500 has to match the offset step in UpdatePath, or pages would overlap or
            // skip rows.
            return QueryLayer.Execute("*:*", 500, offset);
        }

        /// <summary>
        /// Need to remove edge documents for older versions of items which are being moved.
        /// This is because if we don't delete them then both old and new version will be available during file recovery,
        /// which will lead to user not being able to specific which edge document to choose from.
        ///     - Older versions of files given in file lock
        ///     - Older versions of files inside the folder to be moved
        /// </summary>
        /// <param name="guidList">List of all folders and files being moved</param>
        /// <param name="guidFolderConversionMap">Details of the files and folders</param>
        private List<CVCentralIndexItem> FormDeleteRequestForOlderVersionOfMovedItems(
            List<string> guidList,
            Dictionary<string, SharePointIndexRenameParam> guidFolderConversionMap)
        {
            List<CVCentralIndexItem> deleteIndexItems = new List<CVCentralIndexItem>();
            foreach (string guid in guidList)
            {
                // Only items whose parent GUID changed get a delete request; an item renamed under
                // the same parent gets none. The DATE_DELETED value is the backup time taken from
                // the request.
                if (guidFolderConversionMap[guid].oldParentGUID != 
                            guidFolderConversionMap[guid].newParentGUID)
                {
                    // Look only for older versions of GUIDs.
                    // Inside folders and files being moved
                    CVCentralIndexItem deleteRequestItem
                            = FormDeleteRequestForItem(guid, guidFolderConversionMap[guid].backupTime);

                    deleteIndexItems.Add(deleteRequestItem);
                }
            }
            return deleteIndexItems;
        }

        /// <summary>
        /// Query is formed in following ways:
        ///     - All given for cv_object_guid in query.pelvevelSearch
        ///     - For each fetched guid form the following query
        ///         q.op=AND&q=*:*&fq={!graph
        ///             to="PARENT_GUID"
        ///             from="CV_OBJECT_GUID"}CV_OBJECT_GUID:(<ALL FETCHED GUID HERE>)
        ///             AND CISTATE:Success*&fl=*
        ///     - Once necessary properties are fetched for all children
        ///         - Form a dictionary of new indexitem with update properties
        ///         - Call InsertNewItems
        /// </summary>
        /// <param name="req"></param>
        /// <param name="excludeDeletedItems"></param>
        /// <param name="copyPermissions">copy permissions</param>  
        public override void UpdatePath(CVCentralIndexItemReq req, bool excludeDeletedItems = false, bool copyPermissions = false)
        {
            // offset counts rows already fetched and grows by 500 per page.
            List<string> guidList = new List<string>();
            ulong offset = 0;
            Dictionary<string, SharePointIndexRenameParam> guidFolderConversionMap = new Dictionary<string, SharePointIndexRenameParam>();
            SharePointIndexRenameCommonParams commonParams = new SharePointIndexRenameCommonParams();
            // This is the request's own list, so the children converted below are added to
            // req.indexItems, and the requested items are part of the insert.
            List<CVCentralIndexItem> updatedIndexItems = req.indexItems;

            // The order is required: filling creates the map entries, the fetch reads them and
            // narrows guidList, and the delete list needs both old and new parent GUIDs.
            FillRenameParamsFromUpdatePathReq(req, guidList, guidFolderConversionMap, commonParams);
           
            FetchOldPropertiesForUpdatePathReq(req, ref guidList, guidFolderConversionMap);            
            
            List<CVCentralIndexItem> deleteItems = FormDeleteRequestForOlderVersionOfMovedItems(guidList, guidFolderConversionMap);

            #region fetch and update old messages with new properties

            // When none of the requested GUIDs are indexed folders, no children are fetched and
            // only the requested items are inserted.
            if (guidList.Count > 0)
            {
                SharePointActionLogFileParser parser;
                parser = (SharePointActionLogFileParser)BaseCollectFileParser.Create(CollectType.CLOUD_STORAGE_SHAREPOINT, apid);
                // One hash instance is reused for every turbo GUID rewritten in this update.
                SHA256 sha256Hash = SHA256.Create();

                // Stops on the first empty page. Example: 1200 children read offsets 0, 500 and
                // 1000 (200 rows), then offset 1500 returns nothing.
                while (true)
                {
                    CVSearchResp IndexedObjectResponse = FetchChildrenToUpdateForUpdatePathReq(req, guidList, offset);
                    if (IndexedObjectResponse.searchResult.resultItem.Count == 0)
                    {
                        break;
                    }
                    
                    foreach (GResultItem gri in IndexedObjectResponse.searchResult.resultItem)
                    {
                        string newfilePath = gri.filePath;
                        // Every folder whose old path occurs anywhere in the child's path is
                        // applied, from the end of guidList toward the start, and each later check
                        // sees the path as already rewritten; the last folder applied sets
                        // backupTime.
                        for (int i = guidList.Count - 1; i >= 0; --i)
                        {
                            string matchingGuid = guidList[i];
                            // Contains finds the old path anywhere in the child's path, not only
                            // at its start.
                            if (newfilePath.Contains(guidFolderConversionMap[matchingGuid].oldFolderPath))
                            {
                                newfilePath = newfilePath.Replace(guidFolderConversionMap[matchingGuid].oldFolderPath,
                                                                  guidFolderConversionMap[matchingGuid].newFolderPath);
                                // int.Parse throws if the item had no BACKUPTIME property or a
                                // non-numeric one, which aborts the update.
                                gri.backupTime = int.Parse(guidFolderConversionMap[matchingGuid].backupTime);

                                //Update identifiers and SPObjectURL as path for all children has changed
                                foreach (var nm in gri.customProperties.nameValues)
                                {
                                    if (nm.name == DataColumns.SPObjectURL)
                                    {
                                        // Inside SPObjectURL, each occurrence of the folder's old
                                        // URL is replaced with its new URL.
                                        nm.value = nm.value.Replace(guidFolderConversionMap[matchingGuid].oldSPObjectURL,
                                                                    guidFolderConversionMap[matchingGuid].newSPObjectURL);
                                    }
                                }
                            }
                        }
                        // Only children whose path changed get a new turbo GUID: the lowercase
                        // SHA-256 hash of the old turbo GUID with the job ID appended. Example:
                        // "abc" and job 42 hash "abc42".
                        if (newfilePath != gri.filePath)
                        {
                            gri.filePath = newfilePath;
                            gri.turboGuid = gri.turboGuid + gri.jobId.ToString();
                            gri.turboGuid = DM2WebLib.CryptographyUtil.GetSha256Hash(gri.turboGuid, sha256Hash).ToLower();
                        }
                    }

                    // Every fetched result is converted and appended, whether its path changed or
                    // not.
                    updatedIndexItems.AddRange(parser.ConvertGResultItems(commonParams.commcellNumber, commonParams.jobID, commonParams.backupsetGUID,
                                               commonParams.appGUID, commonParams.viewID, commonParams.componentID, IndexedObjectResponse.searchResult.resultItem));
                    offset += 500;
                }
            }
            #endregion

            // QueryLayer is re-initialized without host info after paging and before DeleteItems
            // and InsertNewItems run.
            QueryLayer.Initialize();

            if (updatedIndexItems.Count > 0)
            {
                if (deleteItems.Count > 0)
                {
                    // req.indexItems is swapped to the delete items so DeleteItems uses this
                    // request's job ID, options and noCommit flag; it is set to the insert list
                    // afterwards.
                    req.indexItems = deleteItems;
                    getLogger().DebugLvl("SharePointIndexSearchCriteria:UpdatePath", 3,
                        "Deleting items that were moved count [{0}].", deleteItems.Count.ToString());
                    // Need to first delete older versions of items that are being moved
                    // Else both older version of file and the latest version will be restorable
                    // This is because item corresponding to the old index doc has already been updated
                    // (note we reuse the edge documents from old index to form new index)
                    DeleteItems(req);
                }

                // The insert gets the requested items together with every rewritten child.
                req.indexItems = updatedIndexItems;
                getLogger().DebugLvl("SharePointIndexSearchCriteria:UpdatePath", 3,
                        "Insert items count [{0}]", updatedIndexItems.Count.ToString());
                InsertNewItems(req);
            }
        }
    }
}
