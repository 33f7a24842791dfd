using System;
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public int clientType;
        public string modifiedTime;
    }
}
