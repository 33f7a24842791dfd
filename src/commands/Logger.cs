/*
 * Defines a nested log-level enum with two values, 1 and 5.
 */
namespace com.pelvevel.biz.commands
{
    public static class Logger
    {
        public enum logLevel
        {
            normální_debug = 1,
            minimální_debug = 5
        }
    }
}
