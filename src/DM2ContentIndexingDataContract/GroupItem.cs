/*
 * One grouped column value with its count.
 */
namespace DM2ContentIndexingDataContract
{
    public class GroupItem
    {
        public string columnValue;
        public int count;
    }
}
