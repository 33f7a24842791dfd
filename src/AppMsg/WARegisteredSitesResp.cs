namespace AppMsg
{
    public class WARegisteredSitesResp
    {
    }
}
