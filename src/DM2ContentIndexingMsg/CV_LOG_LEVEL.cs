/*
 * LEVEL2 is 0 and LEVEL5 is 1; the digits in the names are not their values.
 */
namespace DM2ContentIndexingMsg
{
    public enum CV_LOG_LEVEL
    {
        LEVEL2,
        LEVEL5
    }
}
