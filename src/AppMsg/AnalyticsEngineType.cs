namespace AppMsg
{
    public enum AnalyticsEngineType
    {
        NONE,
        Typea,
        Edge
    }
}
