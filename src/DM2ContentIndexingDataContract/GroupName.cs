namespace DM2ContentIndexingDataContract
{
    public enum GroupName
    {
        LegalHold
    }
}
