namespace AppMsg
{
    public class GDPRDatasourceStatsResp
    {
    }
}
