using System.Collections.Generic;
using JobManagerDataContract;

namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of the crawl-job and math-analytics-job calls of a data source.</summary>
    public class DataSourcesJobRequest
    {
        public int datasourceId;
        public bool stopJob;
        public int jobId;
        public string jobOp;
        public string analyticsJobId;
        public string jsonData;
        public JobListCategory category;
        public List<int> jobIds;
    }
}
