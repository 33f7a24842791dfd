using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class DownloadResp
    {
        public string downloadId;
        public long jobId;
        public List<Error> errList;
    }
}
