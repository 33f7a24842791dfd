/*
 * Builds index queries and sends updates, deletes, inserts and transactions through QueryLayer,
 * each with a dictionary of extended parameters. ProcessRetentionRules turns each item's
 * name/value rules into one AND query, then either prunes old versions with an update to run on
 * success, or hides the matches with an atomic retention update. FillExtendedParams and
 * SetRoutingKeyInExtendedParam build the flags that most submit methods share, and in cloud mode
 * they add a routing key. ValidateRequest checks that the parent and item GUIDs exist in a success
 * state, runs permission checks and rejects path collisions. It changes QueryLayer's shared
 * Fields, facet and highlighting settings as it goes.
 */
using Pelvevel.InfoRetrieval;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using com.pelvevel.biz.legacy;
using DM2ContentIndexingMsg;
using System.Web;

namespace com.pelvevel.biz.search {
    using Constants = Pelvevel.InfoRetrieval.Constants;
    public partial class CentralIndexSearchCriteria : SolrBaseSearchCriteria {

        /// <summary>
        /// Builds the delete query once and sends it twice with commit on. The first send goes to
        /// the servers picked now. RepickServers then points QueryLayer at the version core for the
        /// same subclient, cloud and role, and the second send goes there. The second delete
        /// depends on that repick running between the two calls.
        /// </summary>
        protected virtual void PerformDataAgingDeleteSubclientOp(AppMsg.CVCentralIndexItemReq req) {
            GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteira:PerformDataAgingDeleteSubclientOperation", 1, "Deleting entries for subclient {0}", req.appId.subclientId);
            string query = BuildDataAgingDeleteSubclientQuery(req);
            SubmitDeleteQuery(query, true, false);
            GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteira:PerformDataAgingDeleteSubclientOperation", 2, "Successfully deleted items from latest core. Submitting delete to version core");
            RepickServers(req.appId.subclientId, AppMsg.IndexCoreType.Version, req.cloudId, req.roleType);
            SubmitDeleteQuery(query, true, false);
            GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteira:PerformDataAgingDeleteSubclientOperation", 2, "Successfully deleted items from version core");
            GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteira:PerformDataAgingDeleteSubclientOperation", 1, "Deleted entries for subclient {0}", req.appId.subclientId);
        }

        /// <summary>
        /// The base version ignores req entirely, so any request, including null, passes through
        /// without touching the index.
        /// </summary>
        public virtual void DropSubclientItemsFromIndex(AppMsg.CVCentralIndexItemReq req) {
            // Not implemented, managed by specific DM to drop subclient data
            return;
        }

