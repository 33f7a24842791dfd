/*
 * Holds one provider's connection settings: service type, an int secure-LDAP setting, connect
 * name, login, password as a string, a UMDSShortName and a FirewallTPPM.
 */
namespace AppMsg
{
    public class UMDSProvider
    {
        public int serviceType;
        public int useSecureLdap;
        public string connectName;
        public string login;
        public string password;
        public UMDSShortName shortName;
        public FirewallTPPM tppm;
    }
}
