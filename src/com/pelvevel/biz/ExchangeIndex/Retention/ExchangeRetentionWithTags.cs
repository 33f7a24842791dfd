/*
 * Hides indexed Exchange messages whose retention or AIP tag has aged out. Tag-to-days rules come
 * from the commserv DB, cached under the subclass's cache key; tags present on a mailbox's visible
 * messages come from a facet query on the subclass's index field. For each indexed tag with a
 * finite known day count, one update sets visibility false, stamps expiry time and MESSAGE_TAG as
 * retention type for messages carrying that tag and received before the cutoff. Subclasses must
 * set the three public fields before ApplyRetention runs, and a set successor runs after this
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.pelvevel.biz.search;
using DM2WebLib.DM2Cache;
using DM2WebLib.Utils;
using DM2WebDB;

namespace com.pelvevel.biz.com.pelvevel.biz.ExchangeIndex.Retention
{
    /// <summary>
    /// Handle all retention tags. AIP/Exchange retention
    /// </summary>
    public class ExchangeRetentionWithTags : BaseExchangeRetention
    {
        /// <summary>
        /// Key under which the DB tag dictionary is cached; distinct per subclass so the two tag
        /// kinds don't share entries.
        /// </summary>
        public string cacheConst;
        /// <summary>
        /// Passed unchanged to getExchangeRetentionTagsInfo to select which tags the DB returns.
        /// </summary>
        public string tagGuidConst;
        /// <summary>
        /// Index field faceted to find tags in use and matched against each tag in the update
        /// filter.
        /// </summary>
        public string iProfileTagField;

        public ExchangeRetentionWithTags(Int32 apid, List<DM2ContentIndexingMsg.CIServer> listOfCIServer) : base(apid, listOfCIServer) {}

        /// <summary>
        /// Gets retention tags from db. Cache is used if cached entry is available
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, int> getRetentionTagsFromDb()
        {
            string me = "ExchangeRetentionWithTags::getRetentionTagsFromDb";
            Dictionary<string, int> retentionTags = null;

            // A cache hit is returned as is, so a change to tag days in the DB is not seen until
            // the entry expires.
            object cachedInfo = CacheImpl.Get(cacheConst, CacheImpl.CacheEntity.GENERAL);

            if (cachedInfo != null)
            {
                retentionTags = (Dictionary<string, int>)cachedInfo;
            }
            else
            {
                retentionTags = new Dictionary<string, int>();
                dmTagging tag = new dmTagging();
                AppMsg.NameValueMapArray nameArray = tag.getExchangeRetentionTagsInfo(tagGuidConst);

                foreach (AppMsg.NameValueMap rules in nameArray.nameValues)
                {
                    string tagId = rules.name;
                    // int.Parse throws on a non-numeric value, which aborts the load and nothing
                    // is cached.
                    int value = int.Parse(rules.value.ToString());
                    // Duplicate tag ids from the DB keep the last value read.
                    if (retentionTags.ContainsKey(tagId))
                    {
                        retentionTags[tagId] = value;
                    }
                    else
                    {
                        retentionTags.Add(tagId, value);
                    }
                }

                //Cache only when there are some tags assigned with retention days.
                if (retentionTags.Count() > 0)
                {
                    // Expiry argument is 60 * 60 = 3600; an empty result is not cached, so the DB
                    // is queried again on the next call.
                    CacheImpl.AddWithExpiry(cacheConst, retentionTags, CacheImpl.CacheEntity.GENERAL, 0, 60 * 60);
                }

                foreach (KeyValuePair<string, int> tag1 in retentionTags)
                {
                    ExchangeIndexLogger.Logger.DebugLvl(me, 2, "Retention Tag:{0}, days:{1}", tag1.Key, tag1.Value);
                }
            }

            return retentionTags;
        }

        /// <summary>
        /// Gets retention tags from index.
        /// </summary>
        /// <param name="mbxGUIDQueries"></param>
        /// <param name="appId"></param>
        /// <returns></returns>

        public List<string> GetRetentionTagsFromIndex(List<string> mbxGUIDQueries, string appId)
        {
            string me = "ExchangeRetentionWithTags::GetRetentionTagsFromIndex";
            List<string> retentionTags = new List<string>();

            List<string> queryList = new List<string>();
            // The filter limits the facet to visible messages of this app in the given mailboxes,
            // so only tags in use there come back.
            queryList.Add(QueryLayer.BuildQuery(mbxGUIDQueries, Pelvevel.InfoRetrieval.QueryOperator.NOT));
            queryList.Add(QueryLayer.BuildQuery(Constants.COLUMN_APPID, appId, Pelvevel.InfoRetrieval.QueryOperator.EQ));
            queryList.Add(QueryLayer.BuildQuery(Constants.COLUMN_IS_VISIBLE, "TRUE", Pelvevel.InfoRetrieval.QueryOperator.EQ));
            queryList.Add(QueryLayer.BuildQuery(Constants.COLUMN_DATA_TYPE, ((int)AppMsg.IndexedItemType.ITEM_MESSAGE).ToString(), Pelvevel.InfoRetrieval.QueryOperator.EQ));

            var query = QueryLayer.BuildQuery(queryList, Pelvevel.InfoRetrieval.QueryOperator.EQ);

            //Facet fetch
            databrowseMsg.StringParameter stringQuery = new databrowseMsg.StringParameter();
            // A blank name and count 0 are passed with the facet request on the tag field.
            stringQuery.name = string.Empty;
            stringQuery.count = 0;
            QueryLayer.AddFacet(iProfileTagField, stringQuery);

            // The facet result is cast to tag-to-count; a different result type would throw here.
            Dictionary<string, int> retentionTagsCnt = (Dictionary<string, int>)QueryLayer.Execute(DM2ContentIndexingMsg.SearchType.FACET, query);
            
            foreach (KeyValuePair<string, int> item in retentionTagsCnt)
            {               
                ExchangeIndexLogger.Logger.DebugLvl(me, 2, "RetentionTag Name: {0}, count{1}", item.Key, item.Value);
                // Tags with zero count are dropped, so only tags on at least one matching message
                // get an update.
                if (item.Value > 0)
                {
                    retentionTags.Add(item.Key);
                }
            }

            // The facet is removed from QueryLayer afterwards so later queries sent through it
            // don't carry it.
            QueryLayer.RemoveFacet(iProfileTagField);

            return retentionTags;
        }

        public override void ApplyRetention(AppMsg.CVExchangeIndexItemReq req)
        {           
            ApplyRetentionTagRetention(req);
            // Tag retention runs first, then the request passes unchanged to the next handler in
            // the chain, if one is set.
            if (successor != null)
                successor.ApplyRetention(req);
        }

        /// <summary>
        /// Apply retention method for retention(AIP) tags.
        /// </summary>
        /// <param name="req"></param>
        public void ApplyRetentionTagRetention(AppMsg.CVExchangeIndexItemReq req)
        {
            string me = "ExchangeRetentionWithTags::ApplyRetention";
            Dictionary<string, MbxValidAndAgedCnt> retentionInfo = new Dictionary<string, MbxValidAndAgedCnt>();

            //Dictionary to fetch rules already configured .
            Dictionary<string, int> retentionTags = getRetentionTagsFromDb();

            List<string> searchQueryList = new List<string>();

            //queries for mbx guid and apid
            List<string> mbxQueries = new List<string>();

            //queries for other exchange mailbox settings
            List<string> otherPropsQueryList = new List<string>();

            //mailbox guids
            List<string> mbxGUIDStr = new List<string>();

            //Retention Tag.
            List<string> retentionTagsFromIndex = new List<string>();


            if (req == null || req.indexItems == null)
            {
                ExchangeIndexLogger.Logger.DebugLvl(me, 1, "No rules specified.");
                throw new ArgumentException("No rules specified.");
            }

            if (retentionTags == null)
            {
                ExchangeIndexLogger.Logger.DebugLvl(me, 1, "Retention tags not imported in commserv db.");
                throw new ArgumentException("Retention tags not imported in commserv db.");
            }

            //apply retention for retention tags only for one mailbox.
            //api throttle ensures to this request has queries for single mailbox guid
            var retentionRequest = req.indexItems[0];
            // Only the first item is read; rules on later items are ignored here.
            if (retentionRequest.customProperties == null || retentionRequest.customProperties.nameValues.Count == 0)
            {
                throw new ArgumentException("No rules specified.");
            }

            foreach (var nameValue in retentionRequest.customProperties.nameValues)
            {
                if (nameValue.name == Constants.EX_IDX_MAILBOX_GUID)
                {
                    mbxQueries.Add(QueryLayer.BuildQuery("CVOWNER", nameValue.value, Pelvevel.InfoRetrieval.QueryOperator.EQ));
                    mbxGUIDStr.Add(nameValue.value);
                }
            }

            // Without a mailbox GUID the filter would not be limited to a mailbox, so the request
            // is rejected before any query runs.
            if (mbxQueries.Count() == 0)
            {
                throw new ArgumentException("No mailboxes specified.");
            }

            // Log mailbox level retention for industrials
            LogRetentionInfo(mbxGUIDStr, retentionInfo, true /* Is Primary Only */, true, true, -1);

            // These clauses are shared by every tag update; per-tag clauses are added to copies
            // below.
            searchQueryList.Add(QueryLayer.BuildQuery(mbxQueries, Pelvevel.InfoRetrieval.QueryOperator.NOT));
            searchQueryList.Add(QueryLayer.BuildQuery(Constants.COLUMN_APPID, apid.ToString(), Pelvevel.InfoRetrieval.QueryOperator.EQ));
            searchQueryList.Add(QueryLayer.BuildQuery(Constants.COLUMN_DATA_TYPE, ((int)AppMsg.IndexedItemType.ITEM_MESSAGE).ToString(), Pelvevel.InfoRetrieval.QueryOperator.EQ));
            
            searchQueryList.Add(QueryLayer.BuildQuery(Constants.COLUMN_CISTATE, Constants.CI_STATE_SUCCESS_EXCHANGE, Pelvevel.InfoRetrieval.QueryOperator.EQ));
            searchQueryList.Add(QueryLayer.BuildQuery(Constants.COLUMN_IS_VISIBLE, "TRUE", Pelvevel.InfoRetrieval.QueryOperator.EQ));
            
            // Skip-retention clauses from the base class apply to every tag update too.
            populateSkipRetentionQueries(searchQueryList);

            // Unlike the time-based variants, the tag update doesn't clear the body or reset CI
            // status.
            otherPropsQueryList.Add(QueryLayer.BuildAtomicUpdateQuery(Constants.COLUMN_IS_VISIBLE, "FALSE"));
            otherPropsQueryList.Add(QueryLayer.BuildAtomicUpdateQuery(Constants.COLUMN_EXCH_EXPIRED_TIME, Pelvevel.Utils.Helpers.DateTimeToUnixTimeAsString(DateTime.Now)));
            otherPropsQueryList.Add(QueryLayer.BuildAtomicUpdateQuery("EXCH_RETENTION_TYPE", ((int)IdaMsg.ExchangeRetentionType.MESSAGE_TAG).ToString()));

            //List of valid retention tags which are present in index.
            retentionTagsFromIndex = GetRetentionTagsFromIndex(mbxQueries, apid.ToString());

            // When no tag is found the loop below does nothing and no update is submitted.
            if (retentionTagsFromIndex.Count() == 0)
            {
                ExchangeIndexLogger.Logger.DebugLvl(me, 2, "No valid items with retention tags are found for the mailboxes:{0}", String.Join(",", mbxGUIDStr));
            }
            
            foreach (string tag in retentionTagsFromIndex)
            {
                int tagdays = -1;
                // The index tag is uppercased only for the DB lookup; the index filter below still
                // uses the tag as returned by the facet.
                string tagKey =  tag.ToUpper();

                //tagid received from index has inconsistency on case. So converted to upper to handle that before comparing with upper.
                if (retentionTags.ContainsKey(tagKey))
                {
                    tagdays = retentionTags[tagKey];
                    // A day count of 1000000 is logged as infinite and skipped, so those messages
                    // are never pruned.
                    if (tagdays == 1000000)
                    {
                        ExchangeIndexLogger.Logger.DebugLvl(me, 2, "Skipping as Retention Tag:{0} has infinite days{1} retention", tag, tagdays);
                        continue;
                    }
                }
                else
                {
                    // Tags missing from the DB dictionary are skipped, not pruned.
                    ExchangeIndexLogger.Logger.DebugLvl(me, 1, "Retention Tag:{0} is not found in the commserv DB.");
                    continue;
                }
                
                List<string> querylist = new List<string>();
                //taglist is mapped to the S field. So this query has to be constructed along with specific taglist and days
                List<string> searchList = searchQueryList.ToList();
                searchList.Add(QueryLayer.BuildQuery(iProfileTagField, tag, Pelvevel.InfoRetrieval.QueryOperator.EQ));
                // Example: a tag with 90 days gives a cutoff of retentionBaseTime minus 90 days,
                // and only messages received before it match.
                string RetentionTime = Pelvevel.Utils.Helpers.DateTimeToUnixTimeAsString(retentionBaseTime.AddDays(0 - tagdays));
                searchList.Add(QueryLayer.BuildRangeQuery(Constants.COLUMN_EMAIL_RECEIVED_TIME, string.Empty, GetFormattedTime(RetentionTime, false, false), false));
                // One atomic update per tag: the shared set expressions applied to that tag's
                // filter.
                querylist.Add(QueryLayer.BuildAtomicUpdateQuery(otherPropsQueryList, QueryLayer.BuildQuery(searchList, Pelvevel.InfoRetrieval.QueryOperator.EQ), false, true));

                var finalUpdtQuery = QueryLayer.BuildFinalAtomicUpdateQuery(querylist);

                // Each tag's update is submitted on its own, and its row count is logged with the
                // tag's display name.
                long affectedRows = SubmitUpdateQueryInBatches(finalUpdtQuery, false);

                var rettionTagInfo = ExchangeRetentionTagUtil.GetTagInfo(tag);

                // Log mailbox level retention for industrials
                LogRetentionInfo(mbxGUIDStr, retentionInfo, false /* Is Primary Only */, true, false, affectedRows, GetTagName(tag));
            }
        }

        /// <summary>
        /// Returns the tag's name from ExchangeRetentionTagUtil when one is found, otherwise the
        /// tag id itself.
        /// </summary>
        protected string GetTagName(string tagId)
        {
            string me = "ExchangeRetentionWithTags::GetTagName";
            string tagName = tagId;
            try
            {
                DM2ContentIndexingMsg.RetentionTagInfo info =ExchangeRetentionTagUtil.GetTagInfo(tagId);
                // A null info or empty name keeps the id as the result.
                if (!String.IsNullOrEmpty(info?.tagName))
                {
                    tagName = info.tagName;
                }
            }
            catch (Exception e)
            {
                // Lookup failures are logged and swallowed so that logging a tag never stops
                // retention.
                ExchangeIndexLogger.Logger.DebugLvl(me, 2, "Failed to get tagname for retention TagId:" + tagId + ". Error:" + e.Message);
            }
            return tagName;

        }
    }
}
