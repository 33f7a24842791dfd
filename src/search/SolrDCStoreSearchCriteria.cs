/*
 * Extends the store search criteria built by SolrDCEndUserSearchCriteria with a clause on store
 * certification. Building the search criteria runs the base criteria first and then the
 * uncertified clause, with debug logs at level 5 around each step. The clause joins, with Or, an
 * exclusive 0 to 2 range query on ITEM_PRICE_WEIGHTAGE and a term query for STORE_CERTIFIED equal
 * to 1, then wraps the result as a query filter.
 */
using com.pelvevel.biz.legacy;
using Pelvevel.InfoRetrieval;
using DM2WebLib;
using System.Collections.Generic;

namespace com.pelvevel.biz.search
{
    internal class SolrDCStoreSearchCriteria : SolrDCEndUserSearchCriteria
    {
        protected override string InitiateSearchQuery()
        {
            return base.InitiateSearchQuery();
        }

        protected override void BuildSearchCriteria()
        {
            GlobalInitializer.getLogger().DebugLvl("SolrDCStoreSearchCriteria:BuildSearchCriteria", 5, "Building base criteria..");
            // The base criteria are built before the uncertified clause, so the base fields are
            // set first.
            base.BuildSearchCriteria();
            GlobalInitializer.getLogger().DebugLvl("SolrDCStoreSearchCriteria:BuildSearchCriteria", 5, "Building base criteria completed..");

            GlobalInitializer.getLogger().DebugLvl("SolrDCStoreSearchCriteria:BuildSearchCriteria", 5, "Building uncertified criteria..");
            BuildUncertifiedCriteria();
            GlobalInitializer.getLogger().DebugLvl("SolrDCStoreSearchCriteria:BuildSearchCriteria", 5, "Building uncertified criteria completed..");
        }

        protected virtual void BuildUncertifiedCriteria()
        {
            var queryList = new List<string>();
            var qUPWFilter = QueryLayer.BuildRangeQuery("ITEM_PRICE_WEIGHTAGE", "0", "2", false, false);
            string qCertifiedFilter = QueryLayer.BuildQuery("STORE_CERTIFIED", "1", QueryOperator.Or, false);
            queryList.Add(qUPWFilter);
            queryList.Add(qCertifiedFilter);
            var qUncertifiedCriteria = QueryLayer.BuildQuery(queryList, QueryOperator.Or);
            string filter = QueryLayer.BuildQueryFilter(qUncertifiedCriteria);
        }
    }

}
