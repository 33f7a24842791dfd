using System;
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class SEJobResp
    {
        public Error error;
        public SEDSStatus status;
    }
}
