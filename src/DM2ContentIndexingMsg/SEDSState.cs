/*
 * Declares one value, Running, which is also the enum's default zero.
 */
namespace DM2ContentIndexingMsg
{
    public enum SEDSState
    {
        Running
    }
}
