using System;
using System.Collections.Generic;
using System.Linq;
using CV.WebServer.Services;
using DM2WebLib.Security;
using com.pelvevel.biz.search;

namespace com.pelvevel.biz.security
{
    /// <summary>
    /// The user the current web request was signed in as (see the web server's request context), and the directory
    /// identifiers of users.
    /// </summary>
    public static class LogInInfo
    {
        private static WebRequestContext Current
        {
            get { return CVAsyncConsts.HttpContextAsyncLocal.Value; }
        }

        /// <summary>
        /// The signed-in user, or null outside a signed-in request.
        /// </summary>
        public static void GetLoggedInUserInfo(out CvEntitiesMsg.UserEntity user)
        {
            WebRequestContext context = Current;
            user = context?.User == null ? null : new CvEntitiesMsg.UserEntity
            {
                userId = context.User.userId,
                userName = context.User.userName,
                userGUID = context.User.userGuid
            };
        }

        /// <summary>
        /// A request reached through a public share link carries the link instead of a sign-in.
        /// </summary>
        public static bool IsPublicShareURI()
        {
            WebRequestContext context = Current;
            return context != null && context.User == null
                && !string.IsNullOrEmpty(WebSessionInfoServiceImpl.TokenHelper.GetWebRequestHeaderValue(context, "PublicShareURI"));
        }

        /// <summary>
        /// The session part of a token ("PREFIX token").
        /// </summary>
        public static string GetSessionIdFromDM2Token(string token)
        {
            WebSessionInfoServiceImpl.TokenHelper.GetTokenParts(token, out string prefix, out string session);
            return session;
        }

        /// <summary>
        /// The SIDs of the given "DOMAIN\user" names that a directory knows; others are left out.
        /// </summary>
        public static ICollection<string> GetSIDs(List<string> domainUsers)
        {
            HashSet<string> sids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string name in domainUsers.Where(u => !string.IsNullOrWhiteSpace(u)))
            {
                using (Authenticator security = SearchUtils.AuthenticateDomainUser(name))
                {
                    if (!string.IsNullOrEmpty(security?.UserSID))
                    {
                        sids.Add(security.UserSID);
                    }
                }
            }
            return sids;
        }

        /// <summary>
        /// The SIDs of the signed-in user and of its groups; null outside a signed-in request, and not a directory user
        /// when the user's domain has no directory that knows it.
        /// </summary>
        public static FileSecurityIdentifierInfo GetLoggedInUserSIDs()
        {
            GetLoggedInUserInfo(out CvEntitiesMsg.UserEntity user);
            if (user == null)
            {
                return null;
            }
            FileSecurityIdentifierInfo info = new FileSecurityIdentifierInfo();
            using (Authenticator security = SearchUtils.AuthenticateDomainUser(user.userName))
            {
                if (security != null)
                {
                    info.IsActiveDirectoryUser = true;
                    info.UserSID = security.UserSID;
                    info.UserAndGroupSIDs = (security.SidCommaDelimitedStringWithGrpMembers ?? string.Empty)
                        .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                }
            }
            return info;
        }
    }
}
