// Stand-in for the management server's search-results export downloads.
namespace DM2WebDB
{
    public class dmDownloadSearchResultsExport : dmDownload
    {
    }
}
