namespace TMMsgMsg
{
    public class AnalyticsSolrImportReq
    {

    }
}
