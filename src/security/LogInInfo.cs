using System.Collections.Generic;
using System.Linq;
using CV.WebServer.Services;

namespace com.pelvevel.biz.security
{
    /// <summary>
    /// The user the current web request was signed in as, read from the web server's request context.
    /// </summary>
    public static class LogInInfo
    {
        private static WebRequestContext Current
        {
            get { return CVAsyncConsts.HttpContextAsyncLocal.Value; }
        }

        /// <summary>The signed-in user, or null outside a signed-in request.</summary>
        public static void GetLoggedInUserInfo(out CvEntitiesMsg.UserEntity user)
        {
            WebRequestContext context = Current;
            user = context == null || context.User == null ? null : new CvEntitiesMsg.UserEntity
            {
                userId = context.User.userId,
                userName = context.User.userName,
                userGUID = context.User.userGuid
            };
        }

        /// <summary>A request reached through a public share link carries the link instead of a sign-in.</summary>
        public static bool IsPublicShareURI()
        {
            WebRequestContext context = Current;
            return context != null && context.User == null
                && !string.IsNullOrEmpty(WebSessionInfoServiceImpl.TokenHelper.GetWebRequestHeaderValue(context, "PublicShareURI"));
        }

        /// <summary>The session part of a token ("PREFIX token").</summary>
        public static string GetSessionIdFromDM2Token(string token)
        {
            string prefix, session;
            WebSessionInfoServiceImpl.TokenHelper.GetTokenParts(token, out prefix, out session);
            return session;
        }

        /// <summary>The security identifiers of the named directory users; names with none are left out.</summary>
        public static List<string> GetSIDs(List<string> userNames)
        {
            return WebSessionInfoServiceImpl.Users
                .Where(u => !string.IsNullOrEmpty(u.sid) && userNames.Any(n => string.Equals(n.Trim(), u.userName, System.StringComparison.OrdinalIgnoreCase)))
                .Select(u => u.sid).ToList();
        }

        /// <summary>The signed-in user's security identifiers; a user with none is not a directory user.</summary>
        public static FileSecurityIdentifierInfo GetLoggedInUserSIDs()
        {
            WebRequestContext context = Current;
            FileSecurityIdentifierInfo info = new FileSecurityIdentifierInfo();
            info.IsActiveDirectoryUser = context != null && context.User != null && !string.IsNullOrEmpty(context.User.sid);
            info.UserSID = info.IsActiveDirectoryUser ? context.User.sid : null;
            info.UserAndGroupSIDs = info.IsActiveDirectoryUser ? new List<string> { context.User.sid } : new List<string>();
            return info;
        }
    }
}
