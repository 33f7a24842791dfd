namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of the e-discovery project calls: a project (client) or group, how much of it, and list filters.</summary>
    public class EDiscoveryClientRequest
    {
        public int clientId;
        public int clientGroupId;
        public bool detailedInfo;
        public int includeDocCount;
        public AppMsg.EDiscoverySubType subType;
        public string datasourceType = "";
        public int offset;
        public int limit;
        public string nameFilter = "";
        public int sortBy;
        public int sortDir;
    }
}
