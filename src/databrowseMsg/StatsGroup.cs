/*
 * A statistics grouping: name, sort field and style, count, offset and its group items.
 */
using System.Collections.Generic;

namespace databrowseMsg
{
    public class StatsGroup
    {
        public string groupName, sortField, sortStyle;
        public int count, offset;
        public List<GroupItem> groupItem;
    }
}
