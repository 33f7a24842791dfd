namespace DM2ContentIndexingDataContract
{
    public enum ERetrieveAllContext
    {
    }
}
