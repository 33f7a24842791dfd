namespace AppMsg
{
    public enum OperationStatus
    {
        NULL,
        COMPLETED,
        CONFIGURED,
        CV_CLOUD_CONFIGURED,
        CV_CLOUD_NOT_CONFIGURED,
        FAILED,
        OK,
        PARTIAL,
        PARTIALLY_COMMITTED,
        PENDING,
        SUCCESS,
        e_OperationStatus_Success,
        e_OperationStatus_Unknown,
        sFailed,
        sInProgress,
        sSuccess
    }
}
