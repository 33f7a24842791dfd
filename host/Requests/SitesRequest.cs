namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of the web-analytics site lists: an e-mail address.</summary>
    public class SitesRequest
    {
        public string email;
    }
}
