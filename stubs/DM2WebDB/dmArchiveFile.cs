// Stand-in for the management server's archive files table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmArchiveFile
    {
        public enum Columns
        {
            AppId,
            CloudId,
            ArcFileId
        }

        // Archive files are archiveFile rows: id, cloudId, subclientId (AppId), valid, tapeOnly.
        public class IdxArchiveFileProcessResp
        {
            public int errorCode;
            public string errorMessage;
            public long readyToIndexDeleteCount;
            public long readyToPruneCount;
            public long readyToSynthesisCount;
        }

        public class IdxArchiveFileInsertResp
        {
            public int errorCode;
            public string errorMessage;
            public long indexOnlyAFileCount;
            public long csdbOnlyAFileCount;
            public long csdbAndIndexAFileCount;
        }

        public DataTable GetCloudIds(List<int> subclientIds)
        {
            DataTable t = WebDbStore.NewTable(Columns.AppId.ToString(), typeof(int), Columns.CloudId.ToString(), typeof(int));
            foreach (int id in subclientIds.Distinct())
                t.Rows.Add(id, WebDbStore.IntValue("subclient", "cloudId", "id", id));
            return t;
        }

        /// <summary>The archive files of the list (ids separated by ',') that are not valid (column ArcFileId).</summary>
        public DataTable GetInvalidArchiveFileIds(string archiveFileList)
        {
            DataTable t = WebDbStore.NewTable(Columns.ArcFileId.ToString(), typeof(int));
            foreach (string id in archiveFileList.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).Where(id => !isArchiveFileIdValid(int.Parse(id), true)))
                t.Rows.Add(int.Parse(id));
            return t;
        }

        public bool isArchiveFileIdValid(int archiveFileId, bool considerTapeOnlyCopyAsValid)
        {
            Dictionary<string, string> a = WebDbStore.Find("archiveFile", "id", archiveFileId);
            return a != null && WebDbStore.Int(a, "invalid") == 0 && (considerTapeOnlyCopyAsValid || WebDbStore.Int(a, "tapeOnly") == 0);
        }

        public static int GetSubClientCount(int cloudId)
        {
            return WebDbStore.Select("subclient", "cloudId", cloudId).Count;
        }

        /// <summary>Counts the subclient's archive files by the state the index marked them with.</summary>
        public IdxArchiveFileProcessResp ProcessIdxArchFile(int subclientId)
        {
            List<Dictionary<string, string>> files = WebDbStore.Select("archiveFile", "subclientId", subclientId);
            return new IdxArchiveFileProcessResp
            {
                readyToIndexDeleteCount = files.Count(f => WebDbStore.Str(f, "state") == "indexDelete"),
                readyToPruneCount = files.Count(f => WebDbStore.Str(f, "state") == "prune"),
                readyToSynthesisCount = files.Count(f => WebDbStore.Str(f, "state") == "synthesis")
            };
        }
    }
}
