namespace AppMsg
{
    public class SetEDiscoveryClientPropertiesRequest
    {
    }
}
