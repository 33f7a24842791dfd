namespace AppMsg
{
    public class EDiscoveryChildInfo
    {
    }
}
