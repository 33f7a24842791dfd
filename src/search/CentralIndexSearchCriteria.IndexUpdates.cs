/*
 * Builds and submits write operations for a search index: field updates, inserts, transactions,
 * hiding, purging and pruning of items, plus query builders for retention and data aging. Most
 * public entry points fill in the items of a CVCentralIndexItemReq, for example CONTENTID or
 * PARENT_GUID match keys and IS_VISIBLE values, and then hand the request to UpdateIndex.
 * UpdateIndex turns each item's oldProperties into a match query and its customProperties into
 * modified fields, and submits all items as one combined atomic update. Inserts and transactions
 * go through BuildInsertQuery, which first rewrites custom properties in AdjustCustomProperties to
 * derive IDs. Folder items (datatype 4) are expanded by GetChildFolderGuids, which walks
 * sub-folders recursively and changes QueryLayer's result settings as a side effect.
 */
using AppMsg;
using NameValueMap = AppMsg.NameValueMap;
using NameValueMaps = AppMsg.NameValueMaps;
using CIQueryLib;
using Pelvevel.Utils;
using Pelvevel.InfoRetrieval;
using DM2WebLib;
using DM2ContentIndexingMsg;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.IO;
using System.Net.Http;
using ConvertUtil;
using DM2WebLib.Utils;
using com.pelvevel.biz.legacy;
using XmlManagedMsg;
using System.Security.Cryptography;

namespace com.pelvevel.biz.search
{
    using DataType = IndexingV2.DataType;
    public partial class CentralIndexSearchCriteria:SolrBaseSearchCriteria
    {
        /// <summary>
        /// Builds one atomic update per item and sends them all in one submission. For each item,
        /// the match side combines APPID, the other oldProperties and an optional search group
        /// filter. CONTENTID or PARENT_GUID become a separate primary key clause, and
        /// customProperties become the modified fields. Folders with pass-down enabled also get a
        /// recursive update for their descendants. The request's items may be changed along the
        /// way, because a CONTENTID entry is added to oldProperties.
        /// </summary>
        public virtual void UpdateIndex(CVCentralIndexItemReq req, bool logQuery=true)
        {
            // Both checks run before any item is touched, so a bad request fails without partial
            // changes to its items.
            if (req.appId == null || req.appId.subclientId == 0) throw new Exception("Application ID is missing");
            if (req.indexingOptions == null) throw new Exception("Indexing option is missing in the request!");
            
            // These options apply to every item in the request: ticks are passed to each per-item
            // atomic update, and the version flag is passed to the final submission.
            bool increaseTicks = req.indexingOptions.increaseTicks;
            VersionFlags versionFlags = req.indexingOptions.versionFlag;
            List<string> queryList = new List<string>();
            foreach(var item in req.indexItems)
            {
                List<string> modifiedProperties = new List<string>();
                List<string> matchFiledList = new List<string>();
                //Add APPID field value to the query to be used for matching
                matchFiledList.Add(QueryLayer.BuildQuery("APPID", req.appId.subclientId.ToString(), Pelvevel.InfoRetrieval.QueryOperator.AND, false, false));
                string primaryKeyQuery = null;

                // Here APPID is written as a modified field as well as being used for matching.
                // Its value is built with BuildCustomQuery like any other custom property.
                if (IsCloudMode)   // We need to set the APPID field value in this case since in cloud mode the core selection doesn't depend on the APPID field. 
                {
                    NameValueMaps CustomProps = new NameValueMaps();
                    CustomProps.nameValues = new List<NameValueMap>();
                    CustomProps.nameValues.Add(new NameValueMap() { name = "APPID", value = apid.ToString() });
                    modifiedProperties.AddRange(BuildCustomQuery(CustomProps, false, true));
                }
                // Custom properties are added after the cloud-mode APPID entry, so both end up in
                // the same modified-field list.
                if (item.customProperties !=null && item.customProperties.nameValues != null)
                {
                    modifiedProperties.AddRange(BuildCustomQuery(item.customProperties, false, true));
                }

                // contentId stays empty unless a CONTENTID pair is found below. When it is set,
                // the folder pass-down matches children by PARENT_GUID equal to this value.
                string contentId = string.Empty;
                //In a standalone custom indexing search server, if the primary key is updated, the filter in the url may not guarantee the uniqueness of the item with the new primary key
                //So CONTENTID is used as the unique key in this case.
                if (!string.IsNullOrEmpty(item.guid))
                {
                    // The item itself is modified: oldProperties and its list are created if
                    // missing, and the guid is appended last. This means it is processed after any
                    // primary key pairs the caller already supplied.
                    item.oldProperties = item.oldProperties ?? new NameValueMaps();
                    item.oldProperties.nameValues = item.oldProperties.nameValues ?? new List<NameValueMap>();
                    item.oldProperties.nameValues.Add(new NameValueMap() { name = "CONTENTID", value = item.guid });
                }

                if (item.oldProperties != null && item.oldProperties.nameValues != null)
                {
                    // CONTENTID and PARENT_GUID both write primaryKeyQuery, so the last one in the
                    // list wins. Example: oldProperties [PARENT_GUID=p] with guid g becomes
                    // [PARENT_GUID=p, CONTENTID=g], so primaryKeyQuery ends as CONTENTID=g and
                    // contentId is g.
                    foreach(var pair in item.oldProperties.nameValues)
                    {
                        if(pair.name == "CONTENTID") 
                        { 
                            contentId = pair.value;
                            primaryKeyQuery = QueryLayer.BuildQuery(pair.name, pair.value, Pelvevel.InfoRetrieval.QueryOperator.AND, false, false);
                        }
                        else if (pair.name == "PARENT_GUID")
                        {
                            primaryKeyQuery = QueryLayer.BuildQuery(pair.name, pair.value, Pelvevel.InfoRetrieval.QueryOperator.AND, false, false);
                        }
                        else
                        {
                            // Pairs other than the two key fields go through BuildMatchQuery
                            // instead of the plain BuildQuery used for APPID and the keys.
                            matchFiledList.Add(BuildMatchQuery(pair.name, pair.value));
                        }
                    }
                }

                if (item.searchGroupFilter != null && item.searchGroupFilter.Any())
                {
                    CVSearchGroup searchGroup = new CVSearchGroup();
                    // searchGroupFilter holds serialized XML for a CVSearchGroup. It is
                    // deserialized and turned into one more clause in the match list.
                    searchGroup = (CVSearchGroup)XMLDecoder.Unserialize(item.searchGroupFilter, searchGroup);
                    matchFiledList.Add(BuildQueryForUpdateItem(searchGroup));
                }

                List<string> matchQueryList = new List<string>();
                if (matchFiledList.Count > 0)
                    matchQueryList.Add(QueryLayer.BuildQuery(matchFiledList, Pelvevel.InfoRetrieval.QueryOperator.OR));

                if (!string.IsNullOrEmpty(primaryKeyQuery))
                    matchQueryList.Add(primaryKeyQuery);

                // The final match is the OR-joined match-field group combined with the primary key
                // clause, when there is one, again with QueryOperator.OR.
                string matchQuery = QueryLayer.BuildQuery(matchQueryList, Pelvevel.InfoRetrieval.QueryOperator.OR);

                // The permission check runs on the exact match query that will be used, before the
                // item's update is queued. If it fails, no update from this request has been
                // submitted yet.
                if (req.indexingOptions.checkPermission) CanUserEdit(new PermissionInput { query = matchQuery, permType = PermissionCheckType.Item });

                queryList.Add(QueryLayer.BuildAtomicUpdateQuery(modifiedProperties, matchQuery, false, increaseTicks));

                // Only folder items (datatype 4) with a pass-down flag other than PASS_DOWN_NONE
                // get the extra recursive update.
                if (item.datatype == 4 && item.passDownFlag != PassDownFlag.PASS_DOWN_NONE)
                {
                    if(item.datatype == 4 && item.passDownFlag == PassDownFlag.PASS_DOWN_ONLY_TO_DIRECTLY_INHERITING_ITEMS)
                    {
                        // This clause is appended after the item's atomic update was already
                        // built, so it narrows only the recursive pass-down filter below. It
                        // limits the pass-down to items whose INHERIT_FROM_PARENT is true.
                        matchFiledList.Add(QueryLayer.BuildQuery("INHERIT_FROM_PARENT", TRUE_STRING, Pelvevel.InfoRetrieval.QueryOperator.AND, false, false));
                    }

                    string filterQuery = QueryLayer.BuildQuery(matchFiledList, Pelvevel.InfoRetrieval.QueryOperator.OR);
                    string matchDocumentQuery = primaryKeyQuery;
                    // When a CONTENTID was found, the recursive update starts from the documents
                    // whose PARENT_GUID is that id. Otherwise it falls back to the primary key
                    // clause, which may be null if no key pair was given.
                    if (!string.IsNullOrEmpty(contentId)) matchDocumentQuery = QueryLayer.BuildQuery("PARENT_GUID", contentId, Pelvevel.InfoRetrieval.QueryOperator.AND, false, false);
                    queryList.Add(QueryLayer.BuildRecursiveUpdateQuery(modifiedProperties, matchDocumentQuery, filterQuery, false, false));
                }
            }

            // All per-item queries, including the recursive ones, are merged into one update so
            // the whole request is sent to the index in one call.
            string query = QueryLayer.BuildFinalAtomicUpdateQuery(queryList.ToList<string>());
            // Rename operations ask for a quick commit so the new values show up soon. Every other
            // operation type leaves committing to a later step (NO_COMMIT).
            var commitoption = (req.opType == IndexOperationType.RENAME_ITEMS || req.opType == IndexOperationType.RENAME_STORE) ? CommitOption.QUICK : CommitOption.NO_COMMIT;
            SubmitUpdateQuery(query, commitoption, versionFlags,
                                                                Pelvevel.InfoRetrieval.Constants.EdgeOperationName.UPDATE_ITEM, logQuery);
        }

