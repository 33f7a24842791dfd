/*
 * Attribute flags all, disabled, hidden and system, each false unless set.
 */
namespace DM2ContentIndexingMsg
{
    public class AttributeFlag
    {
        public bool all;
        public bool disabled;
        public bool hidden;
        public bool system;
    }
}
