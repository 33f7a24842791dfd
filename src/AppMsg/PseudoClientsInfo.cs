/*
 * Describes a pseudo client: client type, plan, distributed cluster instance and edge drive
 * properties, each set independently.
 */
namespace AppMsg
{
    public class PseudoClientsInfo
    {
        public ClientType clientType;
        public CvEntitiesMsg.PlanEntity plan;
        public DistributedClusterInstance distributedClusterInstanceProperties;
        public EdgeDrivePseudoClientProperties edgeDrivePseudoClientProperties;
    }
}
