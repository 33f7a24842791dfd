/*
 * Holds int log levels 1 to 5, each named for its value and declared out of order.
 */
namespace com.pelvevel.biz.search
{
    public static class GlobalVars
    {
        public const int LOG_LEVEL_2 = 2;
        public const int LOG_LEVEL_5 = 5;
        public const int LOG_LEVEL_3 = 3;
        public const int LOG_LEVEL_4 = 4;
        public const int LOG_LEVEL_1 = 1;
    }
}
