namespace DM2ContentIndexingDataContract
{
    public class UserInfo
    {
        public string aliasName;
        public string password;
        public string smtpAddress;
        public string userGuid;
        public string userName;
    }
}
