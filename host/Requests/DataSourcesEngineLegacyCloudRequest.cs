namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of a legacy (single node) index-server cloud: the node's client, the role, index path, memory and port.</summary>
    public class DataSourcesEngineLegacyCloudRequest
    {
        public int clientId;
        public int roleId;
        public string indexPath;
        public int memory = 0x1000;
        public int portNo = 0x4e20;
    }
}
