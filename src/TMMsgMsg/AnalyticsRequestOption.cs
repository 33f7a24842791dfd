/*
 * An analytics request: opType names the operation, with one option object each for crawl, Solr
 * import and database collection.
 */
namespace TMMsgMsg
{
    public class AnalyticsRequestOption
    {
        public AnalyticsRequestOperationType opType;
        public AnalyticsDataCrawlOption analyticsDataCrawlOptions;
        public AnalyticsSolrImportReq analyticsSolrImportOption;
        public AnalyticsDBCollectionOption analyticsDbOptions;
    }
}
