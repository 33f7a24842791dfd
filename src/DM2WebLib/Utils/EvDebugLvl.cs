/*
 * Debug levels passed as ints; ERROR_LVL_1 and INFO_LVL_1 share the value 1.
 */
namespace DM2WebLib.Utils
{
    public static class EvDebugLvl
    {
        public const int ERROR_LVL_1 = 1;
        public const int INFO_LVL_1 = 1;
        public const int INFO_LVL_2 = 2;
        public const int INFO_LVL_5 = 5;
        public const int INFO_LVL_10 = 10;
    }
}
