namespace AppMsg
{
    public class GetBackupsetPropertiesResponse
    {
    }
}
