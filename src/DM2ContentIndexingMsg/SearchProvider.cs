namespace DM2ContentIndexingMsg
{
    public enum SearchProvider
    {
        SOLR
    }
}
