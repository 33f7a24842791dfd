using CvEntitiesMsg;
using DM2WebLib.Utils;
using System;
using System.IO;

namespace com.pelvevel.biz.Ediscovery
{
    /// <summary>
    /// File work of e-discovery tasks done for one user: the share request of an exported file and
    /// the time stamps the import results keep.
    /// </summary>
    public class EDiscoveryFileHandling
    {
        private readonly int userId;

        public EDiscoveryFileHandling(int userId)
        {
            this.userId = userId;
        }

        /// <summary>Seconds since 1970-01-01 UTC of a local time.</summary>
        public static int DateTimeToUnixTimeStamp(DateTime time)
        {
            return (int)new DateTimeOffset(time).ToUnixTimeSeconds();
        }

        /// <summary>
        /// Share request for a file of the client's project shared through the client's user; null
        /// when the file or the user is missing.
        /// </summary>
        public AppMsg.CreateShareFolderReq ProcessAndGetShareRequest(int clientId, UserEntity shareUser, string requestorEmailId, string filePath)
        {
            if (shareUser == null || string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                LogUtil.getLogger().DebugLvl("EDiscoveryFileHandling:ProcessAndGetShareRequest", 2,
                    $"Nothing to share for user [{userId}], client [{clientId}], requestor [{requestorEmailId}]: [{filePath}]");
                return null;
            }
            return new AppMsg.CreateShareFolderReq { clientId = clientId, user = shareUser, requestorEmailId = requestorEmailId, path = filePath };
        }
    }
}
