namespace AppMsg
{
    public class EDiscoveryNodeInfo
    {
    }
}
