/*
 * Subtask operation types, numbered 0 to 8. CV_ADMIN_OPERATION and ADMIN_JOB are both 2, so
 * parsing either name gives the same value.
 */
namespace TMMsgMsg
{
    public enum TaskOperationType
    {
        Tm_Backup = 0,
        RESTORE = 1,
        CV_ADMIN_OPERATION = 2,
        ADMIN_JOB = 2,
        INDEXING = 3,
        V2_CONTENT_INDEXING = 4,
        O_CLOUD_ANALYTICS = 5,
        EA_WORKFLOW_JOB = 6,
        TM_TASK_OPTYPE_EXCHANGE_ENCRYPTION = 7,
        TM_TASK_OPTYPE_EXCHANGE_ENCRYPTION_EX = 8
    }
}
