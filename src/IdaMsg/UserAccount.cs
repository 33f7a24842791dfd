/*
 * Account identity made of user and domain names plus a password held as raw bytes.
 */
namespace IdaMsg
{
    public class UserAccount
    {
        public string userName, domainName;
        public byte[] password;
    }
}
