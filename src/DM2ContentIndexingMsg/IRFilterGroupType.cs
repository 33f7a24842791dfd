/*
 * Defines one int constant, HandleSpecialCharsForTag, with the value 1.
 */
namespace DM2ContentIndexingMsg
{
    public static class IRFilterGroupType
    {
        public const int HandleSpecialCharsForTag = 1;
    }
}