        /// <summary>
        /// Removes custom properties by marking each item's custom property list with
        /// ListOperationType.REMOVE and then running the normal UpdateIndex path. The same match
        /// rules apply as for an update.
        /// </summary>
        public void DeleteProperties(CVCentralIndexItemReq req)
        {
            if (req.appId == null || req.appId.subclientId == 0) throw new Exception("Application ID is missing");
            // Only this method checks indexItems for null before UpdateIndex iterates over it.
            if (req.indexItems == null) throw new ArgumentException("No item to update");

            foreach (CVCentralIndexItem item in req.indexItems)
            {
                // Items without custom properties are left unmarked but still go through
                // UpdateIndex with the rest of the request.
                if (item.customProperties != null) item.customProperties.opType = ListOperationType.REMOVE;
            }

            UpdateIndex(req, true);
        }

        /// <summary>
        /// Hides items by setting IS_VISIBLE to false, matched by CONTENTID when a guid is given.
        /// Folder items also cause every folder in their subtree to get a synthetic item matched by
        /// PARENT_GUID. This hides the direct children of each such folder, and so the whole tree
        /// below the folder.
        /// </summary>
        public void HideItems(CVCentralIndexItemReq req)
        {
            // This validates the instance's apid, not req.appId. UpdateIndex later applies its own
            // check on req.appId.subclientId.
            if (apid == 0 || req == null || req.indexItems == null || req.indexItems.Count == 0) throw new Exception("Invalid parameter");

            // Synthetic folder items are collected separately and appended after the loop, because
            // adding to req.indexItems during the foreach would throw InvalidOperationException.
            List<CVCentralIndexItem> folderItems = new List<CVCentralIndexItem>();
            foreach (CVCentralIndexItem currentItem in req.indexItems)
            {
                if (currentItem.oldProperties == null) currentItem.oldProperties = new NameValueMaps();
                if (currentItem.oldProperties.nameValues == null) currentItem.oldProperties.nameValues = new List<NameValueMap>();

                if (!string.IsNullOrEmpty(currentItem.guid))
                {
                    currentItem.oldProperties.nameValues.Add(new NameValueMap() { name = "CONTENTID", value = currentItem.guid });
                }

                if (currentItem.customProperties == null) currentItem.customProperties = new NameValueMaps();
                if (currentItem.customProperties.nameValues == null) currentItem.customProperties.nameValues = new List<NameValueMap>();
                currentItem.customProperties.nameValues.Add(new NameValueMap() { name = "IS_VISIBLE", value = FALSE_STRING });

                if (currentItem.datatype == 4)
                {
                    // GetChildFolderGuids returns the folder's own guid first, so the folder's
                    // direct children are hidden as well as those of its sub-folders.
                    List<string> childFolders = GetChildFolderGuids(currentItem.guid);
                    if (childFolders != null && childFolders.Count > 0)
                    {
                        foreach (string guid in childFolders)
                        {
                            CVCentralIndexItem newItem = new CVCentralIndexItem()
                            {
                                customProperties = new NameValueMaps()
                                {
                                    nameValues = new List<NameValueMap>()
                                },
                                oldProperties = new NameValueMaps()
                                {
                                    nameValues = new List<NameValueMap>()
                                }
                            };

                            newItem.oldProperties.nameValues.Add(new NameValueMap() { name = "PARENT_GUID", value = guid });
                            newItem.customProperties.nameValues.Add(new NameValueMap() { name = "IS_VISIBLE", value = FALSE_STRING });
                            folderItems.Add(newItem);
                        }
                    }
                }
            }
            // The synthetic items carry no guid and no datatype, so they do not trigger further
            // folder expansion or pass-down in UpdateIndex.
            req.indexItems.AddRange(folderItems);
            UpdateIndex(req, true);
        }
        public virtual void HideItemsByQuery(CVSearchReq req)
        {
        }

