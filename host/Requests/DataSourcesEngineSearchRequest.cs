using com.pelvevel.biz.sea;
using com.pelvevel.biz.sea.DCubeDataContract;

namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of a data-cube search: the kind of search, the handler and the query or parameters.</summary>
    public class DataSourcesEngineSearchRequest
    {
        public DCubeSearch.DCubeSearchType type;
        public int handlerId;
        public string handlerName;
        public string query;
        public DCubeSearchRequest searchRequest;
    }
}
