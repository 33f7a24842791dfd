using com.pelvevel.biz.sea.DCubeDataContract;

namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of the direct engine queries of a data source; the engine's answer comes back in searchResponse.</summary>
    public class DataSourcesEngineQueryRequest
    {
        public int datasourceId;
        public int cloudId;
        public string handler;
        public string query;
        public DCubeSearchRequest searchRequest;
        public bool parentFolder;
        public string searchResponse;
    }
}
