using System;
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class ComplianceDirectorResp
    {
        public int errorCode;
        public string errorString;
        public int jobId;
    }
}
