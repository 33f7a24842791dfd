// Stand-in for the management server's legal-hold items waiting for backup.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmLegalHoldItemsToBackup
    {
        public enum LegalHoldItems_BackupStatus
        {
            New,
            Failed
        }

        public enum GetLegalHoldItemsList_Columns
        {
            metaData
        }

        public enum MoveFailedLegalHoldItems_Output
        {
            apiStatus,
            apiMessage
        }
    }
}
