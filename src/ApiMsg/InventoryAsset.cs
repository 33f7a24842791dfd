namespace ApiMsg
{
    public class InventoryAsset
    {
        public string name;
        public CvEntitiesMsg.EntityType type;
        public int assetId, status;
        public long lastActiveTime, crawlStartTime;
        public AppMsg.NameValueMaps propertyValues;
    }
}
