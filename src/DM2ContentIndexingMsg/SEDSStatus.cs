using System;
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class SEDSStatus
    {
        public long eeNumFailure;
        public long eeNumPartialSuccess;
        public long eeNumSuccess;
        public int endUTCTime;
        public Error error;
        public string jobId;
        public string message;
        public long numAccessDenied;
        public long numAdded;
        public long numFailed;
        public int startUTCTime;
        public SEJobState state;
        public long totalcount;
    }
}
