namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of the software-store calls: the public flag and an app id.</summary>
    public class StoreAppRequest
    {
        public bool showPublic;
        public int appId;
    }
}
