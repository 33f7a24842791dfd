namespace AppMsg
{
    public class GDownloadCenterResultItems
    {
    }
}
