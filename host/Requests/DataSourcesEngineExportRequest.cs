using com.pelvevel.biz.sea;
using com.pelvevel.biz.sea.DCubeDataContract;

namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of a CSV export: the engine and core (or the handler and search kind), the search parameters, and the token of a started export.</summary>
    public class DataSourcesEngineExportRequest
    {
        public string solrUrl;
        public string coreName;
        public int handlerId;
        public DCubeSearch.DCubeSearchType type;
        public DCubeSearchRequest searchRequest;
        public string token;
    }
}
