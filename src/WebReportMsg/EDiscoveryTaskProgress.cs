/*
 * Progress states of an eDiscovery task, each with its own fixed integer value from 0 to 14, so no
 * two members compare equal.
 */
namespace WebReportMsg
{
    public enum EDiscoveryTaskProgress
    {
        Created = 0,
        Incomplete = 1,
        TASK_WIZARD_COMPLETE = 2,
        Latest = 3,
        eRunning = 4,
        eRunningExceedingJobStartTime = 5,
        eProgressChangedExceedingJobStartTime = 6,
        eSubmitFailed = 7,
        eDone = 8,
        eCompleted_Success = 9,
        Completed = 10,
        eNew = 11,
        ePended = 12,
        ePendedExceedingJobStartTime = 13,
        eProgressChanged = 14
    }
}
