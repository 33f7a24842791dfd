namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of TaskManager.UpdateDocuments: a datasource and the items to update in its index.</summary>
    public class EDiscoveryTasksDatasourceRequest
    {
        public string datasourceId;
        public AppMsg.CVCentralIndexItemReq request;
    }
}
