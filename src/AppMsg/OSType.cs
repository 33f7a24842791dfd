/*
 * OS type enum; NETAPP, its only member, is 0.
 */
namespace AppMsg
{
    public enum OSType
    {
        NETAPP
    }
}
