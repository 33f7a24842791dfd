namespace DM2WebLib
{
    /// <summary>Log levels: 1 is the most important, higher numbers are more verbose.</summary>
    public static class DM2Logger
    {
        public const int LOG_LEVEL_1 = 1;
        public const int LOG_LEVEL_2 = 2;
        public const int LOG_LEVEL_3 = 3;
        public const int LOG_LEVEL_4 = 4;
        public const int LOG_LEVEL_5 = 5;
    }
}
