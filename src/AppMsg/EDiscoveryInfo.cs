namespace AppMsg
{
    public class EDiscoveryInfo
    {
    }
}
