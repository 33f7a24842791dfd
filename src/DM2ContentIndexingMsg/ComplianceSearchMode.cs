namespace DM2ContentIndexingMsg
{
    public enum ComplianceSearchMode
    {
        ARCHIVE_ONLY,
        CASE_ONLY,
        Case,
        CaseManager,
        DataIndexing,
        INDEX,
        INDEX_CATALOGUE,
        IsSet,
        LIVE_COMPLIANCE_SEARCH_CATALOGUE,
        Relaxed,
        Source
    }
}