        /// <summary>
        /// Each item's rules are combined and submitted on their own, so one item's rules never
        /// filter another item's documents.
        /// </summary>
        public virtual void ProcessRetentionRules(AppMsg.CVCentralIndexItemReq req) {
            // With a null req or a null indexItems list, the null-conditional comparison is false.
            // Only a list that exists but is empty is rejected here.
            if (req?.indexItems?.Count == 0) {
                throw new ArgumentException("No rules specified");
            }

            // The two data-aging operation types are handed off whole to their own methods, and
            // the per-item rules below are not read for them.
            if (req?.opType == AppMsg.IndexOperationType.DataAging) {
                PerformDataAgingOperation(req);
                return;
            }

            if (req?.opType == AppMsg.IndexOperationType.DataAgingDeleteSubclient) {
                PerformDataAgingDeleteSubclientOp(req);
                return;
            }

            foreach (AppMsg.CVCentralIndexItem item in req.indexItems) {
                if (item.customProperties == null || item.customProperties.nameValues.Count == 0) {
                    throw new ArgumentException("No rules specified");
                }

                List<string> queries = new List<string>();
                // The value -1 means no version rule has been seen. Any version rule raises it to
                // at least 0, which sends the item down the version-pruning path instead of the
                // plain hide update.
                int maxVersionRuleValue = -1;
                // Set only by the expiry rule. It adds a step that marks matched documents with
                // the deleted CI state.
                bool isRetentionForExpiryEnabled = false;

                foreach (AppMsg.NameValueMap nameValue in item.customProperties.nameValues) {
                    switch (nameValue.name) {
                        case "RETENTION_DAYS_FOR_DELETED_ITEMS":
                            {
                                // The deletion query is always part of this rule. The age filter
                                // is ANDed on only when the value parses to a positive day count.
                                // For example, "30" gives deletion AND age filter, while "0" or
                                // "abc" gives the deletion query alone, which matches every
                                // deleted item.
                                List<string> list = new List<string>() { BuildDeletionQuery() };

                                int days = -1;
                                // TryParse writes 0 on failure, so the -1 start value never
                                // survives a parse.
                                int.TryParse(nameValue.value, out days);
                                if (days > 0) {
                                    list.Add(BuildRetentionQueryForDeletedItems(days));
                                }

                                queries.Add(QueryLayer.BuildQuery(list, QueryOperator.And));
                                break;
                            }
                        case "RETENTION_TIMESTAMP_FOR_DELETED_ITEMS": {

                                List<string> list = new List<string>() { BuildDeletionQuery() };
                                var strRetentioDate = nameValue.value;
                                // The empty lower bound and the converted timestamp as the upper
                                // bound limit DATE_DELETED to times up to the given value.
                                list.Add(QueryLayer.BuildRangeQuery("DATE_DELETED", string.Empty, this.GetFormattedTime(strRetentioDate), false, false));
                                queries.Add(QueryLayer.BuildQuery(list, QueryOperator.And));
                                break;

                            }
                        case "RETENTION_DAYS_FOR_VERSIONS":
                            {
                                int versions = -1;
                                // An unparsable value becomes 0, not -1, so only an explicit
                                // negative number reaches the break. Even then,
                                // maxVersionRuleValue has already been lifted to 0. For example,
                                // "-5" selects version pruning but adds no filter.
                                int.TryParse(nameValue.value, out versions);

                                // This only lifts -1 to 0, so a MAX_VERSIONS count read earlier in
                                // the same item is kept.
                                if (maxVersionRuleValue < 0) {
                                    maxVersionRuleValue = 0;
                                }

                                if (versions < 0) {
                                    break;
                                }

                                queries.Add(BuildRetentionQueryForVersions(versions));
                                break;
                            }

                        case "RETENTION_TIMESTAMP_FOR_VERSIONS":
                            {
                                // Same lift as the day-based version rule. A MAX_VERSIONS value
                                // already read is kept.
                                if (maxVersionRuleValue < 0) {
                                    maxVersionRuleValue = 0;
                                }

                                var strRetentioDate = nameValue.value;
                                // The field comes from GetVersionFieldForRetention, which a
                                // subclass can override. The bounds are the same as for deleted
                                // items: an empty lower bound and the given time as the upper
                                // bound.
                                queries.Add(QueryLayer.BuildRangeQuery(GetVersionFieldForRetention(), string.Empty, this.GetFormattedTime(strRetentioDate), false, false));
                                break;
                            }

                        case "MAX_VERSIONS":
                            // This overwrites any value set by an earlier version rule. Text that
                            // does not parse becomes 0 and passes the check, and only an explicit
                            // negative number throws.
                            int.TryParse(nameValue.value, out maxVersionRuleValue);
                            if (maxVersionRuleValue < 0) {
                                throw new ArgumentException("Max version can not be less than 0");
                            }
                            break;

                        // The cutoff is the local time now minus the given days, turned into a
                        // Unix-time string and then formatted. For example, "7" matches
                        // EXPIRY_DATE up to seven days ago. An unparsable value gives 0, so the
                        // cutoff is the current time.
                        case "RETENTION_DAYS_FOR_EXPIRY_DATE":
                            isRetentionForExpiryEnabled = true;
                            int days1 = 0;
                            int.TryParse(nameValue.value, out days1);
                            string strRetentionDate1 = Pelvevel.Utils.Helpers.DateTimeToUnixTimeAsString(DateTime.Now.AddDays(-(days1)));
                            queries.Add(QueryLayer.BuildRangeQuery("EXPIRY_DATE", string.Empty, this.GetFormattedTime(strRetentionDate1), false, false));
                            break;

                        // Any other rule name is used as a field name, and the rule becomes an
                        // equality filter on its value.
                        default:
                            queries.Add(QueryLayer.BuildQuery(nameValue.name, nameValue.value, QueryOperator.Equal, false, false));
                            break;
                    }
                }

                // An item whose only rules are MAX_VERSIONS or a negative version-days value adds
                // no query, so nothing is submitted for it, even though a version limit was set.
                if (queries.Count > 0) {
                    // Every retention query is scoped to this app id, leaves out the root folder
                    // and matches only visible documents. Items already hidden by an earlier pass
                    // are therefore not matched again.
                    queries.Add(QueryLayer.BuildQuery("APPID", this.apid.ToString(), QueryOperator.Equal, false, false));
                    queries.Add(BuildExcludeRootFolderQuery());
                    queries.Add(QueryLayer.BuildQuery("IS_VISIBLE", TRUE_STRING, QueryOperator.Equal, false, false));

                    string query = QueryLayer.BuildQuery(queries, QueryOperator.And);

                    List<string> steps = new List<string>();

                    // The update hides the document, marks it pruned and writes APPID. The CISTATE
                    // step is added only when an expiry rule was present.
                    steps.Add(QueryLayer.BuildAtomicUpdateQuery("IS_VISIBLE", FALSE_STRING, string.Empty));
                    steps.Add(QueryLayer.BuildAtomicUpdateQuery("IS_PRUNED", TRUE_STRING, string.Empty));
                    steps.Add(QueryLayer.BuildUpdateQuery("APPID", apid.ToString()));
                    if (isRetentionForExpiryEnabled) {
                        steps.Add(QueryLayer.BuildAtomicUpdateQuery("CISTATE", PelveVelConstants.CI_STATE_DELETED, string.Empty));
                    }
                    // In the version path, the steps become an update to run on success, sent with
                    // the delete query and the version count. Otherwise the steps are wrapped as
                    // an atomic update filtered by the query, and that is wrapped in a final
                    // atomic update query.
                    if (maxVersionRuleValue >= 0) {
                        string onSuccessQuery = QueryLayer.BuildAtomicUpdateQuery(steps, null, false, true);

                        this.SubmitDeleteVersionQuery(query, onSuccessQuery, maxVersionRuleValue);
                    } else {
                        List<string> list = new List<string>();

                        list.Add(QueryLayer.BuildAtomicUpdateQuery(steps, query, false, false));

                        String atomicUpdateQuery = QueryLayer.BuildFinalAtomicUpdateQuery(list.ToList());

                        // This does not commit, and it reads req.indexingOptions, so the request
                        // must carry indexing options on this path.
                        this.SubmitRetentionUpdateQuery(atomicUpdateQuery, false, req.indexingOptions.versionFlag, Constants.EdgeOperationName.DataAgingDeleteOnRetention);
                    }
                }
            }
        }

