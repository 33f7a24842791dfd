using DM2ContentIndexingDataContract;

namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of GetCIFile's getFileStream (a request id) and viewEDRMXml (a download, its viewer, a page size and a prefix).</summary>
    public class RestoreFileRequest
    {
        public string id;
        public string downloadId;
        public UserInfo userInfo;
        public int pageSize;
        public string prefix;
    }
}
