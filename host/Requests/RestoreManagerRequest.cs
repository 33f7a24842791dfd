using DM2ContentIndexingDataContract;

namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of the download managers: a download request, or the download to retry, or a finished job's callback.</summary>
    public class RestoreManagerRequest
    {
        public DownloadRequest request;
        public string downloadId;
        public JobManagerMsg.JobCompletionCallbackMsg callback;
        public int localeId;
    }
}
