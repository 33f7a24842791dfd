namespace DM2ContentIndexingDataContract
{
    public class LegalHoldAction
    {
        public string legalHoldName;
    }
}
