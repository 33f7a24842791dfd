/*
 * Both names share the value 0, so the enum has one distinct value.
 */
namespace DM2ContentIndexingMsg
{
    public enum AsyncTaskType
    {
        SEARCHUPDATE_TASK,
        SEARCH_AND_UPDATE_FOR_USER = SEARCHUPDATE_TASK
    }
}
