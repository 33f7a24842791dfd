using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of the SearchImpl security and index-server selection helpers and the content-indexing state lookups; GetEligbleJobIds takes its job map as JSON.</summary>
    public class SearchSecurityRequest
    {
        public int siteMode;
        public string userName;
        public int appType;
        public int subClientId;
        public int cloudId;
        public CVSearchReq searchReq;
        public CIResultType resultType;
        public string json;
        public int commcellId;
    }
}
