namespace AppMsg
{
    public class CreateBackupSetRequest
    {
    }
}
