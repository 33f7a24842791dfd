/*
 * Named integer log levels 1, 2 and 5.
 */
namespace DM2WebLib
{
    public static class EVLogLevels
    {
        public const int LVL1 = 1;
        public const int LVL2 = 2;
        public const int LVL5 = 5;
    }
}
