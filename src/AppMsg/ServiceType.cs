/*
 * Service types numbered 0 and 1; cvServiceType_SP365 is the default.
 */
namespace AppMsg
{
    public enum ServiceType
    {
        cvServiceType_SP365,
        cvServiceType_SP365Azure
    }
}
