using System.Collections.Generic;

namespace TMMsgMsg
{
    public class AnalyticsSolrImportReq
    {
        public string url;
        public List<AppMsg.NameValueMap> urlParams;
    }
}
