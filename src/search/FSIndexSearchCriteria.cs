/*
 * Specializes the central index search criteria for file-system data, turning purge, hide,
 * soft-delete and search requests into QueryLayer queries. Purges combine per-item rule groups and
 * submit one delete query, while hides and deletes build a match query and submit atomic updates
 * that change state fields on the matched items. Folder matching uses per-level "slevel_Url_N"
 * fields built from path segments, shared by deletes and recursive path queries. A FILTERED_BROWSE
 * value stored while parameters are handled later becomes a graph-join filter, so parameters must
 * be handled before filters are built. Cloud and multi-node routing keys come from the subclient
 * id or its backupset id.
 */
using System;
using System.Text;
using Pelvevel.InfoRetrieval;
using DM2ContentIndexingMsg;
using System.Collections.Generic;
using System.Collections.Concurrent;
using com.pelvevel.biz.legacy;
using System.Linq;
using DM2WebDB;
using DM2WebLib;

namespace com.pelvevel.biz.search
{
    using Constants = global::Pelvevel.InfoRetrieval.Constants;
    using DataType = IndexingV2.DataType;
    public class FSIndexSearchCriteria : CentralIndexSearchCriteria
    {
        /// <summary>
        /// Parent value from the FILTERED_BROWSE search parameter; when null or empty,
        /// BuildSearchFilterCriteria adds no parent filter.
        /// </summary>
        protected string filteredBrowseParent;

        public FSIndexSearchCriteria(int apid, List<CIServer> listOfCIServer) : base(apid, listOfCIServer, false)
        {
        }

        public FSIndexSearchCriteria() : base()
        {
        }

        /// <summary>
        /// Only ATOMIC_PURGE_BY_RULES is handled here. Each item's name/value rules are ANDed and
        /// the items are ORed, so item A with x=1,y=2 and item B with z=3 give (x AND y) OR (z),
        /// all submitted as one delete query.
        /// </summary>
        public override void ProcessRetentionRules(AppMsg.CVCentralIndexItemReq req)
        {
            if (req.opType == AppMsg.IndexOperationType.ATOMIC_PURGE_BY_RULES)
            {
                List<string> queries = new List<string>();
                foreach (AppMsg.CVCentralIndexItem item in req.indexItems)
                {
                    // Any item without rules aborts the whole request before anything is
                    // submitted.
                    if (item.customProperties == null || item.customProperties.nameValues.Count == 0)
                    {
                        throw new ArgumentException("No rules specified");
                    }
                    List<string> subQueries = new List<string>();
                    foreach (AppMsg.NameValueMap nv in item.customProperties.nameValues)
                    {
                        subQueries.Add(QueryLayer.BuildQuery(nv.name, nv.value, QueryOperator.AND));
                    }

                    queries.Add(QueryLayer.BuildQuery(subQueries, QueryOperator.AND));
                }
                // Empty only when indexItems is empty, in which case no delete is sent.
                if (queries.Count > 0)
                {
                    string updateQuery = QueryLayer.BuildQuery(queries, QueryOperator.OR);
                    SubmitDeleteQuery(updateQuery);
                }
            }
            else
                base.ProcessRetentionRules(req);
        }

        public override void HideItemsByQuery(CVSearchReq req)
        {
            // Stored first so the criteria builders below work on this request; each fills the
            // field that is read right after it.
            searchRequest = req;
            List<string> queries = new List<string>();
            BuildGalaxyCriteria();
            queries.Add(qGalaxyCriteria);
            BuildFileGroupCriteria();
            queries.Add(qFileGroupCriteria);

            string searchCriteria = QueryLayer.BuildQuery(queries, QueryOperator.AND);
            AppMsg.NameValueMaps itemProperties = new AppMsg.NameValueMaps();
            itemProperties.nameValues = new List<AppMsg.NameValueMap>();
            // Matched items are made invisible and given the fixed CISTATE value; no date fields
            // change.
            itemProperties.nameValues.Add(new AppMsg.NameValueMap()
            {
                name = "IS_VISIBLE",
                value = CentralIndexSearchCriteria.FALSE_STRING
            });
            itemProperties.nameValues.Add(new AppMsg.NameValueMap()
            {
                name = "CISTATE",
                value = "3334"
            });
            List<string> atomicUpdateStrs = new List<string>();
            atomicUpdateStrs = BuildCustomQuery(itemProperties, true, true);
            List<string> finalList = new List<string>();
            //Since we're not changing any date related metatada thats why we are not setting the CommitTime
            finalList.Add(QueryLayer.BuildAtomicUpdateQuery(atomicUpdateStrs, searchCriteria, false));
            string finalUpdateQuery = QueryLayer.BuildFinalAtomicUpdateQuery(finalList);
            // Submitted with the commit flag set and the MIGRATED version flag.
            base.SubmitUpdateQuery(finalUpdateQuery, true, AppMsg.VersionFlags.MIGRATED);
        }

