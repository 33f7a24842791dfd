/*
 * Defines int constants 1, 2, 4 and 5; WFDebug shares the value 2 with AnalysisLvl2.
 */
namespace DM2ContentIndexingMsg
{
    public static class LogLevel
    {
        public const int AnalysisLvl1 = 1;
        public const int AnalysisLvl2 = 2;
        public const int AnalysisLvl4 = 4;
        public const int AnalysisLvl5 = 5;
        public const int WFDebug = 2;
    }
}
