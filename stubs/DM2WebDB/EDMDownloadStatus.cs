// Stand-in for the management server's download and download-item states.
namespace DM2WebDB
{
    public enum EDMDownloadStatus
    {
        DM_DOWNLOAD_NOT_STARTED,
        Creating,
        Zipping,
        DM_DOWNLOAD_COMPLETE = 100, // a completed download, as DownLoad.GetAndUpdateDownloadStatus and DownLoadSet.MapJobToDownloadStatus give it
        Completed = DM_DOWNLOAD_COMPLETE,
        Failed = 502, // a failed one, as both store it (DownloadMonitor reads 100 and 101 as passed)
        DM_POWERRESTORE_SYSTEMERROR,
        DM_POWERRESTORE_PDF_POSTPROCESS_PENDING,
        Expired,
        ExpiringSoon
    }
}
