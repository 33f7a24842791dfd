using System;
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class CVIndexDeleteOption
    {
        public bool pruneFromSource;
        public bool skipBackupDelete;
    }
}