        /// <summary>
        /// Deletes items matched by CONTENTID and by any custom property pairs. For folders, it
        /// first deletes everything whose PARENT_GUID is the folder or one of its sub-folders, and
        /// then deletes all the items themselves in one query.
        /// </summary>
        public void PurgeItems(CVCentralIndexItemReq req)
        {
            if (apid == 0 || req == null || req.indexItems == null || req.indexItems.Count == 0) throw new Exception("Invalid parameter");

            List<string> internalInsertQueryList = new List<string>();

            foreach (CVCentralIndexItem item in req.indexItems)
            {
                List<string> queryElements = new List<string>();
                if (!string.IsNullOrEmpty(item.guid))
                {
                    queryElements.Add(QueryLayer.BuildQuery("CONTENTID", item.guid, Pelvevel.InfoRetrieval.QueryOperator.AND, false, false));
                }

                if (item.customProperties != null && item.customProperties.nameValues != null)
                {
                    foreach (var pair in item.customProperties.nameValues)
                    {
                        queryElements.Add(QueryLayer.BuildQuery(pair.name, pair.value, Pelvevel.InfoRetrieval.QueryOperator.AND, false, false));
                    }
                }

                // An item with neither a guid nor custom properties would give an empty match, so
                // the whole call stops with ArgumentException. Any child deletes already sent for
                // earlier folder items have already been submitted at that point.
                if (queryElements.Count == 0)
                {
                    throw new ArgumentException("Input argument missing");
                }
                internalInsertQueryList.Add(QueryLayer.BuildQuery(queryElements, Pelvevel.InfoRetrieval.QueryOperator.OR));

                if (item.datatype == 4)
                {
                    List<string> childFolders = GetChildFolderGuids(item.guid);
                    if (childFolders != null && childFolders.Count > 0)
                    {
                        // The PARENT_GUID list is split into chunks of at most 5000 values per
                        // delete query. Example: 12000 guids give ranges starting at 0, 5000 and
                        // 10000, and the last range holds 12000-10000 = 2000 guids. Exactly 5000
                        // guids go to the single-query branch.
                        if (childFolders.Count > 5000)
                        {
                            // Delete Docs in chunk of 5000.
                            for (int currentIndex = 0; currentIndex < childFolders.Count; currentIndex += 5000)
                            {
                                List<string> folders = childFolders.GetRange(currentIndex,
                                    ((childFolders.Count - currentIndex) > 5000) ? 5000 : (childFolders.Count - currentIndex));
                                SubmitDeleteQuery(QueryLayer.BuildQuery("PARENT_GUID", folders,
                                Pelvevel.InfoRetrieval.QueryOperator.AND, false, false), true, true);
                            }
                        }
                        else
                        {
                            SubmitDeleteQuery(QueryLayer.BuildQuery("PARENT_GUID", childFolders,
                                Pelvevel.InfoRetrieval.QueryOperator.AND, false, false), true, true);
                        }
                    }
                }
            }

            // The item-level delete runs last, after all descendant deletes for every folder item
            // in the request.
            SubmitDeleteQuery(QueryLayer.BuildQuery(internalInsertQueryList, Pelvevel.InfoRetrieval.QueryOperator.AND), true, true);
        }

