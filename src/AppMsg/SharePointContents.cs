namespace AppMsg
{
    public class SharePointContents
    {
    }
}