        /// <summary>
        /// Depth is counted before trimming, by splitting on pathImpl's separator, and only when
        /// the path contains a slash or backslash. For example, with a backslash separator,
        /// "C:\a\b" splits into three parts, giving depth 2. Trimming and replacing backslashes
        /// gives "C:/a/b", and escaping the colon gives "C\:/a/b". The result is the quoted string
        /// "2/C\:/a/b". A trailing separator adds to the depth, because it yields an empty last
        /// part.
        /// </summary>
        protected string FormatSpecialPath(string path) {
            int depth = 0;
            if (path.Contains("\\") || path.Contains("/"))
                depth = path.Split(this.pathImpl.PathSeparator.ToCharArray()).Length - 1;

            StringBuilder sb = new StringBuilder(path.Trim(pathImpl.PathSeparator.ToCharArray()));
            sb = sb.Replace("\\", "/");
            sb = sb.Replace(":", "\\:");
            path = string.Format("\"{0}/{1}\"", depth, sb.ToString());
            return path;
        }

        /// <summary>
        /// true maps to a disk commit and false to no commit. With no commit, FillExtendedParams
        /// sends no Commit entry at all.
        /// </summary>
        protected void SubmitUpdateQuery(string updateString, bool commit, AppMsg.VersionFlags versionFlag, Constants.EdgeOperationName operation, bool logQuery = true, Dictionary<string, string> extraParams = null) {
            CommitOption commitOption = commit ? CommitOption.Disk : CommitOption.None;
            this.SubmitUpdateQuery(updateString, commitOption, versionFlag, operation, logQuery, extraParams);
        }

        /// <summary>
        /// This shorthand sends the Unknown operation, with logging on and no extra parameters.
        /// </summary>
        protected void SubmitUpdateQuery(string updateString, bool commit, AppMsg.VersionFlags versionFlag) => SubmitUpdateQuery(updateString, commit, versionFlag, Constants.EdgeOperationName.Unknown);

        /// <summary>
        /// Only RoutingKey is copied from extraParams. It replaces any cloud routing key set by
        /// FillExtendedParams, and every other extra entry is ignored.
        /// </summary>
        private void SubmitUpdateQuery(string updateString, CommitOption commitOption, AppMsg.VersionFlags versionFlag, Constants.EdgeOperationName operation, bool logQuery = true, Dictionary<string, string> extraParams = null) {
            var extendedParams = FillExtendedParams(commitOption, versionFlag, operation, logQuery, true);

            if (extraParams != null && extraParams.Count > 0) {
                if (extraParams.ContainsKey(Constants.EdgeExtendedParams.RoutingKey.ToString())) {
                    extendedParams[Constants.EdgeExtendedParams.RoutingKey.ToString()] = extraParams[Constants.EdgeExtendedParams.RoutingKey.ToString()];
                }
            }

            QueryLayer.UpdateDocuments(updateString, extendedParams);
        }

