/*
 * Pairs a processDownload bool with a ProcessDownloadReq.
 */
namespace DM2ContentIndexingMsg
{
    public class WorkQueueReq
    {
        public bool processDownload;
        public ProcessDownloadReq processDownloadInfo;
    }
}
