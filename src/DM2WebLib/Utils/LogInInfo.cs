using CV.WebServer.Services;

namespace DM2WebLib.Utils
{
    /// <summary>The user the current web request was signed in as (see the web server's request context).</summary>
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
    }
}
