namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of the remote management-server lookups: a commcell id (0 for all) and how much of it to give.</summary>
    public class DataSourcesEngineCommcellRequest
    {
        public int commcellId;
        public bool includeBasicInfo;
        public bool isFlaReq;
    }
}
