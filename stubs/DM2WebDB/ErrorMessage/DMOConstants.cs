// Stand-in for the management server's content-indexing operation error codes.
namespace DM2WebDB.ErrorMessage
{
    public static class DMOConstants
    {
        public enum CIOperation
        {
            ERR_UNKNOWN = 1003,
            ERR_INVALID_INPUT = 9401,
            ERR_INVALID_INDEXINGSERVER,
            ERR_POP_FAILED_TO_UPDATE_STATUS,
            FAILED_TO_EXECUTE_QUERY,
            INVALID_ACCESSNODE_CLIENTID,
            ERR_SEDS_START_OPERATION_FAILED,
            ERR_SEDS_STOP_OPERATION_FAILED,
            ERR_JOB_RUN_STATE
        }
    }
}
