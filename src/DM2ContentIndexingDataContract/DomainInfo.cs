/*
 * Describes a directory domain: names, host, port, a secure LDAP flag, service account and service
 * type, and a commServ string. The explicit conversion from the message's DomainInfo maps null to
 * null and copies every field except port and commServ, which stay 0 and null.
 */
namespace DM2ContentIndexingDataContract
{
    public class DomainInfo
    {
        public string domainName;
        public string hostName;
        public int id;
        public bool isCS;
        public int port;
        public bool secureLDAP;
        public string servicePassword;
        public int serviceType;
        public string serviceUserName;
        public string commServ;

        /// <summary>A directory provider's domain (the message's form) as this contract's.</summary>
        public static explicit operator DomainInfo(DM2ContentIndexingMsg.DomainInfo d) => d == null ? null : new DomainInfo { domainName = d.domainName, hostName = d.hostName, id = d.id, isCS = d.isCS,
            secureLDAP = d.secureLDAP, servicePassword = d.servicePassword, serviceType = d.serviceType, serviceUserName = d.serviceUserName };
    }
}
