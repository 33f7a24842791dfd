namespace DM2ContentIndexingMsg
{
    public class CheckCredentialReq
    {
        public string clientType;
        public string domain;
        public string hostName;
        public bool isCommCellLogin;
        public SiteMode mode;
        public string password;
        public string username;
    }
}
