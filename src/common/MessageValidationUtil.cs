/*
 * Reports whether request objects already hold required fields; null objects, empty strings and
 * ids of zero or less count as missing.
 */
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.common
{
    /// <summary>Whether a request already carries what would otherwise be looked up.</summary>
    public static class MessageValidationUtil
    {
        /// <summary>
        /// A cloudID of 0 fails even when the engine name and URL are set.
        /// </summary>
        public static bool isFullCIServerInfoSupplied(CIServer server)
        {
            return server != null && server.cloudID > 0 && !string.IsNullOrEmpty(server.engineName)
                && !string.IsNullOrEmpty(server.cIServerURL);
        }

        public static bool isUserInfoSupplied(UserInfo user)
        {
            return user != null && !string.IsNullOrEmpty(user.userName) && !string.IsNullOrEmpty(user.userGuid);
        }

        /// <summary>
        /// Builds on the user check, so a user with a null domain fails.
        /// </summary>
        public static bool isFullUserInfoSupplied(UserInfo user)
        {
            return isUserInfoSupplied(user) && isFullDomainInfoSupplied(user.domain);
        }

        public static bool isFullDomainInfoSupplied(DomainInfo domain)
        {
            return domain != null && domain.id > 0 && !string.IsNullOrEmpty(domain.domainName);
        }
    }
}
