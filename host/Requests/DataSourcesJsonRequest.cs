namespace com.pelvevel.biz.host
{
    /// <summary>A handler or federated view of the data-cube contracts, which hold maps and so travel as JSON.</summary>
    public class DataSourcesJsonRequest
    {
        public string json;
    }
}
