using System;
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class DM2BasicCmdInfo
    {
        public string createdByGuid;
        public string createdByName;
        public string modifiedByGuid;
        public string modifiedByName;
    }
}
