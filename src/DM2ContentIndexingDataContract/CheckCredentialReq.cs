namespace DM2ContentIndexingDataContract
{
    public class CheckCredentialReq
    {
        public string clientType;
        public string domain;
        public string hostName;
        public SiteMode mode;
        public NameValueMaps specialInputs;
        public string username;
    }
}
