using System;
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class PostProcessDownloadReq
    {
        public string downloadId;
        public long jobId;
    }
}
