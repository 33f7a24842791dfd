namespace AppMsg
{
    public class SetArchivingPropertiesRequest
    {
    }
}
