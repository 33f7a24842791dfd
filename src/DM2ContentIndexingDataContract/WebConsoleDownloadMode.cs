/*
 * Download modes with ExportForEDiscovery as the single member.
 */
namespace DM2ContentIndexingDataContract
{
    public enum WebConsoleDownloadMode
    {
        ExportForEDiscovery
    }
}
