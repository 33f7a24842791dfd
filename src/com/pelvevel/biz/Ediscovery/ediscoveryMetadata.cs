using System.Collections.Generic;

namespace com.pelvevel.biz.Ediscovery
{
    // The e-discovery property of an inventory data source, kept as JSON: the cloud it lives on, its associated data sources and the clients that use it.
    public class ediscoveryMetadata
    {
        public string inventoryVersion;
        public int cloudId;
        public string cloudDisplayName;
        public List<EdiscoveryDatasource> associatedDatasource;
        public List<int> usedByClients;
        public Dictionary<string, string> sourceToTargetFieldNameMap;
        // Field names joined by commas, each followed by one.
        public string fieldList;
        // The lookup of one data source's records into another: target data source, key fields and the key used when the primary one is to be modified.
        public string targetDatasourceId;
        public string targetCoreFieldName;
        public string primaryKey;
        public bool modifyPrimaryKey;
        public string primaryKeyModifier;
        public string modifiedPrimaryKey;
        public string useDefaults;
    }
}
