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

        // Archive files are archiveFile rows (id, cloudId, subclientId, invalid, tapeOnly, skipRefCopy); the index's view of them is archiveFileIndex rows.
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

        /// <summary>The valid length of each archive file the job wrote (archiveFile rows with jobId and validSize), by archive file id.</summary>
        public static AppMsg.NameValueMapArray GetValidArchInfoForJob(long jobId, long commcellId)
        {
            return new AppMsg.NameValueMapArray
            {
                nameValues = WebDbStore.Select("archiveFile", "jobId", jobId).Where(a => commcellId <= 0 || WebDbStore.Int(a, "commCellNumber") <= 0 || WebDbStore.Int(a, "commCellNumber") == commcellId)
                    .Select(a => new AppMsg.NameValueMap { name = WebDbStore.Str(a, "id"), value = WebDbStore.Str(a, "validSize") ?? "0" }).ToList()
            };
        }

        public static int GetSubClientCount(int cloudId)
        {
            return WebDbStore.Select("subclient", "cloudId", cloudId).Count;
        }

        /// <summary>Stores the index's view of the subclient's archive files (archiveFileIndex rows; a first call starts afresh) and counts them against the archive files the database knows.</summary>
        public IdxArchiveFileInsertResp BuildIdxArchFile(IndexingMsg.IdxArchiveFileInfoList archList)
        {
            if (archList.firstCall)
                WebDbStore.Delete("archiveFileIndex", "subclientId", archList.subclientId);
            IdxArchiveFileInsertResp resp = new IdxArchiveFileInsertResp();
            foreach (IndexingMsg.IdxArchiveFileIndexInfo a in archList.archiveFileInfo ?? new List<IndexingMsg.IdxArchiveFileIndexInfo>())
            {
                WebDbStore.Upsert("archiveFileIndex", new object[] { "subclientId", archList.subclientId, "afileId", a.afileId }, "totalItemsCount", a.totalItemsCount,
                    "validItemsCount", a.validItemsCount, "maskedItemsCount", a.maskedItemsCount, "commcellNo", a.commcellNo, "maxAfileOffset", a.maxAfileOffset);
                if (WebDbStore.Find("archiveFile", "id", a.afileId) == null)
                    resp.indexOnlyAFileCount++;
                else
                    resp.csdbAndIndexAFileCount++;
            }
            HashSet<string> indexed = new HashSet<string>(WebDbStore.Select("archiveFileIndex", "subclientId", archList.subclientId).Select(a => WebDbStore.Str(a, "afileId")));
            resp.csdbOnlyAFileCount = WebDbStore.Select("archiveFile", "subclientId", archList.subclientId).Count(f => !indexed.Contains(WebDbStore.Str(f, "id")));
            return resp;
        }

        /// <summary>Counts the subclient's indexed archive files: index-only ones can leave the index, ones without valid items can be pruned, partly masked ones need synthesis.</summary>
        public IdxArchiveFileProcessResp ProcessIdxArchFile(int subclientId)
        {
            List<Dictionary<string, string>> files = WebDbStore.Select("archiveFileIndex", "subclientId", subclientId);
            return new IdxArchiveFileProcessResp
            {
                readyToIndexDeleteCount = files.Count(f => WebDbStore.Find("archiveFile", "id", WebDbStore.Str(f, "afileId")) == null),
                readyToPruneCount = files.Count(f => WebDbStore.Int(f, "validItemsCount") == 0),
                readyToSynthesisCount = files.Count(f => WebDbStore.Int(f, "validItemsCount") > 0 && WebDbStore.Int(f, "maskedItemsCount") > 0)
            };
        }

        /// <summary>The archive files of the subclients (ids separated by ',') whose reference copy is to be skipped (skipRefCopy set), separated by ','.</summary>
        public string GetArchiveFilesToSkipRefCopy(string subclientIds)
        {
            HashSet<string> ids = new HashSet<string>(subclientIds.Split(',').Select(s => s.Trim()));
            return string.Join(",", WebDbStore.Select("archiveFile", "skipRefCopy", 1).Where(f => ids.Contains(WebDbStore.Str(f, "subclientId"))).Select(f => WebDbStore.Str(f, "id")));
        }
    }
}
