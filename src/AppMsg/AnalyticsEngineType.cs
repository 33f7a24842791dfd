namespace AppMsg
{
    /// <summary>
    /// NONE is an alias of Edge, both 0, and Typea follows as 1.
    /// </summary>
    public enum AnalyticsEngineType
    {
        Edge,
        NONE = Edge,
        Typea
    }
}
