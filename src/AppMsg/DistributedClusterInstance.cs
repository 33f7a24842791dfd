/*
 * Ties an instance entity to its cluster type, configuration and storage device; clusterType
 * defaults to ANALYTICS_CLOUD.
 */
namespace AppMsg
{
    public class DistributedClusterInstance
    {
        public CvEntitiesMsg.InstanceEntity instance;
        public DistributedClusterType clusterType;
        public DistributedClusterConfig clusterConfig;
        public StorageDevice storageDevice;
    }
}
