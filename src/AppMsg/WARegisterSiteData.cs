namespace AppMsg
{
    public class WARegisterSiteData
    {
    }
}
