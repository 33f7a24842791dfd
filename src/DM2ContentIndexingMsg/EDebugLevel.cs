/*
 * Single member DebugLvlMethod, with value 0.
 */
namespace DM2ContentIndexingMsg
{
    public enum EDebugLevel
    {
        DebugLvlMethod
    }
}
