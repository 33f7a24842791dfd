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
    }
}
