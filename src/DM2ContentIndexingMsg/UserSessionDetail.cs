/*
 * Holds user name and GUID, IP address and a long last login time.
 */
namespace DM2ContentIndexingMsg
{
    public class UserSessionDetail
    {
        public string ipAddress;
        public long lastLoginTime;
        public string userGUID;
        public string userName;
    }
}
