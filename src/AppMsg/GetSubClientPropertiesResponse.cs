namespace AppMsg
{
    public class GetSubClientPropertiesResponse
    {
    }
}
