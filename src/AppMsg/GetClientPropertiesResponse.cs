namespace AppMsg
{
    public class GetClientPropertiesResponse
    {
    }
}
