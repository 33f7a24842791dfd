namespace AppMsg
{
    public enum OperationStatus
    {
        NULL,
        // No cloud yet: IndexServerConfigure starts each status as NULL, which its create branches read as not configured.
        CV_CLOUD_NOT_CONFIGURED = NULL,
        e_OperationStatus_Success,
        COMPLETED = e_OperationStatus_Success,
        CONFIGURED = e_OperationStatus_Success,
        CV_CLOUD_CONFIGURED = e_OperationStatus_Success,
        OK = e_OperationStatus_Success,
        SUCCESS = e_OperationStatus_Success,
        sSuccess = e_OperationStatus_Success,
        FAILED,
        sFailed = FAILED,
        PARTIAL,
        PARTIALLY_COMMITTED,
        PENDING,
        sInProgress = PENDING,
        e_OperationStatus_Unknown
    }
}