        /// <summary>
        /// Submits update call to solr core for updating retention metadata on content
        /// </summary>
        protected void SubmitRetentionUpdateQuery(string updateString, bool commit, AppMsg.VersionFlags versionFlag, Constants.EdgeOperationName operation, bool logQuery = true) {
            // The base parameters are built first, so the retention hook below can change or
            // replace them before the update is sent. The updated-row count is logged only when
            // the response carries processing info.
            CommitOption commitOption = commit ? CommitOption.Disk : CommitOption.None;
            var extendedParams = FillExtendedParams(commitOption, versionFlag, operation, logQuery, true);

            this.FillExtendedParamsForRetention(ref extendedParams);

            DM2ContentIndexingMsg.CVSearchResp resp = QueryLayer.UpdateDocuments(updateString, extendedParams);
            if (resp?.proccessingInfo is object) {
                GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteria:SubmitRetentionUpdateQuery", 2, "Updated {0} documents", resp.proccessingInfo.updatedRows);
            }
        }

        /// <summary>
        /// The base hook leaves the parameters unchanged. The dictionary is passed by ref, so an
        /// override may swap in a new dictionary.
        /// </summary>
        protected virtual void FillExtendedParamsForRetention(ref Dictionary<string, string> extendedParams) {

        }



        /// <summary>
        /// AddVersion is "True" only for the Version flag. ClientPreference is the operation's
        /// integer value, and NoLogging is the inverse of logQuery. The Commit entry appears only
        /// when commitOption is not None, and it is "True" only for Disk, so any other non-None
        /// option sends "False". RefOnly is added only for the RefOnly flag.
        /// </summary>
        protected virtual Dictionary<string, string> FillExtendedParams(CommitOption commitOption, AppMsg.VersionFlags versionFlag, Constants.EdgeOperationName operation, bool logQuery, bool increaseTicks) {
            var extendedParams = new Dictionary<string, string>() {
                {Constants.EdgeExtendedParams.AddVersion.ToString(), (versionFlag == AppMsg.VersionFlags.Version).ToString() },
                {Constants.EdgeExtendedParams.ClientPreference.ToString(), ((int)operation).ToString() },
                {Constants.EdgeExtendedParams.NoLogging.ToString(), (!logQuery).ToString() },
                {Constants.EdgeExtendedParams.IncreaseTransactionId.ToString(), increaseTicks? TRUE_STRING : FALSE_STRING}
            };

            SetRoutingKeyInExtendedParam(extendedParams);

            if (commitOption != CommitOption.None) {
                bool commit = commitOption == CommitOption.Disk;
                extendedParams[Constants.EdgeExtendedParams.Commit.ToString()] = commit.ToString();
            }

            if (versionFlag == AppMsg.VersionFlags.RefOnly) {
                extendedParams[Constants.EdgeExtendedParams.RefOnly.ToString()] = TRUE_STRING;
            }

            return extendedParams;
        }

