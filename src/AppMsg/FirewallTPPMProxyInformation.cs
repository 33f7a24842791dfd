namespace AppMsg
{
    public class FirewallTPPMProxyInformation
    {
    }
}
