/*
 * Names level 10, where EvDebugDM2Wrapper's IsVerbose starts to hold.
 */
namespace DM2WebLib
{
    public enum EvDebug1Levels
    {
        EV_DEBUG_1_LEVEL10 = 10
    }
}
