// Stand-in for the management server's downloads table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmDownload : dbBase, dmInterface.IdmDownLoad
    {
        public enum Columns
        {
            FILE_HASH_VALUE,
            ProcessedPath,
            DownloadName,
            DownloadType,
            Destpath,
            ContainerId,
            ReviewSetGuid,
            A_DOWNLOAD_ID,
            downloadStatus,
            downloadProcessId,
            containerGuid,
            DOWNLOAD_STATUS_ID,
            Status,
            Attribute,
            dlsgId,
            RETRY_OPTION,
            DOWNLOAD_ID,
            USERGUID,
            CONTENT_NAME,
            STATUS,
            DownLoadSetID,
            FileType,
            DownLoadID,
            Description,
            DestinationPath,
            CabPath,
            TotalItemsInDownLoad,
            SuccessItemsInDownLoad,
            DownLoadTime,
            FileSizeKB,
            RestoreJobID,
            RetentionDays,
            CreateTime
        }

        // Download rows carry the columns of Columns (DownLoadID is a GUID); their items are downloadItem rows.
        public class DownloadSetUpdateInfo
        {
            public string id;
            public string documentId;
            public int appId;
            public string filePath;
            public string newPath;
            public EDMDownloadStatus status;
        }

        private readonly string userGuid;

        public dmDownload()
        {
        }

        private dmDownload(string userGuid, string downloadId)
        {
            this.userGuid = userGuid;
            Dictionary<string, string> row = downloadId == null ? null : Download(downloadId);
            if (row != null)
                foreach (KeyValuePair<string, string> c in row)
                    this[c.Key] = c.Value;
        }

        public static dmInterface.IdmDownLoad instance()
        {
            return new dmDownload();
        }

        public static dmInterface.IdmDownLoad instance(string userGuid)
        {
            return new dmDownload(userGuid, null);
        }

        public static dmInterface.IdmDownLoad instance(string userGuid, string downloadId)
        {
            return new dmDownload(userGuid, downloadId);
        }

        private static Dictionary<string, string> Download(string downloadId)
        {
            return Zipped(WebDbStore.Find("download", Columns.DownLoadID.ToString(), downloadId));
        }

        // The zip program ends by writing the zip's path and the completed status (100, as DownLoad.GetAndUpdateDownloadStatus reads it) to the row;
        // its stand-in leaves the path in <restore folder>/<downloadId>.done, which reaches the row here.
        private static Dictionary<string, string> Zipped(Dictionary<string, string> row)
        {
            string id = WebDbStore.Str(row, Columns.DownLoadID.ToString());
            string done = System.IO.Path.Combine(DM2WebLib.dmConf.getRestoreFolderPath(), id + ".done");
            if (row == null || !System.IO.File.Exists(done))
                return row;
            Set(id, Columns.Status.ToString(), (int)EDMDownloadStatus.DM_DOWNLOAD_COMPLETE, Columns.DestinationPath.ToString(), System.IO.File.ReadAllText(done));
            return WebDbStore.Find("download", Columns.DownLoadID.ToString(), id);
        }

        private static bool Set(string downloadId, params object[] columnValuePairs)
        {
            return WebDbStore.Update("download", new object[] { Columns.DownLoadID.ToString(), downloadId }, columnValuePairs) > 0;
        }

        // The upper-case columns are other names of the download's id, status and description; dlsgId is its restore job, DownloadType its file type;
        // DownloadName, Destpath and ContainerId (the id its items are read by) are its description, destination and id, ReviewSetGuid the container it came from.
        private static DataTable Table(IEnumerable<Dictionary<string, string>> rows)
        {
            rows = rows.Select(Zipped).Select(r => new Dictionary<string, string>(r, StringComparer.Ordinal)
            {
                [Columns.dlsgId.ToString()] = WebDbStore.Str(r, Columns.RestoreJobID.ToString()) ?? "0",
                [Columns.DownloadType.ToString()] = WebDbStore.Str(r, Columns.FileType.ToString()) ?? "0",
                [Columns.DOWNLOAD_ID.ToString()] = WebDbStore.Str(r, Columns.DownLoadID.ToString()),
                [Columns.STATUS.ToString()] = WebDbStore.Str(r, Columns.Status.ToString()),
                [Columns.CONTENT_NAME.ToString()] = WebDbStore.Str(r, Columns.Description.ToString()),
                [Columns.DownloadName.ToString()] = WebDbStore.Str(r, Columns.Description.ToString()),
                [Columns.Destpath.ToString()] = WebDbStore.Str(r, Columns.DestinationPath.ToString()),
                [Columns.ContainerId.ToString()] = WebDbStore.Str(r, Columns.DownLoadID.ToString()),
                [Columns.ReviewSetGuid.ToString()] = WebDbStore.Str(r, Columns.containerGuid.ToString())
            });
            return WebDbStore.EnumTable(typeof(Columns), rows, Columns.DownLoadID, typeof(string), Columns.DOWNLOAD_ID, typeof(string), Columns.A_DOWNLOAD_ID, typeof(string),
                Columns.USERGUID, typeof(string), Columns.DownLoadSetID, typeof(string), Columns.ContainerId, typeof(string), Columns.CreateTime, typeof(DateTime));
        }

        /// <summary>Adds the download whose columns were set, with a new GUID, the user, the time, the status not started and no size, type, items or attribute yet.</summary>
        public bool Insert()
        {
            string id = Guid.NewGuid().ToString();
            this[Columns.DownLoadID.ToString()] = id;
            List<object> pairs = new List<object> { Columns.USERGUID.ToString(), userGuid, Columns.DownLoadTime.ToString(), DateTimeOffset.UtcNow.ToUnixTimeSeconds(), Columns.CreateTime.ToString(), DateTimeOffset.UtcNow.ToUnixTimeSeconds(), Columns.Status.ToString(), (int)EDMDownloadStatus.DM_DOWNLOAD_NOT_STARTED,
                Columns.FileSizeKB.ToString(), 0, Columns.FileType.ToString(), 0, Columns.TotalItemsInDownLoad.ToString(), 0, Columns.SuccessItemsInDownLoad.ToString(), 0, Columns.Attribute.ToString(), 0 };
            foreach (KeyValuePair<string, object> v in values)
                pairs.AddRange(new[] { v.Key, v.Value });
            WebDbStore.Insert("download", pairs.ToArray());
            return true;
        }

        /// <summary>Adds the result items of the XML (a run of ResultSet elements, one per item) to the download, with their original path (fileName, else their result item's path).</summary>
        public bool AddDownloadResultBulk(string downloadId, string resultSetXml)
        {
            List<System.Xml.Linq.XElement> items = System.Xml.Linq.XElement.Parse("<ResultSets>" + resultSetXml + "</ResultSets>").Elements().ToList();
            foreach (System.Xml.Linq.XElement item in items)
            {
                Dictionary<string, string> resultItem = ResultItemOf(item, items);
                WebDbStore.Insert("downloadItem", "downloadId", downloadId, "resultItem", item.ToString(), "status", (int)EDMDownloadStatus.DM_DOWNLOAD_NOT_STARTED,
                    "documentId", (string)item.Attribute("documentId") ?? (string)item.Element("documentId")
                        ?? WebDbStore.Str(resultItem, dmResultSet.Columns.DocId.ToString()),
                    "appId", (string)item.Attribute("appId") ?? (string)item.Element("appId"),
                    "ModifiedTime", DateTimeOffset.UtcNow.ToUnixTimeSeconds(), dmResultSet.Columns.APP_TYPE.ToString(), (string)item.Attribute("AppType"), dmResultSet.Columns.AFILEID.ToString(), (string)item.Attribute("aFileID"),
                    dmResultSet.Columns.AFILE_OFFSET.ToString(), (string)item.Attribute("aFileOffset"), dmResultSet.Columns.COMMCELL_ID.ToString(), (string)item.Attribute("CommCellNumber"), dmResultSet.Columns.TURBO_GUID.ToString(), (string)item.Attribute("turboGUID"),
                    "resultItemId", WebDbStore.Str(resultItem, dmResultSet.Columns.ResultItemID.ToString()), "fileName", string.IsNullOrEmpty((string)item.Attribute("fileName")) ? WebDbStore.Str(resultItem, "FilePath") : (string)item.Attribute("fileName"));
            }
            Set(downloadId, Columns.TotalItemsInDownLoad.ToString(), WebDbStore.Select("downloadItem", "downloadId", downloadId).Count);
            // The zip program reads the download's items from the database; its stand-in reads them here: <restore folder>/<downloadId>.items, an item's path a line.
            System.IO.File.WriteAllLines(System.IO.Path.Combine(System.IO.Directory.CreateDirectory(DM2WebLib.dmConf.getRestoreFolderPath()).FullName, downloadId + ".items"),
                WebDbStore.Select("downloadItem", "downloadId", downloadId).Select(i => WebDbStore.Str(i, "fileName")).Where(f => !string.IsNullOrEmpty(f)));
            return true;
        }

        // The result-set row of the same archive file, offset and commcell (the latest one), as the download's item refers to it;
        // items of one XML with the same archive file, offset and commcell refer to the latest rows of it in their order.
        private static Dictionary<string, string> ResultItemOf(System.Xml.Linq.XElement item, List<System.Xml.Linq.XElement> items)
        {
            Func<System.Xml.Linq.XElement, string> key = i => (string)i.Attribute("aFileID") + "/" + (string)i.Attribute("aFileOffset") + "/" + (string)i.Attribute("CommCellNumber");
            List<System.Xml.Linq.XElement> same = items.Where(i => key(i) == key(item)).ToList();
            List<Dictionary<string, string>> rows = WebDbStore.Select("resultSetItem", dmResultSet.Columns.AFileId.ToString(), (string)item.Attribute("aFileID"), dmResultSet.Columns.AFileOffset.ToString(), (string)item.Attribute("aFileOffset"),
                dmResultSet.Columns.CommCellID.ToString(), (string)item.Attribute("CommCellNumber"));
            return rows.ElementAtOrDefault(rows.Count - same.Count + same.IndexOf(item)) ?? rows.LastOrDefault();
        }

        public bool UpdateDownloadDescription(string downloadId, string description)
        {
            return Set(downloadId, Columns.Description.ToString(), description);
        }

        public bool UpdateRestoreJobID(string downloadId, int restoreJobId)
        {
            return Set(downloadId, Columns.RestoreJobID.ToString(), restoreJobId);
        }

        public bool UpdateRetryOption(string downloadId, string retryOption)
        {
            return Set(downloadId, Columns.RETRY_OPTION.ToString(), retryOption);
        }

        public bool Update(string downloadId, int restoreJobId, string destinationPath, long fileSizeKB, string description, EDMDownload attribute, int fileType = 0)
        {
            List<object> pairs = new List<object> { Columns.FileSizeKB.ToString(), fileSizeKB, Columns.Attribute.ToString(), (int)attribute };
            if (restoreJobId > 0)
                pairs.AddRange(new object[] { Columns.RestoreJobID.ToString(), restoreJobId });
            if (!string.IsNullOrEmpty(destinationPath))
                pairs.AddRange(new object[] { Columns.DestinationPath.ToString(), destinationPath });
            if (!string.IsNullOrEmpty(description))
                pairs.AddRange(new object[] { Columns.Description.ToString(), description });
            if (fileType > 0)
                pairs.AddRange(new object[] { Columns.FileType.ToString(), fileType });
            return Set(downloadId, pairs.ToArray());
        }

        public void UpdateDownload(string downloadId, string zipFilePath, long size, bool allOutputCreated)
        {
            Set(downloadId, Columns.CabPath.ToString(), zipFilePath, Columns.FileSizeKB.ToString(), size / 1024,
                Columns.Status.ToString(), (int)(allOutputCreated ? EDMDownloadStatus.DM_DOWNLOAD_COMPLETE : EDMDownloadStatus.Failed));
        }

        public bool UpdateContainerId(string downloadIds, string containerGuid)
        {
            return downloadIds.Split(',').Select(id => Set(id.Trim(), Columns.containerGuid.ToString(), containerGuid)).ToList().All(ok => ok);
        }

        public bool UpdateCabFilePath(string downloadId, string cabPath)
        {
            return Set(downloadId, Columns.CabPath.ToString(), cabPath);
        }

        public bool UpdateDownloadDestinationPath(string downloadId, string newPath)
        {
            return Set(downloadId, Columns.DestinationPath.ToString(), newPath);
        }

        public bool UpdateDownloadAttribute(string downloadId, EDMDownloadAttribute attribute)
        {
            return Set(downloadId, "downloadAttribute", (int)attribute);
        }

        public void UpdateDownloadStatus(string downloadId, int status)
        {
            Set(downloadId, Columns.Status.ToString(), status);
        }

        /// <summary>Sets the path and the completed state of one item (by id, or by the id of its result item) of the download.</summary>
        public bool UpdateDestinationAndStatus(string itemId, string path, string downloadId)
        {
            return WebDbStore.Update("downloadItem", new object[] { "downloadId", downloadId, "id", itemId }, "filePath", path, "status", (int)EDMDownloadStatus.DM_DOWNLOAD_COMPLETE) > 0
                || WebDbStore.Update("downloadItem", new object[] { "downloadId", downloadId, "resultItemId", itemId }, "filePath", path, "status", (int)EDMDownloadStatus.DM_DOWNLOAD_COMPLETE) > 0;
        }

        public void UpdateDownloadResultSetStatus(string downloadId, int fromStatus, int toStatus)
        {
            WebDbStore.Update("downloadItem", new object[] { "downloadId", downloadId, "status", fromStatus }, "status", toStatus);
        }

        public bool IsDescriptionUsed(string userGuid, string description, string downloadSetId)
        {
            return WebDbStore.Find("download", Columns.USERGUID.ToString(), userGuid, Columns.Description.ToString(), description, Columns.DownLoadSetID.ToString(), downloadSetId) != null;
        }

        public DataTable Select(string downloadId)
        {
            return Select(downloadId, null, null);
        }

        /// <summary>The download the restore job made; only the job's completion call (DownloadManager.OnDownloadJobComplete) asks, so it has ended.</summary>
        public DataTable Select(int jobId)
        {
            DataTable download = Table(WebDbStore.Select("download", Columns.RestoreJobID.ToString(), jobId));
            if (download.Rows.Count > 0)
                dmJob.Complete(jobId);
            return download;
        }

        public DataTable Select(string userGuid, string downloadId)
        {
            return Select(userGuid, downloadId, null, default(EDMAttribute));
        }

        public DataTable Select(string downloadId, string description, string downloadSetId)
        {
            return Table(WebDbStore.Select("download").Where(d => Matches(d, downloadId, description, downloadSetId)));
        }

        /// <summary>Downloads of the user matching the non-empty download id and container (or download set).</summary>
        public DataTable Select(string userGuid, string downloadId, string containerId, EDMAttribute attribute)
        {
            return Table(WebDbStore.Select("download").Where(d => Matches(d, downloadId, null, containerId)
                && (string.IsNullOrEmpty(userGuid) || string.Equals(WebDbStore.Str(d, Columns.USERGUID.ToString()), userGuid, StringComparison.OrdinalIgnoreCase))));
        }

        private static bool Matches(Dictionary<string, string> d, string downloadId, string description, string downloadSetId)
        {
            return (string.IsNullOrEmpty(downloadId) || WebDbStore.Str(d, Columns.DownLoadID.ToString()) == downloadId)
                && (string.IsNullOrEmpty(description) || WebDbStore.Str(d, Columns.Description.ToString()) == description)
                && (string.IsNullOrEmpty(downloadSetId) || WebDbStore.Str(d, Columns.DownLoadSetID.ToString()) == downloadSetId || WebDbStore.Str(d, Columns.ContainerId.ToString()) == downloadSetId);
        }

        private static IEnumerable<Dictionary<string, string>> SetItems(string downloadSetId, List<string> namesFilter, bool exactMatch)
        {
            return WebDbStore.Select("download", Columns.DownLoadSetID.ToString(), downloadSetId).Where(d => namesFilter == null || namesFilter.Count == 0
                || namesFilter.Any(n => exactMatch ? WebDbStore.Str(d, Columns.Description.ToString()) == n : (WebDbStore.Str(d, Columns.Description.ToString()) ?? string.Empty).IndexOf(n, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        private static DataTable Page(DataTable t, string orderByClause, int pageNum, int pageSize)
        {
            DataView view = new DataView(t);
            if (!string.IsNullOrEmpty(orderByClause) && t.Columns.Contains(orderByClause.Split(' ')[0]))
                view.Sort = orderByClause;
            DataTable sorted = view.ToTable();
            DataTable page = sorted.Clone();
            foreach (DataRow r in sorted.Rows.Cast<DataRow>().Skip(Math.Max(pageNum - 1, 0) * pageSize).Take(pageSize > 0 ? pageSize : int.MaxValue))
                page.ImportRow(r);
            return page;
        }

        public DataTable SelectDownLoadSetItems(string downloadSetId, int startPageNumber, int itemsOnPage, int numPages, string orderByClause, List<string> downloadNamesFilter, bool exactMatch)
        {
            return Page(Table(SetItems(downloadSetId, downloadNamesFilter, exactMatch)), orderByClause, startPageNumber, itemsOnPage * Math.Max(numPages, 1));
        }

        public int GetDownLoadSetItemsCount(string downloadSetId, List<string> downloadNamesFilter, bool exactMatch)
        {
            return SetItems(downloadSetId, downloadNamesFilter, exactMatch).Count();
        }

        public DataTable GetDownLoadItemsByArchiveStatus(string downloadSetId, int pageNum, int pageSize, int restoreStatus, string orderByClause, string userGuid, ref int totalItems)
        {
            List<Dictionary<string, string>> rows = WebDbStore.Select("download", Columns.DownLoadSetID.ToString(), downloadSetId)
                .Where(d => restoreStatus < 0 || WebDbStore.Int(d, Columns.Status.ToString()) == restoreStatus).ToList();
            totalItems = rows.Count;
            return Page(Table(rows), orderByClause, pageNum, pageSize);
        }

        public DataTable GetAllPaths(string downloadIdList, string downloadSetIdList)
        {
            HashSet<string> ids = new HashSet<string>((downloadIdList ?? string.Empty).Split(',').Select(s => s.Trim()));
            HashSet<string> sets = new HashSet<string>((downloadSetIdList ?? string.Empty).Split(',').Select(s => s.Trim()));
            return Table(WebDbStore.Select("download").Where(d => ids.Contains(WebDbStore.Str(d, Columns.DownLoadID.ToString())) || sets.Contains(WebDbStore.Str(d, Columns.DownLoadSetID.ToString()) ?? string.Empty)));
        }

        // An item's OREG_FILE_PATH is its restored path, its original path (fileName) until a restore gives one.
        private static DataTable ItemsTable(IEnumerable<Dictionary<string, string>> items)
        {
            return WebDbStore.Typed("downloadItem", new[] { "id", "downloadId", "resultItem", "status", "filePath", "newPath", "documentId", "appId", "modifiedTime", dmResultSet.Columns.APP_TYPE.ToString(),
                dmResultSet.Columns.AFILEID.ToString(), dmResultSet.Columns.AFILE_OFFSET.ToString(), dmResultSet.Columns.COMMCELL_ID.ToString(), dmResultSet.Columns.DOCUMENT_ID.ToString(), dmResultSet.Columns.TURBO_GUID.ToString(), dmResultSet.Columns.OREG_FILE_PATH.ToString() },
                items.Select(i => new Dictionary<string, string>(i) { [dmResultSet.Columns.DOCUMENT_ID.ToString()] = WebDbStore.Str(i, "documentId"), [dmResultSet.Columns.OREG_FILE_PATH.ToString()] = WebDbStore.Str(i, "filePath") ?? WebDbStore.Str(i, "fileName") }), false, dmResultSet.Columns.APP_TYPE, typeof(int),
                dmResultSet.Columns.AFILEID, typeof(long), dmResultSet.Columns.AFILE_OFFSET, typeof(long), dmResultSet.Columns.COMMCELL_ID, typeof(int));
        }

        public DataTable GetDownLoadItems(string downloadId)
        {
            return ItemsTable(WebDbStore.Select("downloadItem", "downloadId", downloadId));
        }

        public DataTable GetDownLoadItems(string downloadId, int pageNum, int pageSize, int numPages, string orderByClause)
        {
            return Page(GetDownLoadItems(downloadId), orderByClause, pageNum, pageSize * Math.Max(numPages, 1));
        }

        public DataTable GetDownloadResultSet(string downloadId)
        {
            return GetDownLoadItems(downloadId);
        }

        public long GetDownLoadItemsCount(string downloadId, int status)
        {
            return WebDbStore.Select("downloadItem", "downloadId", downloadId, "status", status).Count;
        }

        public int GetDownLoadItemsCount(string downloadId, dmResultSet.ERestoreStatus status)
        {
            return status == dmResultSet.ERestoreStatus.e_All_ItemStatus ? WebDbStore.Select("downloadItem", "downloadId", downloadId).Count : (int)GetDownLoadItemsCount(downloadId, (int)status);
        }

        public List<DownloadSetUpdateInfo> GetDownloadItemsByStatus(string downloadId, int pageNum, int pageSize, int status, string orderBy, string filter)
        {
            return WebDbStore.Select("downloadItem", "downloadId", downloadId, "status", status).Skip(Math.Max(pageNum - 1, 0) * pageSize).Take(pageSize)
                .Select(i => new DownloadSetUpdateInfo { id = WebDbStore.Str(i, "id"), documentId = WebDbStore.Str(i, "documentId"), appId = WebDbStore.Int(i, "appId"), filePath = WebDbStore.Str(i, "filePath"), status = (EDMDownloadStatus)status }).ToList();
        }

        public DataTable createDownloadSetTempTable()
        {
            return WebDbStore.NewTable("id", typeof(string), "filePath", typeof(string), "status", typeof(int));
        }

        /// <summary>Writes the items' new paths and states.</summary>
        public void UpdateDMDownloadSetBulk(string downloadId, DataTable updateStatusTable, List<DownloadSetUpdateInfo> downloadItems)
        {
            foreach (DownloadSetUpdateInfo item in downloadItems)
                WebDbStore.Update("downloadItem", new object[] { "downloadId", downloadId, "id", item.id }, "newPath", item.newPath, "filePath", item.newPath ?? item.filePath, "status", (int)item.status);
            Set(downloadId, Columns.SuccessItemsInDownLoad.ToString(), WebDbStore.Select("downloadItem", "downloadId", downloadId, "status", (int)EDMDownloadStatus.DM_DOWNLOAD_COMPLETE).Count);
        }

        public void CleanDownloadItems(string downloadId)
        {
            WebDbStore.Delete("downloadItem", "downloadId", downloadId);
        }

        /// <summary>Deletes the downloads listed in the XML (DownloadItems/DownloadItem/downloadId).</summary>
        public bool DeleteBulk(string batchXml)
        {
            foreach (System.Xml.Linq.XElement item in System.Xml.Linq.XElement.Parse(batchXml).Elements("DownloadItem"))
            {
                WebDbStore.Delete("download", Columns.DownLoadID.ToString(), (string)item.Element("downloadId"));
                WebDbStore.Delete("downloadItem", "downloadId", (string)item.Element("downloadId"));
            }
            return true;
        }

        public int GetCommittedStatus(string downloadId)
        {
            return WebDbStore.Int(Download(downloadId), Columns.Status.ToString());
        }

        public bool IsSuccess(int status)
        {
            return status == (int)EDMDownloadStatus.DM_DOWNLOAD_COMPLETE;
        }

        public DataTable GetRestoreJobId(string userGuid, int restoreJobId, string excludeRestoreJobIdList)
        {
            HashSet<string> excluded = new HashSet<string>((excludeRestoreJobIdList ?? string.Empty).Split(',').Select(s => s.Trim()));
            return Table(WebDbStore.Select("download", Columns.USERGUID.ToString(), userGuid).Where(d => WebDbStore.Int(d, Columns.RestoreJobID.ToString()) > 0
                && (restoreJobId == 0 || WebDbStore.Int(d, Columns.RestoreJobID.ToString()) == restoreJobId) && !excluded.Contains(WebDbStore.Str(d, Columns.RestoreJobID.ToString()))));
        }

        public void InsertDownloadOptions(string downloadId, Dictionary<int, string> options)
        {
            foreach (KeyValuePair<int, string> o in options)
                WebDbStore.Upsert("downloadOption", new object[] { "downloadId", downloadId, "option", o.Key }, "value", o.Value);
        }

        /// <summary>The download's link option (the link mailed when it is done), or null.</summary>
        public string GetDownloadOption(string downloadId)
        {
            return WebDbStore.Value("downloadOption", "value", "downloadId", downloadId, "option", (int)DM2ContentIndexingDataContract.DownloadOptionId.DownloadLink);
        }

        public static void GetDownloadedFile(string itemId, string downloadId, ref string destPath)
        {
            string path = WebDbStore.Value("downloadItem", "filePath", "downloadId", downloadId, "id", itemId);
            if (path != null)
                destPath = path;
        }

        public bool updateExportJobDetails(string jobId, string results, EDMJobState state)
        {
            return WebDbStore.Update("job", new object[] { "job_id", jobId }, "results", results, "exportState", (int)state) > 0;
        }
    }
}
