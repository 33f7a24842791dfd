/*
 * Ties a data source id and a multi-node data source id to a cloud, a collection name and a schema
 * version.
 */
namespace DM2ContentIndexingMsg
{
    public class DataSourceCollectionInfo
    {
        public int CloudId;
        public string CollectionName;
        public int DataSourceId;
        public int MultiNodeDataSourceId;
        public int SchemaVersion;
    }
}
