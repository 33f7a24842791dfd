/*
 * Names error numbers; 1326 and 5 match the Windows logon-failure and access-denied codes.
 */
namespace com.pelvevel.biz.commands
{
    public enum CommandProcessingErrorCodes
    {
        ERROR_LOGON_FAILURE = 1326,
        ERROR_ACCESS_DENIED = 5,
        ERROR_INVALID_PASSWORD = 0
    }
}
