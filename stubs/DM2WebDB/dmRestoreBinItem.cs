// Stand-in for the management server's restore-bin items table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmRestoreBinItem : dmInterface.IdmContainerItem
    {
        public static dmInterface.IdmContainerItem instance()
        {
            return new dmRestoreBinItem();
        }

        private static IEnumerable<Dictionary<string, string>> Items(string containerGuid, bool fetchEmails, bool fetchFiles)
        {
            // Mail items carry a sender (SmtpFrom); file items do not.
            return WebDbStore.Select("resultSetItem", "containerGuid", containerGuid)
                .Where(i => string.IsNullOrEmpty(WebDbStore.Str(i, dmResultSet.Columns.SmtpFrom.ToString())) ? fetchFiles : fetchEmails);
        }

        /// <summary>Adds the rows to the container with the next item ids (INFO is the item XML, taken from CompleteData); returns the rows added.</summary>
        public DataSet InsertBulk(string containerGuid, string queryId, string userGuid, DataTable items, string bulkFilePath, bool enableSearchIndexUpdate, bool isCompliancePolicy, ref int insertedCount)
        {
            List<Dictionary<string, string>> added = new List<Dictionary<string, string>>();
            items = items ?? BulkFile(bulkFilePath);
            foreach (DataRow r in items.Rows)
            {
                List<object> pairs = new List<object>();
                foreach (DataColumn c in items.Columns)
                    pairs.AddRange(new object[] { c.ColumnName, r[c] == DBNull.Value ? null : Convert.ToString(r[c]) });
                int id = WebDbStore.NewId("resultSetItem", dmResultSet.Columns.ID.ToString());
                pairs.AddRange(new object[] { dmResultSet.Columns.ID.ToString(), id, "containerGuid", containerGuid, "queryId", queryId, "userGuid", userGuid,
                    dmResultSet.Columns.RESTORE_STATUS.ToString(), (int)dmResultSet.ERestoreStatus.NOT_STARTED });
                if (items.Columns.Contains(dmResultSet.Columns.CompleteData.ToString()))
                    pairs.AddRange(new object[] { dmResultSet.Columns.INFO.ToString(), Convert.ToString(r[dmResultSet.Columns.CompleteData.ToString()]) });
                WebDbStore.Insert("resultSetItem", pairs.ToArray());
                added.Add(WebDbStore.Find("resultSetItem", dmResultSet.Columns.ID.ToString(), id));
            }
            insertedCount = added.Count;
            return WebDbStore.ToDataSet(dmResultSet.ItemsTable(added));
        }

        // The fields of a line of the bulk file, in the order the review set writes them.
        private static readonly string[] BulkFileColumns = { "ResultItemID", "CommCellID", "AFileId", "AFileOffset", "AFileLength", "AppType", "SizeKb", "ModifiedTime", "JobId",
            "CompleteData", "FilePath", "DocId", "ClientId", "MetaData", "MailBox", "FromAddress", "FolderPath", "TurboGuid", "SearchText", "SearchLookupStatus", "AppId", "Attribute",
            "SmtpFrom", "SmtpTo", "SmtpCC", "SmtpBcc" };

        /// <summary>The rows of a bulk file: a line per item, its fields separated by the DMBulkInsert_Delim setting.</summary>
        private static DataTable BulkFile(string path)
        {
            string separator = Convert.ToString(new dmSetting().GetSetting("DMBulkInsert_Delim") ?? "CV0X12");
            return WebDbStore.ToTable("resultSetItem", System.IO.File.ReadAllLines(path).Where(l => l.Length > 0)
                .Select(l => BulkFileColumns.Zip(l.Split(new[] { separator }, StringSplitOptions.None), (c, v) => new KeyValuePair<string, string>(c, v)).ToDictionary(p => p.Key, p => p.Value)), BulkFileColumns);
        }

        public DataTable GetResultSet(string containerGuid, int pageNum, int pageSize, string orderByClause, bool fetchEmails, bool fetchFiles)
        {
            return GetResultSet(containerGuid, pageNum, pageSize, 1, orderByClause, fetchEmails, fetchFiles);
        }

        public DataTable GetResultSet(string containerGuid, int pageNum, int pageSize, int numPages, string orderByClause, bool fetchEmails, bool fetchFiles)
        {
            int take = pageSize * Math.Max(numPages, 1);
            return dmResultSet.ItemsTable(Items(containerGuid, fetchEmails, fetchFiles).OrderBy(i => WebDbStore.Int(i, dmResultSet.Columns.ID.ToString()))
                .Skip(Math.Max(pageNum - 1, 0) * pageSize).Take(take > 0 ? take : int.MaxValue));
        }

        public long GetRestoreBinItemCount(string containerGuid, bool fetchEmails, bool fetchFiles)
        {
            return Items(containerGuid, fetchEmails, fetchFiles).Count();
        }

        public int GetRestoreBinItemCount(string containerGuid, dmResultSet.ERestoreStatus status)
        {
            return WebDbStore.Select("resultSetItem", "containerGuid", containerGuid)
                .Count(i => status == dmResultSet.ERestoreStatus.e_All_ItemStatus || WebDbStore.Int(i, dmResultSet.Columns.RESTORE_STATUS.ToString()) == (int)status);
        }

        /// <summary>Deletes the items (ids separated by ',') of the container, or all of them when none are given.</summary>
        public bool deleteResultSetItemsBulk(string resultItemIds, string containerGuid)
        {
            if (string.IsNullOrEmpty(resultItemIds))
                return WebDbStore.Delete("resultSetItem", "containerGuid", containerGuid) >= 0;
            foreach (string id in resultItemIds.Split(','))
                WebDbStore.Delete("resultSetItem", "containerGuid", containerGuid, dmResultSet.Columns.ID.ToString(), id.Trim());
            return true;
        }

        public DataTable SelectNonRestoredItemsByContainerId(string containerGuid)
        {
            return dmResultSet.ItemsTable(WebDbStore.Select("resultSetItem", "containerGuid", containerGuid)
                .Where(i => WebDbStore.Int(i, dmResultSet.Columns.RESTORE_STATUS.ToString()) != (int)dmResultSet.ERestoreStatus.COMPLETE));
        }

        public DataTable SelectNonRestoredItemsByResultSetItemsList(string resultItemIds, string restoreBinId)
        {
            HashSet<string> ids = new HashSet<string>(resultItemIds.Split(',').Select(s => s.Trim()));
            return dmResultSet.ItemsTable(WebDbStore.Select("resultSetItem", "containerGuid", restoreBinId)
                .Where(i => ids.Contains(WebDbStore.Str(i, dmResultSet.Columns.ID.ToString())) && WebDbStore.Int(i, dmResultSet.Columns.RESTORE_STATUS.ToString()) != (int)dmResultSet.ERestoreStatus.COMPLETE));
        }

        public bool UpdateRestoreStatus(string resultSetId, dmResultSet.ERestoreStatus status, long resultId)
        {
            return WebDbStore.Update("resultSetItem", new object[] { dmResultSet.Columns.ID.ToString(), resultId > 0 ? resultId.ToString() : resultSetId }, dmResultSet.Columns.RESTORE_STATUS.ToString(), (int)status) > 0;
        }

        public long getResultSetCountInfoForContainerId(string containerGuid)
        {
            return WebDbStore.Select("resultSetItem", "containerGuid", containerGuid).Count;
        }

        /// <summary>The item XML (INFO) of the container's items numbered start to numOfRows (from 1).</summary>
        public DataTable getResultSetInfoForContainerId(string containerGuid, long start, long numOfRows)
        {
            return WebDbStore.ToTable("resultSetItem", WebDbStore.Select("resultSetItem", "containerGuid", containerGuid).Skip((int)start - 1).Take((int)(numOfRows - start + 1)), dmResultSet.Columns.INFO.ToString());
        }

        /// <summary>Puts the items of the restore job back to not started, without the job; false when the job had none.</summary>
        public bool ResetRestoreJobIDAndRestoreStatus(long jobId)
        {
            return WebDbStore.Update("resultSetItem", new object[] { dmResultSet.Columns.JobId.ToString(), jobId }, dmResultSet.Columns.JobId.ToString(), null,
                dmResultSet.Columns.RESTORE_STATUS.ToString(), (int)dmResultSet.ERestoreStatus.NOT_STARTED) > 0;
        }

        /// <summary>Reads the container's items that match the where condition (a row filter over the item columns): a page of them, and, unless ignored, their counts by the group-by column.</summary>
        public bool GetResultSetWithGrouping(dmResultSet.GetItems items)
        {
            DataView view = new DataView(dmResultSet.ItemsTable(WebDbStore.Select("resultSetItem", "containerGuid", items.containerId)))
            {
                RowFilter = items.whereCondition ?? string.Empty
            };
            DataTable matching = view.ToTable();
            items.o_resultItemsCount = matching.Rows.Count;
            if (!items.ignoreResultItems)
            {
                DataTable page = matching.Clone();
                foreach (DataRow r in matching.Rows.Cast<DataRow>().Skip(Math.Max(items.resultItems.startIndex - 1, 0)).Take(items.resultItems.pageSize > 0 ? items.resultItems.pageSize : int.MaxValue))
                    page.ImportRow(r);
                items.resultItemsTable = page;
            }
            string column = items.groupFilter.groupByClause;
            if (!items.ignoreGrouping && !string.IsNullOrEmpty(column) && matching.Columns.Contains(column))
            {
                List<DM2ContentIndexingDataContract.GroupItem> groups = matching.Rows.Cast<DataRow>().GroupBy(r => Convert.ToString(r[column])).Where(g => g.Key != string.Empty)
                    .Select(g => new DM2ContentIndexingDataContract.GroupItem { columnValue = g.Key, count = g.Count() }).OrderByDescending(g => g.count).ToList();
                items.o_groupingCount = groups.Count;
                items.o_groupingList = groups.Skip(Math.Max(items.groupFilter.startIndex - 1, 0)).Take(items.groupFilter.pageSize > 0 ? items.groupFilter.pageSize : int.MaxValue).ToList();
                items.o_localGroupingList = items.o_groupingList;
            }
            return true;
        }

        /// <summary>The GUIDs of the items of the XML (GItems/GItem: GUID, aFileId, aFileOffset, commCellNumber) that no container holds yet.</summary>
        public DataTable getResultItemNotInReviewSet(string itemsXml, string delimiter)
        {
            DataTable t = WebDbStore.NewTable("GUID", typeof(string));
            foreach (System.Xml.Linq.XElement item in System.Xml.Linq.XElement.Parse(itemsXml).Elements("GItem"))
                if (WebDbStore.Find("resultSetItem", dmResultSet.Columns.AFileId.ToString(), (string)item.Element("aFileId"), dmResultSet.Columns.AFileOffset.ToString(), (string)item.Element("aFileOffset"),
                    dmResultSet.Columns.CommCellID.ToString(), (string)item.Element("commCellNumber")) == null)
                    t.Rows.Add((string)item.Element("GUID"));
            return t;
        }
    }
}
