/*
 * Nests a LogLevel type that derives from the top-level CVLogger.LogLevel, so the same constants
 * can be reached as CVLogger.CVLogger.LogLevel.NONE.
 */
namespace CVLogger
{
    public static class CVLogger
    {
        public class LogLevel : global::CVLogger.LogLevel
        {
        }
    }
}
