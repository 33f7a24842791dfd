namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of IndexBasedCI: the index-server role and the items request.</summary>
    public class IndexContentRequest
    {
        public string roleName;
        public AppMsg.CVCentralIndexItemReq request;
    }
}
