/*
 * Carries a domain name for UMDSProvider.shortName.
 */
namespace AppMsg
{
    public class UMDSShortName
    {
        public string domainName;
    }
}
