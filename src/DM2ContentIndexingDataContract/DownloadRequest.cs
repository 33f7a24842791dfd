namespace DM2ContentIndexingDataContract
{
    public class DownloadRequest
    {
        public RestoreAllReq complianceData;
        public GResultItems listOfItems;
        public string userguid;
        public WebConsoleDownloadRequest webconsoleData;
    }
}
