namespace CvEntitiesMsg
{
    public enum SearchPermissionIDs
    {
        ENABLE_SEARCH = 1,
        VIEW_SEARCH = 2,
        VIEW_RESULTS = 3
    }
}
