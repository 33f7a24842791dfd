namespace DM2ContentIndexingMsg
{
    public enum SearchType
    {
        DM_SEARCH_INDEX_V2_ACS,
        FACET
    }
}
