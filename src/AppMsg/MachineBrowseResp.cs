namespace AppMsg
{
    public class MachineBrowseResp
    {
    }
}
