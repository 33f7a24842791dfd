using DM2WebDB.sea;

namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of the search-view, handler, federated-view and report-view reads and deletes.</summary>
    public class DataSourcesViewRequest
    {
        public int datasourceId;
        public int viewId;
        public int startOffset;
        public int batchCount;
        public string handlerName;
        public string federatedViewName;
        public dbSearchHandler.SESearchViewStatusTypes statusType;
        public string query;
    }
}
