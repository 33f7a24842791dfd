/*
 * One client row in an archive listing: ids, names, host, plan, data source and engine details,
 * job switches, a document count and its jobs. DataSourceList is a single string, not a
 * collection, while DataSourceId is a separate int.
 */
namespace JobManagerDataContract
{
    public class EDiscoveryArchClientInfo
    {
        public int clientId;
        public string clientName;
        public string hostName;
        public string description;
        public bool hasAnalyticsJobs;
        public bool hasAnalyticsSchedules;
        public bool IsArchiveEnabled;
        public int DataSourceId;
        public string planName;
        public string DataSourceList;
        public string ciserver;
        public int cloudId;
        public string engineName;
        public long documentCount;
        public JobListResponse jobs;
    }
}
