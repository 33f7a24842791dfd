/*
 * Specialises the file-system index criteria for one subclient (apid) of a cloud drive workload.
 * It picks the query layer type, rewrites indexed paths when folders are renamed or moved,
 * soft-deletes items, hides expired deleted items for retention, gathers size and count
 * statistics, and widens searches to parent and child items. Most operations share one QueryLayer:
 * they set its Fields, collapse filter and query filter, then execute a search or submit an atomic
 * update, so state set by one step is read by the next. UpdatePath ends by calling DeleteItems and
 * InsertNewItems. InitiateSearch uses the flags set by HandleSearchParameter and runs its graph
 * queries through fresh instances of this class built from copies of the request.
 */
namespace com.pelvevel.biz.search
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Security.Cryptography;
    using Pelvevel.InfoRetrieval;
    using IRBooleanOperator = DM2ContentIndexingMsg.IRBooleanOperator;
    using static Pelvevel.InfoRetrieval.Constants;
    using Constants = Pelvevel.InfoRetrieval.Constants;
    using Pelvevel.Utils;
    using CV.WebLib.Constants;
    using DM2ContentIndexingMsg;
    using AppMsg;
    using NameValueMap = AppMsg.NameValueMap;
    using NameValueMaps = AppMsg.NameValueMaps;
    using IDXUtils;
    using DM2WebLib;
    using XmlManagedMsg;
    using databrowseMsg;

    /// <summary>
    /// Nearly every query here is scoped to this.apid through SEARCH_APPID_FIELD, so one instance
    /// only reads and changes documents of its own subclient.
    /// </summary>
    public class OneDriveIndexSearchCriteria : FSIndexSearchCriteria
    {
        // The OneDrive index log, as the criteria write to it (this.OneDriveIndexLogger).
        protected OneDriveIndexLog OneDriveIndexLogger = new OneDriveIndexLog();

        /// <summary>
        /// Set from the INCLUDE_PARENT_RECURSIVE search parameter. When true, InitiateSearch
        /// replaces the base search with parent and child graph queries. The helper instances it
        /// spawns force this back to false, so they run a plain base search and do not recurse
        /// again.
        /// </summary>
        private bool includeParentRecursive;

        /// <summary>
        /// Set from INCLUDE_ALL_VERSIONS and read only when includeParentRecursive is true. It
        /// splits the child lookup into a latest-version folders query and an all-versions files
        /// query instead of a single combined one.
        /// </summary>
        private bool includeAllVersions;

        /// <summary>
        /// OneDrive index search criteria constructor
        /// <param name="apid">subclient apid</param>
        /// <param name="listOfCIServer">Central index server list</param>
        /// </summary>
        public OneDriveIndexSearchCriteria(int apid, List<CIServer> listOfCIServer)
            : base(apid, listOfCIServer)
        {
        }

        /// <summary>
        /// OneDrive index search criteria constructor
        /// </summary>
        public OneDriveIndexSearchCriteria()
            : base()
        {
        }

        /// <summary>
        /// Starts from Edge and returns CloudEdge only when the first server passes all three
        /// tests: a positive dataSourceId, a serverType of Office365 or Azure, and a
        /// multiNodeDataSourceId of zero. For example, an Azure server with dataSourceId 5 and
        /// multiNodeDataSourceId 3 stays Edge. Any servers after index 0 are never examined.
        /// </summary>
        protected internal override Pelvevel.InfoRetrieval.QueryLayerType GetQueryLayerType()
        {
            Pelvevel.InfoRetrieval.QueryLayerType queryLayerType = QueryLayerType.Edge;
            // With a null servers list the null-conditional Count is null, and null > 0 is false,
            // so the method falls through to Edge instead of throwing.
            if (this.servers?.Count > 0 && this.servers[0].dataSourceId > 0)
            {
                if (this.servers[0].serverType == CloudServerType.Office365 ||
                    this.servers[0].serverType == CloudServerType.Azure)
                {
                    if (this.servers[0].multiNodeDataSourceId == 0)
                    {
                        queryLayerType = QueryLayerType.CloudEdge;
                    }
                }
            }

            return queryLayerType;
        }

        /// <summary>
        /// Submit the retention update query to update the retention fields for the items
        /// </summary>
        /// <param name="updateString">This update query will update the retention fields</param>
        /// <param name="commit">Commit the query or not</param>
        /// <returns>Number of updated rows</returns>
        protected long SubmitRetentionUpdateQuery(string updateString, bool commit)
        {
            string traceTag = "OneDriveIndexSearchCriteria:SubmitRetentionUpdateQuery";
            // The commit flag travels as the string form of the bool ("True" or "False") under the
            // ignoreRoot extended parameter; it is not passed as a separate commit argument.
            // ProcessRetentionRules always passes false.
            Dictionary<string, string> extraParams = new Dictionary<string, string>() { { EdgeExtendedParams.ignoreRoot.ToString(), commit.ToString() } };
            CVSearchResp response = QueryLayer.UpdateDocuments(updateString, extraParams);
            OneDriveIndexLogger.debug(traceTag, "Retention atomic update query{0}", updateString);
            OneDriveIndexLogger.debug(traceTag, "Atomic update Total Hits: {0}, UpdatedRows: {1}", response.proccessingInfo.totalHits, response.proccessingInfo.updatedRows);
            // The caller receives the backend's updatedRows count; totalHits is only logged.
            return response.proccessingInfo.updatedRows;
        }

        #region Operations

        /// <summary>
        /// Returns null outside cloud mode or when indexRoutingKey is null or empty. Otherwise it
        /// returns a new StringBuilder seeded with the key, so a caller can append to it without
        /// touching the field.
        /// </summary>
        protected override StringBuilder GetCloudRoutingKey()
        {
            StringBuilder cloudRoutingKey = null;
            if (IsCloudMode)
            {
                cloudRoutingKey = string.IsNullOrEmpty(this.indexRoutingKey) ? null : new StringBuilder(this.indexRoutingKey);
            }
            return cloudRoutingKey;
        }

        /// <summary>
        /// Same rule as GetCloudRoutingKey, applied to searches: null unless cloud mode is on and a
        /// routing key is set.
        /// </summary>
        protected override StringBuilder GetCloudRoutingKeyForSearch()
        {
            StringBuilder cloudRoutingKey = null;
            if (IsCloudMode)
            {
                cloudRoutingKey = string.IsNullOrEmpty(this.indexRoutingKey) ? null : new StringBuilder(this.indexRoutingKey);
            }
            return cloudRoutingKey;
        }

        /// <summary>
        /// Update the index with the specified changes
        /// </summary>
        /// <param name="req"> Update request</param>
        /// <param name="excludeDeletedItems">exclude deleted items while updating</param>
        /// <param name="copyPermissions">copy permission or not</param>
        public override void UpdatePath(CVCentralIndexItemReq req, bool excludeDeletedItems = false, bool copyPermissions = false)
        {
            // Runs in five phases. It gathers the distinct GUIDs with their rename data, looks up
            // the newest indexed folder document for each GUID, and queues moved folders for
            // soft-delete. It then pages through all descendants of those folders and rewrites
            // their paths. Finally it soft-deletes the queued folders and re-inserts the request
            // items together with the rewritten descendants. guidsForRequest is reused: first it
            // holds the requested GUIDs, later only those found in the index.
            List<string> guidsForRequest = new List<string>();

            // Keyed by item GUID. Each entry collects the request's backupTime, new parent GUID
            // and new path, and later the old path read back from the index.
            Dictionary<string, OneDriveIndexItemRenameParam> renameParams = new Dictionary<string, OneDriveIndexItemRenameParam>();
            List<CVCentralIndexItem> newItemsList = req.indexItems;
            List<CVCentralIndexItem> deleteItemsList = new List<CVCentralIndexItem>();
            // These values are shared by every item rather than kept per item. Each matching
            // property overwrites them, so the last item that carries one wins. If no item carries
            // a value, it keeps the default of 0 or an empty string.
            uint commCellNo = 0;
            long jobId = 0;
            string backupSetGUID = "";
            string idxViewId = "";
            string idxComponentId = "";
            string srcApplicationGUID = "";

            foreach (CVCentralIndexItem item in newItemsList)
            {
                this.OneDriveIndexLogger.debug("OneDriveIndexSearchCriteria:UpdatePath", "Updating the item with object guid [{0}] with path [{1}]", new object[] { item.guid, item.itemPath });

                // Items without a GUID cannot be matched to an indexed folder, so they are logged
                // and skipped. They also stay out of renameParams.
                if (string.IsNullOrWhiteSpace(item.guid))
                {
                    this.OneDriveIndexLogger.error("OneDriveIndexSearchCriteria:UpdatePath", "Cannot update the item with no GUID specified");
                    continue;
                }

                // Only the first occurrence of a GUID is used; later duplicates keep none of their
                // rename data. The List.Contains check is a linear scan.
                if (guidsForRequest.Contains(item.guid))
                {
                    this.OneDriveIndexLogger.info("OneDriveIndexSearchCriteria:UpdatePath", "Ignoring this item [{0}] as same guid has already been added", new object[] { item.guid });
                    continue;
                }
               
                guidsForRequest.Add(item.guid);
                renameParams[item.guid] = new OneDriveIndexItemRenameParam();
                foreach (NameValueMap nameValue in item.customProperties.nameValues)
                {
                    switch (nameValue.name)
                    {
                        case "COMMCELLNO":
                            {
                                // The value is parsed as a signed int and then cast to uint;
                                // int.Parse throws FormatException on non-numeric text.
                                commCellNo = (uint)int.Parse(nameValue.value);
                                break;
                            }
                        case "JOBID":
                            {
                                jobId = long.Parse(nameValue.value);
                                break;
                            }
                        case "BACKUPSET_GUID":
                            {
                                backupSetGUID = nameValue.value;
                                break;
                            }
                        case "IdxViewId":
                            {
                                idxViewId = nameValue.value;
                                break;
                            }
                        case "IdxComponentId":
                            {
                                idxComponentId = nameValue.value;
                                break;
                            }
                        case "SRC_APP_GUID":
                            {
                                srcApplicationGUID = nameValue.value;
                                break;
                            }
                        case "BACKUPTIME":
                            {
                                // Kept as a string here. It is later parsed with int.Parse for the
                                // descendant rewrite and used verbatim as DATE_DELETED for moved
                                // folders.
                                renameParams[item.guid].backupTime = nameValue.value;
                                break;
                            }
                        case "PARENT_GUID":
                            {
                                // Compared later with the indexed parentGuid of the folder to tell
                                // a move (parent changed) from a rename in place.
                                renameParams[item.guid].newParentGUID = nameValue.value;
                                break;
                            }
                    }
                }
                // The request's path becomes the replacement prefix for every descendant path that
                // contains the folder's old path.
                renameParams[item.guid].newFolderPath = item.itemPath;
            }

            List<string> queryList = new List<string>();

            // The lookup combines the requested GUIDs (ORed), the folder datatype and the apid. A
            // requested GUID that belongs to a file therefore finds no document, gets no
            // oldFolderPath and never triggers a descendant rewrite.
            queryList.Add(this.QueryLayer.BuildQuery(Constants.SEARCH_GUID_FIELD,
                                guidsForRequest, QueryOperator.OP_BOOL_OR));

            queryList.Add(this.QueryLayer.BuildQuery(Constants.SEARCH_DATATYPE_FIELD,
                                ((int)FileFoldersDataTypes.Folder).ToString(), QueryOperator.OP_BOOL_AND));
            queryList.Add(this.QueryLayer.BuildQuery(Constants.SEARCH_APPID_FIELD,
                                this.apid.ToString(), QueryOperator.OP_BOOL_AND));
            // The filter-caching flag is set before the collapse filter is built. The collapse
            // keeps one document per GUID, ordered by BACKUPTIME descending, so each folder
            // contributes only its newest version.
            this.QueryLayer.CacheSolrFilters = true;
            this.QueryLayer.BuildCollapseQueryFilter(Constants.SEARCH_GUID_FIELD, "BACKUPTIME desc", NullPolicy.Default);

            // Limits the returned fields. Parent GUID is needed for the move test and the path
            // fields for oldFolderPath.
            this.QueryLayer.Fields = new List<string>() 
                    {
                        Pelvevel.InfoRetrieval.Constants.SEARCH_URL_STRING,
                        Pelvevel.InfoRetrieval.Constants.SEARCH_FILETITLE_STRING,
                        Pelvevel.InfoRetrieval.Constants.SEARCH_FOLDER_NAME_STRING,
                        Pelvevel.InfoRetrieval.Constants.SEARCH_DATATYPE_FIELD,
                        Pelvevel.InfoRetrieval.Constants.SEARCH_APPID_FIELD,
                        Pelvevel.InfoRetrieval.Constants.SEARCH_RESULT_BACKUPTIME,
                        Pelvevel.InfoRetrieval.Constants.SEARCH_GUID_FIELD,
                        Pelvevel.InfoRetrieval.Constants.SEARCH_PARENT_GUID
                    };

            // Rows equal the number of requested GUIDs, at offset 0. With one collapsed document
            // per GUID, every match fits in this single page.
            CVSearchResp oldItemResponse = this.QueryLayer.Execute(this.QueryLayer.BuildQuery(queryList, QueryOperator.OP_BOOL_AND),
                (uint)guidsForRequest.Count, 0);
            // From here on the list holds only the GUIDs that were found as indexed folders. These
            // are the seeds of the descendant query.
            guidsForRequest.Clear();
            foreach (var result in oldItemResponse.searchResult.resultItem)
            {
                foreach (var nameValue in result.customProperties.nameValues)
                {
                    if (nameValue.name == Constants.SEARCH_GUID_FIELD)
                    {
                        string guid = nameValue.value;
                        // The renameParams indexer is safe here because the returned GUID came
                        // from a query built on renameParams' own keys.
                        renameParams[guid].oldFolderPath = result.filePath;

                        //  if changes are just name no need to add to delete query we can just tweak the document itself
                        if (renameParams[guid].newParentGUID != result.parentGuid)
                        {
                            // A moved folder's old document is queued for soft-delete, with
                            // DATE_DELETED set to the request's backup time. Example: folder X
                            // moves from parent P1 to P2, so newParentGUID P2 differs from indexed
                            // parentGuid P1 and X is queued. A rename under P1 is not queued.
                            CVCentralIndexItem itemForDelete = new CVCentralIndexItem();
                            itemForDelete.guid = guid;
                            itemForDelete.datatype = result.dataType;
                            itemForDelete.itemPath = result.filePath;
							itemForDelete.customProperties = new NameValueMaps();
                            List<NameValueMap> nameValueProperties = new List<NameValueMap>();
                            NameValueMap deleteReason = new NameValueMap();
                            deleteReason.name = "DATE_DELETED";
                            deleteReason.value = renameParams[guid].backupTime;
                            nameValueProperties.Add(deleteReason);
                            itemForDelete.customProperties.nameValues = nameValueProperties;
                            deleteItemsList.Add(itemForDelete);
                        }
                        // The GUID becomes a seed for the descendant query whether it was moved or
                        // only renamed.
                        guidsForRequest.Add(guid);
                        // Only the GUID field is needed from each result, so the scan of its
                        // name-value pairs stops at the first match.
                        break;
                    }
                }
            }

            // Skips the descendant rewrite entirely when none of the requested GUIDs matched an
            // indexed folder.
            if (guidsForRequest.Count > 0)
            {
                // Seed query: the found folder GUIDs ORed together, bounded by the apid query.
                string filterQuery = this.QueryLayer.BuildQuery(Constants.SEARCH_GUID_FIELD,
                                guidsForRequest, QueryOperator.OP_BOOL_OR);
                string radiusQuery = this.QueryLayer.BuildQuery(Constants.SEARCH_APPID_FIELD,
                                this.apid.ToString(), QueryOperator.OP_BOOL_AND);

                // The graph query walks from the seeds along the PARENT_GUID to GUID link, the
                // direction GetChildrenItemsRecursive uses for children, so it reaches every
                // descendant of the renamed or moved folders within this apid.
                filterQuery = this.QueryLayer.BuildGraphQueryParameter(Constants.SEARCH_PARENT_GUID,
                                Constants.SEARCH_GUID_FIELD,
                                filterQuery, false, radiusQuery);
                // Installed as a filter, so the match-all main query in the loop below returns
                // only the descendants.
                this.QueryLayer.BuildQueryFilter(filterQuery);
                // This wider field list holds everything ConvertGResultItems needs to rebuild
                // complete index items for re-insertion.
                this.QueryLayer.Fields = new List<string>() 
                                {
                                    Pelvevel.InfoRetrieval.Constants.SEARCH_URL_STRING,
                                    Pelvevel.InfoRetrieval.Constants.SEARCH_RESULT_BACKUPTIME,
                                    Pelvevel.InfoRetrieval.Constants.SEARCH_SIZE,
                                    Pelvevel.InfoRetrieval.Constants.SEARCH_RESULT_MODIFIEDTIME,
                                    Pelvevel.InfoRetrieval.Constants.SEARCH_CONTENTID,
                                    Pelvevel.InfoRetrieval.Constants.SEARCH_TURBOGUID_FIELD,
                                    Pelvevel.InfoRetrieval.Constants.SEARCH_AFILEID,
                                    Pelvevel.InfoRetrieval.Constants.SEARCH_AFILEOFFSET,
                                    Pelvevel.InfoRetrieval.Constants.SEARCH_COMMCELLNO_FIELD,
                                    Pelvevel.InfoRetrieval.Constants.SEARCH_FILETITLE_STRING,
                                    Pelvevel.InfoRetrieval.Constants.SEARCH_FOLDER_NAME_STRING,
                                    Pelvevel.InfoRetrieval.Constants.SEARCH_RESULT_CVSTUB,
                                    Pelvevel.InfoRetrieval.Constants.SEARCH_DATATYPE_FIELD,
                                    Pelvevel.InfoRetrieval.Constants.SEARCH_APPID_FIELD,
                                    Pelvevel.InfoRetrieval.Constants.SEARCH_RESULT_BACKUPTIME,
                                    "IdxMetaData",
                                    Pelvevel.InfoRetrieval.Constants.SEARCH_JOBID_FIELD,
                                    Pelvevel.InfoRetrieval.Constants.SEARCH_CISTATE,
                                    Pelvevel.InfoRetrieval.Constants.SEARCH_DATE_DELETED,
                                    Pelvevel.InfoRetrieval.Constants.SEARCH_IDXFLAGS,
                                    Pelvevel.InfoRetrieval.Constants.SEARCH_GUID_FIELD,
                                    Pelvevel.InfoRetrieval.Constants.SEARCH_PARENT_GUID,
                                    Pelvevel.InfoRetrieval.Constants.SEARCH_SIZEONDISK_FIELD,
                                    Pelvevel.InfoRetrieval.Constants.SEARCH_OWNER_FIELD,
                                    Pelvevel.InfoRetrieval.Constants.SEARCH_OWNERNAME_FIELD,
                                };

                // Result offset for the paging loop; it advances by the page size of 500 after
                // each page.
                ulong cursor = 0;

                // A single parser is created up front and turns every page of results into index
                // items, stamped with the shared commcell, job, backup set, application, view and
                // component values gathered above.
                OneDriveActionLogFileParser collectFileParser = (OneDriveActionLogFileParser)BaseCollectFileParser.Create(CollectType.OneDrive, this.apid, 0, null, null, true, null);
                // One SHA256 instance is created and reused for every turboGuid hash in the loop.
                SHA256 sha256 = SHA256.Create();
                // The loop ends at the first empty page. Example: 1203 descendants come back as
                // pages at offsets 0, 500 and 1000 with 500, 500 and 203 items. The request at
                // 1500 returns nothing and stops the loop.
                while (true)
                {
                    oldItemResponse = this.QueryLayer.Execute("*:*", 500, cursor);

                    if (oldItemResponse.searchResult.resultItem.Count == 0)
                    {
                        break;
                    }

                    foreach (GResultItem result in oldItemResponse.searchResult.resultItem)
                    {
                        string oldVsPath = result.filePath;

                        // Every found folder whose old path occurs in this path is applied in
                        // reverse discovery order. Example: old "/A/B" renamed to "/A/C" turns
                        // "/A/B/f.txt" into "/A/C/f.txt". Contains and Replace work on substrings,
                        // so every occurrence of the old path is replaced.
                        for (int idx = guidsForRequest.Count - 1; idx >= 0; idx--)
                        {
                            string guid = guidsForRequest[idx];

                            if (!string.IsNullOrEmpty(renameParams[guid].oldFolderPath) && oldVsPath.Contains(renameParams[guid].oldFolderPath))
                            {
                                oldVsPath = oldVsPath.Replace(renameParams[guid].oldFolderPath, renameParams[guid].newFolderPath);
                                // items under folder rename operation will have same modified and backup time as folder item
                                // so update the backuptime to keep it as same that of folder item and hence update doc
                                result.backupTime = int.Parse(renameParams[guid].backupTime);
                                 // The int.Parse above throws if the stored BACKUPTIME is not an
                                 // integer string. The modified time then mirrors the new backup
                                 // time.
                                 result.modifiedTime = result.backupTime;
                            }
                        }
                      
                        // Only documents whose path really changed get a new turboGuid. It is the
                        // SHA-256 of the old turboGuid with the backup time appended. Example:
                        // turboGuid "abc" with backupTime 12345 is hashed from "abc12345". This
                        // keeps the rewritten document's identifier distinct from the original's.
                        if(oldVsPath != result.filePath)
                        {
                            result.filePath = oldVsPath;
                            result.turboGuid = result.turboGuid + result.backupTime;
                            result.turboGuid = CryptographyUtil.GetSha256Hash(result.turboGuid, sha256);
                        }                        
                    }
                    // Every item on the page is converted and appended, including any whose path
                    // was left unchanged. newItemsList is the request's own list, so it ends up
                    // holding the original items plus all descendants.
                    newItemsList.AddRange(collectFileParser.ConvertGResultItems(
                        commCellNo, jobId, backupSetGUID, srcApplicationGUID, idxViewId, idxComponentId, oldItemResponse.searchResult.resultItem));
                    
                    cursor += 500;
                }

            }

            // Nothing is deleted or inserted when no items remain. Otherwise the queued deletes
            // run before the insert.
            if (newItemsList.Count > 0)
            {
                if (deleteItemsList.Count > 0)
                {
                    // Process the delete query for item with modified or renamed parent path name 
                    CVCentralIndexItemReq deleteRequest = req;
                    // deleteRequest is the same object as req, not a copy. Its indexItems is
                    // swapped to the delete list here and must be reset to newItemsList
                    // afterwards, before InsertNewItems uses req.
                    deleteRequest.indexItems = deleteItemsList;
                    this.OneDriveIndexLogger.debug("OneDriveIndexSearchCriteria:UpdatePath", "Delete items that were moved count[{0}]",
                                                                                    deleteRequest.indexItems.Count.ToString());
                    this.DeleteItems(deleteRequest);
                }

                // Process the insert qquery for item with modified or renamed parent path name 

                req.indexItems = newItemsList;
                this.OneDriveIndexLogger.debug("OneDriveIndexSearchCriteria:UpdatePath", "Insert items due to rename or move operation count[{0}]",
                                                                                       req.indexItems.Count.ToString());

                // The insert receives the request items plus every descendant rebuilt with its new
                // path and turboGuid.
                this.InsertNewItems(req, false, true);
            }
        }

        /// <summary>
        /// Deletes all the items in the provided request
        /// </summary>
        /// <param name="req">The request/items to delete</param>
        public override void DeleteItems(CVCentralIndexItemReq req)
        {
            // For each item it builds a match query, optionally checks edit permission, then
            // builds one atomic update. The update marks matched documents soft-deleted and
            // records the transaction client id, a fresh deletion seed, the deletion date and any
            // custom properties. All updates are merged and submitted in one final query.
            List<string> provGuids = new List<string>();
            // A set, so identical update queries produced by different items are submitted only
            // once.
            HashSet<string> queriesToSubmit = new HashSet<string>();
            foreach (var item in req.indexItems)
            {
                this.OneDriveIndexLogger.info("OneDriveIndexSearchCriteria:DeleteItems", "Deleting the item with object guid [{0}]", new object[] { item.guid });
                string matchQuery = string.Empty;
                // GUID-less items are matched through their old properties instead; an item with
                // neither throws. Such items are never added to provGuids, so they are never
                // skipped as duplicates.
                if (string.IsNullOrWhiteSpace(item.guid))
                {
                    if (item.oldProperties == null || item.oldProperties.nameValues == null ||
                        item.oldProperties.nameValues.Count == 0)
                    {
                        throw new Exception("GUID and old propertis are missing");
                    }

                    matchQuery = this.BuildMatchQueryFromOldProperties(item.oldProperties);

                }
                else if (!provGuids.Contains(item.guid))
                {
                    // A folder matches its own GUID only where the document is not already
                    // soft-deleted and does not belong to the request's jobId. From there the
                    // graph walk runs from PARENT_GUID to GUID through its descendants, bounded by
                    // a query built from the match-all term and the same two exclusions.
                    if (item.datatype == (int)Constants.FileFoldersDataTypes.Folder)
                    {
                        List<string> terms = new List<string>();
                        // Both terms are built with OP_BOOL_NOT. One leaves out documents already
                        // in the soft-deleted state; the other leaves out documents carrying this
                        // request's job id.
                        string termSoftDel = this.QueryLayer.BuildQuery(Constants.SEARCH_CISTATE_STRING,
                                                            Constants.CI_STATE_SOFT_DELETED, Pelvevel.InfoRetrieval.QueryOperator.OP_BOOL_NOT);
                        string termJobId = this.QueryLayer.BuildQuery(Constants.SEARCH_JOBID_FIELD,
                                                        req.jobId.ToString(), Pelvevel.InfoRetrieval.QueryOperator.OP_BOOL_NOT);
                        terms.Add(termSoftDel);
                        terms.Add(termJobId);
                        terms.Add(this.QueryLayer.BuildQuery(Constants.SEARCH_GUID_FIELD,
                                                                item.guid, Pelvevel.InfoRetrieval.QueryOperator.OP_BOOL_OR));
                        string nonDelString = this.QueryLayer.BuildQuery(terms, Pelvevel.InfoRetrieval.QueryOperator.OP_BOOL_AND);

                        List<string> radiusTerms = new List<string>();
                        radiusTerms.Add("*:*");
                        radiusTerms.Add(termSoftDel);
                        radiusTerms.Add(termJobId);

                        string notQueryStr = this.QueryLayer.BuildQuery(radiusTerms, Pelvevel.InfoRetrieval.QueryOperator.OP_BOOL_AND);
                        notQueryStr = this.QueryLayer.BuildQuery(radiusTerms, Pelvevel.InfoRetrieval.QueryOperator.OP_BOOL_NOT);
                        
                        matchQuery = this.QueryLayer.BuildGraphQueryParameter(Constants.SEARCH_PARENT_GUID,
                                                                                Constants.SEARCH_GUID_FIELD, nonDelString, true, notQueryStr);
                    }
                    else
                    {
                        // Non-folder items are matched by GUID alone, so every indexed version
                        // with that GUID is soft-deleted.
                        matchQuery = this.QueryLayer.BuildQuery(Constants.SEARCH_GUID_FIELD,
                                                                item.guid, QueryOperator.OP_BOOL_OR);
                    }

                    // Recording the GUID makes any later item with the same GUID take the
                    // duplicate branch below and be skipped.
                    provGuids.Add(item.guid);
                }
                else
                {
                    this.OneDriveIndexLogger.info("OneDriveIndexSearchCriteria:DeleteItems", "Ignoring this item [{0}] as same guid has already been added", new object[] { item.guid });
                    continue;
                }

                // The permission check runs against the same match query the update will use. Any
                // return value from CanUserEdit is not used here.
                if (req.indexingOptions.checkPermission)
                {
                    PermissionInput permChkInput = new PermissionInput();
                    permChkInput.query = matchQuery;
                    permChkInput.permType = PermissionCheckType.Item;

                    this.CanUserEdit(permChkInput);
                }

                // Each item gets its own random 32-hex-digit seed ("N" format), so items in one
                // request never share a deletion seed.
                string deletionSeed = Guid.NewGuid().ToString("N");

                List<string> updates = new List<string>();
                updates.Add(this.QueryLayer.BuildAtomicUpdateQuery(
                              Constants.SEARCH_CISTATE_STRING, Constants.CI_STATE_SOFT_DELETED, string.Empty));

                updates.Add(this.QueryLayer.BuildAtomicUpdateQuery(
                              Constants.SEARCH_TRANS_CLIENT_ID, item.tranClientId.ToString(), string.Empty));

                updates.Add(this.QueryLayer.BuildAtomicUpdateQuery(
                              Constants.SEARCH_DELSEED, deletionSeed, string.Empty));

                // DATE_DELETED is added to the item's custom properties before the check below, so
                // it can reach the update through BuildCustomQuery with the other custom
                // properties.
                CentralIndexHelper.addProp(item, Constants.SEARCH_DATE_DELETED, this.GetDateTimeDeleted(item));
                if (item.customProperties != null && item.customProperties.nameValues != null && item.customProperties.nameValues.Count > 0)
                {
                    updates.AddRange(this.BuildCustomQuery(item.customProperties, false));
                }
                queriesToSubmit.Add(this.QueryLayer.BuildAtomicUpdateQuery(updates, matchQuery));
            }

            // All per-item updates become one submission, committed unless req.noCommit is set and
            // tagged as a Delete operation.
            string query = this.QueryLayer.BuildFinalAtomicUpdateQuery(queriesToSubmit.ToList());
            base.SubmitUpdateQuery(query, !req.noCommit, req.indexingOptions.versionFlag, EdgeOperationName.Delete, true);
        }

        /// <summary>
        /// Process the retention request
        /// </summary>
        /// <param name="req">Request holding the retention rules to be processed.</param>
        public override void ProcessRetentionRules(CVCentralIndexItemReq req)
        {
            // A null request or null item list is rejected up front with ArgumentException.
            if (req == null || req.indexItems == null)
            {
                throw new ArgumentException("No rules specified");
            }

            //  Recall index delete  
            if (req != null && req.opType == IndexOperationType.IndexOperationDataAgingOperation)
            {
                this.OneDriveIndexLogger.error("OneDriveIndexSearchCriteria:ProcessRetentionRules", "Performing data aging on OneDrive");
                this.PerformDataAgingOperation(req);
                return;
            }


            // Every retention match gets the same single assignment: the visibility field is set
            // to false. Retention here hides items rather than removing documents.
            List<string> assignments = new List<string>();
            assignments.Add(this.QueryLayer.BuildAtomicUpdateQuery(
                             Constants.SEARCH_ISVISALBLE_STRING, CentralIndexSearchCriteria.FALSE_STRING, string.Empty));

            List<string> updateQueries = new List<string>();

            // Items with CINST/Success/Active
            List<string> cState = new List<string>() { Constants.CI_STATE_SOFT_DELETED, Constants.CI_STATE_SUCCESS_EDGE};

            // Each item is one rule. Its match combines the file or folder datatype, visible true,
            // soft-deleted state and apid, then ANDs the deletion-date cutoffs with the owner
            // GUIDs. A rule produces an update only when it has at least one positive
            // retention-days value and at least one GUID value.
            foreach (var item in req.indexItems)
            {
                // An empty property list is rejected with ArgumentException, which aborts the
                // whole request, including items already processed.
                if (item.customProperties == null || item.customProperties.nameValues.Count == 0)
                {
                    throw new ArgumentException("No rules specified");
                }

                // Filters for datatypes
                List<string> subgroupQueriesWithData = new List<string>();           

                // Files or Folders
                List<int> fileDataTypes = new List<int>() { (int)FileFoldersDataTypes.Folder, (int)FileFoldersDataTypes.FileDoc };
                List<string> subgroupQueries = new List<string>();

                // Filter for data type
                subgroupQueriesWithData.Add(this.QueryLayer.BuildQuery(Constants.SEARCH_DATATYPE_FIELD,
                                                        fileDataTypes.Select((dataType) => dataType.ToString()).ToList(),
                                                        QueryOperator.OP_BOOL_OR));

                // Filter for Only Visible to user items
                subgroupQueriesWithData.Add(this.QueryLayer.BuildQuery(Constants.SEARCH_ISVISALBLE_STRING,
                                                        CentralIndexSearchCriteria.TRUE_STRING,
                                                        QueryOperator.OP_BOOL_AND));
                bool retentionArgValid = false;

                List<string> retentionFilters = new List<string>();
                List<string> retentionArgs = new List<string>();

                //  Retention Args Handling.
                foreach (NameValueMap nameValue in item.customProperties.nameValues)
                {
                    switch (nameValue.name)
                    {
                        case Constants.SEARCH_IDX_RETENTION_DAYS_ARG:
                            {
                                // A failed parse leaves retDays at 0, so text such as "abc", "0"
                                // or "-5" is ignored and does not make the rule valid.
                                int retDays = -1;
                                int.TryParse(nameValue.value, out retDays);
                                if (retDays <= 0)
                                {
                                    break;
                                }

                                // Example: retDays 30 gives a cutoff of now minus 30 days as Unix
                                // time. The range has an empty lower bound, so it matches
                                // documents deleted before that moment. With several day values,
                                // the ranges are later ANDed, so the oldest cutoff wins: 30 and 90
                                // together behave like 90.
                                string deletedTillDate = Helpers.DateTimeToUnixTimeAsString(DateTime.Now.AddDays(-retDays));

                                retentionFilters.Add(this.QueryLayer.BuildRangeQuery(Constants.SEARCH_DATE_DELETED,
                                                                        string.Empty,
                                                                        this.GetFormattedTime(deletedTillDate, false), false, false));
                                retentionArgValid = true;
                            }
                            break;
                        case Constants.SEARCH_IDX_RETENTION_GUID_ARG:
                            {
                                // GUID values are collected and later ORed against the owner
                                // field, limiting the rule to those owners.
                                retentionArgs.Add(nameValue.value);
                            }
                            break;
                    }
                }

                // Without a valid positive day count the item adds no update at all, even if GUIDs
                // were given.
                if (retentionArgValid)
                {
                    subgroupQueriesWithData.Add(this.QueryLayer.BuildQuery(Constants.SEARCH_CISTATE_STRING,
                                                        Constants.CI_STATE_SOFT_DELETED,
                                                        QueryOperator.OP_BOOL_AND));
                    if (retentionArgs.Count > 0)
                    {
                        string terms = this.QueryLayer.BuildQuery(Constants.SEARCH_OWNER_FIELD,
                                                                         retentionArgs,
                                                                         QueryOperator.OP_BOOL_OR);
                        retentionFilters.Add(terms);
                        // The cutoffs and the owner filter are ANDed into one subgroup. This is
                        // the only place subgroupQueries is filled, so a rule with day counts but
                        // no GUIDs leaves it empty and adds no update.
                        subgroupQueries.Add(this.QueryLayer.BuildQuery(retentionFilters, QueryOperator.OP_BOOL_AND));
                    }

                    if (subgroupQueries.Count > 0)
                    {
                        subgroupQueriesWithData.Add(this.QueryLayer.BuildQuery(Constants.SEARCH_APPID_FIELD,
                                                              this.apid.ToString(),
                                                              QueryOperator.OP_BOOL_AND));

                        // Groups all different non-data type filters
                        subgroupQueriesWithData.Add(this.QueryLayer.BuildQuery(subgroupQueries, QueryOperator.OP_BOOL_OR));
                        // Final match for this rule: datatype, visibility, soft-deleted state,
                        // apid and the owner or date subgroup, all ANDed.
                        string matchQuery = this.QueryLayer.BuildQuery(subgroupQueriesWithData, QueryOperator.OP_BOOL_AND);

                        updateQueries.Add(this.QueryLayer.BuildAtomicUpdateQuery(assignments, matchQuery));
                    }
                }
            }

            // All rules' updates are sent together. SubmitRetentionUpdateQuery receives commit
            // false, which it forwards through ignoreRoot.
            string query = this.QueryLayer.BuildFinalAtomicUpdateQuery(updateQueries.ToList());
            this.OneDriveIndexLogger.error("OneDriveIndexSearchCriteria:ProcessRetentionRules", "Performing OneDrive retention update [{0}] for subclient Id [{1}]", query, this.apid.ToString());
            this.SubmitRetentionUpdateQuery(query, false);
        }



        /// <summary>
        /// An empty override: requests are accepted here without any checks, and the base
        /// validation is not called.
        /// </summary>
        public override void ValidateRequest(CVCentralIndexItemReq req)
        {
        }

        #endregion  // Operations

        #region Stats
        /// <summary>
        /// This will fill the idx stat object
        ///     for appid from subclient search criteria
        /// </summary>
        /// <param name="scIdxStats">Stats object to fill</param>
        public void ProcessIdxSCStatsReq(IdxStats scIdxStats)
        {
            // Counts only visible file documents of this apid in the success CI state. When the
            // stats object names a mailboxGUID, the count is narrowed to that owner.
            List<string> searchTerms = new List<string>();
            searchTerms.Add(this.QueryLayer.BuildQuery(Constants.SEARCH_DATATYPE_FIELD,
                        ((int)Constants.FileFoldersDataTypes.FileDoc).ToString(), Pelvevel.InfoRetrieval.QueryOperator.OP_BOOL_AND));

            searchTerms.Add(this.QueryLayer.BuildQuery(Constants.SEARCH_APPID_FIELD,
                     this.apid.ToString(), Pelvevel.InfoRetrieval.QueryOperator.OP_BOOL_AND));

            searchTerms.Add(this.QueryLayer.BuildQuery(Constants.SEARCH_ISVISALBLE_STRING,
                     "true", Pelvevel.InfoRetrieval.QueryOperator.OP_BOOL_AND));

            searchTerms.Add(this.QueryLayer.BuildQuery(
                            Constants.SEARCH_CISTATE_STRING, Constants.CI_STATE_SUCCESS_EDGE, Pelvevel.InfoRetrieval.QueryOperator.OP_BOOL_AND));
            
            if (!string.IsNullOrWhiteSpace(scIdxStats.mailboxGUID))
            {
                searchTerms.Add(this.QueryLayer.BuildQuery(Constants.SEARCH_OWNER_FIELD,
                  scIdxStats.mailboxGUID, Pelvevel.InfoRetrieval.QueryOperator.OP_BOOL_AND));
            }
            
            // Asks for the sum and count of the size field; the count becomes noOfItemsIndexed and
            // the sum applicationSize.
            StatsInfo sumInfoRequest = new StatsInfo()
            {
                statsField = Pelvevel.InfoRetrieval.Constants.StatsField.sizeField,
                responseFields = new List<string>() { Pelvevel.InfoRetrieval.Constants.StatsResponseFields.responseSum,
                                                      Pelvevel.InfoRetrieval.Constants.StatsResponseFields.responseCount }
            };

            // Asks for document counts grouped by CI status, sorted descending. Only the
            // success-state group is read back below.
            StatsInfo statusInfoRequest = new StatsInfo()
            {
                statsField = Pelvevel.InfoRetrieval.Constants.StatsField.ciStatus,
                responseFields = new List<string>() { Pelvevel.InfoRetrieval.Constants.StatsResponseFields.responseCount },
                statsGroup = new List<StatsGroup>()
                {
                    new StatsGroup()
                    {
                        groupName = Pelvevel.InfoRetrieval.Constants.StatsField.ciStatus,
                        sortField = Pelvevel.InfoRetrieval.Constants.StatsResponseFields.responseCount,
                        sortStyle = Pelvevel.InfoRetrieval.Constants.StatsPagingOption.descending
                    }
                }
            };

            this.QueryLayer.AddStats(sumInfoRequest);
            this.QueryLayer.AddStats(statusInfoRequest);

            // The filter-caching flag is on while the collapse filter is built and off before
            // execution. The collapse on GUID by MODIFIEDTIME counts each GUID once, not once per
            // version.
            this.QueryLayer.CacheSolrFilters = true;
            this.QueryLayer.BuildCollapseQueryFilter(Constants.SEARCH_GUID_FIELD, "MODIFIEDTIME", Pelvevel.InfoRetrieval.NullPolicy.Default);

            this.QueryLayer.CacheSolrFilters = false;
            // A facet request with rows and offset 0, so only the statistics are needed from the
            // response.
            CVSearchResp scaleOutStats = (CVSearchResp)this.QueryLayer.Execute(Pelvevel.InfoRetrieval.Constants.RequestType.ReqFacet,
                this.QueryLayer.BuildQuery(searchTerms, Pelvevel.InfoRetrieval.QueryOperator.OP_BOOL_AND), 0, 0);
            this.OneDriveIndexLogger.error("OneDriveIndexSearchCriteria::ProcessIdxSCStatsReq", scaleOutStats);
            scaleOutStats?.facetResults?.statsResult?.ForEach(statsResult =>
            {
                switch (statsResult?.statsField)
                {
                    case Pelvevel.InfoRetrieval.Constants.StatsField.sizeField:
                        scIdxStats.noOfItemsIndexed = (statsResult?.statistics?.count).Value;
                        scIdxStats.applicationSize = (long)statsResult?.statistics?.sum.Value;
                        break;
                    // Matches the literal name "CI_STATUS" rather than the StatsField constant
                    // used in the request.
                    case "CI_STATUS":
                        statsResult?.statsGroup?.ForEach(statsGroup =>
                        {
                            if (statsGroup.groupName == Pelvevel.InfoRetrieval.Constants.StatsField.ciStatus)
                            {
                                statsGroup?.groupItem.ForEach(groupItem =>
                                {
                                    // Group names are CI status codes as text. Convert.ToInt32
                                    // throws FormatException on a non-numeric name, and only the
                                    // success state's count is kept.
                                    if (Convert.ToInt32(groupItem.groupItemDisplayName) == (int)Pelvevel.InfoRetrieval.Constants.SearchCIStatus.CI_STATE_SUCCESS)
                                    {
                                        scIdxStats.noOfItemsContentIndexed = (groupItem?.statistics?.count).Value;
                                    }
                                });
                            }
                        });
                        break;
                }
            });
        }

        public void ProcessIdxMailboxStatsReq(Dictionary<string, IdxStats> mbxGUIDs)
        {
            // Uses the same base filters as ProcessIdxSCStatsReq but ORs every dictionary key
            // against the owner field, so one facet request covers all mailboxes. No collapse
            // filter is set here.
            List<string> searchTerms = new List<string>();
            searchTerms.Add(this.QueryLayer.BuildQuery(Constants.SEARCH_DATATYPE_FIELD,
                        ((int)Constants.FileFoldersDataTypes.FileDoc).ToString(), Pelvevel.InfoRetrieval.QueryOperator.OP_BOOL_AND));

            searchTerms.Add(this.QueryLayer.BuildQuery(Constants.SEARCH_APPID_FIELD,
                     this.apid.ToString(), Pelvevel.InfoRetrieval.QueryOperator.OP_BOOL_AND));

            searchTerms.Add(this.QueryLayer.BuildQuery(Constants.SEARCH_ISVISALBLE_STRING,
                     "true", Pelvevel.InfoRetrieval.QueryOperator.OP_BOOL_AND));

            searchTerms.Add(this.QueryLayer.BuildQuery(
                            Constants.SEARCH_CISTATE_STRING, Constants.CI_STATE_SUCCESS_EDGE, Pelvevel.InfoRetrieval.QueryOperator.OP_BOOL_AND));

            searchTerms.Add(this.QueryLayer.BuildQuery(Constants.SEARCH_OWNER_FIELD,
                  new List<string>(mbxGUIDs.Keys), Pelvevel.InfoRetrieval.QueryOperator.OP_BOOL_OR));

            // The size sum and count are grouped per owner and sorted by sum descending, so each
            // mailbox gets its own total.
            StatsInfo statsInfoRequest = new StatsInfo()
            {
                statsField = Pelvevel.InfoRetrieval.Constants.StatsField.sizeField,
                responseFields = new List<string>() { Pelvevel.InfoRetrieval.Constants.StatsResponseFields.responseSum,
                                                      Pelvevel.InfoRetrieval.Constants.StatsResponseFields.responseCount },
                statsGroup = new List<StatsGroup>()
                {
                    new StatsGroup()
                    {
                        groupName = "OWNER",
                        sortField = Pelvevel.InfoRetrieval.Constants.StatsResponseFields.responseSum,
                        sortStyle = Pelvevel.InfoRetrieval.Constants.StatsPagingOption.descending
                    }
                }
            };

            // These stats stay on the shared QueryLayer until RemoveStats runs at the end of the
            // method, so later queries do not repeat them.
            this.QueryLayer.AddStats(statsInfoRequest);
            
            CVSearchResp mbxStats = (CVSearchResp)this.QueryLayer.Execute(Pelvevel.InfoRetrieval.Constants.RequestType.ReqFacet,
                this.QueryLayer.BuildQuery(searchTerms, Pelvevel.InfoRetrieval.QueryOperator.OP_BOOL_AND), 0, 0);
            this.OneDriveIndexLogger.info("OneDriveIndexSearchCriteria::ProcessIdxMailboxStatsReq", "ProcessIdxMailboxStatsReq query response: [{0}]", mbxStats.ToString());
            mbxStats?.facetResults?.statsResult?.ForEach(statsResult =>
            {
                if (statsResult?.statsField == Pelvevel.InfoRetrieval.Constants.StatsField.sizeField)
                {
                    statsResult?.statsGroup?.ForEach(statsGroup =>
                    {
                        if(statsGroup.groupName == "CVOWNER")
                        {
                            // Each group item is mapped back by its display name in upper case, so
                            // the dictionary keys must be upper case to be found. The stored
                            // mailboxGUID keeps the name's original case.
                            statsGroup?.groupItem.ForEach(groupItem =>
                            {
                                IdxStats stat;
                                mbxGUIDs.TryGetValue(groupItem.groupItemDisplayName.ToUpper(), out stat);
                            
                                stat.mailboxGUID = groupItem.groupItemDisplayName;
                                stat.applicationSize = (long)groupItem?.statistics?.sum.Value;
                                stat.noOfItemsIndexed = (groupItem?.statistics?.count).Value;
                            });
                        }
                    });
                }
            });
            
            // Clear the stats
            this.QueryLayer.RemoveStats(statsInfoRequest);
        }

        #endregion // Stats

        public List<string> getMailboxGUIDs()
        {
            // Pages through folder documents of this apid whose parent GUID equals the fixed value
            // below and that are visible, collapsed to one per GUID. It returns each document's
            // fileName, not the GUID field.
            string traceTag = "OneDriveIndexSearchCriteria:getMailboxGUIDs";
            List<string> mailBoxGUIDs = new List<string>();
            List<string> queryList = new List<string>();
            // Page size, and also the loop control: it drops to 0 once a short page arrives.
            uint itemsToBeFetched = 1000;
            uint startPage = 0;
            queryList.Add(QueryLayer.BuildQuery(Constants.SEARCH_APPID_FIELD,
                                apid.ToString(), QueryOperator.OP_BOOL_AND));
            // Only folders whose PARENT_GUID is exactly this fixed value are listed.
            queryList.Add(QueryLayer.BuildQuery(Constants.SEARCH_PARENT_GUID,
                                "00000000000000000000000000000001", QueryOperator.OP_BOOL_AND));
            queryList.Add(QueryLayer.BuildQuery(Constants.SEARCH_DATATYPE_FIELD,
                    ((int)Constants.FileFoldersDataTypes.Folder).ToString(), QueryOperator.OP_BOOL_AND));
            queryList.Add(QueryLayer.BuildQuery(Constants.SEARCH_ISVISALBLE_STRING,
                    "TRUE", QueryOperator.OP_BOOL_AND));
            // Fields is replaced with just GUID and FILE_NAME, and reset to null before returning
            // so later queries on the shared QueryLayer are not limited to these two fields.
            QueryLayer.Fields = new List<string>();
            QueryLayer.Fields.Add(Constants.SEARCH_GUID_FIELD);
            QueryLayer.Fields.Add("FILE_NAME");
            QueryLayer.CacheSolrFilters = true;
            QueryLayer.BuildCollapseQueryFilter(Constants.SEARCH_GUID_FIELD, "MODIFIEDTIME", NullPolicy.Default);
            QueryLayer.CacheSolrFilters = false;
            do
            {
                CVSearchResp fileResp = QueryLayer.Execute(QueryLayer.BuildQuery(queryList, QueryOperator.OP_BOOL_AND), itemsToBeFetched, startPage);
                startPage += itemsToBeFetched;
                // A page shorter than 1000 ends the loop after it is read. Example: 2350 folders
                // arrive as 1000, 1000 and 350. Exactly 2000 needs a third request that returns 0
                // items.
                if (fileResp.searchResult.resultItem.Count < itemsToBeFetched)
                {
                    itemsToBeFetched = (uint)(0);
                }
                if (fileResp != null && fileResp.searchResult != null && fileResp.searchResult.resultItem != null && fileResp.searchResult.resultItem.Count > 0)
                    foreach (GResultItem item in fileResp.searchResult.resultItem)
                    {
                        mailBoxGUIDs.Add(item.fileName);
                        this.OneDriveIndexLogger.info(traceTag, "Mailbox GUID: {0}", new object[] { item.fileName });
                    }

            } while (itemsToBeFetched > 0);
            QueryLayer.Fields = null;
            return mailBoxGUIDs;
        }

        /// <summary>Initiates the search.</summary>
        public override void InitiateSearch()
        {
            // Without INCLUDE_PARENT_RECURSIVE this is the base search. Otherwise the base search
            // is not called: searchResponse is built from a parents query followed by one or two
            // children queries.
            if (!this.includeParentRecursive)
                base.InitiateSearch();
            else
            {
                // Search GUIDs are taken from the request's GUID filter groups first. TURBO_GUID
                // groups are used only when no GUID group exists, and the field switches to match.
                string field = Constants.SEARCH_GUID_FIELD;

                List<string> guids = new List<string>();

                // Changing search on GUID field if TURBO_GUID is passed
                foreach (CVSearchGroup inputFilter in this.SearchRequest.advSearchGrp?.fileFilter)
                {
                    // Only a group whose first filter targets the field counts; values in later
                    // filters of the same group are ignored.
                    if (inputFilter != null && inputFilter.filter?.filters?.Count > 0 && inputFilter.filter.filters[0].field == Constants.SEARCH_GUID_FIELD)
                    {
                        guids.AddRange(inputFilter.filter.filters[0].fieldValues.values);
                    }
                }

                // checking TURBO_GUID field if not made search on TURBO_GUID
                if (guids.Count < 1)
                {
                    foreach (CVSearchGroup inputFilter in this.SearchRequest.advSearchGrp?.fileFilter)
                    {
                        if (inputFilter != null && inputFilter.filter?.filters?.Count > 0 && inputFilter.filter.filters[0].field == Constants.SEARCH_TURBOGUID_FIELD)
                        {
                            guids.AddRange(inputFilter.filter.filters[0].fieldValues.values);
                        }
                    }
                    if (guids.Count > 0)
                    {
                        field = Constants.SEARCH_TURBOGUID_FIELD;
                    }
                    else
                        return;
                }

                CVSearchResp backwardRadiusResp = this.GetParentItemsRecursive(guids, field);

                // The parents result becomes the response itself; child results are appended to it
                // below.
                this.searchResponse = backwardRadiusResp;
                if (this.SearchRequest.advSearchGrp != null && this.SearchRequest.advSearchGrp.cvSearchKeyword != null)
                {
                    this.searchResponse.proccessingInfo.keywords = this.SearchRequest.advSearchGrp.cvSearchKeyword.keyword;
                }

                #region  Offset very vital as the query is called twice here. offset changes are needed to get the correct set of results

                // The children query is built from a copy of this.SearchRequest, so these changes
                // decide which page of children is fetched. Example with pageSize 50 and offset
                // 100: 50 parents set pageSize to 0; 0 parents with totalHits 20 move the offset
                // to 80; 12 parents give pageSize 38 and offset 0.
                if (backwardRadiusResp.searchResult.resultItem.Count == this.SearchRequest.searchProcessingInfo.pageSize)
                {
                    this.SearchRequest.searchProcessingInfo.pageSize = 0;
                }
                //if backward radius query doesnt return any result.
                //offset is subtracted with total doc count as search was skiping some result
                //i.e when total result of radius query >= offset
                else if (backwardRadiusResp.searchResult.resultItem.Count == 0)
                {
                    this.SearchRequest.searchProcessingInfo.resultOffset = this.SearchRequest.searchProcessingInfo.resultOffset - backwardRadiusResp.proccessingInfo.totalHits;
                }
                //if the backward radius query doesnt return total items as expected(page size).
                //offset should be reset to zero and remaining items should be retrived from the regular search.
                //Scenario having lesser page size count
                else if (backwardRadiusResp.searchResult.resultItem.Count < this.SearchRequest.searchProcessingInfo.pageSize)
                {
                    this.SearchRequest.searchProcessingInfo.pageSize = this.SearchRequest.searchProcessingInfo.pageSize - (uint)backwardRadiusResp.searchResult.resultItem.Count;
                    this.SearchRequest.searchProcessingInfo.resultOffset = 0;
                }

                #endregion
                // Folders (latest version) are fetched first, and the paging rules above are
                // applied again to what they return. Files (all versions) then use the paging left
                // over. Both result sets are appended and their hit counts added.
                if (this.includeAllVersions)
                {
                    CVSearchResp folderResp = this.GetChildrenItemsRecursive(guids, field, ChildrenType.FOLDERS_LATEST_VERSION);
                    this.searchResponse.searchResult.resultItem.AddRange(folderResp.searchResult.resultItem);
                    this.searchResponse.proccessingInfo.totalHits += folderResp.proccessingInfo.totalHits;

                    if (folderResp.searchResult.resultItem.Count == this.SearchRequest.searchProcessingInfo.pageSize)
                    {
                        this.SearchRequest.searchProcessingInfo.pageSize = 0;
                    }
                    //if backward radius query doesnt return any result.
                    //offset is subtracted with total doc count as search was skiping some result
                    //i.e when total result of radius query >= offset
                    else if (folderResp.searchResult.resultItem.Count == 0)
                    {
                        this.SearchRequest.searchProcessingInfo.resultOffset = this.SearchRequest.searchProcessingInfo.resultOffset - folderResp.proccessingInfo.totalHits;
                    }
                    //if the backward radius query doesnt return total items as expected(page size).
                    //offset should be reset to zero and remaining items should be retrived from the regular search.
                    //Scenario having lesser page size count
                    else if (folderResp.searchResult.resultItem.Count < this.SearchRequest.searchProcessingInfo.pageSize)
                    {
                        this.SearchRequest.searchProcessingInfo.pageSize = this.SearchRequest.searchProcessingInfo.pageSize - (uint)folderResp.searchResult.resultItem.Count;
                        this.SearchRequest.searchProcessingInfo.resultOffset = 0;
                    }

                    CVSearchResp fileResp = this.GetChildrenItemsRecursive(guids, field, ChildrenType.FILES_ALL_VERSION);
                    this.searchResponse.searchResult.resultItem.AddRange(fileResp.searchResult.resultItem);
                    this.searchResponse.proccessingInfo.totalHits += fileResp.proccessingInfo.totalHits;
                }
                else
                {
                    // A single children query without a datatype split, collapsed on GUID.
                    CVSearchResp backwardRadiusRespInternal = this.GetChildrenItemsRecursive(guids, field);
                    this.searchResponse.searchResult.resultItem.AddRange(backwardRadiusRespInternal.searchResult.resultItem);
                    this.searchResponse.proccessingInfo.totalHits += backwardRadiusRespInternal.proccessingInfo.totalHits;
                }
            }
        }

        #region Search

        /// <summary>
        ///Set the SearchParameter
        /// </summary>
        /// <param name="eachParam">SearchParameters of the search request</param>
        protected override void HandleSearchParameter(SearchParameters eachParam)
        {
            // The two recursive-search switches are kept on this instance; every other parameter
            // goes to the base handler.
            switch (eachParam.param)
            {
                case "INCLUDE_PARENT_RECURSIVE":
                    {
                        this.includeParentRecursive = SearchUtils.ConvertParamValueToBool(eachParam.value);
                        break;
                    }
                case "INCLUDE_ALL_VERSIONS":
                    {
                        this.includeAllVersions = SearchUtils.ConvertParamValueToBool(eachParam.value);
                        break;
                    }
                default:
                    {
                        base.HandleSearchParameter(eachParam);
                        break;
                    }
            }
        }

        /// <summary>
        /// This is a backwardradius query used to get the parent items recursively
        /// </summary>
        /// <param name="itemGUID">The GUIDs of the items whose parent has to be retrieved</param>
        /// <param name="filterField">Field the GUIDs are matched against</param>
        /// <returns>Gives the OneDrive parent items, parents mains both the files and folder</returns>
        private CVSearchResp GetParentItemsRecursive(List<string> itemGUID, string filterField)
        {
            // Runs on a new instance so its QueryLayer filters and fields stay apart from this
            // one. The request is deep-copied through an XML round trip, so removing filters from
            // the copy leaves this.SearchRequest untouched.
            OneDriveIndexSearchCriteria radiusSearchCriteria = new OneDriveIndexSearchCriteria(this.apid, this.SearchRequest.listOfCIServer);

            CVSearchReq newRequest = new CVSearchReq();

            newRequest = (CVSearchReq)XMLDecoder.ReadXml(XMLEncoder.encode(this.SearchRequest), newRequest);

            // Seed filter: the given values ORed on filterField, either GUID or TURBO_GUID.
            string filterStr = this.QueryLayer.BuildQuery(filterField, itemGUID, QueryOperator.OP_BOOL_OR);
            List<string> terms = new List<string>();
            terms.Add(this.QueryLayer.BuildQuery(Constants.SEARCH_APPID_FIELD, this.apid.ToString(), QueryOperator.OP_BOOL_AND));
            terms.Add(this.QueryLayer.BuildQuery(Constants.SEARCH_DATATYPE_FIELD, ((int)Constants.FileFoldersDataTypes.FileDoc).ToString(), QueryOperator.OP_BOOL_AND));
            string foldersexcludefilter = this.QueryLayer.BuildQuery(terms, QueryOperator.OP_BOOL_AND);

            // The graph walk runs from GUID to PARENT_GUID, the reverse of the children walk, so
            // it climbs to ancestors. The traversal is bounded by apid and the file datatype.
            filterStr = radiusSearchCriteria.QueryLayer.BuildGraphQueryParameter(Constants.SEARCH_GUID_FIELD,
                                                        Constants.SEARCH_PARENT_GUID, filterStr, false, foldersexcludefilter);
            radiusSearchCriteria.QueryLayer.BuildQueryFilter(filterStr);

            for (int idx = 0; idx < newRequest.advSearchGrp.fileFilter.Count; idx++)
            {
                // Keeps only filter groups whose first filter is on BACKUPTIME and removes
                // everything else, including the GUID filters and groups with no filter list
                // (those compare as null).
                if (newRequest.advSearchGrp.fileFilter[idx]?.filter?.filters?.ElementAt(0)?.field != Constants.SEARCH_BACKUPTIME)
                {
                    CVSearchGroup fileFilter = newRequest.advSearchGrp.fileFilter[idx];
                    newRequest.advSearchGrp.fileFilter.Remove(fileFilter);
                    // After Remove the next group shifts into slot idx, so stepping back one makes
                    // the loop test that slot again. Example: removing A from [A,B,C] leaves B at
                    // 0, and idx returns to 0.
                    idx--;
                }
            }

            // An added group excludes the file datatype with OP_BOOL_NOT, so the search returns no
            // file documents.
            CVSearchGroup unsupportedTypeId = new CVSearchGroup();
            unsupportedTypeId.filter = new CVSearchFilter();
            unsupportedTypeId.filter.filters = new List<FieldValue>();
            FieldValue unsupportedDataType = new FieldValue();
            unsupportedDataType.field = Constants.SEARCH_DATATYPE_FIELD;
            unsupportedDataType.intraFieldOp = IRBooleanOperator.OP_BOOL_NOT;
            unsupportedDataType.fieldValues = new Value();
            unsupportedDataType.fieldValues.values = new List<string>();
            unsupportedDataType.fieldValues.values.Add(((int)Constants.FileFoldersDataTypes.FileDoc).ToString());
            unsupportedTypeId.filter.filters.Add(unsupportedDataType);
            newRequest.advSearchGrp.fileFilter.Add(unsupportedTypeId);
            
            // The graph filter is applied again after init, and includeParentRecursive is forced
            // false after init. Whatever init sets, the helper then runs the plain base search and
            // does not recurse back into this branch.
            radiusSearchCriteria.init(newRequest);
            radiusSearchCriteria.QueryLayer.BuildQueryFilter(filterStr);
            radiusSearchCriteria.includeParentRecursive = false;
            radiusSearchCriteria.InitiateSearch();
            return radiusSearchCriteria.SearchResponse;
        }

        /// <summary>
        /// Chooses the datatype restriction for the children query. ALL adds none,
        /// FOLDERS_LATEST_VERSION keeps folders, and FILES_ALL_VERSION keeps files and collapses on
        /// TURBO_GUID.
        /// </summary>
        private enum ChildrenType
        {
            ALL,
            FOLDERS_LATEST_VERSION,
            FILES_ALL_VERSION,
        }

        /// <summary>
        /// This is a backwardradius query used to get the children items recursively
        /// </summary>
        /// <param name="itemGUID">The GUIDs of the items whose children has to be retrieved</param>
        /// <returns>Gives the OneDrive parent items, parents mains both the files and folder</returns>
        private CVSearchResp GetChildrenItemsRecursive(List<string> itemGUID, string filterField, ChildrenType type = ChildrenType.ALL)
        {
            // Like the parents lookup, this works on a new instance and an XML deep copy of the
            // request. Here the copy carries any paging already adjusted by InitiateSearch.
            OneDriveIndexSearchCriteria radiusSearchCriteria = new OneDriveIndexSearchCriteria(this.apid, this.SearchRequest.listOfCIServer);
            CVSearchReq newRequest = new CVSearchReq();

            newRequest = (CVSearchReq)XMLDecoder.ReadXml(XMLEncoder.encode(this.SearchRequest), newRequest);
            string field = Constants.SEARCH_GUID_FIELD;
            List<string> terms = new List<string>();
            terms.Add(this.QueryLayer.BuildQuery(Constants.SEARCH_APPID_FIELD, this.apid.ToString(), QueryOperator.OP_BOOL_AND));

            // GUID and TURBO_GUID groups are dropped from the copy so the search is driven by the
            // graph filter alone; all other filter groups stay.
            for (int idx = 0; idx < newRequest.advSearchGrp.fileFilter.Count; idx++)
            {
                if (newRequest.advSearchGrp.fileFilter[idx]?.filter?.filters?.Count > 0)
                {
                    if (newRequest.advSearchGrp.fileFilter[idx].filter.filters[0].field == Constants.SEARCH_GUID_FIELD
                        || newRequest.advSearchGrp.fileFilter[idx].filter.filters[0].field == Constants.SEARCH_TURBOGUID_FIELD)
                    {
                        CVSearchGroup fileFilter = newRequest.advSearchGrp.fileFilter[idx];
                        newRequest.advSearchGrp.fileFilter.Remove(fileFilter);
                        idx--;
                    }
                }
            }

            // Folder mode filters results to folders and also adds the folder datatype to the
            // traversal bound, so the walk passes only through folders.
            if (type == ChildrenType.FOLDERS_LATEST_VERSION)
            {
                // Removing file based filter
                CVSearchGroup supportedTypeId = new CVSearchGroup();
                supportedTypeId.interGroupOP = IRBooleanOperator.OP_BOOL_AND;
                supportedTypeId.oldCriteria = true;
                supportedTypeId.filter = new CVSearchFilter();
                supportedTypeId.filter.interFilterOP = IRBooleanOperator.OP_BOOL_AND;
                supportedTypeId.filter.filters = new List<FieldValue>();
                FieldValue supportedDataType = new FieldValue();
                supportedDataType.field = Constants.SEARCH_DATATYPE_FIELD;
                supportedDataType.intraFieldOp = IRBooleanOperator.OP_BOOL_AND;
                supportedDataType.fieldValues = new Value();
                supportedDataType.fieldValues.values = new List<string>();
                supportedDataType.fieldValues.values.Add(((int)Constants.FileFoldersDataTypes.Folder).ToString());
                supportedTypeId.filter.filters.Add(supportedDataType);

                // Add for only folders
                newRequest.advSearchGrp.fileFilter.Add(supportedTypeId);
                terms.Add(this.QueryLayer.BuildQuery(Constants.SEARCH_DATATYPE_FIELD, ((int)Constants.FileFoldersDataTypes.Folder).ToString(), QueryOperator.OP_BOOL_AND));
            }
            else if (type == ChildrenType.FILES_ALL_VERSION)
            {
                // Removing file based filter
                CVSearchGroup supportedTypeId = new CVSearchGroup();
                supportedTypeId.interGroupOP = IRBooleanOperator.OP_BOOL_AND;
                supportedTypeId.oldCriteria = true;
                supportedTypeId.filter = new CVSearchFilter();
                supportedTypeId.filter.interFilterOP = IRBooleanOperator.OP_BOOL_AND;
                supportedTypeId.filter.filters = new List<FieldValue>();
                FieldValue supportedDataType = new FieldValue();
                supportedDataType.field = Constants.SEARCH_DATATYPE_FIELD;
                supportedDataType.intraFieldOp = IRBooleanOperator.OP_BOOL_AND;
                supportedDataType.fieldValues = new Value();
                supportedDataType.fieldValues.values = new List<string>();
                supportedDataType.fieldValues.values.Add(((int)Constants.FileFoldersDataTypes.FileDoc).ToString());
                supportedTypeId.filter.filters.Add(supportedDataType);
                
                // Add for only files
                newRequest.advSearchGrp.fileFilter.Add(supportedTypeId);

                // In file mode the collapse field becomes TURBO_GUID. Documents that share a GUID
                // but have different TURBO_GUID values then stay separate results rather than
                // collapsing to one.
                field = Constants.SEARCH_TURBOGUID_FIELD;
            }

            // Rewrites the value of any COLLAPSE_FIELD query parameter in the copied request to
            // the chosen field. A request without that parameter is left as it is.
            for (int idx = 0; idx < newRequest.searchProcessingInfo.queryParams.Count; idx++)
            {
                if (newRequest.searchProcessingInfo.queryParams[idx].param == "COLLAPSE_FIELD")
                {
                    newRequest.searchProcessingInfo.queryParams[idx].value = field;
                }
            }

            string filterStr = this.QueryLayer.BuildQuery(filterField, itemGUID, QueryOperator.OP_BOOL_OR);
            string radiusQuery = this.QueryLayer.BuildQuery(terms, QueryOperator.OP_BOOL_AND);

            // The walk runs from PARENT_GUID to GUID, starting at the seed values and moving down
            // to descendants within the radius terms.
            filterStr = radiusSearchCriteria.QueryLayer.BuildGraphQueryParameter(Constants.SEARCH_PARENT_GUID,
                                                        Constants.SEARCH_GUID_FIELD, filterStr, true, radiusQuery);

            // The filter is applied after init, and includeParentRecursive is then forced false so
            // the helper runs the base search.
            radiusSearchCriteria.init(newRequest);
            radiusSearchCriteria.QueryLayer.BuildQueryFilter(filterStr);
            radiusSearchCriteria.includeParentRecursive = false;
            radiusSearchCriteria.InitiateSearch();

            return radiusSearchCriteria.SearchResponse;
        }

        /// <summary>
        /// Perform data aging on OneDrive (due to various reasons - like stop op shrink etc.)
        /// This can be replaced with a global function if we decide to expose data aging operations for other apps
        /// </summary>
        /// <param name="req">The data aging request</param>
        protected override void PerformDataAgingOperation(CVCentralIndexItemReq req)
        {
            // The inherited safety-check flag is cleared before the aging query is built and
            // submitted, so both calls below see it off.
            needSafetyCheckForDataAging = false;

            string query = BuildDataAgingQuery(req);

            // The request is turned into a delete query by BuildDataAgingQuery and sent with
            // SubmitDeleteQuery, passing true and false. The success message is logged only after
            // the call returns.
            SubmitDeleteQuery(query, true, false);

            OneDriveIndexLogger.info("OneDriveIndexSearchCriteria:PerformDataAgingOperation", "Successfully deleted items from OneDrive index");
        }

        #endregion
    }
}
