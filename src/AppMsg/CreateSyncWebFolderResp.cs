namespace AppMsg
{
    public class CreateSyncWebFolderResp
    {
    }
}
