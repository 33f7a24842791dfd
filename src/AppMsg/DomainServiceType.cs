/*
 * Domain service kinds; Active Directory is the only member and the default.
 */
namespace AppMsg
{
    public enum DomainServiceType
    {
        DOMAIN_SERVICE_TYPE_ACTIVE_DIRECTORY
    }
}
