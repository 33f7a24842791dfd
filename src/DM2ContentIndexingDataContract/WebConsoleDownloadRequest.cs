/*
 * Pairs an eDiscovery task id with a download mode.
 */
namespace DM2ContentIndexingDataContract
{
    public class WebConsoleDownloadRequest
    {
        public int eDiscoveryTaskId;
        public WebConsoleDownloadMode webconsoleDownloadMode;
    }
}