        protected override void HandleSearchParameter(SearchParameters eachParam)
        {
            switch (eachParam.param)
            {
                case "FILTERED_BROWSE":
                    this.filteredBrowseParent = eachParam.value;
                    break;
                // A true value adds the SET_TOTAL_SIZE key with a null value, so the key's
                // presence is the setting; false leaves the map unchanged.
                case "COMPUTE_FOLDER_SIZE":
                    if (SearchUtils.ConvertParamValueToBool(eachParam.value))
                    {
                        QueryLayer.ExtendedSearchParameters[Pelvevel.InfoRetrieval.Constants.ExtendedParams.SET_TOTAL_SIZE.ToString()] = null;
                    }
                    break;
                default:
                    base.HandleSearchParameter(eachParam);
                    break;
            }
        }

        /// <summary>
        /// Base filters are built first; the parent filter is then added on top of them.
        /// </summary>
        protected override void BuildSearchFilterCriteria()
        {
            base.BuildSearchFilterCriteria();

            if (!string.IsNullOrEmpty(this.filteredBrowseParent))
            {               
                // Registers a graph join from CONTENTID to PARENT_GUID so the parent filter below
                // can be applied through it.
                this.QueryLayer.AddGraphQueryParameter("CONTENTID", "PARENT_GUID", string.Empty, true);

                string filteredBrowseParentFilter = this.QueryLayer.BuildQuery("PARENT_GUID", this.filteredBrowseParent, QueryOperator.AND, false, false);
                this.QueryLayer.BuildQueryFilter(filteredBrowseParentFilter);
                // The same filter is both applied and recorded in joinQueryFilters for the join.
                this.joinQueryFilters.Add(filteredBrowseParentFilter);
            }
        }

        /// <summary>
        /// Only HandleFolderPath groups get file-system handling through BuildSpecialCharCriteria;
        /// every other group type goes to the base.
        /// </summary>
        protected override string BuildSpecialCriteria(GroupType type, FieldValue field, QueryOperator interFieldOp = QueryOperator.AND)
        {
            string query = string.Empty;
            if(type == GroupType.HandleFolderPath)
            {
                query = this.BuildSpecialCharCriteria(field);
            }
            else
            {
                return base.BuildSpecialCriteria(type, field, interFieldOp);
            }
            return query;
        }

        internal protected override QueryLayerType GetQueryLayerType()
        {
            return QueryLayerType.FILE_SYSTEM;
        }