        /// <summary>
        /// Entries are added with Add, so each key is set once here. RoutingKey and
        /// ProviderRoutingKey from extraParams are assigned through the indexer, so they override
        /// the cloud routing key without a duplicate-key error. IncreaseTransactionId is absent
        /// only outside cloud mode when increaseTick is true. The dsid entry is sent only when dsid
        /// is positive, and the data source name and type only when they are non-empty.
        /// </summary>
        private void SubmitInsertQuery(string insertString, bool commit, bool addVersion, bool increaseTick, bool addQuota = false, bool logQuery = true, Dictionary<string, string> extraParams = null) {
            var extendedParams = new Dictionary<string, string>
            {
                { Constants.EdgeExtendedParams.ClientPreference.ToString(), (addQuota) ? ((int)Constants.EdgeOperationName.Unknown).ToString() : ((int)Constants.EdgeOperationName.DataAgingDeleteOnRetention).ToString() },
                { Constants.EdgeExtendedParams.NoLogging.ToString(), (!logQuery).ToString() }
            };

            if (!IsCloudMode) {
                extendedParams.Add(Constants.EdgeExtendedParams.AddVersion.ToString(), addVersion.ToString());
            }

            if (commit) {
                extendedParams.Add(Constants.EdgeExtendedParams.Commit.ToString(), false.ToString());
            }

            if (!increaseTick || IsCloudMode) {
                extendedParams.Add(Constants.EdgeExtendedParams.IncreaseTransactionId.ToString(), increaseTick? TRUE_STRING: FALSE_STRING);
            }


            SetRoutingKeyInExtendedParam(extendedParams);

            if (this.dsid > 0) {
                extendedParams.Add(Constants.EdgeExtendedParams.RequestForDsid.ToString(), this.dsid.ToString());
            }

            if (!string.IsNullOrEmpty(this.DataSourceName)) {
                extendedParams.Add(Constants.EdgeExtendedParams.DataSourceName.ToString(), this.DataSourceName);
            }

            if (!string.IsNullOrEmpty(this.DataSourceType)) {
                extendedParams.Add(Constants.EdgeExtendedParams.DataSourceType.ToString(), this.DataSourceType);
            }

            if (extraParams != null && extraParams.Count > 0) {
                if (extraParams.ContainsKey(Constants.EdgeExtendedParams.ProviderRoutingKey.ToString())) {
                    extendedParams[Constants.EdgeExtendedParams.ProviderRoutingKey.ToString()] = extraParams[Constants.EdgeExtendedParams.ProviderRoutingKey.ToString()];
                }

                if (extraParams.ContainsKey(Constants.EdgeExtendedParams.RoutingKey.ToString())) {
                    extendedParams[Constants.EdgeExtendedParams.RoutingKey.ToString()] = extraParams[Constants.EdgeExtendedParams.RoutingKey.ToString()];
                }
            }

            QueryLayer.InsertDocuments(insertString, extendedParams);
        }

        /// <summary>
        /// Outside cloud mode, or when GetCloudRoutingKey returns null, the dictionary is left as
        /// it is. Otherwise any existing RoutingKey entry is overwritten.
        /// </summary>
        private void SetRoutingKeyInExtendedParam(Dictionary<string, string> extendedParams) {
            if (IsCloudMode) {
                StringBuilder routingKey = GetCloudRoutingKey();
                if (routingKey != null) {
                    extendedParams[Constants.EdgeExtendedParams.RoutingKey.ToString()] = routingKey.ToString();
                }
            }
        }

        /// <summary>
        /// Values are assigned through the indexer, so entries the caller has already put in the
        /// dictionary are overwritten, not duplicated. For a synthetic full in cloud mode,
        /// AddVersion is forced to "False" for the NonVersion and Version flags. The AFILEID atomic
        /// op type is sent only when both commit and isSynthFull are set. The routing key is
        /// applied last.
        /// </summary>
        protected virtual void SetExtendedParamsForSubmitTransaction(Dictionary<string, string> extendedParams, string transactionId, bool commit, AppMsg.VersionFlags versionFlag, bool isSynthFull) {
            extendedParams[Constants.EdgeExtendedParams.ClientPreference.ToString()] = ((int)Constants.EdgeOperationName.Unknown).ToString();
            extendedParams[Constants.EdgeExtendedParams.FileTransactionId.ToString()] = transactionId;
            extendedParams[Constants.EdgeExtendedParams.ReturnHeaders.ToString()] = FALSE_STRING;

            if (!IsCloudMode) {
                extendedParams[Constants.EdgeExtendedParams.AddVersion.ToString()] = (versionFlag == AppMsg.VersionFlags.Version).ToString();
            }

            if (isSynthFull) {
                extendedParams[Constants.EdgeExtendedParams.SkipPreConditions.ToString()] = TRUE_STRING;
                if (IsCloudMode) {
                    if (versionFlag == AppMsg.VersionFlags.NonVersion || versionFlag == AppMsg.VersionFlags.Version) {
                        // We need to send false on cloud to avoid any version/ref entry for sythFull
                        extendedParams[Constants.EdgeExtendedParams.AddVersion.ToString()] = FALSE_STRING;
                    }
                }
            }

            if (commit) {
                extendedParams[Constants.EdgeExtendedParams.Commit.ToString()] = commit.ToString();

                if (isSynthFull) {
                    extendedParams[Constants.EdgeExtendedParams.AtomicUpdateOpType.ToString()] = "AFILEID";
                }
            }

            if (IsCloudMode) {
                extendedParams[Constants.EdgeExtendedParams.IncreaseTransactionId.ToString()] = TRUE_STRING;
            }
            SetRoutingKeyInExtendedParam(extendedParams);
        }

