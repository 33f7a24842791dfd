namespace AppMsg
{
    public class GetSubClientPropertiesRequest
    {
    }
}
