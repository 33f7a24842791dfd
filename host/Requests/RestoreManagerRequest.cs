using DM2ContentIndexingDataContract;

namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of the download managers: a download request (with the download and review set it goes to), or the download to retry, or a finished job's callback.</summary>
    public class RestoreManagerRequest
    {
        public DownloadRequest request;
        public string downloadId;
        public Container container;
        public JobManagerMsg.JobCompletionCallbackMsg callback;
        public int localeId;
    }
}
