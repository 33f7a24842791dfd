/*
 * Holds per-step compliance settings: download, legal hold, restore-to-result-set and search
 * request options, each a separate object that stays null unless set.
 */
namespace DM2ContentIndexingDataContract
{
    public class ComplianceOptions
    {
        public DownloadOptions downloadOptions;
        public LegalHoldAction legalHold;
        public RestoreToResultSet restoreToResultSet;
        public SearchRequest searchRequest;
    }
}
