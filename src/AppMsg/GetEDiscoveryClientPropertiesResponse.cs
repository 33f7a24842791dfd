namespace AppMsg
{
    public class GetEDiscoveryClientPropertiesResponse
    {
    }
}
