namespace AppMsg
{
    public class MachineBrowseReq
    {
    }
}
