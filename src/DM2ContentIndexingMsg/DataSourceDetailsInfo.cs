namespace DM2ContentIndexingMsg
{
    public class DataSourceDetailsInfo
    {
        public int AppId;
        public int basePort;
        public string CaConfig;
        public string cIServerURL;
        public int clientId;
        public string clientName;
        public int cloudID;
        public int dataSourceId;
        public string datasourceName;
        public int DCPlanId;
        public string engineName;
        public string hostName;
        public int indexServerClientId;
        public string internalCloudName;
        public int LiteralProperties;
        public bool PushOnlyMetadata;
        public string serverType;
    }
}
