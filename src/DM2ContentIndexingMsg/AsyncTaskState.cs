/*
 * Task states; IN_PROGRESS shares 1 with IN_PROGERSS and SUBMITTED shares 2 with QUEUED, so
 * ToString may give either name.
 */
namespace DM2ContentIndexingMsg
{
    public enum AsyncTaskState
    {
        COMPLETED,
        IN_PROGERSS,
        QUEUED,
        ERROR,
        FAILED,
        IN_PROGRESS = IN_PROGERSS,
        SUBMITTED = QUEUED
    }
}
