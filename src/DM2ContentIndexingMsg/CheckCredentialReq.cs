/*
 * Holds a username, password, domain, site mode and a commcell-login flag, with no checks on any
 * of them.
 */
namespace DM2ContentIndexingMsg
{
    public class CheckCredentialReq
    {
        public string domain;
        public bool isCommCellLogin;
        public SiteMode mode;
        public string password;
        public string username;
    }
}
