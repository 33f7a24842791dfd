/*
 * Declares one value, SINGLE_SHARD, which is also the default zero.
 */
namespace DM2ContentIndexingMsg
{
    public enum SEDataSourceRouteType
    {
        SINGLE_SHARD
    }
}
