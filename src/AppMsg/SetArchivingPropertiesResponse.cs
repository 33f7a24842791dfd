namespace AppMsg
{
    public class SetArchivingPropertiesResponse
    {
    }
}
