// Stand-in for the management server's queue of items to sync with the index.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmItemsToSyncWithIndexing
    {
        public enum Columns
        {
            ResultItemId,
            SyncStatus,
            Hierarchy,
            ClientId,
            DocumentID
        }
    }
}
