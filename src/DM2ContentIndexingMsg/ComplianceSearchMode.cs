using System;

namespace DM2ContentIndexingMsg
{
    [Flags]
    public enum ComplianceSearchMode
    {
        ARCHIVE_ONLY,
        CASE_ONLY,
        Case,
        CaseManager,
        DataIndexing,
        INDEX,
        INDEX_CATALOGUE,
        LIVE_COMPLIANCE_SEARCH_CATALOGUE,
        Relaxed,
        Source,
        IsSet
    }
}
