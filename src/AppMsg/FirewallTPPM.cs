/*
 * Holds a TPPMType, an enable switch and proxy information.
 */
namespace AppMsg
{
    public class FirewallTPPM
    {
        public TPPMType tppmType;
        public bool enable;
        public FirewallTPPMProxyInformation proxyInformation;
    }
}
