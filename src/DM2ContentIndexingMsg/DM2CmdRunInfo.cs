using System;
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public int runid;
        public long runtime;
    }
}
