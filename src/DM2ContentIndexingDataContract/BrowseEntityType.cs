namespace DM2ContentIndexingDataContract
{
    public enum BrowseEntityType
    {
        UNKNOWN
    }
}
