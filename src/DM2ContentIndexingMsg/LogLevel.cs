namespace DM2ContentIndexingMsg
{
    public enum LogLevel
    {
        AnalysisLvl1,
        AnalysisLvl2,
        AnalysisLvl4,
        AnalysisLvl5,
        WFDebug
    }
}
