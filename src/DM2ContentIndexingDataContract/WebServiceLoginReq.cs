/*
 * Login inputs: host name, commcell number, port, timeout, user name and password, impersonation
 * user, token and timeout, and log level.
 */
namespace DM2ContentIndexingDataContract
{
    public class WebServiceLoginReq
    {
        public int commcellNo;
        public string csHostName;
        public int csLoginTimeout;
        public string impersonateUserName;
        public int impersonateUserTimeout;
        public string impersonateUserToken;
        public WebServiceLogLevel logLevel;
        public string password;
        public int portNumber;
        public string userName;
    }
}
