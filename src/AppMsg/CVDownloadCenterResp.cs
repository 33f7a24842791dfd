namespace AppMsg
{
    public class CVDownloadCenterResp
    {
    }
}
