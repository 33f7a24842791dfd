namespace DM2ContentIndexingMsg
{
    public enum ComplianceSearchMode
    {
        ARCHIVE_ONLY,
        CASE_ONLY
    }
}
