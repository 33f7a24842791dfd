namespace DM2ContentIndexingMsg
{
    public enum AsyncTaskType
    {
        SEARCHUPDATE_TASK
    }
}
