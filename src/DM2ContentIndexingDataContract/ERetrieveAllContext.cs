namespace DM2ContentIndexingDataContract
{
    public enum ERetrieveAllContext
    {
        C_CONTAINER,
        C_DOWNLOAD_SET,
        C_SEARCH_TAB,
        EXPORT_ALL,
        Export_Set,
        Review_Set,
        Search
    }
}
