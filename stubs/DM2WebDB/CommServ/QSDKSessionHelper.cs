// Stand-in for the management server's QSDK sessions: a session (qsdkSession rows: sessionId, userId, userName, remoteIP, token) names its user and token.
namespace DM2WebDB.CommServ
{
    public static class QSDKSessionHelper
    {
        public static bool GetSessionInfo(string sessionId, bool refresh, ref int userId, ref string userName, ref string remoteIP, string context)
        {
            System.Collections.Generic.Dictionary<string, string> s = WebDbStore.Find("qsdkSession", "sessionId", sessionId);
            if (s == null)
                return false;
            userId = WebDbStore.Int(s, "userId");
            userName = WebDbStore.Str(s, "userName");
            remoteIP = WebDbStore.Str(s, "remoteIP");
            return true;
        }

        public static bool GetTokenForSession(string sessionId, out string token)
        {
            token = WebDbStore.Value("qsdkSession", "token", "sessionId", sessionId);
            return token != null;
        }

        /// <summary>Opens a session of the user (GUID) with a new token.</summary>
        public static bool CreateSession(string sessionId, string userGuid, string commServName, int timeoutMinutes, ref string token)
        {
            System.Collections.Generic.Dictionary<string, string> user = WebDbStore.Find("user", "userGuid", userGuid);
            if (user == null)
                return false;
            token = "QSDK " + System.Guid.NewGuid().ToString("N");
            WebDbStore.Insert("qsdkSession", "sessionId", sessionId, "userId", WebDbStore.Str(user, "userId"), "userName", WebDbStore.Str(user, "userName"), "token", token, "commServ", commServName);
            return true;
        }
    }
}
