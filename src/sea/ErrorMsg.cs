/*
 * Integer error codes numbered 1 to 6 for a missing user, an invalid parameter, an agent
 * datasource edit, a missing permission and cloud errors.
 */
namespace com.pelvevel.biz.sea
{
    public static class ErrorMsg
    {
        public const int CL_USER_NOT_EXISTS = 1;
        public const int CL_INVALID_PARAMETER = 2;
        public const int CL_SEA_CANNOT_MOD_AGENT_DS = 3;
        public const int CL_USER_NO_PERMISSION = 4;
        public const int CL_CLOUD_ERROR_RESPONSE = 5;
        public const int CL_INVALID_SEA_CLOUD = 6;
    }
}
