using DM2ContentIndexingDataContract;

namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of the DownLoad calls: a download request or a download id with its share token, mode or file path.</summary>
    public class RestoreDownloadRequest
    {
        public DownLoadReq request;
        public bool addToIndex;
        public string downloadId;
        public string token;
        public int mode;
        public string path;
    }
}
