namespace DM2ContentIndexingDataContract
{
    public class ComplianceOptions
    {
        public LegalHoldAction legalHold;
        public RestoreToResultSet restoreToResultSet;
        public SearchRequest searchRequest;
    }
}
