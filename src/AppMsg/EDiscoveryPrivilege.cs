/*
 * Privilege enum whose only member, Modify, is value 0.
 */
namespace AppMsg
{
    public enum EDiscoveryPrivilege
    {
        Modify
    }
}
