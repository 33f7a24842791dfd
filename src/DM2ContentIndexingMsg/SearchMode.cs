namespace DM2ContentIndexingMsg
{
    public enum SearchMode
    {
        ADMIN_MODE,
        DM2,
        RawQuery
    }
}
