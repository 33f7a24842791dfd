// Stand-in for the management server's item reports.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmItemReport
    {
        /// <summary>Records what a job did to an item (itemReport rows).</summary>
        public void AddItemReport(int jobId, com.pelvevel.biz.search.EDMResultSetOperationStatus status, com.pelvevel.biz.search.EDMResultSetOperation operation, DateTime modifiedTime,
            DM2ContentIndexingDataContract.GResultItem item, long aFileId, long aFileOffset, DM2ContentIndexingMsg.DMItemInfo details)
        {
            WebDbStore.Insert("itemReport", "jobId", jobId, "status", status.ToString(), "operation", operation.ToString(), "modifiedTime", modifiedTime.ToString("o"),
                "turboGuid", item.turboGuid, "documentId", item.documentId, "aFileId", aFileId, "aFileOffset", aFileOffset, "details", WebDbStore.ToXml(details));
        }
    }
}
