namespace AppMsg
{
    public class SharedFoldersResp
    {
    }
}
