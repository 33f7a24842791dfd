/*
 * eDiscovery app kinds: INVENTORY is 0, the default, and GDPR is 1.
 */
namespace AppMsg
{
    public enum EDiscoveryAppType
    {
        INVENTORY,
        GDPR
    }
}
