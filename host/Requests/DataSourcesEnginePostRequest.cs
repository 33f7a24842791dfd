namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of a data push: the data source, the data (CSV, JSON or XML text) and the query parameters as a query string.</summary>
    public class DataSourcesEnginePostRequest
    {
        public int datasourceId;
        public string data;
        public string queryParams;
    }
}
