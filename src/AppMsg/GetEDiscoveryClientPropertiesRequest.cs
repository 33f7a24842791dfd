namespace AppMsg
{
    public class GetEDiscoveryClientPropertiesRequest
    {
    }
}
