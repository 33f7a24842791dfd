namespace Pelvevel.InfoRetrieval
{
    public enum CVExportSearchType
    {
        NORMAL = 0,
        STATS = 1,
        STATISTICS = STATS,
        CVExport_Statistics = STATS,
        VALIDATION = 2
    }
}