        /// <summary>
        /// Soft delete: each item becomes an atomic update that sets CISTATE to soft-deleted on the
        /// matched documents, and all updates are sent in one request.
        /// </summary>
        public override void DeleteItems(AppMsg.CVCentralIndexItemReq req)
        {
            HashSet<string> atomicUpdates = new HashSet<string>();

            foreach (AppMsg.CVCentralIndexItem item in req.indexItems)
            {
                string finalQuery = string.Empty;
                List<string> matchQueries = new List<string>();
                // Folders match on (folder-level query OR old-properties match) AND this apid's
                // APPID; other items match only on their old properties, which are then required.
                if (item.datatype == (int)DataType.FOLDER)
                {
                    if (string.IsNullOrEmpty(item.itemPath))
                    {
                        throw new System.Exception("item path is missing");
                    }
                    List<string> subQueries = new List<string>();
                    subQueries.Add(this.BuildFolderLevelQuery(item.itemPath));
                    subQueries.Add(BuildMatchQueryFromOldProperties(item.oldProperties));
                    matchQueries.Add(QueryLayer.BuildQuery(subQueries, QueryOperator.OR));
                    matchQueries.Add((QueryLayer.BuildQuery("APPID", this.apid.ToString(), QueryOperator.OR, false, false)));
                }
                else
                {
                    if (item.oldProperties == null || item.oldProperties.nameValues == null || item.oldProperties.nameValues.Count == 0)
                    {
                        throw new System.Exception("old propertis are missing");
                    }
                    matchQueries.Add(BuildMatchQueryFromOldProperties(item.oldProperties));
                }

                if (matchQueries.Count > 0)
                {
                    finalQuery = QueryLayer.BuildQuery(matchQueries, QueryOperator.AND);
                }
                else
                {
                    throw new System.Exception("Matching query is missing");
                }

                // indexingOptions may be null, as the routing-key check below also allows.
                if (req.indexingOptions != null && req.indexingOptions.checkPermission)
                {
                    // Runs the edit-permission check against exactly the query the update will
                    // use.
                    CentralIndexSearchCriteria.PermissionInput permCheck = new CentralIndexSearchCriteria.PermissionInput();
                    permCheck.query = finalQuery;
                    permCheck.permType = CentralIndexSearchCriteria.PermissionCheckType.Item;
                    CanUserEdit(permCheck);
                }

                string softDeleteTime = GetDateTimeDeleted(item);
                List<string> updateQuery = new List<string>();
                updateQuery.Add(this.QueryLayer.BuildAtomicUpdateQuery("CISTATE", Constants.CI_STATE_SOFT_DELETED, string.Empty, false));
                // The deletion time is added to the item before its custom properties are read
                // below.
                DM2WebLib.CentralIndexHelper.addProp(item, "DATE_DELETED", softDeleteTime);
               
                if (item.customProperties != null && item.customProperties.nameValues != null && item.customProperties.nameValues.Count > 0)
                {
                    updateQuery.AddRange(BuildCustomQuery(item.customProperties, false));
                }
                // The HashSet drops identical update strings, so items that produce the same
                // update are sent once.
                atomicUpdates.Add(QueryLayer.BuildAtomicUpdateQuery(updateQuery, finalQuery, false, true));
            }
            
            string systemAtomicUpdateQuery = QueryLayer.BuildFinalAtomicUpdateQuery(atomicUpdates.ToList());
            GlobalInitializer.getLogger().DebugLvl("FSIndexSearchCriteria:DeleteItems", 2, "Update string {0}", systemAtomicUpdateQuery);
            Dictionary<string, string> extendedParams = null;
            if (req.indexingOptions != null && req.indexingOptions.routingKey != null)
            {
                extendedParams = new Dictionary<string, string>();
                extendedParams[Pelvevel.InfoRetrieval.Constants.EdgeExtendedParams.ROUTING_KEY.ToString()] = req.indexingOptions.routingKey;
            }
            // Commits unless noCommit is set; without indexingOptions the default version flag is
            // used, and a routing key is passed only when one is given.
            SubmitUpdateQuery(systemAtomicUpdateQuery, !req.noCommit, req.indexingOptions != null ? req.indexingOptions.versionFlag : default, Pelvevel.InfoRetrieval.Constants.EdgeOperationName.UPDATE, true, extendedParams);
        }

        /// <summary>
        /// File-system inserts never have their custom properties adjusted.
        /// </summary>
        protected override bool ShouldAdjustCustomPropertiesForInsert(AppMsg.CVCentralIndexItemReq req)
        {
            return false;
        }

