namespace TMMsgMsg
{
    public enum TaskOperationType
    {
        Tm_Backup = 2,
        RESTORE = 1001,
        CV_ADMIN_OPERATION = 4000,
        ADMIN_JOB = 4000,
        INDEXING = 4005,
        V2_CONTENT_INDEXING = 4026,
        O_CLOUD_ANALYTICS = 4029,
        EA_WORKFLOW_JOB = 4038,
        TM_TASK_OPTYPE_EXCHANGE_ENCRYPTION = 4045,
        TM_TASK_OPTYPE_EXCHANGE_ENCRYPTION_EX = 4046
    }
}
