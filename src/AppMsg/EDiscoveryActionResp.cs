namespace AppMsg
{
    public class EDiscoveryActionResp
    {
    }
}
