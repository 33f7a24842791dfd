namespace com.pelvevel.biz.host
{
    /// <summary>The argument of the shard lookup: a multi-node (federated) data source id.</summary>
    public class DataSourcesEngineRoutesRequest
    {
        public int multinodeDsId;
    }
}
