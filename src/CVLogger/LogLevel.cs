/*
 * Holds integer log-level constants from NONE = 0 to VERBOSE = 10; the values 2, 4 and 6 to 9 have
 * no name.
 */
namespace CVLogger
{
    /// <summary>Log levels: lower numbers matter more.</summary>
    public class LogLevel
    {
        public const int NONE = 0;
        public const int LIGHT_DEBUG = 1;
        public const int MEDIUM = 3;
        public const int DETAILED_DEBUG = 5;
        public const int VERBOSE = 10;

        /// <summary>
        /// Being protected, the constructor makes this class usable only as a base: the nested
        /// CVLogger.LogLevel derives from it and inherits these constants.
        /// </summary>
        protected LogLevel()
        {
        }
    }
}
