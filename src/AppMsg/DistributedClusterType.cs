/*
 * Cluster kinds; ANALYTICS_CLOUD is 0 and so the default value.
 */
namespace AppMsg
{
    public enum DistributedClusterType
    {
        ANALYTICS_CLOUD,
        INDEX_STORE_POOL_DCLUSTER
    }
}
