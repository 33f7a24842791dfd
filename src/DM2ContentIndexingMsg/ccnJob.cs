using System;
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class ccnJob
    {
        public int ccn;
        public long jobId;
    }
}