        /// <summary>
        /// Returns null when neither cloud nor multi-node mode is on. For file-system clients,
        /// multi-node uses the apid itself (apid 12 gives "12"), while cloud mode uses the
        /// subclient's backupset id and throws when that lookup gives 0. Other client types use the
        /// base key.
        /// </summary>
        protected override StringBuilder GetCloudRoutingKey()
        {
            StringBuilder indexRoutingKey = null;
            if (this.IsCloudMode || this.IsMultiNode)
            {
                if ((DM2WebConstants.ClientType) new dmClient().GetIndexingClientType(this.apid) == DM2WebConstants.ClientType.FILE_SYSTEM)
                {
                    if (this.IsMultiNode)
                    {
                        indexRoutingKey = new StringBuilder(this.apid.ToString());
                    }
                    else
                    {
                        int backupsetId = new dmClient().GetBackupSetIdForSubClient(this.apid);
                        if (backupsetId == 0)
                        {
                            throw new Exception(String.Format("Failed to get backupset id of subclient {0}", apid));
                        }
                        indexRoutingKey = new StringBuilder(backupsetId.ToString());
                    }
                }
                else
                {
                    return base.GetCloudRoutingKey();
                }
            }
            return indexRoutingKey;
        }
        /// <summary>
        /// Adds two OR clauses for the same formatted path, one on FILE_FOLDER_PATH_DATATYPE and
        /// one on FILE_PATH_DATATYPE.
        /// </summary>
        protected override void BuildFolderLevelQuery(ref List<string> queries, string levelBasedPath)
        {
            queries.Add(this.QueryLayer.BuildQuery("FILE_FOLDER_PATH_DATATYPE", this.pathImpl.FormatPath(levelBasedPath), QueryOperator.OR));
            queries.Add(this.QueryLayer.BuildQuery("FILE_PATH_DATATYPE", this.pathImpl.FormatPath(levelBasedPath), QueryOperator.OR));
        }

        /// <summary>
        /// Builds one clause per path segment and ANDs them. For example, "\a\b\" normalizes to
        /// "a/b", giving slevel_Url_0=a AND slevel_Url_1=b. Empty segments are skipped without
        /// advancing the level, so "a//b" also puts b at level 1.
        /// </summary>
        protected override string BuildFolderLevelQuery(string path, bool excludeCurrentFolder = false)
        {
            string level_searchPath = path.Replace('\\', '/').Trim('/');
            List<string> levelQueries = new List<string>();
            int i = 0;
            foreach (string pathval in level_searchPath.Split('/'))
            {
                if (!string.IsNullOrEmpty(pathval))
                {
                    levelQueries.Add(this.QueryLayer.BuildQuery(String.Format("{0}_{1}", "slevel_Url", i), this.pathImpl.FormatPath(pathval), QueryOperator.OR));
                    i++;
                }
            }

            List<string> finalQuery = new List<string>();
            finalQuery.Add(this.QueryLayer.BuildQuery(levelQueries, QueryOperator.AND));

            // tmp solution for excluding current folder
            if (excludeCurrentFolder)
            {
                // This pair matches the folder item itself, using the unnormalized path, so NOT of
                // it keeps descendants while dropping that folder.
                List<string> folderOnlyQueries = new List<string>()
                {
                    this.QueryLayer.BuildQuery("FILE_FOLDER_SORT", this.pathImpl.FormatPath(path), QueryOperator.OR),
                    this.QueryLayer.BuildQuery("DATA_TYPE", ((int)DataType.FOLDER).ToString(), QueryOperator.OR)
                };
                finalQuery.Add(this.QueryLayer.BuildQuery(this.QueryLayer.BuildQuery(folderOnlyQueries, QueryOperator.AND), QueryOperator.NOT));
            }
      
            return this.QueryLayer.BuildQuery(finalQuery, QueryOperator.AND);
        }

        /// <summary>
        /// Each value becomes a level query, and the values are combined with the field's own
        /// intra-field operator. A null field gives an empty query.
        /// </summary>
        protected override string BuildRecursivePathQuery(FieldValue field, QueryOperator interFieldOp)
        {
            // Current folders are not excluded, so each folder in the values also matches itself.
            // Values "/x" and "/y" with an OR operator give level(x) OR level(y).
            List<string> queries = new List<string>();

            // loop all field values
            if (field != null && field.fieldValues != null)
            {
                foreach (string value in field.fieldValues.values)
                {
                    queries.Add(this.BuildFolderLevelQuery(value, false));
                }
            }

            return field == null ? string.Empty : QueryLayer.BuildQuery(queries, ConvertIROperatorToQueryOperator(field.intraFieldOp));
        }