        /// <summary>
        /// Reuses UpdateIndex to hide soft-deleted items. The caller's indexItems are replaced with
        /// two criteria items, one matching CISTATE soft deleted and one matching recursive soft
        /// deleted, and both set IS_VISIBLE to false. Any items the caller supplied are discarded.
        /// </summary>
        public void PruneDeletedItems(CVCentralIndexItemReq req)
        {
            if (apid == 0) throw new Exception("Application ID is missing");

            //Reusing transaction object to carry out Volume Retention/Data Aging parameters.
            req.indexItems = new List<CVCentralIndexItem>();
            //First Prune set, assumption: all soft deleted is for folder.
            CVCentralIndexItem currentCriteriaItem = new CVCentralIndexItem()
            {
                oldProperties = new NameValueMaps()
                {
                    nameValues = new List<NameValueMap>()
                },
                customProperties = new NameValueMaps()
                {
                    nameValues = new List<NameValueMap>()
                }
            };
            //Second Prune set, item oriented with folder criteria.
            CVCentralIndexItem currentCriteriaItemRD = new CVCentralIndexItem()
            {
                oldProperties = new NameValueMaps()
                {
                    nameValues = new List<NameValueMap>()
                },
                customProperties = new NameValueMaps()
                {
                    nameValues = new List<NameValueMap>()
                }
            };

            currentCriteriaItem.oldProperties.nameValues.Add(new NameValueMap() { name = "CISTATE", value = Constants.CI_STATE_SOFT_DELETED });
            currentCriteriaItem.customProperties.nameValues.Add(new NameValueMap() { name = "IS_VISIBLE", value = FALSE_STRING });

            currentCriteriaItemRD.oldProperties.nameValues.Add(new NameValueMap() { name = "CISTATE", value = Constants.CI_STATE_RECURSIVE_SOFT_DELETED });
            currentCriteriaItemRD.customProperties.nameValues.Add(new NameValueMap() { name = "IS_VISIBLE", value = FALSE_STRING });

            req.indexItems.Add(currentCriteriaItem);
            req.indexItems.Add(currentCriteriaItemRD);
            // Neither criteria item has a guid or a datatype, so UpdateIndex matches only on APPID
            // plus CISTATE and does no folder pass-down.
            UpdateIndex(req, true);
        }
        /// <summary>
        /// Returns the given folder guid followed by the guids of all folders below it, depth
        /// first. Example: folder A containing folder B, which contains folder C, gives [A, B, C],
        /// because the call for B returns [B, C].
        /// </summary>
        private List<string> GetChildFolderGuids(string folderGuid)
        {
            List<string> childGuids = new List<string>();
            List<string> searchItemList = new List<string>();
            // The starting folder is always included, so callers that use the list as PARENT_GUID
            // values also reach the folder's own direct children.
            childGuids.Add(folderGuid);
            // Query string to search all the items with a specific PARENT_GUID
            searchItemList.Add(QueryLayer.BuildQuery("PARENT_GUID", folderGuid, Pelvevel.InfoRetrieval.QueryOperator.AND, false, false));
            // The two clauses are joined with QueryOperator.OR by QueryLayer. The DATA_TYPE clause
            // restricts the search to document folders.
            searchItemList.Add(QueryLayer.BuildQuery("DATA_TYPE", ((int)DataType.DOCUMENT_FOLDER).ToString(), Pelvevel.InfoRetrieval.QueryOperator.AND, false, false));
            // These settings stay on the shared QueryLayer after this method returns, so later
            // queries on the same instance also run without highlighting or default facets and
            // fetch only CONTENTID.
            QueryLayer.EnableHighlighting = false;
            QueryLayer.EnableDefaultFacets = false;
            QueryLayer.Fields = new List<string>();
            QueryLayer.Fields.Add("CONTENTID");
            //Supports incremental searching using BatchQuery. See, The most efficient way to return all documents with Solr might be
            //http://lucidworks.com/blog/the-most-efficient-way-to-return-all-documents-with-solr/
            GResultItem currentResult = null;
            // BatchQuery pages through all results with Next instead of one size-limited request.
            // Each hit's documentId is expanded recursively, which starts a new BatchQuery for
            // every sub-folder.
            BatchQuery batchQuery = new BatchQuery(QueryLayer, QueryLayer.BuildQuery(searchItemList, Pelvevel.InfoRetrieval.QueryOperator.OR));
            while ((currentResult = batchQuery.Next()) != null)
            {
                childGuids.AddRange(GetChildFolderGuids(currentResult.documentId));
            }
            return childGuids;
        }
        /// <summary>
        /// Looks up CI_URL paths for the given CONTENTIDs and returns a map from documentId to
        /// filePath. It asks for at most as many rows as there are guids, and a repeated documentId
        /// keeps the last path seen.
        /// </summary>
        private Dictionary<string, string> FetchCurrentPaths(List<string> listGuids)
        {
            Dictionary<string, string> pathsDictionary = new Dictionary<string, string>();
            string query = QueryLayer.BuildQuery("CONTENTID", listGuids, Pelvevel.InfoRetrieval.QueryOperator.AND, false, false);
            // This replaces QueryLayer.Fields for later queries on the same instance as well.
            QueryLayer.Fields=new List<string>();
            QueryLayer.Fields.Add("CONTENTID");
            QueryLayer.Fields.Add("CI_URL");
            var response = QueryLayer.Execute(query, (uint)listGuids.Count);
            if (response != null && response.searchResult != null &&
                response.searchResult.resultItem != null && response.searchResult.resultItem.Count > 0)
            {
                foreach (var item in response.searchResult.resultItem)
                {
                    pathsDictionary[item.documentId] = item.filePath;
                }
            }
            return pathsDictionary;
        }
        /// <summary>
        /// Builds an insert query from the request and submits it. If a routing key is set, it is
        /// added to extraParams, and a dictionary passed in by the caller is modified in place. A
        /// null request does nothing.
        /// </summary>
        public virtual void InsertNewItems(CVCentralIndexItemReq req, bool skipNonBackupMetadata, bool logQuery = true, Dictionary<string, string> extraParams = null)
        {
            if (req != null)
            {
                string insertQuery = BuildInsertQuery(req, skipNonBackupMetadata);
                if (req.indexingOptions != null && req.indexingOptions.routingKey != null)
                {
                    if (extraParams == null)
                    {
                        extraParams = new Dictionary<string, string>();
                    }
                    extraParams[Pelvevel.InfoRetrieval.Constants.EdgeExtendedParams.ROUTING_KEY.ToString()] = req.indexingOptions.routingKey;
                }

                // Commit follows noCommit, versioning follows INSERT_FOR_VERSIONING, and
                // CREATE_OR_UPDATE_ON_MISMATCH turns on the create-or-update mode of
                // SubmitInsertQuery.
                SubmitInsertQuery ( insertQuery, !req.noCommit, (req.indexingOptions.versionFlag == VersionFlags.INSERT_FOR_VERSIONING),
                    req.indexingOptions.increaseTicks, (req.opType == IndexOperationType.CREATE_OR_UPDATE_ON_MISMATCH), logQuery, extraParams);
            }
        }

