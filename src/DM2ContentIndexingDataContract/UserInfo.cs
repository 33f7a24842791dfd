/*
 * Identifies a user by name, alias, guid, SMTP address and domain, with a password string and a
 * group list.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class UserInfo
    {
        public string aliasName;
        public DomainInfo domain;
        public string password;
        public string smtpAddress;
        public string userGuid;
        public string userName;
        public List<string> groupList;
    }
}
