namespace DM2ContentIndexingMsg
{
    public enum SEError
    {
        SEER_INVALID_DATA_SOURCE,
        SEER_PERMISSION_DENIED
    }
}
