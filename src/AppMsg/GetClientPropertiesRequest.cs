namespace AppMsg
{
    public class GetClientPropertiesRequest
    {
    }
}
