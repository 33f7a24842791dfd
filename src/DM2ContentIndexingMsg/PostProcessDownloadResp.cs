using System;
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class PostProcessDownloadResp
    {
        public Error error;
        public long pendingItemsCount;
    }
}
