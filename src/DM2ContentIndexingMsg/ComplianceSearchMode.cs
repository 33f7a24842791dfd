/*
 * Defines ten mode bits, each a distinct power of two, which combine with |: ARCHIVE_ONLY | INDEX
 * is 33. There is no zero member, so the default value sets no bit.
 */
using System;

namespace DM2ContentIndexingMsg
{
    [Flags]
    public enum ComplianceSearchMode
    {
        ARCHIVE_ONLY = 1,
        CASE_ONLY = 2,
        Case = 4,
        CaseManager = 8,
        DataIndexing = 16,
        INDEX = 32,
        INDEX_CATALOGUE = 64,
        LIVE_COMPLIANCE_SEARCH_CATALOGUE = 128,
        Relaxed = 256,
        Source = 512
    }
}
