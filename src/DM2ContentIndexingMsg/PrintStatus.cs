/*
 * Declares a single value, SUCCESS, which is also the default zero.
 */
namespace DM2ContentIndexingMsg
{
    public enum PrintStatus
    {
        SUCCESS
    }
}
