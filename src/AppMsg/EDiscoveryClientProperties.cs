namespace AppMsg
{
    public class EDiscoveryClientProperties
    {
    }
}
