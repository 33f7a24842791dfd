/*
 * Job status error codes; JOB_STATUS_SP_REQUEST_NULL is zero, so an unset code reads as it.
 */
namespace DM2ContentIndexingDataContract
{
    public enum EJobStatusErrorCode
    {
        JOB_STATUS_SP_REQUEST_NULL,
        JOB_STATUS_SP_USER_UNKNOWN,
        JOB_STATUS_SP_KILL_FAILED,
        JOB_STATUS_SP_UNKNOWN_ERROR
    }
}
