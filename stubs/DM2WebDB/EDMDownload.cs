// Stand-in for the management server's download attributes.
namespace DM2WebDB
{
    public enum EDMDownload
    {
        E_DM2_DOWNLOAD_TASK_EXPORT_PREPARE_COMLETE,
        EDD_FILENAME,
        EDD_UNKNOWN,
        scaninvalid,
        DataCubeExport,
        DOWNLOAD_TYPE_UNKNOWN,
        METADATA_GROUPING_BY_THREAD,
        METADATA_GROUPING_BY_MESSAGE
    }
}
