namespace AppMsg
{
    public class EDiscoveryNodeInfoList
    {
    }
}
