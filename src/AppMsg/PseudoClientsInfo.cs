namespace AppMsg
{
    public class PseudoClientsInfo
    {
        public ClientType clientType;
        public DistributedClusterInstance distributedClusterInstanceProperties;
    }
}
