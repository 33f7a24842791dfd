/*
 * Ordering styles with implicit values 0 to 3.
 */
namespace DM2ContentIndexingMsg
{
    public enum CVOrderingStyle
    {
        OS_ALPHABETICALASC,
        OS_NUMERIC,
        OS_RECENCYBASED,
        OS_UNKNOWN
    }
}
