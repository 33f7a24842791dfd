// Stand-in for the management server's legal-hold items waiting for backup.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmLegalHoldItemsToBackup : dmInterface.IdmLegalHoldItemsToBackup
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

        // Items held are legalHoldItem rows: legalHoldId, resultItemId, jobId, status (LegalHoldItems_BackupStatus), isEmail, sizeKb, metaData.
        public static dmInterface.IdmLegalHoldItemsToBackup instance()
        {
            return new dmLegalHoldItemsToBackup();
        }

        private static IEnumerable<Dictionary<string, string>> Items(string legalHoldId, string backupStatus, bool includeEmails, bool includeFiles)
        {
            return WebDbStore.Select("legalHoldItem", "legalHoldId", legalHoldId).Where(i => (backupStatus == null || WebDbStore.Str(i, "status") == backupStatus)
                && (WebDbStore.Int(i, "isEmail") != 0 ? includeEmails : includeFiles));
        }

        public int GetLegalHoldItemsCount(string legalHoldId, string backupStatus, bool includeEmails, bool includeFiles)
        {
            return Items(legalHoldId, backupStatus, includeEmails, includeFiles).Count();
        }

        public long GetLegalHoldItemsSize(string legalHoldId, string backupStatus, bool includeEmails = true, bool includeFiles = true)
        {
            return Items(legalHoldId, backupStatus, includeEmails, includeFiles).Sum(i => (long)WebDbStore.Int(i, "sizeKb"));
        }

        public DataTable GetLegalHoldItemsList(string legalHoldId, int startIndex, int batchLimit, string orderBy, string backupStatus, bool includeEmails, bool includeFiles)
        {
            return WebDbStore.ToTable("legalHoldItem", Items(legalHoldId, backupStatus, includeEmails, includeFiles).Skip(Math.Max(startIndex - 1, 0)).Take(batchLimit > 0 ? batchLimit : int.MaxValue),
                GetLegalHoldItemsList_Columns.metaData.ToString(), "resultItemId", "status");
        }

        /// <summary>Puts the failed items back to New and reports each item's outcome (apiStatus 0 is success).</summary>
        public DataTable MoveFailedLegalHoldItems(string legalHoldId, string reviewSetGuid, string userGuid)
        {
            DataTable t = WebDbStore.NewTable(MoveFailedLegalHoldItems_Output.apiStatus.ToString(), typeof(int), MoveFailedLegalHoldItems_Output.apiMessage.ToString(), typeof(string));
            foreach (Dictionary<string, string> i in WebDbStore.Select("legalHoldItem", "legalHoldId", legalHoldId, "status", LegalHoldItems_BackupStatus.Failed.ToString()))
            {
                WebDbStore.Update("legalHoldItem", new object[] { "legalHoldId", legalHoldId, "resultItemId", WebDbStore.Str(i, "resultItemId") }, "status", LegalHoldItems_BackupStatus.New.ToString());
                t.Rows.Add(0, WebDbStore.Str(i, "resultItemId"));
            }
            return t;
        }

        public bool PruneLegalHoldItemsToBackup(string legalHoldId, int jobId)
        {
            return WebDbStore.Delete("legalHoldItem", "legalHoldId", legalHoldId, "jobId", jobId) >= 0;
        }

        public bool IsItemExistsInLegalHold(string resultItemId, string legalHoldId)
        {
            return WebDbStore.Find("legalHoldItem", "legalHoldId", legalHoldId, "resultItemId", resultItemId) != null;
        }

        public DataTable getDistinctJobs(string legalHoldId)
        {
            DataTable t = WebDbStore.NewTable("jobId", typeof(int));
            foreach (int job in WebDbStore.Select("legalHoldItem", "legalHoldId", legalHoldId).Select(i => WebDbStore.Int(i, "jobId")).Distinct())
                t.Rows.Add(job);
            return t;
        }
    }
}
