using System;
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class DM2CmdRunInfo
    {
        public string runid;
        public string runtime;
    }
}
