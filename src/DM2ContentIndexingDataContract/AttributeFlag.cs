/*
 * Holds attribute flags both as five Booleans and as a bitwise enum.
 */
namespace DM2ContentIndexingDataContract
{
    public class AttributeFlag
    {
        /// <summary>
        /// The values are powers of two, so they combine bitwise: DISABLED | HIDDEN gives 5.
        /// </summary>
        public enum AttributeFlagEnum
        {
            DISABLED = 1,
            SYSTEM = 2,
            HIDDEN = 4
        }

        public bool all;
        public bool defaultAttr;
        public bool disabled;
        public bool hidden;
        public bool system;
    }
}
