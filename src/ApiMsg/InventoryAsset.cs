/*
 * One asset: name, entity type, id, status, times as strings, and property maps.
 */
namespace ApiMsg
{
    public class InventoryAsset
    {
        public string name;
        public CvEntitiesMsg.EntityType type;
        public int assetId, status;
        public string lastActiveTime, crawlStartTime;
        public AppMsg.NameValueMaps propertyValues;
    }
}
