namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of TaskManager.GetData: a datasource and the raw query parameters.</summary>
    public class EDiscoveryTasksGetDataRequest
    {
        public int datasourceId;
        public string queryParams;
    }
}