        // The moved items of a path update keep their non-backup metadata.
        public void InsertNewItems(CVCentralIndexItemReq req) => InsertNewItems(req, false);

        /// <summary>
        /// Submits the request's items under its transactionID. In cloud mode with
        /// INSERT_FOR_VERSIONING, the same items are sent twice: first with the flag downgraded to
        /// INSERT_FOR_SEARCH, then, after RepickServers(MASTER), rebuilt without skipping
        /// non-backup metadata.
        /// </summary>
        public virtual void SubmitTransaction(CVCentralIndexItemReq req)
        {
            if(req != null)
            {
                  if (string.IsNullOrEmpty(req.transactionID)) throw new ArgumentException("Transaction ID can not be null");

                bool explicitVersion = (req.indexingOptions.versionFlag == VersionFlags.INSERT_FOR_VERSIONING);
                if (IsCloudMode)
                {
                    if(explicitVersion)
                    {
                        // This changes the caller's request. After the call,
                        // req.indexingOptions.versionFlag reads INSERT_FOR_SEARCH even though
                        // explicitVersion kept the original value.
                        req.indexingOptions.versionFlag = VersionFlags.INSERT_FOR_SEARCH;
                    }
                }
                // Non-backup metadata is skipped for every operation type except SET_ACTIVE and
                // SET_INACTIVE.
                string insertQuery = BuildInsertQuery(req, req.opType != IndexOperationType.SET_ACTIVE && req.opType != IndexOperationType.SET_INACTIVE);
                bool toUpdate = (req.opType == IndexOperationType.UPDATE);
                SubmitTransactionQuery(insertQuery, req.transactionID, !req.noCommit, req.indexingOptions.versionFlag, toUpdate);
                if (IsCloudMode & explicitVersion)
                {
                    // RepickServers must run before the second submission so that it goes to the
                    // MASTER core servers rather than those used by the first submission.
                    this.RepickServers(AppMsg.IndexCoreType.MASTER);
                    // BuildInsertQuery runs AdjustCustomProperties again on customProperties the
                    // first build already replaced. The earlier dedup by name keeps the first
                    // value for each repeated name.
                    insertQuery = BuildInsertQuery(req, false);
                    SubmitTransactionQuery(insertQuery, req.transactionID, !req.noCommit, VersionFlags.INSERT_FOR_SEARCH, toUpdate);
                }
            }
        }

        /// <summary>
        /// Hook that decides whether BuildInsertQuery rewrites custom properties through
        /// AdjustCustomProperties. The default here is true for every request.
        /// </summary>
        protected virtual bool ShouldAdjustCustomPropertiesForInsert(CVCentralIndexItemReq req)
        {
            return true;
        }

        // Returns true if the insertion aka indexing only is supported only in the atomic update mode
        protected virtual bool IsAtomicUpdateForInsert()
        {
            // The default makes BuildInsertQuery pass atomic-update mode to BuildCustomQuery for
            // every item.
            return true;
        }

        /// <summary>
        /// Turns each item into one atomic update and merges them. Items with oldProperties are
        /// matched on those pairs plus APPID. Items without them get an empty match and true as the
        /// last BuildAtomicUpdateQuery argument. It returns an empty string when there are no
        /// items.
        /// </summary>
        private string BuildInsertQuery(CVCentralIndexItemReq req, bool skipNonBackupMetadata)
        {
            string insertQuery = string.Empty;
            List<string> internalInsertQueryList = new List<string>();
            if (req.indexItems != null)
            {
                foreach (CVCentralIndexItem item in req.indexItems)
                {
                    if (ShouldAdjustCustomPropertiesForInsert(req))
                    {
                        // This replaces the item's customProperties in the request itself, so the
                        // derived IDs and default flags stay on the item after this call.
                        item.customProperties = AdjustCustomProperties(item, req.opType == IndexOperationType.UPDATE);
                    }

                    List<string> insertOrUpdateFields = new List<string>();
                    bool useAtomicUpdate = IsAtomicUpdateForInsert();
                    List<string> modifiedProperties = BuildCustomQuery(item.customProperties, skipNonBackupMetadata, useAtomicUpdate);

                    if (item.oldProperties != null && item.oldProperties.nameValues != null && item.oldProperties.nameValues.Count > 0)
                    {
                        foreach (var pair in item.oldProperties.nameValues)
                        {
                            insertOrUpdateFields.Add(QueryLayer.BuildQuery(pair.name, pair.value, Pelvevel.InfoRetrieval.QueryOperator.AND, false, false));
                        }
                        // APPID uses the instance's apid and is added only when oldProperties has
                        // at least one pair, so items with no match pairs carry no APPID clause.
                        insertOrUpdateFields.Add(QueryLayer.BuildQuery("APPID", apid.ToString(), Pelvevel.InfoRetrieval.QueryOperator.AND, false, false));
                    }

                    if (insertOrUpdateFields.Count > 0)
                    {                        
                        string matchQueryStr = QueryLayer.BuildQuery(insertOrUpdateFields, Pelvevel.InfoRetrieval.QueryOperator.OR);
                        internalInsertQueryList.Add(QueryLayer.BuildAtomicUpdateQuery(modifiedProperties, matchQueryStr, false, false));
                    }
                    else
                    {
                        internalInsertQueryList.Add(QueryLayer.BuildAtomicUpdateQuery(modifiedProperties, string.Empty, false, true));
                    }
                }
            }
            if (internalInsertQueryList.Count > 0)
            {
                insertQuery = QueryLayer.BuildFinalAtomicUpdateQuery(internalInsertQueryList);
            }
            else Logger.DebugLvl("CentralIndexSearchCriteria:BuildInsertQuery", EvDebugDM2Wrapper.DEBUG_LEVEL2, "No items to insert, only commit will be called");

            return insertQuery;
        }
        /// <summary>
        /// Builds a combined atomic update where each item is matched on APPID from req.appId, plus
        /// its oldProperties. The oldProperties are used only when the item also has
        /// customProperties. An item without custom properties gives an update with no fields,
        /// matched on APPID alone.
        /// </summary>
        private string BuildUpdateQuery(CVCentralIndexItemReq req)
        {
            string query = null;
            if (req != null && req.indexItems != null)
            {
                List<string> internalInsertQueryList = new List<string>();
                foreach (CVCentralIndexItem item in req.indexItems)
                {
                    List<string> customPropItems = new List<string>();
                    List<string> matchFilter = new List<string>();
                    matchFilter.Add(QueryLayer.BuildQuery("APPID", req.appId.subclientId.ToString(), Pelvevel.InfoRetrieval.QueryOperator.AND, false, false));
                    if (item.customProperties != null && item.customProperties.nameValues != null)
                    {
                        // Non-backup metadata is skipped here (true), and the fields are built in
                        // atomic-update mode.
                        customPropItems = BuildCustomQuery(item.customProperties, true, true);
                        if (item.oldProperties != null && item.oldProperties.nameValues != null)
                        {
                            foreach (var pair in item.oldProperties.nameValues)
                            {
                                matchFilter.Add(QueryLayer.BuildQuery(pair.name, pair.value, Pelvevel.InfoRetrieval.QueryOperator.AND, false, false));
                            }
                        }
                    }
                    string matchQueryStr = QueryLayer.BuildQuery(matchFilter, Pelvevel.InfoRetrieval.QueryOperator.OR);

                    internalInsertQueryList.Add(QueryLayer.BuildAtomicUpdateQuery(customPropItems, matchQueryStr, false, false));
                }
                query = QueryLayer.BuildFinalAtomicUpdateQuery(internalInsertQueryList.ToList<string>());
            }
            return query;
        }

