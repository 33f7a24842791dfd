namespace DM2WebLib
{
    /// <summary>How much a log line matters: failures are logged at the most important level.</summary>
    public enum EVDebugLvl
    {
        Bad = 1,
        Medium = 3,
        Low = 5
    }
}
