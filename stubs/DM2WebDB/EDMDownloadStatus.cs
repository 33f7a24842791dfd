// Stand-in for the management server's download and download-item states.
namespace DM2WebDB
{
    public enum EDMDownloadStatus
    {
        DM_DOWNLOAD_NOT_STARTED,
        Creating,
        Zipping,
        DM_DOWNLOAD_COMPLETE,
        Completed = DM_DOWNLOAD_COMPLETE,
        Failed,
        DM_POWERRESTORE_SYSTEMERROR,
        DM_POWERRESTORE_PDF_POSTPROCESS_PENDING,
        Expired,
        ExpiringSoon
    }
}
