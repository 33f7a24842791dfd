/*
 * Risk type enum whose only member, Pii, is 1, so 0 has no name.
 */
namespace AppMsg
{
    public enum EDiscoveryRiskType
    {
        Pii = 1
    }
}