        /// <summary>
        /// In cloud mode with the Version flag, the same transaction and parameters are sent a
        /// second time, after RepickServers has pointed QueryLayer at the version core.
        /// </summary>
        private void SubmitTransactionQuery(string insertString, string transactionId, bool commit, AppMsg.VersionFlags versionFlag, bool isSynthFull) {
            var extendedParams = new Dictionary<string, string>();
            SetExtendedParamsForSubmitTransaction(extendedParams, transactionId, commit, versionFlag, isSynthFull);

            QueryLayer.SubmitTransaction(insertString, extendedParams);
            if (IsCloudMode && versionFlag == AppMsg.VersionFlags.Version) {
                RepickServers(AppMsg.IndexCoreType.Version);
                QueryLayer.SubmitTransaction(insertString, extendedParams);
            }
        }

        /// <summary>
        /// Commit and AddVersion are always sent explicitly, and ClientPreference marks the request
        /// as a delete. Cloud mode adds the transaction-id increment and the routing key.
        /// </summary>
        protected DM2ContentIndexingMsg.CVSearchResp SubmitDeleteQuery(string deleteQuery, bool commit, bool addVersion) {
            var extendedParams = new Dictionary<string, string>
            {
                { Constants.EdgeExtendedParams.Commit.ToString(), commit.ToString() },
                { Constants.EdgeExtendedParams.AddVersion.ToString(), addVersion.ToString() },
                { Constants.EdgeExtendedParams.ClientPreference.ToString(), ((int)Constants.EdgeOperationName.Delete).ToString() }
            };

            if (IsCloudMode) {
                extendedParams[Constants.EdgeExtendedParams.IncreaseTransactionId.ToString()] = TRUE_STRING;
            }
            SetRoutingKeyInExtendedParam(extendedParams);

            return QueryLayer.DeleteDocuments(deleteQuery, extendedParams);
        }

        /// <summary>
        /// This shorthand commits by default and never adds a version.
        /// </summary>
        protected DM2ContentIndexingMsg.CVSearchResp SubmitDeleteQuery(string deleteQuery, bool commit = true) => SubmitDeleteQuery(deleteQuery, commit, false);

        /// <summary>
        /// NoOfHits carries the number of versions to keep in the prune request. Future carries the
        /// update to apply, and SubmitFuture asks for it to be submitted. Both the pruned count and
        /// every parameter are logged, joined as "key=value , ", when processing info is returned.
        /// </summary>
        protected virtual void SubmitDeleteVersionQuery(string deleteQuery, string updateQuery, int maxVersions) {
            var extendedParams = new Dictionary<string, string>() {
                { Constants.EdgeExtendedParams.NoOfHits.ToString(), maxVersions.ToString() },
                { Constants.EdgeExtendedParams.Future.ToString(), updateQuery },
                { Constants.EdgeExtendedParams.SubmitFuture.ToString(), TRUE_STRING },
            };
            if (IsCloudMode) {
                extendedParams[Constants.EdgeExtendedParams.IncreaseTransactionId.ToString()] = TRUE_STRING;
            }
            SetRoutingKeyInExtendedParam(extendedParams);

            DM2ContentIndexingMsg.CVSearchResp resp = QueryLayer.DeleteVersions(deleteQuery, extendedParams);

            if (resp?.proccessingInfo is object) {
                StringBuilder exparams = new StringBuilder();
                foreach (var kvp in extendedParams) {
                    exparams.Append(kvp.Key + "=" + kvp.Value + " , ");
                }
                GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteria:SubmitDeleteVersionQuery", 1, "Pruned {0} documents for query [{1}] and params[{2}]", resp.proccessingInfo.updatedRows, deleteQuery, exparams.ToString());
            }
        }

        #region ProcessClient
        /// <summary>
        /// Populates results based on the filterlist
        /// </summary>
        /// <returns>has_index_items</returns>
        public bool PopulateAllDocuments(Dictionary<string, ResponseItem> includeList, AppMsg.CVCentralIndexItemResp resp) {
            // The loop walks guidMap, not includeList, so includeList keys absent from guidMap
            // produce no item. Excluded items get flag "2" and count as index items. Other items
            // get "0" if they exist and "1" if new. For example, a map whose only included entry
            // is a new item returns false.
            bool hasIndexItems = false;
            resp.indexItems = new List<AppMsg.CVCentralIndexItem>();
            foreach (var kvp in guidMap) {
                if (includeList.ContainsKey(kvp.Key)) {
                    var currentItem = new AppMsg.CVCentralIndexItem();
                    currentItem.itemPath = kvp.Key;
                    if (kvp.Value.IsExcludedItem) {
                        currentItem.cvflags = "2";
                        hasIndexItems = true;
                    } else {
                        currentItem.guid = kvp.Value.DocumentID;
                        currentItem.datatype = kvp.Value.Datatype;
                        currentItem.parentGuid = GetParentGUID(kvp.Key);
                        currentItem.cvflags = kvp.Value.IsExistingItem ? "0" : "1";
                        currentItem.processingInfo = includeList[kvp.Key].Parameter;
                        hasIndexItems = hasIndexItems || kvp.Value.IsExistingItem;
                    }
                    resp.indexItems.Add(currentItem);
                }
            }
            return hasIndexItems;
        }
        #endregion ProcessClient

