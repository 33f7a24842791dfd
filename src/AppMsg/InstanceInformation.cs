/*
 * Pairs an instance entity with its distributed cluster instance.
 */
namespace AppMsg
{
    public class InstanceInformation
    {
        public CvEntitiesMsg.InstanceEntity instance;
        public DistributedClusterInstance distributedClusterInstance;
    }
}
