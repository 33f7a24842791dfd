/*
 * Categories a job list request can ask for, from active jobs through history.
 */
namespace JobManagerDataContract
{
    public enum JobListCategory
    {
        UNKNOWN,
        ACTIVE,
        ALL,
        COMPLETED_JOBS,
        DATAAGING,
        Displayable,
        EITHER,
        HISTORY,
        LatestJob
    }
}
