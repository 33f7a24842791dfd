/*
 * Holds a user name, alias, GUID, SMTP address, password and DomainInfo in one object.
 */
namespace DM2ContentIndexingMsg
{
    public class UserInfo
    {
        public string aliasName;
        public DomainInfo domain;
        public string password;
        public string smtpAddress;
        public string userGuid;
        public string userName;
    }
}
