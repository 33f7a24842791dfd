using System.Collections.Generic;

namespace com.pelvevel.biz.Ediscovery
{
    /// <summary>
    /// The e-discovery property of an inventory data source, kept as JSON: the cloud it lives on, its associated data
    /// sources and the clients that use it.
    /// </summary>
    public class ediscoveryMetadata
    {
        public string inventoryVersion;
        public int cloudId;
        public string cloudDisplayName;
        public List<EdiscoveryDatasource> associatedDatasource;
        public List<int> usedByClients;
        public Dictionary<string, string> sourceToTargetFieldNameMap;
        /// <summary>
        /// Field names joined by commas, each followed by one.
        /// </summary>
        public string fieldList;
    }
}
