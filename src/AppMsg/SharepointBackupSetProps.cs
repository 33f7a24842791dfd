namespace AppMsg
{
    public class SharepointBackupSetProps
    {
    }
}
