using System.Collections.Generic;

namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of the crawl-job managers of a data source.</summary>
    public class DataSourcesCrawlRequest
    {
        public int datasourceId;
        public int localeId;
        public List<int> subclientIdList;
        public global::com.pelvevel.biz.sea.PlanConfig planConfig;
        public int entityId;
        public CvEntitiesMsg.EntityType entityType;
    }
}
