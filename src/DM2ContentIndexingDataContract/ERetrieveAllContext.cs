/*
 * Retrieve-all contexts; Export_Set, Review_Set and Search alias C_DOWNLOAD_SET, C_CONTAINER and
 * C_SEARCH_TAB, so each pair compares equal.
 */
namespace DM2ContentIndexingDataContract
{
    public enum ERetrieveAllContext
    {
        C_CONTAINER,
        C_DOWNLOAD_SET,
        C_SEARCH_TAB,
        EXPORT_ALL,
        Export_Set = C_DOWNLOAD_SET,
        Review_Set = C_CONTAINER,
        Search = C_SEARCH_TAB
    }
}
