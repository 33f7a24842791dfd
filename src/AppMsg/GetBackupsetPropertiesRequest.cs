namespace AppMsg
{
    public class GetBackupsetPropertiesRequest
    {
    }
}
