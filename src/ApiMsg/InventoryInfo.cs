using System.Collections.Generic;

namespace ApiMsg
{
    /// <summary>
    /// Inventory record: id, name, creation time as a string, two schedule flags, its asset list,
    /// an analytics cloud entity and security associations.
    /// </summary>
    public class InventoryInfo
    {
        public int inventoryId;
        public string inventoryName, createDateTime;
        public bool followScheduleCrawl, noDefaultSchedule;
        public List<InventoryAsset> assets;
        public CvEntitiesMsg.SearchCloudEntity analyticsEngineCloud;
        public AppMsg.SecurityAssociationForEntityList securityAssociation;
    }
}
