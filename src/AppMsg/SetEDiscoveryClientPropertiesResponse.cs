namespace AppMsg
{
    public class SetEDiscoveryClientPropertiesResponse
    {
    }
}
