namespace AppMsg
{
    public class SolrCloudInfo
    {
    }
}
