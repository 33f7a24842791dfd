namespace DM2ContentIndexingMsg
{
    public class DataSourceCollectionInfo
    {
        public int DataSourceId;
        public int CloudId;
        public string CollectionName;
        public int MultiNodeDataSourceId;
        public int SchemaVersion;
    }
}
