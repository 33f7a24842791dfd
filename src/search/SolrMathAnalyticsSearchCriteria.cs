/*
 * Overrides two base steps to assemble this criteria type's query, running base builders in a
 * fixed order before building the final query.
 */
using com.pelvevel.biz.legacy;

namespace com.pelvevel.biz.search
{
    public class SolrMathAnalyticsSearchCriteria : SolrBaseSearchCriteria
    {
        protected override string InitiateSearchQuery()
        {
            // With similarity search enabled, the common, custom, raw and keyword criteria are
            // skipped entirely.
            if (!QueryLayer.EnableSimilaritySearch)
            {
                BuildSearchCriteria();
            }
            if (enableArchivingRule)
            {
                BuildArchiveCriteria();
            }
            // Filters and result field names are added in every case, after any search and archive
            // criteria.
            BuildSearchFilterCriteria();
            AddResultFieldNames();
            return BuildFinalQuery();
        }
        /// <summary>
        /// Runs four builders in order, logging at debug level 5 after each.
        /// </summary>
        protected override void BuildSearchCriteria()
        {
            BuildCommonCriteria();
            GlobalInitializer.getLogger().DebugLvl("SolrMathAnalyticsSearchCriteria:BuildSearchCriteria", 5, "Building common criteria completed..");
            BuildCustomCriteria();
            GlobalInitializer.getLogger().DebugLvl("SolrMathAnalyticsSearchCriteria:BuildSearchCriteria", 5, "Building custom criteria completed..");
            BuildRawQuery();
            GlobalInitializer.getLogger().DebugLvl("SolrMathAnalyticsSearchCriteria:BuildSearchCriteria", 5, "Building Raw query completed..");
            BuildKeywordCriteria();
            GlobalInitializer.getLogger().DebugLvl("SolrMathAnalyticsSearchCriteria:BuildSearchCriteria", 5, "Building keyword criteria completed..");
        }
    }
}
