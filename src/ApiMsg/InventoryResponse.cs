using System.Collections.Generic;

namespace ApiMsg
{
    /// <summary>
    /// Response holding a list of inventories and an error result.
    /// </summary>
    public class InventoryResponse
    {
        public List<InventoryInfo> inventoryList;
        public GenericResp errorResp;
    }
}
