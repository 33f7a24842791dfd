namespace AppMsg
{
    public enum AnalyticsEngineType
    {
        Edge,
        Typea
    }
}
