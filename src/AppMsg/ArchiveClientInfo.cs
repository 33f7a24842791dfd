namespace AppMsg
{
    /// <summary>
    /// Client record with id, names, description, analytics job and schedule flags, archive flag,
    /// data source id, data source list string and plan name.
    /// </summary>
    public class ArchiveClientInfo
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
    }
}
