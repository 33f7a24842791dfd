/*
 * Requests a download of a list of result items for a user, carrying compliance data and web
 * console data.
 */
namespace DM2ContentIndexingDataContract
{
    public class DownloadRequest
    {
        public ComplianceDownloadRequest complianceData;
        public GResultItems listOfItems;
        public string userguid;
        public WebConsoleDownloadRequest webconsoleData;
    }
}
