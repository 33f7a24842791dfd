global using LogInInfo = com.pelvevel.biz.security.LogInInfo;

namespace DM2WebLib.Utils
{
    // The first commit names the sign-in helpers also as DM2WebLib.Utils.LogInInfo (TokenHelper.cs); the unqualified name stays the security one.
    public static class LogInInfo
    {
        public static string GetSessionIdFromDM2Token(string token) => com.pelvevel.biz.security.LogInInfo.GetSessionIdFromDM2Token(token);
    }
}
