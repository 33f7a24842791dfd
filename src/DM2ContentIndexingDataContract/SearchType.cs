/*
 * Search kinds with implicit values 0 to 6 in declaration order.
 */
namespace DM2ContentIndexingDataContract
{
    public enum SearchType
    {
        BulkRestoreQuery,
        CV_GROUPING_SEARCH_TYPE,
        JsonSearch,
        LatestExtentedMetadataSearch,
        SearchBrowse,
        SearchSuggWCAmbigSuggestionQuery,
        SearchSuggessions
    }
}
