/*
 * Pairs a user name with a password that is held as bytes rather than as a string.
 */
namespace AppMsg
{
    public class UserAccountCredentials
    {
        public string userName;
        public byte[] password;
    }
}
