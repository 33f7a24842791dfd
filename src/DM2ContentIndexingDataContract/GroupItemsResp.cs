/*
 * One page of grouped values: the start offset, the items and the total count.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class GroupItemsResp
    {
        public int fromOffset;
        public List<GroupItem> items;
        public int totalCount;
    }
}
