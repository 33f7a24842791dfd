using System;
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class EDiscoveryBrowseResp
    {
        public Error error;
        public EDiscoveryBrowseDetaiInfo itemDetail;
        public bool itemDetailFieldSpecified;
    }
}
