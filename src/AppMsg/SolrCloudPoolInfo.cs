namespace AppMsg
{
    public class SolrCloudPoolInfo
    {
    }
}
