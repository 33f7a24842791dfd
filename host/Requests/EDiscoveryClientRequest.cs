namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of the e-discovery project calls: a project (client) and how much of it.</summary>
    public class EDiscoveryClientRequest
    {
        public int clientId;
        public bool detailedInfo;
        public AppMsg.EDiscoverySubType subType;
    }
}