        /// <summary>
        /// Returns a new property list: names are deduplicated with the first value kept, IDs are
        /// derived from a URL when no primary key is present, and defaults are added for fresh
        /// inserts. Example: [url=a, url=b] keeps only url=a. The item's oldProperties may also be
        /// changed in update mode.
        /// </summary>
        private NameValueMaps AdjustCustomProperties(CVCentralIndexItem item, bool updateMode)
        {
            NameValueMaps adjustedProperties = item.customProperties;
            NameValueMaps alternatedCustomProperties = new NameValueMaps()
            {
                nameValues = new List<NameValueMap>()
            };

            if (adjustedProperties != null && adjustedProperties.nameValues != null && adjustedProperties.nameValues.Count > 0)
            {
                Dictionary<string, string> pairMap = new Dictionary<string, string>();
                foreach (var pair in adjustedProperties.nameValues)
                {
                    //primary key might be specified in custom properties, remove duplicates
                    if (!pairMap.ContainsKey(pair.name))
                    {
                        pairMap[pair.name] = pair.value;
                        alternatedCustomProperties.nameValues.Add(new NameValueMap()
                        {
                            name = pair.name,
                            value = pair.value,
                            values = pair.values
                        });
                    }
                }
                
                // If primary key is not specified, try to use url to build an unique id
                if (!QueryLayer.PrimaryKeys.Intersect(pairMap.Keys).Any() && item.oldProperties == null)
                {
                    NameValueMaps idAlternatives = new NameValueMaps()
                    {
                        nameValues = new List<NameValueMap>()
                    };
                    string cvTurboGuid = null;
                    // Lower case (url and cvturboguid) is used due to Solr indexing schema
                    string resourceName = pairMap.ContainsKey("url") ? pairMap["url"] :
                        pairMap.ContainsKey("FAST_URL") ? pairMap["FAST_URL"] : String.Empty;
                    
                    if (String.IsNullOrEmpty(resourceName))
                    {
                        //Use the old plugin data if exists
                        resourceName = pairMap.ContainsKey("CI_URL") ? pairMap["CI_URL"] : String.Empty;
                    }
                    if (!string.IsNullOrEmpty(resourceName))
                    {
                        // CONTENTID comes from the resource name, and PARENT_GUID comes from its
                        // directory name, so items in the same directory share a PARENT_GUID.
                        // pairMap gets the CONTENTID so the turbo GUID below can use it.
                        string contentGuid = CreateGUID(resourceName, true);
                        idAlternatives.nameValues.Add(new NameValueMap() { name = "CONTENTID", value = contentGuid });
                        pairMap["CONTENTID"] = contentGuid;

                        if (!pairMap.ContainsKey("PARENT_GUID") && !pairMap.ContainsKey("parentguid"))
                        {
                            idAlternatives.nameValues.Add(new NameValueMap() { name = "PARENT_GUID", value = CreateGUID(pathImpl.GetDirectoryName(resourceName), true) });
                        }

                        if (!pairMap.ContainsKey("cvturboguid") && !pairMap.ContainsKey("CV_TURBO_GUID"))
                        {
                            // Lower case is used due to Solr indexing schema, szkb is mandatory for update calls and mtm (modify time) is optional
                            // MODIFIEDTIME is the alternative to mtm and SIZEINKB is the alternative to szkb
                            string itemSizeString = pairMap.ContainsKey("szkb") ? pairMap["szkb"] :
                                    pairMap.ContainsKey("SIZEINKB") ? pairMap["SIZEINKB"] : String.Empty;
                            // itemMTime stays 0 when MODIFIEDTIME is missing or not an integer,
                            // because TryParse writes 0 on failure. That sends the code on to the
                            // mtm value.
                            int itemMTime = 0;
                            string itemMTimeString = pairMap.ContainsKey("MODIFIEDTIME") ? pairMap["MODIFIEDTIME"] : string.Empty;
                            if (!string.IsNullOrEmpty(itemMTimeString))
                            {
                                int.TryParse(itemMTimeString, out itemMTime);
                            }
                            //VC will push mtm as UTC date time instead of unixtime, so let us extract it as unix time (e.g. mtm = "2015-4-23T21:42:14Z;)
                            if (itemMTime == 0)
                            {
                                 string mtm = pairMap.ContainsKey("mtm") ? pairMap["mtm"] : String.Empty;
                                 if (!string.IsNullOrEmpty(mtm))
                                 {
                                    CultureInfo provider = CultureInfo.InvariantCulture;
                                    string[] dateFormats = {"yyyy-M-dTH:m:sZ", "yyyy-MM-ddThh:mm:ssZ"};
                                    // ParseExact accepts only the two listed invariant-culture
                                    // formats and throws FormatException for any other mtm text.
                                    itemMTime = Helpers.DateTimeToUnixTime(DateTime.ParseExact(mtm, dateFormats, provider, DateTimeStyles.None));
                                 }
                            }
                            // If the size or the time is missing, a CreateGUID(null, false) value
                            // is used instead. Otherwise the turbo GUID comes from CONTENTID, the
                            // Unix mtime and the size, and long.Parse throws if the size text is
                            // not numeric.
                            cvTurboGuid = (String.IsNullOrEmpty(itemSizeString) || (itemMTime == 0)) ? CreateGUID(null, false)
                                : DM2WebLib.Utilities.GenerateturboGUID(pairMap["CONTENTID"], itemMTime, long.Parse(itemSizeString));
                            idAlternatives.nameValues.Add(new NameValueMap() { name = "CV_TURBO_GUID", value = cvTurboGuid });
                        }
                    }
                    
                    // In update mode with a turbo GUID, the GUID becomes a match pair in
                    // oldProperties and the derived CONTENTID and PARENT_GUID are dropped.
                    // Otherwise all derived IDs are added as custom properties to be written.
                    if (updateMode && !string.IsNullOrWhiteSpace(cvTurboGuid))
                    {
                        item.oldProperties = item.oldProperties ?? new NameValueMaps();
                        item.oldProperties.nameValues = item.oldProperties.nameValues ?? new List<NameValueMap>();
                        item.oldProperties.nameValues.Add(new NameValueMap() { name = "CV_TURBO_GUID", value = cvTurboGuid });
                    }
                    else
                    {
                        alternatedCustomProperties.nameValues.AddRange(idAlternatives.nameValues);
                    }
                }

                // The defaults below apply only to fresh inserts, so updates never overwrite the
                // stored IS_VISIBLE or CI_STATUS.
                if(!updateMode)
                {
                    // Fresh insert sets IS_VISIBLE flag to true while updating keeps the current value as it is                        
                    if (!pairMap.ContainsKey("IS_VISIBLE") && !pairMap.ContainsKey("visible"))
                    {
                        // IS_VISIBLE is set to true only when AFILEID or afid is present. Without
                        // either, no visibility field is added.
                        if (pairMap.ContainsKey("AFILEID") || pairMap.ContainsKey("afid")) // Make sure only files are visible by default not directories
                        {
                            alternatedCustomProperties.nameValues.Add(new NameValueMap() { name = "IS_VISIBLE", value = TRUE_STRING });
                        }
                    }

                    // Fresh insert sets CI_STATUS to 0 while updating keeps the current value as it is
                    if (!pairMap.ContainsKey("CI_STATUS") && !pairMap.ContainsKey("cistatus") && !pairMap.ContainsKey("ContentIndexingStatus"))
                    {
                        alternatedCustomProperties.nameValues.Add(new NameValueMap() { name = "CI_STATUS", value = ((int)CI_STATUS.READY).ToString() });
                    }
                }
            }
            return alternatedCustomProperties;
        }

