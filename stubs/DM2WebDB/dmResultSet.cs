// Stand-in for the management server's result-set (saved search items) tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmResultSet
    {
        public static class DMContainerItem
        {
            public const string RESULTITEMID = "resultItemId";
        }

        public enum ERestoreStatus
        {
            e_All_ItemStatus = -1,
            NOT_STARTED = 0,
            COMPLETE = 1,
            STATUS_FAILED = 2
        }

        public enum Columns
        {
            OREG_FILE_PATH,
            Afileid,
            AFileoffset,
            Commcellnumber,
            TurboGUID,
            Path,
            r_xml,
            r_itemID,
            ItemLevelComments,
            ItemReviewAttribute,
            RestoreStatus,
            resultItem,
            U_LAST_UPDATED,
            ID,
            APP_TYPE,
            AFILEID,
            AFILE_OFFSET,
            COMMCELL_ID,
            DOCUMENT_ID,
            TURBO_GUID,
            Tag,
            RESTORE_STATUS,
            DIRECTORY_MODTIME,
            ATTRIBUTE,
            INFO,
            ResultItemID,
            CommCellID,
            AFileId,
            AFileOffset,
            AFileLength,
            AppType,
            SizeKb,
            ModifiedTime,
            JobId,
            CompleteData,
            SmtpFrom,
            SmtpTo,
            SmtpCC,
            SmtpBcc,
            FilePath,
            DocId,
            ClientId,
            MetaData,
            MailBox,
            FromAddress,
            FolderPath,
            TurboGuid,
            SearchText,
            SearchLookupStatus,
            AppId,
            Attribute
        }

        public enum MetaDataColumns
        {
            COMMENT
        }

        public enum HasAttributes
        {
            ADMIN,
            ENCODE_FILEPATH
        }

        public enum GroupAndFilterColumns
        {
            TAG_ID
        }

        /// <summary>The variables of a grouped, filtered and paged read of a container's items, with what the read returns (o_*).</summary>
        public class GetItems
        {
            public enum GetItemContext
            {
                UI_RESULT
            }

            public enum GroupingTableColumn
            {
                Col_1,
                Col_2
            }

            public class Paging
            {
                public string orderByClause;
                public string groupByClause;
                public int pageSize;
                public int startIndex = 1;
                public bool fetchEmails = true;
                public bool fetchFiles = true;
            }

            public GetItemContext context;
            public string containerId;
            public string whereCondition;
            public bool ignoreGrouping;
            public bool ignoreResultItems;
            public bool forRestore;
            public string allUserTagIdList;
            public Paging resultItems = new Paging();
            public Paging groupFilter = new Paging();
            public DataTable resultItemsTable;
            public int o_resultItemsCount;
            public int o_groupingCount;
            public List<DM2ContentIndexingDataContract.GroupItem> o_groupingList;
            public List<DM2ContentIndexingDataContract.GroupItem> o_localGroupingList;
        }

        /// <summary>Limits a TAG_ID condition of the read to the user's tags.</summary>
        public static void SetTagIdConditionClause(DM2ContentIndexingDataContract.AdvancedFilter filter, GetItems items)
        {
            if (!string.IsNullOrEmpty(items.allUserTagIdList) && (items.whereCondition ?? string.Empty).IndexOf(GroupAndFilterColumns.TAG_ID.ToString(), StringComparison.OrdinalIgnoreCase) >= 0)
                items.whereCondition = "(" + items.whereCondition + ") AND " + GroupAndFilterColumns.TAG_ID + " IN (" + string.Join(",", items.allUserTagIdList.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(t => "'" + t.Trim().Replace("'", "''") + "'")) + ")";
        }

        // Items of containers are resultSetItem rows: the columns of Columns (ID is the item's id, INFO its XML), containerGuid and userGuid.
        private static readonly string[] ItemColumns = Enum.GetNames(typeof(Columns)).Concat(new[] { MetaDataColumns.COMMENT.ToString(), GroupAndFilterColumns.TAG_ID.ToString(), "containerGuid", "userGuid", "queryId", "destPath", "documentId" }).ToArray();

        internal static DataTable ItemsTable(IEnumerable<Dictionary<string, string>> items)
        {
            return WebDbStore.Typed("resultSetItem", ItemColumns, items, false, Columns.APP_TYPE, typeof(int), Columns.ATTRIBUTE, typeof(int), Columns.COMMCELL_ID, typeof(int),
                Columns.RESTORE_STATUS, typeof(int), Columns.AFILEID, typeof(long), Columns.AFILE_OFFSET, typeof(long), Columns.DIRECTORY_MODTIME, typeof(DateTime));
        }

        /// <summary>An empty table of the item columns (all text), which InsertBulk takes.</summary>
        public DataTable GetBulkResultSetTable()
        {
            return WebDbStore.ToTable("resultSetItem", Enumerable.Empty<Dictionary<string, string>>(), ItemColumns);
        }

        public bool GetResultSetIDForJob(int jobId, ref string downloadId)
        {
            Dictionary<string, string> item = WebDbStore.Find("resultSetItem", Columns.JobId.ToString(), jobId);
            string download = WebDbStore.Value("download", dmDownload.Columns.DownLoadID.ToString(), dmDownload.Columns.RestoreJobID.ToString(), jobId);
            if (download != null)
                downloadId = download;
            return item != null || download != null;
        }

        public bool UpdateDocumentId(string resultSetId, string documentId)
        {
            return WebDbStore.Update("resultSetItem", new object[] { Columns.ID.ToString(), resultSetId }, Columns.DOCUMENT_ID.ToString(), documentId, "documentId", documentId) > 0;
        }

        public static void GetDestinationPath(string resultSetId, ref string destPath, ref long resultId, string documentId)
        {
            Dictionary<string, string> item = WebDbStore.Find("resultSetItem", Columns.ID.ToString(), resultSetId) ?? WebDbStore.Find("resultSetItem", "documentId", documentId);
            if (item == null)
                return;
            destPath = WebDbStore.Str(item, "destPath");
            long.TryParse(WebDbStore.Str(item, Columns.ID.ToString()), out resultId);
        }

        /// <summary>Fills values (the item's columns by name) from the container's item with that archive-file address; false when there is none.</summary>
        public static bool GetInfoFromDMResultSet(string commCellNo, string aFileId, string aFileOffset, string containerGuid, Dictionary<string, string> values, string turboGuid)
        {
            Dictionary<string, string> item = WebDbStore.Select("resultSetItem", Columns.CommCellID.ToString(), commCellNo, Columns.AFileId.ToString(), aFileId, Columns.AFileOffset.ToString(), aFileOffset)
                .FirstOrDefault(i => (string.IsNullOrEmpty(containerGuid) || WebDbStore.Str(i, "containerGuid") == containerGuid) && (string.IsNullOrEmpty(turboGuid) || WebDbStore.Str(i, Columns.TurboGuid.ToString()) == turboGuid));
            if (item == null)
                return false;
            foreach (KeyValuePair<string, string> c in item)
                values[c.Key] = c.Value;
            return true;
        }

        /// <summary>Stores the table's rows (by ResultItemID) as the items to sync with the index.</summary>
        public static bool SyncTurboResults(DataTable itemsToSync)
        {
            foreach (DataRow r in itemsToSync.Rows)
                WebDbStore.Upsert("itemToSync", new object[] { "ResultItemId", Convert.ToString(r[0]) }, itemsToSync.Columns.Cast<DataColumn>().SelectMany(c => new object[] { c.ColumnName, Convert.ToString(r[c]) }).ToArray());
            return true;
        }

        /// <summary>Marks the user's items that the restore names (by archive file and offset, or document id) as scheduled in the job.</summary>
        public static void BulkUpdateRestoreJobID(string userGuid, int jobId, CVGuiMsg.InsertPowerRstSearchPathReq restoreItems)
        {
            foreach (CVGuiMsg.PowerRstSearchItem p in restoreItems.paths ?? new List<CVGuiMsg.PowerRstSearchItem>())
                foreach (Dictionary<string, string> item in WebDbStore.Select("resultSetItem", "userGuid", userGuid).Where(i => (WebDbStore.Str(i, Columns.AFileId.ToString()) == p.archiveFileId.ToString()
                    && WebDbStore.Str(i, Columns.AFileOffset.ToString()) == p.archiveFileOffset.ToString()) || (!string.IsNullOrEmpty(p.documentId) && WebDbStore.Str(i, "documentId") == p.documentId)))
                    WebDbStore.Update("resultSetItem", new object[] { Columns.ID.ToString(), WebDbStore.Str(item, Columns.ID.ToString()) }, Columns.JobId.ToString(), jobId,
                        Columns.RESTORE_STATUS.ToString(), (int)EDMResultSetItemStatus.eRESULTSET_ITEMSTATUS_RESTORE_SCHEDULED);
        }

        /// <summary>Adds the item to the container as one being retrieved for the user (its XML as INFO, its archive address and state as columns); returns the new item id.</summary>
        public static string InsertRetrieveRequestInfo(object item, int attribute, string containerGuid, string restoreUserGuid, string restoreTime)
        {
            string xml = WebDbStore.ToXml(item);
            System.Xml.Linq.XElement x = System.Xml.Linq.XElement.Parse(xml);
            int id = WebDbStore.NewId("resultSetItem", Columns.ID.ToString());
            WebDbStore.Insert("resultSetItem", Columns.ID.ToString(), id, "containerGuid", containerGuid, "userGuid", restoreUserGuid, Columns.INFO.ToString(), xml,
                Columns.ATTRIBUTE.ToString(), attribute, Columns.RESTORE_STATUS.ToString(), CommServ.XMLHandler.First(x, "restoreStatus"), "restoreTime", restoreTime,
                Columns.CommCellID.ToString(), CommServ.XMLHandler.First(x, "commcellNo"), Columns.AFileId.ToString(), CommServ.XMLHandler.First(x, "aFileId"),
                Columns.AFileOffset.ToString(), CommServ.XMLHandler.First(x, "aFileOffset"), Columns.TurboGuid.ToString(), CommServ.XMLHandler.First(x, "turboGuid"),
                "documentId", CommServ.XMLHandler.First(x, "documentId"));
            return id.ToString();
        }

        /// <summary>Drops the XML of the items (by id) whose content has moved to the index; the items stay.</summary>
        public void DeleteResultInfoItems(IEnumerable<long> resultSetInfoIds)
        {
            foreach (long id in resultSetInfoIds)
                WebDbStore.Update("resultSetItem", new object[] { Columns.ID.ToString(), id }, Columns.INFO.ToString(), null);
        }
    }
}
