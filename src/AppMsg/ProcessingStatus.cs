/*
 * Processing states numbered 0 to 10 in declaration order, so an unset field reads NoRecordsFound.
 */
namespace AppMsg
{
    public enum ProcessingStatus
    {
        NoRecordsFound,
        PROC_FAILURE,
        ProcessDone,
        ProcessFailed,
        ProcessPartial,
        ProcessPending,
        ProcessThrottled,
        Processing,
        STARTED,
        StatusComplete,
        TERMINATED
    }
}
