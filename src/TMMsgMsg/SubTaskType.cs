/*
 * Subtask types; four names share 2, and ADMIN and RESTORE share 3.
 */
namespace TMMsgMsg
{
    public enum SubTaskType
    {
        CV_UNKNOWN_SUBTASK_TYPE = 0,
        ROOT = 1,
        NORMAL = 2,
        Tm_Immediate = 2,
        SUBTASK_TYPE_LOCAL = 2,
        MMDM_JOB_DATAPROTECT = 2,
        ADMIN = 3,
        RESTORE = 3
    }
}
