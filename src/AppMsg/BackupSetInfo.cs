namespace AppMsg
{
    public class BackupSetInfo
    {
    }
}
