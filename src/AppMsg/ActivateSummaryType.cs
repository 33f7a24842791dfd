namespace AppMsg
{
    public enum ActivateSummaryType
    {
        ALL,
        CASE_MANAGER,
        FSO,
        REQUEST_MANAGER
    }
}
