/*
 * Names the report operations: search, download and download center.
 */
namespace com.pelvevel.biz.DM2Audit
{
    public enum ReportInfoOperationType
    {
        Search,
        Download,
        DownloadCenter
    }
}
