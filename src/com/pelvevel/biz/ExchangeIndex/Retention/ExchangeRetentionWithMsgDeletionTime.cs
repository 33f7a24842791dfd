using System;
using System.Collections.Generic;
using System.Linq;
using com.pelvevel.biz.search;

namespace com.pelvevel.biz.com.pelvevel.biz.ExchangeIndex.Retention
{ 
    /// <summary>
    /// Applies expired time based retention 
    /// </summary>
    public class ExchangeRetentionWithMsgDeletionTime : BaseExchangeRetention
    {
        /// <summary>
        /// Deletion-time retention sets EXPIRED_TIME as its retention type, with no advanced type.
        /// </summary>
        public ExchangeRetentionWithMsgDeletionTime(Int32 apid, List<DM2ContentIndexingMsg.CIServer> listOfCIServer):base(apid, listOfCIServer) 
        {
            /// default retentionType 
            advancedRetentionType = BaseExchangeRetention.AdvacnedRetentionType.NONE;
            retentionType = IdaMsg.ExchangeRetentionType.EXPIRED_TIME;
        }

        /// <summary>
        /// Performs retention with using message deletion time. Items which are deleted and satisfying the retention matrix will be pruned.
        /// </summary>
        /// <param name="req"></param>
        public override void ApplyRetention(AppMsg.CVExchangeIndexItemReq req)
        {            
           ProcessExchangeIdxRetentionRules(req);                
        }

