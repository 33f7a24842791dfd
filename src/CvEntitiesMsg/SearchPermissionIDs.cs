/*
 * Numbers search permissions explicitly from ENABLE_SEARCH = 0 to VIEW_RESULTS = 2.
 */
namespace CvEntitiesMsg
{
    public enum SearchPermissionIDs
    {
        ENABLE_SEARCH = 0,
        VIEW_SEARCH = 1,
        VIEW_RESULTS = 2
    }
}
