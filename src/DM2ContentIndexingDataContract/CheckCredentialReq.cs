/*
 * Carries a credential check request: user name, domain, host, client type, site mode and extra
 * name-value inputs.
 */
namespace DM2ContentIndexingDataContract
{
    public class CheckCredentialReq
    {
        public DM2ClientType clientType;
        public string domain;
        public string hostName;
        public SiteMode mode;
        public NameValueMaps specialInputs;
        public string username;
    }
}
