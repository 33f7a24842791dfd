/*
 * Holds a user name as a string and a password as a byte array.
 */
namespace DM2ContentIndexingMsg
{
    public class EDiscoveryBrowseUser
    {
        public byte[] password;
        public string userName;
    }
}
