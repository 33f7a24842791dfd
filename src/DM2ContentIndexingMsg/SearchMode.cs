namespace DM2ContentIndexingMsg
{
    public enum SearchMode
    {

    }
}
