/*
 * Resync options numbered 0 to 2; ACCESS_NODE_ONLY is the default.
 */
namespace AppMsg
{
    public enum ReSynchOption
    {
        ACCESS_NODE_ONLY,
        ACCESS_NODE_WITH_INDEX_VERIFY,
        FULL_ONLY
    }
}
