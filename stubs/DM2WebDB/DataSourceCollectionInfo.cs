// Stand-in for the management server's datasource with its index collection.
namespace DM2WebDB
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
