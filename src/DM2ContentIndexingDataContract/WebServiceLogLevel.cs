/*
 * Log levels with implicit values 0 to 8; ErrorLevel is 0 and the default.
 */
namespace DM2ContentIndexingDataContract
{
    public enum WebServiceLogLevel
    {
        ErrorLevel,
        ErrorLevel1,
        DebugLevel1,
        DebugLevel2,
        DebugLevel3,
        DebugLevel4,
        eWEBSVC_LOG_DEBUG_1,
        eWEBSVC_LOG_DEBUG_2,
        eWEBSVC_LOG_DEBUG_3
    }
}
