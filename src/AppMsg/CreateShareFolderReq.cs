namespace AppMsg
{
    public class CreateShareFolderReq
    {
    }
}
