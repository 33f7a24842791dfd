/*
 * Subtypes numbered 0 to 3 in declaration order; GDPR is 0, the default.
 */
namespace AppMsg
{
    public enum EDiscoverySubType
    {
        GDPR,
        Invalid,
        Project,
        eDiscoveryClient
    }
}
