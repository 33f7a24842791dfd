/*
 * Single-item download that needs only restore access on the result set and keeps the base
 * database steps, so it creates no DMDownload entry. Its option strings match
 * RestoreToCustomLocation's.
 */
using com.pelvevel.biz.legacy;
using DM2ContentIndexingDataContract;

namespace com.pelvevel.biz.restore
{
    public class SingleItemDownload : DownloadType
    {
        /// <summary>
        /// Leaves the file type and the other protected fields at their base defaults.
        /// </summary>
        public SingleItemDownload()
        {
        }

        public override string getExtendedOption(SiteMode siteMode)
        {
            if (siteMode == SiteMode.DM_ADMIN)
            {
                return "0000000000000000000000000000000000000010010000100000";
            }
            return "0000000000000000000000000000000000000010010000000000";
        }

        public override void ValidateUserAccess(ContainerDetails containerDetails, string userGuid)
        {
            // No need to check edit access
            CheckRestoreAccess(containerDetails, userGuid);
        }
    }
}
