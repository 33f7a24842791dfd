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

        public bool AddItemsToSyncWithIndexing(DataTable items)
        {
            return dmResultSet.SyncTurboResults(items);
        }

        /// <summary>The rows whose archive file is not in the invalid list (first column of both tables).</summary>
        public DataTable DetermineItemsToSync(DataTable items, DataTable invalidArchiveFiles)
        {
            HashSet<string> invalid = new HashSet<string>(invalidArchiveFiles == null ? Enumerable.Empty<string>() : invalidArchiveFiles.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[0])));
            DataTable t = items.Clone();
            foreach (DataRow r in items.Rows.Cast<DataRow>().Where(r => !invalid.Contains(Convert.ToString(r[dmResultSet.Columns.AFileId.ToString()]))))
                t.ImportRow(r);
            return t;
        }
    }
}
