/*
 * Marks indexed Exchange messages as pruned once their received time is older than a per-request
 * number of days. Each request item yields one filter of fixed clauses (message type, successful
 * CI state, visible), skip-retention clauses from the base class and the item's rules, scoped to
 * the app id and the item's mailbox GUIDs. One atomic update then hides the matches, stamps expiry
 * time and retention type, clears the body and resets CI status. Inactive-mailbox handling and
 * per-mailbox logging run around that update.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.pelvevel.biz.com.pelvevel.biz.ExchangeIndex.Retention
{
    /// <summary>
    /// Prunes candidates based on email delivery time
    /// </summary>
    public class ExchangeRetentionWithReceivedTime : BaseExchangeRetention
    {
        /// <summary>
        /// Sets the retention type that base-class logic and the update stamp read; NONE means this
        /// is not a tag-based variant.
        /// </summary>
        public ExchangeRetentionWithReceivedTime(Int32 apid, List<DM2ContentIndexingMsg.CIServer> listOfCIServer) : base(apid, listOfCIServer)
        {
            /// default retentionType 
            advancedRetentionType = BaseExchangeRetention.AdvacnedRetentionType.NONE;
            retentionType = IdaMsg.ExchangeRetentionType.DELIVERY_TIME;
        }

        /// <summary>
        /// Performs retention with using received time of item. Items which are received before retention cut-off date, will be pruned.
        /// </summary>
        /// <param name="req"></param>
        public override void ApplyRetention(AppMsg.CVExchangeIndexItemReq req)
        {            
            //to track the message counts per mailbox which are aged and valid
            Dictionary<string, MbxValidAndAgedCnt> retentionInfo = new Dictionary<string, MbxValidAndAgedCnt>();

            // A null request or item list is rejected before any query is built, so no partial
            // update is ever submitted for it.
            if (req == null || req.indexItems == null)
            {
                throw new ArgumentException("No rules specified");
            }

            foreach (var singleItem in req.indexItems)
            {
                // Each item must carry at least one rule; an empty item aborts the whole request,
                // including items after it.
                if (singleItem.customProperties == null || singleItem.customProperties.nameValues.Count == 0)
                {
                    throw new ArgumentException("No rules specified");
                }

                List<string> queryList = new List<string>();
                List<string> smtpInfoQueryList = new List<string>();
                List<string> mbxGUIDQueries = new List<string>();
                List<string> possibleGUIDsForKO = new List<string>();

                // These three clauses limit candidates to visible messages that indexed
                // successfully, so hidden or already pruned rows are not updated again.
                queryList.Add(QueryLayer.BuildQuery(Constants.COLUMN_DATA_TYPE, ((int)AppMsg.IndexedItemType.ITEM_MESSAGE).ToString(), Pelvevel.InfoRetrieval.QueryOperator.EQ));
                queryList.Add(QueryLayer.BuildQuery(Constants.COLUMN_CISTATE, Constants.CI_STATE_SUCCESS_EXCHANGE, Pelvevel.InfoRetrieval.QueryOperator.EQ));
                queryList.Add(QueryLayer.BuildQuery(Constants.COLUMN_IS_VISIBLE, "TRUE", Pelvevel.InfoRetrieval.QueryOperator.EQ));
                
                 
                // The base class appends its skip-retention clauses to the same list, so they join
                // the final filter with the item's rules.
                populateSkipRetentionQueries(queryList);

                foreach (var nameValue in singleItem.customProperties.nameValues)
                {
                    switch (nameValue.name)
                    {
                        case Constants.EX_IDX_RETENTION_DAYS:
                            int day = -1;
                            // A value that fails to parse leaves day at 0, so it is skipped like
                            // any non-positive value; with no positive days no time clause is
                            // added.
                            int.TryParse(nameValue.value, out day);
                            if (day > 0)
                            {
                                //Apply retention if this condition is true
                                //take only positive rule.
                                string RetentionTime = Pelvevel.Utils.Helpers.DateTimeToUnixTimeAsString(retentionBaseTime.AddDays(0 - day));
                                // Example: day = 30 gives a cutoff of retentionBaseTime minus 30
                                // days; the range has an empty lower bound and the formatted
                                // cutoff as upper bound, so only older mail matches.
                                queryList.Add(QueryLayer.BuildRangeQuery(Constants.COLUMN_EMAIL_RECEIVED_TIME, string.Empty, GetFormattedTime(RetentionTime, false, false), false));
                            }
                            break;

                        // Each mailbox GUID becomes a CVOWNER clause, gathered separately and
                        // joined into one clause after the loop.
                        case Constants.EX_IDX_MAILBOX_GUID:
                            mbxGUIDQueries.Add(QueryLayer.BuildQuery("CVOWNER", nameValue.value, Pelvevel.InfoRetrieval.QueryOperator.EQ));
                            possibleGUIDsForKO.Add(nameValue.value);

                            // GUIDs whose first value is "0" are also passed to the
                            // inactive-mailbox handling after the update.
                            if (nameValue.isvaluesSet && nameValue.values[0] == "0")
                                smtpInfoQueryList.Add(nameValue.value);

                            break;
                        default:
                            // Other rule names are added as clauses with the EQ operator, as in
                            // the deletion-time variant.
                            queryList.Add(QueryLayer.BuildQuery(nameValue.name, nameValue.value, Pelvevel.InfoRetrieval.QueryOperator.EQ));
                            break;
                    }
                }

                // The first LogRetentionInfo call passes -1 as the affected count before the
                // update; the second passes the real count.
                if (queryList.Count > 0)
                {
                    // Log mailbox level retention for industrials
                    LogRetentionInfo(possibleGUIDsForKO, retentionInfo, true /* Is Primary Only */, true, true, -1);
                    // App id and the mailbox clause are added after the loop so they apply to
                    // every rule of this item.
                    queryList.Add(QueryLayer.BuildQuery(Constants.COLUMN_APPID, apid.ToString(), Pelvevel.InfoRetrieval.QueryOperator.EQ));
                    queryList.Add(QueryLayer.BuildQuery(mbxGUIDQueries, Pelvevel.InfoRetrieval.QueryOperator.NOT));
                    //Actual prune
                    List<string> finalExprList = new List<string>();
                    List<string> updatequeryList = new List<string>();

                    // All collected clauses are joined with QueryOperator.EQ into the single
                    // filter the update runs against.
                    var filterQuery = QueryLayer.BuildQuery(queryList, Pelvevel.InfoRetrieval.QueryOperator.EQ);
                    // The update hides matches, stamps the current time as expiry, records
                    // DELIVERY_TIME as the retention type, clears the body and sets CI status to
                    // CI_UNKNOWN.
                    finalExprList.Add(QueryLayer.BuildAtomicUpdateQuery(Constants.COLUMN_IS_VISIBLE, "FALSE"));
                    finalExprList.Add(QueryLayer.BuildAtomicUpdateQuery(Constants.COLUMN_EXCH_EXPIRED_TIME, Pelvevel.Utils.Helpers.DateTimeToUnixTimeAsString(DateTime.Now)));
                    finalExprList.Add(QueryLayer.BuildAtomicUpdateQuery("EXCH_RETENTION_TYPE", ((int)IdaMsg.ExchangeRetentionType.DELIVERY_TIME).ToString()));
                    finalExprList.Add(QueryLayer.BuildAtomicUpdateQuery(Constants.COLUMN_BODY, null));
                    finalExprList.Add(QueryLayer.BuildAtomicUpdateQuery(Constants.COLUMN_CI_STATUS, ((int)CIState.CI_UNKNOWN).ToString()));
                    updatequeryList.Add(QueryLayer.BuildAtomicUpdateQuery(finalExprList, filterQuery, false, true));
                    var finalUpdtQuery = QueryLayer.BuildFinalAtomicUpdateQuery(updatequeryList.ToList());
                    // The built update is sent in batches; the returned row count feeds the
                    // closing log call.
                    long affectedRows = SubmitUpdateQueryInBatches(finalUpdtQuery, false);

                    // Runs after the index update for the GUIDs flagged with "0" above.
                    handleRetentionForInActiveMailbox(smtpInfoQueryList);
                    LogRetentionInfo(possibleGUIDsForKO, retentionInfo, false /* Is Primary Only */, true, false, affectedRows);
                }
            }
        }
    }
}