        /// <summary>
        /// Returns the lowercase hex MD5 of the input with trailing slashes and backslashes removed
        /// and the instance's apid appended. The ASCII encoding used turns any non-ASCII character
        /// into '?' before hashing. Null or empty input returns the initial value unchanged.
        /// </summary>
        private string GetHashCode(string input)
        {
            // Creates Unique 32 char hashcode of URL.
            string hashCode = "5";
            if (!string.IsNullOrEmpty(input))
            {
                //Remove any / or \ at the end of the URL.
                input = input.TrimEnd('\\', '/');
                //Adding Proxy id to string.
                input += apid.ToString();
                using (MD5 md5Hash = MD5.Create())
                {
                    byte[] urlBytes = Encoding.ASCII.GetBytes(input);
                    byte[] md5Bytes = md5Hash.ComputeHash(urlBytes);
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < md5Bytes.Length; i++)
                    {
                        sb.Append(md5Bytes[i].ToString("X2"));
                    }
                    /*Convert Uppercase hex to Lowercase seems makes difference when using Solr as HashFunction check does not work for Sub clients indexed by CI Plugin*/
                    hashCode = sb.ToString().ToLower();
                }
            }
            return hashCode;
        }

        protected string BuildExcludeRootFolderQuery()
        {
            // Builds a clause with QueryOperator.NOT on PARENT_GUID equal to the sync root guid,
            // for combining with other queries.
            return QueryLayer.BuildQuery("PARENT_GUID", Constants.SYNC_ROOT_GUID, Pelvevel.InfoRetrieval.QueryOperator.NOT, false, false);
        }

        protected virtual string GetVersionFieldForRetention()
        {
            // The default field that version retention compares against. Subclasses can return a
            // different date field.
            return "DATE_ADDED";
        }

        /// <summary>
        /// Returns the Unix time, as a string, of the local current time minus the given number of
        /// days. Example: days = 7 gives now minus 7 days, or now minus 7 minutes when the
        /// ConsiderRetentionDaysAsMinutes setting is true.
        /// </summary>
        protected string GetRetentionTime(int days)
        {
            bool propertyValue = dmConf.GetWebSearchServerRegistrySettingAsBoolean("ConsiderRetentionDaysAsMinutes", false);
            // The day-based value is always computed first and then replaced when the setting is
            // on.
            string epochTime = Helpers.DateTimeToUnixTimeAsString(DateTime.Now.AddDays(-1 * days));
            if (propertyValue)
            {
                GlobalInitializer.getLogger().DebugLvl("GetRetentionTime", EvDebugDM2Wrapper.DEBUG_LEVEL1, "Webserver registry [{0}] is true. So considering Retention Days as Minutes", "ConsiderRetentionDaysAsMinutes");
                epochTime = Helpers.DateTimeToUnixTimeAsString(DateTime.Now.AddMinutes(-1 * days));
            }

            return epochTime;
        }

