/*
 * A data source id and the access node clients for an analytics crawl.
 */
using System.Collections.Generic;

namespace TMMsgMsg
{
    public class AnalyticsDataCrawlOption
    {
        public int dataSourceId;
        public List<CvEntitiesMsg.ClientEntity> accessNodes;
    }
}
