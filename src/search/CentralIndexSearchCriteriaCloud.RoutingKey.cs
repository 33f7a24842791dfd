using AppMsg;

namespace com.pelvevel.biz.search
{
    public partial class CentralIndexSearchCriteriaCloud
    {
        /// <summary>The field items are routed by: NFS records by their parent, others by content id.</summary>
        protected virtual string GetRoutingKey(IndexCoreType coreType)
        {
            return coreType == IndexCoreType.CiCoreServiceCloudNfs ? "PARENT_GUID" : "CONTENTID";
        }
    }
}
