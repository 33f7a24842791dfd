namespace DM2ContentIndexingDataContract
{
    public enum CVSearchType
    {
        FILE_SYSTEM
    }
}
