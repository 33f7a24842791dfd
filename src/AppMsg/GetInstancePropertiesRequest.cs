namespace AppMsg
{
    public class GetInstancePropertiesRequest
    {
    }
}
