namespace DM2ContentIndexingDataContract
{
    public class LegalHoldAction
    {
        public string extendedRetentionDate;
        public int legalHoldSPId;
        public string legalHoldName;
    }
}
