/*
 * Named log levels: INFO at 1 and 5, DEBUG at 10.
 */
namespace DM2WebLib
{
    public static class EvLogLevels
    {
        public const int INFO_1 = 1;
        public const int INFO_5 = 5;
        public const int DEBUG_10 = 10;
    }
}
