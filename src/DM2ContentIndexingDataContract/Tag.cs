/*
 * A tag's ids, names, attribute flags and numeric flags as a long.
 */
namespace DM2ContentIndexingDataContract
{
    public class Tag
    {
        public AttributeFlag attribute;
        public long flags;
        public string fullName;
        public string id;
        public string name;
        public int tagId;
    }
}
