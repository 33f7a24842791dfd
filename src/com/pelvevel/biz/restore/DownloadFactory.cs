using DM2ContentIndexingDataContract;

namespace com.pelvevel.biz.restore
{
    // Chooses the download kind for a restore type (the bulk restore types, and 13 to 15 for the custom locations).
    public class DownloadFactory
    {
        private const int RESTORE_TO_WEBSERVER = 13;
        private const int PST_TO_CUSTOM_LOCATION = 14;
        private const int SHAREPOINT_TO_CUSTOM_LOCATION = 15;

        // Types that produce no package, such as the download of one online item, get the single item download.
        public static DownloadType CreateDownloadType(int restoreType)
        {
            if (restoreType == (int)BulkRestoreType.RESTORE_TYPE_ZIP)
            {
                return new ZipDownload();
            }
            if (restoreType == (int)BulkRestoreType.RESTORE_TYPE_PST)
            {
                return new PSTDownload();
            }
            if (restoreType == (int)BulkRestoreType.RESTORE_TYPE_NSF)
            {
                return new NSFDownload();
            }
            if (restoreType == (int)BulkRestoreType.RESTORE_TYPE_PDF)
            {
                return new PDFDownload();
            }
            if (restoreType == (int)BulkRestoreType.MULTI_FILE_DOWNLOAD)
            {
                return new MultiItemDownload();
            }
            switch (restoreType)
            {
                case RESTORE_TO_WEBSERVER: return new RestoreToCustomLocation();
                case PST_TO_CUSTOM_LOCATION: return new PSTExportToCustomLocation();
                case SHAREPOINT_TO_CUSTOM_LOCATION: return new SharepointExportToCustomLocation();
                default: return new SingleItemDownload();
            }
        }
    }
}
