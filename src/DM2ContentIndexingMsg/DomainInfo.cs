/*
 * Describes a domain connection: domain and host names, a port held as a string, a secure-LDAP
 * flag, a service account name and password, integer ids and a service type.
 */
namespace DM2ContentIndexingMsg
{
    public class DomainInfo
    {
        public string domainName;
        public string hostName;
        public int id;
        public bool isCS;
        public string port;
        public int resourceId;
        public bool secureLDAP;
        public string servicePassword;
        public int serviceType;
        public string serviceUserName;
    }
}
