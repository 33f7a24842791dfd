namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of the sharing calls: the plan or the kind of project, and the associations.</summary>
    public class EDiscoverySecurityRequest
    {
        public int planId;
        public int appType;
        public AppMsg.UpdateSecurityAssociationRequest security;
    }
}
