namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of the web-analytics calls: an e-mail address, a site GUID, or the analytics role to configure.</summary>
    public class SitesRequest
    {
        public string email;
        public string siteGUID;
        public int clientID;
        public string indexPath;
        public int roleType;
        public int memory;
    }
}
