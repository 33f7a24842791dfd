namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of the inventory calls: the inventory and, where it changes, its description.</summary>
    public class EDiscoveryInventoryRequest
    {
        public int inventoryId;
        public ApiMsg.InventoryInfo request;
    }
}
