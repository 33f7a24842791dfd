/*
 * Builds point-in-time version searches and retention updates over the central index. Before a
 * search, the BACKUPTIME range is completed, and the CISTATE filters are widened so that deleted
 * items are matched against a to-time, which is the second BACKUPTIME value. After the search, any
 * item deleted at or after that to-time is reported as not deleted. A retention request either
 * goes to data aging or becomes atomic updates that hide matching visible items. The rule queries
 * for those updates come from subclasses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DM2ContentIndexingMsg;
using Pelvevel.InfoRetrieval;
using Pelvevel.Utils;
using DM2WebService;
using Microsoft.Win32;
using DM2WebDB;
using System.Data;
using DM2WebLib;
using DM2WebLib.CustomGen;

namespace com.pelvevel.biz.search
{
    public class CentralIndexSearchCriteriaPITVersions : CentralIndexSearchCriteria
    {
        /// <summary>
        /// These CISTATE values count as deleted. They are used both to filter for deleted items
        /// and to test whether a filter already asks for them.
        /// </summary>
        protected List<string> cistateDeletedList = new List<string>()
                {
                   Constants.CI_STATE_DELETED,
                   Constants.CI_STATE_SOFT_DELETED,
                   Constants.CI_STATE_RECURSIVE_SOFT_DELETED
                };

        /// <summary>
        /// This CISTATE value counts as active. A filter that holds none of these values is treated
        /// as asking only for deleted items.
        /// </summary>
        protected List<string> cistateActiveList = new List<string>()
                {
                    Constants.CI_STATE_SUCCESS_EDGE
                };
        protected bool showonlyDeleted = false;

        public CentralIndexSearchCriteriaPITVersions(int apid, List<DM2ContentIndexingMsg.CIServer> listOfCIServer) : base(apid, listOfCIServer) { }

        public CentralIndexSearchCriteriaPITVersions():base()
        {
        }

        /// <summary>
        /// Backup time is settled before the deleted-item filters are added, because those filters
        /// read their to-time from BACKUPTIME.
        /// </summary>
        protected virtual void PrepareSearchRequest()
        {
            EnsureBackupStartTime();
            EnsureDeletedItemsFilters();
        }

        /// <summary>
        /// These parameters are added before the base adds its own. They switch off default facets,
        /// highlighting, navigation and folder browse, and ask for Solr-only support.
        /// </summary>
        protected override void BuildSearchParameters()
        {
            searchRequest.AddQueryParam("ENABLE_DEFAULTFACETS", FALSE_STRING);
            searchRequest.AddQueryParam("ENABLE_HIGHLIGHTING", FALSE_STRING);
            searchRequest.AddQueryParam("ENABLE_NAVIGATION", FALSE_STRING);
            searchRequest.AddQueryParam("ENABLE_FOLDERBROWSE", FALSE_STRING);
            searchRequest.AddQueryParam("SUPPORT_SOLR_ONLY", TRUE_STRING);
            base.BuildSearchParameters();
        }

        protected void BuildShowOnlyDeletedItemsQuery()
        {
            // ORs the three deleted states into one CISTATE query and applies it as a post-query
            // filter, so only deleted items remain in the results.
            string cistateFilterQuery = QueryLayer.BuildQuery("CISTATE", cistateDeletedList, QueryOperator.IdxOr);
            QueryLayer.BuildPostQueryFilter(cistateFilterQuery);
        }

        protected virtual void PostProcessResponse()
        {
            // Deleted flags are adjusted only when CISTATE is among the returned fields. That is
            // the same case in which EnsureDeletedItemsFilters adds DATE_DELETED.
            if (QueryLayer.Fields?.Contains("CISTATE") == true)
            {
                PostProcessResponseForDeletedItems();
            }
        }

        protected void PostProcessResponseForDeletedItems()
        {
            // Nothing changes when there is no to-time. Example: with a to-time of 1000, an item
            // flagged deleted with dateDeleted 1200 or 1000 has its flag cleared, while an item
            // deleted at 900 stays deleted.
            var toTime = GetToTimeRange();
            if (toTime.HasValue)
            {
                var searchRslt = SearchResponse?.searchResult?.resultItem?.Where(item => item.appSpecific?.appSpecificFlags?.deleted == true).ToList();
                if (searchRslt == null)
                {
                    return;
                }
                searchRslt.ForEach(item =>
                    {
                        if (item.dateDeleted >= toTime)
                        {
                            item.appSpecific.appSpecificFlags.deleted = false;
                        }
                    });

            }
        }

        public void EnsureBackupStartTime()
        {
            // Acts only when BACKUPTIME has at least two values, a start and an end. An empty or
            // "0" start is replaced by GetBkpJobCycleStartTime for this apid, with the second
            // value converted to an int; a non-numeric value throws. That lookup runs before an
            // end of "0" is removed, which leaves only the start.
            var backuptimefilter = this.searchRequest?.GetFieldValue("BACKUPTIME");
            if (backuptimefilter?.fieldValues?.values?.Count > 1)
            {
                if (String.IsNullOrEmpty(backuptimefilter.fieldValues.values[0]) || backuptimefilter.fieldValues.values[0] == "0")
                {
                    dmClient client = new dmClient();
                    var jobstarttime = client.GetBkpJobCycleStartTime(apid, Convert.ToInt32(backuptimefilter.fieldValues.values[1]));
                    backuptimefilter.fieldValues.values[0] = jobstarttime.ToString();
                }
                if (backuptimefilter.fieldValues.values[1] == "0")
                {
                    backuptimefilter.fieldValues.values.RemoveAt(1);
                }
            }
        }

        protected void EnsureDeletedItemsFilters()
        {
            // DATE_DELETED is added to the returned fields when CISTATE is returned without it, so
            // that each result item carries a deletion date to compare.
            if (QueryLayer.Fields != null && QueryLayer.Fields.Contains("CISTATE") && !QueryLayer.Fields.Contains("DATE_DELETED"))
            {
                QueryLayer.Fields = QueryLayer.Fields ?? new List<string>();
                QueryLayer.Fields.Add("DATE_DELETED");
            }

            var filterCiStateValue = this.searchRequest?.GetFilterValues("CISTATE");
            var toTime = GetToTimeRange();
            if (toTime != null)
            {
                bool includesNonDeletedItems = false;
                if (filterCiStateValue?.Count > 0)
                {
                    // This is true only when a CISTATE filter exists and none of its values is a
                    // deleted state. Example: a filter holding only the active state, with a
                    // to-time of 1700, gets the three deleted states appended, plus a DATE_DELETED
                    // filter on the values 0 and 1700 with the GT operator.
                    includesNonDeletedItems = !filterCiStateValue.ToList().Any(s => { return cistateDeletedList.Contains(s); });
                }

                if (includesNonDeletedItems)
                {
                    searchRequest?.AppendFilterValues("CISTATE", cistateDeletedList);
                    AddFieldToFileFilter("DATE_DELETED", new List<string>() { "0", toTime.Value.ToString() }, DM2ContentIndexingMsg.IRBooleanOperator.GT);
                }
            }

            if (filterCiStateValue?.Count > 0)
            {
                // A filter made only of deleted states marks the search as deleted-only, and the
                // active state is appended to the filter as well.
                showonlyDeleted = !filterCiStateValue.ToList().Any(s => { return cistateActiveList.Contains(s); });
                if (showonlyDeleted)
                {
                    searchRequest?.AppendFilterValues("CISTATE", cistateActiveList);
                }
            }
        }

        protected void AddFieldToFileFilter(string field, List<string> values, DM2ContentIndexingMsg.IRBooleanOperator intraFieldOp = DM2ContentIndexingMsg.IRBooleanOperator.EQ)
        {
            searchRequest.AddFieldToFileFilter(field, values, intraFieldOp);
        }

        /// <summary>
        /// Returns the second BACKUPTIME filter value as an int. It returns null when there are
        /// fewer than two values or the value does not parse. Example: the values "1600" and "1700"
        /// give 1700.
        /// </summary>
        protected int? GetToTimeRange()
        {
            int? totime = null;
            var backupTimeValues = this.searchRequest?.GetFilterValues("BACKUPTIME");
            if (backupTimeValues?.Count > 1)
            {
                int totimetmp = 0;
                if (Int32.TryParse(backupTimeValues[1], out totimetmp))
                {
                    totime = totimetmp;
                }
            }
            return totime;
        }

        public override void ProcessRetentionRules(AppMsg.CVCentralIndexItemReq req)
        {
            // A null request or a null item list throws. An aging request goes to
            // PerformDataAgingOperation and nothing else runs. Otherwise, the per-item updates are
            // merged into one atomic update and submitted in batches. The number of updated items
            // and the elapsed milliseconds are logged.
            if (req == null || req.indexItems == null)
            {
                throw new ArgumentException("No rules specified");
            }
            else if (req != null && req.opType == AppMsg.IndexOperationType.Aging)
            {
                PerformDataAgingOperation(req);
                return;
            }

            List<string> queriesToExecute = BuildRetentionQueries(req);

            if (queriesToExecute?.Count > 0)
            {
                string query = QueryLayer.BuildFinalAtomicUpdateQuery(queriesToExecute.ToList());

                Tuple<long, long> rslt = SubmitUpdateQueryInBatches(query, false, "Retention");
                AppLogger.DebugLvl("CentralIndexSearchCriteriaPITVersions:ProcessRetentionRules", 1, $"Subclient:[{this.apid}] - [{rslt.Item1}]  items updated for retention in [{rslt.Item2}]  milliseconds");

            }
        }

        protected virtual List<string> BuildRetentionQueries(AppMsg.CVCentralIndexItemReq req)
        {
            List<string> queriesToExecute = new List<string>();
            List<string> defaultRetentionQueries = this.GetDefaultMatchingRetentionQueries();
            // Each item must carry at least one custom name/value pair, or the whole request
            // throws. The rule queries get the default conditions appended, are ANDed together,
            // and are wrapped in the retention update. An item whose rules yield no queries adds
            // nothing.
            foreach (AppMsg.CVCentralIndexItem index in req.indexItems)
            {
                if (index.customProperties == null || index.customProperties.nameValues.Count == 0)
                {
                    throw new ArgumentException("No rules specified");
                }

                List<string> retentionQuries = BuildRetentionQueries(index.customProperties.nameValues);
                if (retentionQuries?.Count > 0)
                {
                    retentionQuries.AddRange(defaultRetentionQueries);
                    string query = QueryLayer.BuildQuery(retentionQuries, QueryOperator.IdxAnd);
                    queriesToExecute.Add(QueryLayer.BuildAtomicUpdateQuery(this.GetRetentionUpdateQueries(), query, false, true));
                }
            }

            return queriesToExecute;
        }

        /// <summary>
        /// Returns null here, so the base class builds no retention queries; derived classes supply
        /// the mapping from rules to queries.
        /// </summary>
        protected virtual List<string> BuildRetentionQueries(List<AppMsg.NameValueMap> nameValues)
        {
            return null;
        }

        protected virtual List<string> GetDefaultMatchingRetentionQueries()
        {
            return new List<string>()
            {
                QueryLayer.BuildQuery("IS_VISIBLE", TRUE_STRING, QueryOperator.IdxAnd),
                QueryLayer.BuildQuery("APPID", this.apid.ToString(), QueryOperator.IdxAnd)
            };
        }

        /// <summary>
        /// Sets IS_VISIBLE to false, so an updated item no longer meets the IS_VISIBLE default
        /// condition on later runs.
        /// </summary>
        protected virtual List<string> GetRetentionUpdateQueries()
        {
            return new List<string>()
            {
                QueryLayer.BuildAtomicUpdateQuery("IS_VISIBLE", FALSE_STRING, String.Empty)
            };
        }

        /// <summary>
        /// Returns the Unix time of the moment that many days before DateTime.Now, as a string. A
        /// failed parse sets days to 0, so non-numeric, zero and negative input all give null.
        /// Example: "30" gives the time 30 days ago.
        /// </summary>
        protected string GetDaysInUnixTime(string strDays)
        {
            string daysInUnixTimeFormat = null;
            int days = -1;
            Int32.TryParse(strDays, out days);
            if (days > 0)
            {
                daysInUnixTimeFormat = Helpers.DateTimeToUnixTimeAsString(DateTime.Now.AddDays(-(days)));
            }
            return daysInUnixTimeFormat;
        }
    }
}
