/*
 * Summary kinds: request manager, FSO, case manager or all, 0 to 3.
 */
namespace WebReportMsg
{
    public enum ActivateSummaryType
    {
        REQUEST_MANAGER = 0,
        FSO = 1,
        CASE_MANAGER = 2,
        ALL = 3
    }
}
