namespace DM2ContentIndexingMsg
{
    public enum SEJobState
    {
        DS_IDLE
    }
}
