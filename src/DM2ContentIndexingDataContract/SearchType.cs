namespace DM2ContentIndexingDataContract
{
    public enum SearchType
    {
    }
}
