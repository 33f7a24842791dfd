/*
 * Names an analytics job by id and name, with its phase and a Solr URL.
 */
namespace DM2ContentIndexingMsg
{
    public class AnalyticsJobRequest
    {
        public int id;
        public AnalyticsJobPhase jobPhase;
        public string name;
        public string solrURL;
    }
}
