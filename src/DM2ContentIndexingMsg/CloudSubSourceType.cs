namespace DM2ContentIndexingMsg
{
    public enum CloudSubSourceType
    {
        DATA_ANALYTICS_NONE,
        SUBSOURCE_NONE
    }
}
