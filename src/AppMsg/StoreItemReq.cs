/*
 * Asks about a list of store items for one CommCellVersion.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class StoreItemReq
    {
        public CommCellVersion version;
        public List<StoreItem> items;
    }
}
