/*
 * Export search kinds; VALIDATION equals NORMAL and both statistics names equal STATS, so only two
 * distinct values exist.
 */
namespace Pelvevel.InfoRetrieval
{
    public enum CVExportSearchType
    {
        NORMAL = 0,
        VALIDATION = NORMAL,
        STATS = 1,
        STATISTICS = STATS,
        CVExport_Statistics = STATS
    }
}
