/*
 * A user name with its password held as raw bytes.
 */
namespace TMMsgMsg
{
    public class UserPassword
    {
        public string userName;
        public byte[] password;
    }
}
