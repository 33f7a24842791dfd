/*
 * A Solr import request: a URL and its parameters as name-value maps.
 */
using System.Collections.Generic;

namespace TMMsgMsg
{
    public class AnalyticsSolrImportReq
    {
        public string url;
        public List<DM2ContentIndexingMsg.NameValueMap> urlParams;
    }
}