        /// <summary>
        /// Main method to apply retention for messages which are deleted .Pruning will be defaulted to expired time retention. 
        /// One query is created for each mailbox to identify the retention candidates.
        /// Query will be restricted to valid ci states, retention applicable account guids, message which are deleted.
        /// Emails are marked for pruning and they will be picked by pruning thread in profile manager pruning.
        /// </summary>
        /// <param name="req"></param>
        public void ProcessExchangeIdxRetentionRules(AppMsg.CVExchangeIndexItemReq req)
        {
            string me = "ExchIdxRetention::ProcessExchangeIdxRetentionRules";

            //to track the message counts per mailbox which are aged and valid
            Dictionary<string, MbxValidAndAgedCnt> retentionInfo = new Dictionary<string, MbxValidAndAgedCnt>();

            // A null request or a null item list is rejected before any query is built, so nothing
            // is updated.
            if (req == null || req.indexItems == null)
            {
                throw new ArgumentException("No rules specified");
            }

            foreach (var singleItem in req.indexItems)
            {
                // Every item must carry at least one name/value rule. An empty item stops the
                // whole request, including any items after it, but items already processed have
                // been updated by then.
                if (singleItem.customProperties == null || singleItem.customProperties.nameValues.Count == 0)
                {
                    throw new ArgumentException("No rules specified");
                }

                List<string> queryList = new List<string>();
                List<string> smtpInfoQueryList = new List<string>();
                List<string> mbxGUIDQueries = new List<string>();

                // Items whose data type is one of these values are excluded from deletion-time
                // retention.
                List<int> skipDataTypes = new List<int> { 4, 5 };
                List<string> possibleGUIDsForKO = new List<string>();

                //Add item type check, CI state check, which are imperative to all queries
                queryList.Add(QueryLayer.BuildQuery(Constants.COLUMN_DATA_TYPE, Enumerable.ToList<string>(skipDataTypes.Select<int, string>(dataType => dataType.ToString())), Pelvevel.InfoRetrieval.QueryOperator.NOT));
                // Only items in the true-up delete CI state are candidates, so deletion-time
                // retention touches items already recorded as deleted.
                queryList.Add(QueryLayer.BuildQuery(Constants.COLUMN_CISTATE, Constants.CI_STATE_EXCHANGE_TRUEUP_DELETE, Pelvevel.InfoRetrieval.QueryOperator.EQ));
                // Items that are already hidden were handled by an earlier pass and are not
                // matched again.
                queryList.Add(QueryLayer.BuildQuery(Constants.COLUMN_IS_VISIBLE, "TRUE", Pelvevel.InfoRetrieval.QueryOperator.EQ));
                 
                // Skip-retention clauses are appended before the rule loop, so they apply to every
                // item's filter.
                populateSkipRetentionQueries(queryList);

                foreach (var nameValue in singleItem.customProperties.nameValues)
                {
                    switch (nameValue.name)
                    {
                        case Constants.EX_IDX_RETENTION_DAYS:
                            // If the value does not parse, TryParse sets day to 0, so a
                            // non-numeric value adds no age clause.
                            int day = -1;
                            int.TryParse(nameValue.value, out day);
                            // Zero or negative days add no age clause, and the filter then matches
                            // regardless of deletion date.
                            if (day > 0)
                            {
                                //Apply retention if this condition is true
                                //take only positive rule.
                                string RetentionTime = Pelvevel.Utils.Helpers.DateTimeToUnixTimeAsString(retentionBaseTime.AddDays(0 - day));
                                // The range is open at the bottom and ends at the cut-off. For
                                // example, with 30 days it matches items deleted before the base
                                // time minus 30 days.
                                queryList.Add(QueryLayer.BuildRangeQuery(Constants.COLUMN_DATE_DELETED, string.Empty, GetFormattedTime(RetentionTime , false, false), false));
                            }
                            break;

                        case Constants.EX_IDX_MAILBOX_GUID:
                            // Owner clauses are collected separately and added after the loop, so
                            // all mailbox GUIDs in the item end up in one combined clause.
                            mbxGUIDQueries.Add(QueryLayer.BuildQuery("CVOWNER", nameValue.value, Pelvevel.InfoRetrieval.QueryOperator.EQ));
                            possibleGUIDsForKO.Add(nameValue.value);

                            // values[0] is read only when isvaluesSet is true. A "0" there puts
                            // the GUID on the inactive-mailbox list handled after the update.
                            if (nameValue.isvaluesSet && nameValue.values[0] == "0")
                                smtpInfoQueryList.Add(nameValue.value);
                            break;
                        
                        default:
                            //Build Query
                            queryList.Add(QueryLayer.BuildQuery(nameValue.name, nameValue.value, Pelvevel.InfoRetrieval.QueryOperator.EQ));
                            break;
                    }
                }

                
                // This is always true, because the fixed clauses above are added unconditionally.
                if (queryList.Count > 0)
                {
                    ExchangeIndexLogger.Logger.DebugLvl(me, 1, "Applying retention for mailboxes {0}", string.Join<string>(",", possibleGUIDsForKO));

                    // Log mailbox level retention for industrials
                    LogRetentionInfo(possibleGUIDsForKO, retentionInfo, true /* Is Primary Only */, true, true, -1);

                    // The app id clause keeps the update inside this instance's index data.
                    queryList.Add(QueryLayer.BuildQuery(Constants.COLUMN_APPID, apid.ToString(), Pelvevel.InfoRetrieval.QueryOperator.EQ));
                    queryList.Add(QueryLayer.BuildQuery(mbxGUIDQueries, Pelvevel.InfoRetrieval.QueryOperator.NOT));

                    //Actual prune操作
                    List<string> finalExprList = new List<string>();
                    List<string> updatequeryList = new List<string>();

                    var filterQuery = QueryLayer.BuildQuery(queryList, Pelvevel.InfoRetrieval.QueryOperator.EQ);
                    // Items are hidden, stamped with the expiry time and retention type, have
                    // their body cleared and their CI status reset, all in one atomic update per
                    // match.
                    finalExprList.Add(QueryLayer.BuildAtomicUpdateQuery(Constants.COLUMN_IS_VISIBLE, "FALSE"));
                    finalExprList.Add(QueryLayer.BuildAtomicUpdateQuery(Constants.COLUMN_EXCH_EXPIRED_TIME, Pelvevel.Utils.Helpers.DateTimeToUnixTimeAsString(DateTime.Now)));
                    finalExprList.Add(QueryLayer.BuildAtomicUpdateQuery("EXCH_RETENTION_TYPE", ((int)IdaMsg.ExchangeRetentionType.EXPIRED_TIME).ToString()));
                    finalExprList.Add(QueryLayer.BuildAtomicUpdateQuery(Constants.COLUMN_BODY, null));
                    finalExprList.Add(QueryLayer.BuildAtomicUpdateQuery(Constants.COLUMN_CI_STATUS, ((int)CIState.CI_UNKNOWN).ToString()));
                    updatequeryList.Add(QueryLayer.BuildAtomicUpdateQuery(finalExprList, filterQuery, false, true));
                    var finalUpdtQuery = QueryLayer.BuildFinalAtomicUpdateQuery(updatequeryList.ToList());

                    // The update is submitted in batches. The returned count is what gets logged
                    // per mailbox.
                    long affectedRows = SubmitUpdateQueryInBatches(finalUpdtQuery, false);

                    // Inactive mailboxes are handled only after the visible items have been
                    // updated.
                    handleRetentionForInActiveMailbox(smtpInfoQueryList);


                    // Log  mailbox level retention for industrials
                    LogRetentionInfo(possibleGUIDsForKO, retentionInfo, false /* Is Primary Only */, true, false, affectedRows);
                }
            }
        }
    }
}
