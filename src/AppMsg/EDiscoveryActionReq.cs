namespace AppMsg
{
    public class EDiscoveryActionReq
    {
    }
}