        /// <summary>
        /// Looks up the subclient's backupset id and stores it as BACKUPSET_KEY. A zero id throws
        /// inside the try, so it is only logged, the key is left unset and no exception leaves the
        /// method.
        /// </summary>
        protected override void SetExtendedParamTotalSizeByKey()
        {
            string logHeader = "FSIndexSearchCriteria:SetExtendedParamTotalSizeByKey";
            try
            {
                int backupsetId = new dmClient().GetBackupSetIdForSubClient(this.apid);
                if (backupsetId == 0)
                {
                    throw new Exception("backupsetId is Invalid.");
                }
                CentralIndexSearchCriteria.Logger.DebugLvl(logHeader, 5, "Setting extended search parameter [{0}], value [{1}]", new object[]
                {
                    Pelvevel.InfoRetrieval.Constants.ExtendedParams.BACKUPSET_KEY.ToString(),
                    backupsetId.ToString()
                });
                QueryLayer.ExtendedSearchParameters[Pelvevel.InfoRetrieval.Constants.ExtendedParams.BACKUPSET_KEY.ToString()] = new List<string> { backupsetId.ToString() };
            }
            catch (Exception ex)
            {
                CentralIndexSearchCriteria.Logger.logException(logHeader, ex);
            }
        }

        /// <summary>
        /// Imports for this criteria use the file-system handler below.
        /// </summary>
        protected override ImportIndexHandler CreateImportIndexHandler(CVImportIndexReq importReq, bool cloudMode, bool multiNode)
        {
            return new FSImportIndexHandler(importReq, cloudMode, multiNode);
        }

        /// <summary>
        /// Returns a new builder holding a copy of the stored key, so callers that append to it do
        /// not change indexRoutingKey; returns null when no key is set.
        /// </summary>
        protected override StringBuilder GetCloudRoutingKeyForSearch()
        {
            if (indexRoutingKey != null)
            {
                StringBuilder routingKey = new StringBuilder();
                routingKey.Append(indexRoutingKey);
                return routingKey;
            }
            return null;
        }
    }

    /// <summary>
    /// Import handler that supplies the file-system field mapping file name and the CONTENTID merge
    /// rule.
    /// </summary>
    public class FSImportIndexHandler : ImportIndexHandler
    {
        public FSImportIndexHandler(CVImportIndexReq importReq, bool cloudMode, bool multiNode) : base(importReq, cloudMode, multiNode)
        {
        }

        protected override string GetFieldMappingFile()
        {
            return "fieldMappingFile.ini";
        }

        /// <summary>
        /// CONTENTID is rebuilt from source fields: for non-V2 sources it is
        /// INDEXCOPY_SRC_APPID!CV_TURBO_GUID_APPID, and for V2 sources it is
        /// CV_OBJECT_GUID!CV_TURBO_GUID_APPID, with each field wrapped by MergeFormatString.
        /// </summary>
        protected override MergeDetailsInfo GetMergeDetailsInfo()
        {
            MergeDetailsInfo mergeDetailsInfo = new MergeDetailsInfo();
            StringBuilder contentIDComposite = new StringBuilder();
            if (!IsSourceServerV2Schema)
            {
                contentIDComposite.Append(MergeFormatString("INDEXCOPY_SRC_APPID"));
                contentIDComposite.Append("!");
                contentIDComposite.Append(MergeFormatString("CV_TURBO_GUID"));
            }
            else
            {
                contentIDComposite.Append(MergeFormatString("CV_OBJECT_GUID"));
                contentIDComposite.Append("!");
                contentIDComposite.Append(MergeFormatString("CV_TURBO_GUID"));
            }
            contentIDComposite.Append("_");
            contentIDComposite.Append(MergeFormatString("APPID"));
            mergeDetailsInfo.customMergeFields = new Dictionary<string, string>() { { "CONTENTID", contentIDComposite.ToString() } };
                

            return mergeDetailsInfo;
        }
    }
}
