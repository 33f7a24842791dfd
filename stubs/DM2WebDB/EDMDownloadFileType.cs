// Stand-in for the management server's download file types.
namespace DM2WebDB
{
    public enum EDMDownloadFileType
    {
        Unknown,
        ExportedFile,
        DMDFILETYPE_NSF,
        zip,
        folder,
        restore_to_mbx,
        PST,
        UNKNOWN,
        FILE,
        RESTORE_INBOX,
        RESTORE,
        MULTI_FILE_DOWNLOAD,
        RESTORE_TO_DIRECTORY,
        RESTORE_TO_DEVICE,
        RESTORE_TO_WS,
        DM_DOWNLOAD_FILE_TYPE_ZIP,
        DM_DOWNLOAD_FILE_TYPE_STREAM,
        DM_DOWNLOAD_FILE_TYPE_PDF,
        DM_DOWNLOAD_FILE_TYPE_CUSTOM_LOCATION,
        DM_DOWNLOAD_FILE_TYPE_SHAREPOINT_EXPORT,
        DM_DOWNLOAD_FILE_TYPE_PST,
        DM_DOWNLOAD_FILE_TYPE_EXPORT_PST_TO_CUSTOM
    }
}
