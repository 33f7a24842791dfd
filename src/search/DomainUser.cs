/*
 * Carries one user's domain name, user name, authenticator and down-level-name flag together.
 */
namespace com.pelvevel.biz.search
{
    public class DomainUser
    {

        public string DomainName { get; set; }
        public string UserName { get; set; }
        public DM2WebLib.Security.Authenticator ADAuthenticator { get; set; }
        public bool DownLevelName { get; set; }
    }
}