        #region Validation

        /// <summary>
        /// A non-empty guid with no old properties means an edit. A non-null parentGuid, even an
        /// empty one, makes it a rename, and a null one makes it a security edit. Everything else
        /// counts as an insert.
        /// </summary>
        public Constants.EdgeOperationName GetOperationName(AppMsg.CVCentralIndexItem item) {
            if (!string.IsNullOrEmpty(item.guid) && item.oldProperties == null) {
                if (item.parentGuid != null) {
                    return Constants.EdgeOperationName.Rename;
                } else {
                    return Constants.EdgeOperationName.SecurityEdit;
                }
            } else {
                return Constants.EdgeOperationName.Insert;
            }
        }

        public virtual void ValidateRequest(AppMsg.CVCentralIndexItemReq req) {
            // This is declared outside the loop. It is only read for collision checks when the
            // current item has an explicit path or a guid, and a guid lookup always resets it
            // first.
            string itemPath = string.Empty;
            foreach (AppMsg.CVCentralIndexItem item in req.indexItems) {
                Constants.EdgeOperationName operation = GetOperationName(item);

                // QueryLayer's fields, facets and highlighting are shared settings. They are
                // rebuilt for each item and stay changed after validation returns.
                QueryLayer.Fields = new List<String> {
                    "CONTENTID"
                };
                QueryLayer.EnableDefaultFacets = false;
                QueryLayer.EnableHighlighting = false;

                if (!String.IsNullOrEmpty(item.parentGuid)) {
                    List<String> list = new List<string>();
                    list.Add(QueryLayer.BuildQuery("CONTENTID", item.parentGuid, QueryOperator.Equal, false, false));
                    list.Add(QueryLayer.BuildQuery("APPID", apid.ToString(), QueryOperator.Equal, false, false));
                    list.Add(QueryLayer.BuildQuery("CISTATE", PelveVelConstants.CI_STATE_SUCCESS_EDGE, QueryOperator.Equal, false, false));
                    String query = QueryLayer.BuildQuery(list, QueryOperator.And);

                    // The parent must exist under this app id in the success-edge state, or
                    // validation throws. Parent permission is checked only for renames.
                    if (QueryLayer.Execute(query).proccessingInfo.totalHits == 0) {
                        throw new Exception($"Parent GUID is not valid:{item.parentGuid}");
                    }
                    if (req.indexingOptions.checkPermission && operation == Constants.EdgeOperationName.Rename) {
                        CanUserEdit(new PermissionInput { itemguid = item.parentGuid, permType = PermissionCheckType.Item });
                    }
                }

                if (!String.IsNullOrEmpty(item.guid)) {
                    // These field additions do not pile up across items, because Fields is rebuilt
                    // at the top of each pass.
                    QueryLayer.Fields.Add("CI_URL");

                    if (req.indexingOptions.checkPermission) {
                        QueryLayer.Fields.Add("PARENT_GUID");
                        QueryLayer.Fields.Add("FILE_FOLDER");
                        QueryLayer.Fields.Add("DATA_TYPE");
                    }

                    List<String> list = new List<string>();
                    list.Add(QueryLayer.BuildQuery("CONTENTID", item.guid, QueryOperator.Equal, false, false));
                    list.Add(QueryLayer.BuildQuery("APPID", apid.ToString(), QueryOperator.Equal, false, false));
                    list.Add(QueryLayer.BuildQuery("CISTATE", PelveVelConstants.CI_STATE_SUCCESS_EDGE, QueryOperator.Equal, false, false));
                    String query = QueryLayer.BuildQuery(list, QueryOperator.And);

                    // Only one row is fetched. Besides a zero hit count, a missing result list or
                    // an empty one is also treated as an invalid guid.
                    DM2ContentIndexingMsg.CVSearchResp response = QueryLayer.Execute(query, 1);
                    if (response.proccessingInfo.totalHits == 0
                        || response.searchResult is null
                        || response.searchResult.resultItem is null
                        || response.searchResult.resultItem.Count == 0) {

                        throw new Exception($"Item GUID is not valid:{item.guid}");
                    }

                    itemPath = response.searchResult.resultItem[0].filePath;

                    // A rename checks the item recursively with its folder path and data type. A
                    // security edit also checks the parent. Any other operation checks only the
                    // item.
                    if (req.indexingOptions.checkPermission) {
                        PermissionInput input = new PermissionInput { itemguid = item.guid };
                        switch (operation) {
                            case Constants.EdgeOperationName.Rename:
                                input.folderpath = response.searchResult.resultItem[0].folderPath;
                                input.dataType = response.searchResult.resultItem[0].dataType;
                                input.permType = PermissionCheckType.Item | PermissionCheckType.Recursive;
                                break;

                            case Constants.EdgeOperationName.SecurityEdit:
                                input.parentguid = response.searchResult.resultItem[0].parentGuid;
                                input.permType = PermissionCheckType.Item | PermissionCheckType.Parent;
                                break;

                            default:
                                input.permType = PermissionCheckType.Item;
                                break;
                        }
                        CanUserEdit(input);
                    }
                }

                // An explicit itemPath takes priority over the path found by guid. With a parent
                // guid, the match is by parent and file name. Without one, BuildUrlQuery matches
                // the path as a file or a folder.
                if (!String.IsNullOrEmpty(item.itemPath)
                    || (!string.IsNullOrEmpty(itemPath) && !string.IsNullOrEmpty(item.guid))) {

                    if (!string.IsNullOrEmpty(item.itemPath)) {
                        itemPath = item.itemPath;
                    }
                    List<String> list = new List<string>();
                    if (!string.IsNullOrEmpty(item.parentGuid)) {
                        list.Add(QueryLayer.BuildQuery("PARENT_GUID", item.parentGuid, QueryOperator.Equal, false, false));
                        list.Add(QueryLayer.BuildQuery("FILE_NAME_STRING", pathImpl.FormatPath(pathImpl.GetFileName(itemPath)), QueryOperator.Equal, false, false));
                    } else {
                        list.Add(BuildUrlQuery(itemPath));
                    }

                    list.Add(QueryLayer.BuildQuery("APPID", apid.ToString(), QueryOperator.Equal, false, false));
                    list.Add(QueryLayer.BuildQuery("CISTATE", PelveVelConstants.CI_STATE_SUCCESS_EDGE, QueryOperator.Equal, false, false));
                    String query = QueryLayer.BuildQuery(list, QueryOperator.And);

                    // Any hit whose document id differs from item.guid throws. For an insert the
                    // guid is empty or null, so any existing match throws.
                    DM2ContentIndexingMsg.CVSearchResp respExisting = QueryLayer.Execute(query, 1, 0);
                    if (respExisting.proccessingInfo.totalHits > 0) {
                        itemPath = respExisting.searchResult.resultItem[0].filePath;
                        if (respExisting.searchResult.resultItem[0].documentId != item.guid) {
                            throw new Pelvevel.InfoRetrieval.ExistingFilePathException($"Existing item found with this path:{itemPath}");
                        }
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Matches either a file whose folder and name come from the path, or a folder whose own
        /// formatted path equals it. For example, "a/b/c" matches a file named "c" in "a/b", or a
        /// folder stored as "a/b/c". The two cases are joined with OR.
        /// </summary>
        protected string BuildUrlQuery(string value) {
            List<string> queries = new List<String>();
            List<string> folderFile = new List<string>();
            folderFile.Add(QueryLayer.BuildQuery("FILE_FOLDER_SORT", pathImpl.FormatPath(pathImpl.GetDirectoryName(value)), QueryOperator.Equal, false, false));
            folderFile.Add(QueryLayer.BuildQuery("FILE_NAME_STRING", pathImpl.FormatPath(pathImpl.GetFileName(value)), QueryOperator.Equal, false, false));
            folderFile.Add(BuildFileDataTypeQuery());
            queries.Add(QueryLayer.BuildQuery(folderFile, QueryOperator.And));
            List<string> folder = new List<string>();
            folder.Add(QueryLayer.BuildQuery("FILE_FOLDER_SORT", pathImpl.FormatPath(value), QueryOperator.Equal, false, false));
            folder.Add(QueryLayer.BuildQuery("DATA_TYPE", ((int)Constants.IndexingDataType.Folder).ToString(), QueryOperator.Equal, false, false));
            queries.Add(QueryLayer.BuildQuery(folder, QueryOperator.And));
            return QueryLayer.BuildQuery(queries, QueryOperator.Or);
        }


    }
}
