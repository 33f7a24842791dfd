// Stand-in for the web server's sign-in service: an Authtoken names a user of stubs/data/users.xml.
// It signs nobody in by itself; a token that is not in the data names no user.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace CV.WebServer.Services
{
    public class WebSessionInfoServiceImpl
    {
        public class SignedInUser
        {
            public int userId;
            public string userName;
            public string userGuid;
            public string email;
            public string sid;
        }

        private static readonly object usersLock = new object();
        private static Dictionary<string, SignedInUser> usersByToken;

        /// <summary>Reads the users and their tokens from a users.xml file.</summary>
        public static void LoadUsers(string path)
        {
            Dictionary<string, SignedInUser> users = new Dictionary<string, SignedInUser>(StringComparer.Ordinal);
            foreach (XElement u in XDocument.Load(path).Root.Elements("user"))
            {
                users[(string)u.Attribute("authToken")] = new SignedInUser
                {
                    userId = (int)u.Attribute("userId"),
                    userName = (string)u.Attribute("userName"),
                    userGuid = (string)u.Attribute("userGuid"),
                    email = (string)u.Attribute("email"),
                    sid = (string)u.Attribute("sid")
                };
            }
            lock (usersLock)
                usersByToken = users;
        }

        /// <summary>The users of the data, by token.</summary>
        public static IEnumerable<SignedInUser> Users
        {
            get
            {
                GetUserForToken(null);
                lock (usersLock)
                    return new List<SignedInUser>(usersByToken.Values);
            }
        }

        /// <summary>The user the token names, or null.</summary>
        public static SignedInUser GetUserForToken(string authToken)
        {
            lock (usersLock)
            {
                if (usersByToken == null)
                    LoadUsers(Path.Combine(AppContext.BaseDirectory, "stubs", "data", "users.xml"));
                SignedInUser user;
                return authToken != null && usersByToken.TryGetValue(authToken, out user) ? user : null;
            }
        }

        public static class TokenHelper
        {
            public static bool IsValidWebContext(WebRequestContext context)
            {
                return context != null && context.User != null;
            }

            public static string GetWebRequestHeaderValue(WebRequestContext context, string key)
            {
                string value;
                return context != null && context.Headers.TryGetValue(key, out value) ? value : null;
            }

            public static string GetCurrentToken(WebRequestContext context)
            {
                return GetWebRequestHeaderValue(context, "Authtoken");
            }

            /// <summary>Splits "PREFIX token" (or "PREFIX:token") into its prefix and token.</summary>
            public static void GetTokenParts(string authToken, out string tokenPrefix, out string token)
            {
                tokenPrefix = string.Empty;
                token = authToken ?? string.Empty;
                int at = token.IndexOfAny(new[] { ' ', ':' });
                if (at > 0)
                {
                    tokenPrefix = token.Substring(0, at);
                    token = token.Substring(at + 1);
                }
            }
        }
    }
}
