namespace AppMsg
{
    public enum OperationStatus
    {
        COMPLETED,
        CONFIGURED,
        CV_CLOUD_CONFIGURED,
        CV_CLOUD_NOT_CONFIGURED,
        FAILED,
        NULL,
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
