/*
 * One group of a statistics grouping: name, display name and statistics.
 */
namespace databrowseMsg
{
    public class GroupItem
    {
        public string groupItemName, groupItemDisplayName;
        public Statistics statistics;
    }
}
