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
    }
}
