using System.Linq;
using DM2WebDB;

namespace com.pelvevel.biz.browse
{
    public static class BrowseHelper
    {
        private const int SERVICE_TYPE_MAILBOX = 2;
        private const int SERVICE_TYPE_NFS = 3;

        /// <summary>
        /// What a browse of the service type is limited to for the user: the mailbox (primary SMTP
        /// address) for the mail site, the user's own name for the file site, nothing otherwise.
        /// </summary>
        public static string getMailBoxOrNFS(int serviceType, string userGuid)
        {
            switch (serviceType)
            {
                case SERVICE_TYPE_MAILBOX:
                    return new dmSecurity().getPrimarySMTPAddresses(userGuid)?.FirstOrDefault() ?? string.Empty;
                case SERVICE_TYPE_NFS:
                    return dmSecurity.getUserName(userGuid) ?? string.Empty;
                default:
                    return string.Empty;
            }
        }
    }
}
