/*
 * Holds tag id, name, full name, a long flags value and an AttributeFlag.
 */
namespace DM2ContentIndexingMsg
{
    public class Tag
    {
        public AttributeFlag attribute;
        public long flags;
        public string fullName;
        public string id;
        public string name;
    }
}
