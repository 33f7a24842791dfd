/*
 * Declares parameter container kinds, with NONE fixed at 0 so the others run 1 to 3, and report
 * types.
 */
namespace com.pelvevel.biz.sea.DCubeDataContract
{
    public enum ParamContainers
    {
        NONE = 0,
        DEFAULT,
        APPENDS,
        INVARIANTS
    }

    public enum ReportType
    {
        IndexServerInfo,
        ComplianceAudit,
        DownloadCenter,
        Default
    }
}
