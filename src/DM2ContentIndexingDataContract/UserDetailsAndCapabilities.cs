/*
 * One user's capability bits as a long, user id, name and guid, plus an exclude flag.
 */
namespace DM2ContentIndexingDataContract
{
    public class UserDetailsAndCapabilities
    {
        public long capabilities;
        public int userId;
        public string userName;
        public bool exclude;
        public string userGuid;
    }
}
