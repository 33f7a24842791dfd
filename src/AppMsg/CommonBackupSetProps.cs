namespace AppMsg
{
    public class CommonBackupSetProps
    {
    }
}