        protected virtual string BuildRetentionQueryForDeletedItems(int days)
        {
            string epochTime = GetRetentionTime(days);
            // The range has an empty lower bound and the formatted cutoff as its upper bound on
            // DATE_DELETED.
            return QueryLayer.BuildRangeQuery("DATE_DELETED", String.Empty, GetFormattedTime(epochTime), false, false);
        }

        protected virtual string BuildRetentionQueryForVersions(int days)
        {
            string epochTime = GetRetentionTime(days);
            // Same range shape as for deleted items, but on the field chosen by
            // GetVersionFieldForRetention.
            return QueryLayer.BuildRangeQuery(GetVersionFieldForRetention(), String.Empty, GetFormattedTime(epochTime), false, false);
        }

        /// <summary>
        /// Builds the data-aging delete query. Each item's custom property pairs are OR-joined into
        /// one rule, all rules are AND-joined, and the result is OR-joined with APPID and, when a
        /// safety check is needed, an IS_VISIBLE false clause. Example: two items with one pair
        /// each give two rules in the AND group.
        /// </summary>
        protected virtual string BuildDataAgingQuery(CVCentralIndexItemReq req)
        {
            List<string> query = new List<string>();
            query.Add(QueryLayer.BuildQuery("APPID", apid.ToString(), Pelvevel.InfoRetrieval.QueryOperator.AND, false, false));
            if (IsSafetyCheckNeeded(req))
            {
                query.Add(QueryLayer.BuildQuery("IS_VISIBLE", FALSE_STRING, Pelvevel.InfoRetrieval.QueryOperator.AND, false, false));
            }

            List<string> rules = new List<string>();
            foreach (CVCentralIndexItem item in req.indexItems)
            {
                // Every item must carry at least one rule pair. Otherwise the whole query is
                // rejected before anything is deleted.
                if (item.customProperties == null || item.customProperties.nameValues.Count == 0)
                {
                    throw new ArgumentException("No rules specified");
                }

                List<string> singleRuleInfo = new List<string>();
                foreach (var pair in item.customProperties.nameValues)
                {
                    singleRuleInfo.Add(QueryLayer.BuildQuery(pair.name, pair.value, Pelvevel.InfoRetrieval.QueryOperator.AND, false, false));
                }
                rules.Add(QueryLayer.BuildQuery(singleRuleInfo, Pelvevel.InfoRetrieval.QueryOperator.OR));
            }
            query.Add(QueryLayer.BuildQuery(rules, Pelvevel.InfoRetrieval.QueryOperator.AND));

            return QueryLayer.BuildQuery(query, Pelvevel.InfoRetrieval.QueryOperator.OR);
        }
        /// <summary>
        /// Builds a list with only the APPID clause from req.appId, joined with QueryOperator.OR.
        /// </summary>
        protected virtual string BuildDataAgingDeleteSubclientQuery(CVCentralIndexItemReq req)
        {
            List<string> query = new List<string>();
            query.Add(QueryLayer.BuildQuery("APPID", req.appId.subclientId.ToString(), Pelvevel.InfoRetrieval.QueryOperator.AND, false, false));
            return QueryLayer.BuildQuery(query, Pelvevel.InfoRetrieval.QueryOperator.OR);
        }
        /// <summary>
        /// Starts from needSafetyCheckForDataAging. When it is on and the request has a transaction
        /// ID and a positive jobId, the job token is validated and the check is switched off.
        /// Example: jobId 0 leaves the check on, so the IS_VISIBLE false clause is kept.
        /// </summary>
        private bool IsSafetyCheckNeeded(CVCentralIndexItemReq req)
        {
            bool isSafetyCheckNeeded = needSafetyCheckForDataAging;
            if (needSafetyCheckForDataAging && !string.IsNullOrWhiteSpace(req.transactionID) && req.jobId > 0)
            {
                bool valid = false;
                string validationResult = string.Empty;
                CVManaged.JobManagerHelperManaged jobManager = new CVManaged.JobManagerHelperManaged();
                // A nonzero return code or valid == false throws, so a bad token stops data aging
                // instead of falling back to the safety check.
                if (jobManager.validateJobToken((long)req.jobId, req.transactionID, ref valid, ref validationResult) != 0 || !valid)
                {
                    throw new Exception(string.Format("Job token[{0}] is not valid for job[{1}], error:[{2}]", req.transactionID, req.jobId, validationResult));
                }
                isSafetyCheckNeeded = false;
            }
            Logger.DebugLvl("CentralIndexSearchCriteria:IsSafetyCheckNeeded", EvDebugDM2Wrapper.DEBUG_LEVEL2, $"Need safety check:{isSafetyCheckNeeded}");
            return isSafetyCheckNeeded;
        }

        /// <summary>
        /// Runs the same delete query twice. It goes first to the current servers, which the log
        /// calls the latest core, and then, after RepickServers(MASTER), to the version core. If
        /// the first delete throws, the version core is not touched.
        /// </summary>
        protected virtual void PerformDataAgingOperation(CVCentralIndexItemReq req)
        {
            string query = BuildDataAgingQuery(req);
            SubmitDeleteQuery(query, true, false);

            GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteira:PerformDataAgingOperation", EvDebugDM2Wrapper.DEBUG_LEVEL2, "Successfully deleted items from latest core. Submitting delete to version core");

            RepickServers(AppMsg.IndexCoreType.MASTER);
            SubmitDeleteQuery(query, true, false);

            GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteira:PerformDataAgingOperation", EvDebugDM2Wrapper.DEBUG_LEVEL2, "Successfully deleted items from version core");
        }
    }
}
