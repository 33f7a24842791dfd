/*
 * Brings search result items up to date with the newest archive file id and offset that back their
 * content, so that a restore started from browse or search reads current data. SyncRestoreOffsets
 * reads the sync option and, if it is on, turns the items into a DataTable through
 * PrepareItemsToSync and DetermineItemsToSync. A Hashtable links each item key to a
 * GResultItemDataRow that pairs the result item with its row. fetchLatestOffSet then applies
 * mappings the database already holds, and sends the remaining rows to backup index, AFCore and
 * indexing lookups, which rewrite both the item and the row's idx columns and mark the row
 * SUCCESS. The resolved table is then posted to the database, item reports are written, and items
 * whose archive file is invalid are flagged. The keys from constructItemKey and buildItemkey must
 * match at every step, and ShortListItemsToSyncIndex must run before the lookups because it
 * attaches the rows they write to.
 */
using DM2ContentIndexingDataContract;
using CVCICliWrapper;
using DM2ContentIndexingValidation;
using DM2WebDB;
using DM2WebLib;
using DM2WebLib.CustomGen;
using DM2WebLib.Utils;
using DM2ContentIndexingMsg;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using com.pelvevel.biz.legacy;
using GResultItem = DM2ContentIndexingDataContract.GResultItem;
using GResultItems = DM2ContentIndexingDataContract.GResultItems;
using CVSearchResp = DM2ContentIndexingDataContract.CVSearchResp;
using Error = DM2ContentIndexingDataContract.Error;
using CVSearchGroup = DM2ContentIndexingMsg.CVSearchGroup;
using CVSearchFilter = DM2ContentIndexingMsg.CVSearchFilter;
using FieldValue = DM2ContentIndexingMsg.FieldValue;
using Value = DM2ContentIndexingMsg.Value;
using DMItemInfo = DM2ContentIndexingMsg.DMItemInfo;
using PreviewFields = DM2ContentIndexingMsg.PreviewFields;

namespace com.pelvevel.biz.search
{
    public class IndexUtil
    {
        /// <summary>
        /// Field name that matches the CONTENTID filter field and tag sent by BackupIndexLookup.
        /// </summary>
        public const string FN_CONTENTID = "CONTENTID";

        /// <summary>
        /// The idx-prefixed columns hold the resolved location, kept apart from the plain Afileid,
        /// AFileoffset and Commcellnumber columns. The plain columns therefore keep the original
        /// values, and constructItemKey still finds the map entry after a lookup succeeds.
        /// makeDataTableSchema does not define these columns, so the table returned by
        /// DetermineItemsToSync has to carry them, because indexing a DataRow by a missing column
        /// name throws.
        /// </summary>
        private static readonly string idxAFileId = "idx" + dmResultSet.Columns.Afileid.ToString();
        private static readonly string idxaFileOffset = "idx" + dmResultSet.Columns.AFileoffset.ToString();
        private static readonly string idxCommCellNumber = "idx" + dmResultSet.Columns.Commcellnumber.ToString();
        /// <summary>
        /// Shared logger, used by the static helpers that do not fetch their own local copy from
        /// GlobalInitializer.
        /// </summary>
        private static EvDebugDM2Wrapper logger = GlobalInitializer.getLogger();
        /// <summary>
        /// Prefix that ConstructItemHash puts in front of a successful MD5 result, which keeps
        /// pseudo GUIDs apart from real turbo GUIDs.
        /// </summary>
        public static readonly string PSEUDO_GUID_START = "caltano_";

        /// <summary>
        /// Reads INDEX_SYNC_INTERVAL and falls back to 1 when it is missing, blank, not numeric, or
        /// when reading the setting throws. A parsed zero or negative value is returned as it is,
        /// so "0" gives 0.
        /// </summary>
        private static int IndexSyncInterval
        {
            get
            {
                int interval = 1;
                try
                {
                    var dm = new dmSetting();
                    string strInterval = (string)dm.GetSetting("INDEX_SYNC_INTERVAL");
                    // A blank string skips TryParse and keeps the default of 1. For text such as
                    // "abc", TryParse sets interval to 0 before returning false, which is why the
                    // default has to be put back on the next line.
                    if (!string.IsNullOrWhiteSpace(strInterval) && !int.TryParse(strInterval, out interval))
                    {
                        interval = 1;
                    }
                }
                catch(Exception)
                {

                }
                return interval;
            }
        }

        /// <summary>
        /// One MD5 wrapper instance that every ConstructItemHash call shares.
        /// </summary>
        private static CVCIMD5 md5HashCalc = new CVCIMD5();

        /// <summary>
        /// Builds a display key for a result item from its column names. With a GUID it is just the
        /// GUID pair. Without one, commcell 2, archive file 100 and path " /a " give
        /// "&lt;Commcellnumber&gt;=2-&lt;Afileid&gt;=100-&lt;Path&gt;=/a". This key uses the path
        /// instead of the offset and keeps the GUID's case, so it never equals a buildItemkey key.
        /// </summary>
        public static string getSearchRstItemKey(string turboGuid, int commcellNo, long aFileId, string path)
        {
            // Always reassigned by one of the two branches below.
            string key = string.Empty;

            if (!string.IsNullOrWhiteSpace(turboGuid)) //one-pass, deduped and indexed
            {
                key = string.Format("{0}={1}", dmResultSet.Columns.TurboGUID.ToString(), turboGuid);
            }
            else
            {
                key = string.Format("{0}={1}-{2}={3}-{4}={5}", dmResultSet.Columns.Commcellnumber.ToString(), Convert.ToString(commcellNo),
                dmResultSet.Columns.Afileid.ToString(), Convert.ToString(aFileId),
                dmResultSet.Columns.Path.ToString(), string.IsNullOrWhiteSpace(path) ? "" : path.Trim());
            }

            return key;
        }

        /// <summary>
        /// Joins the distinct archive file ids of the items. For ids 5, 7, 5, one entry per id is
        /// passed to ToCommaSepValue in first-seen order, giving 5 and 7. An empty list returns
        /// String.Empty, and a null list throws from GroupBy.
        /// </summary>
        public static string GetDistinctArchiveFileIds(List<GResultItem> items)
        {
            // First() on each group keeps the earliest item, but only its aFileId is used, so
            // which item is kept does not matter.
            var distinctIds = items.GroupBy(ii => ii.aFileId).Select(grp => grp.First());

            if (!distinctIds.Any())
            {
                return String.Empty;
            }

            return distinctIds.ToCommaSepValue(eachEntry => Convert.ToString(eachEntry.aFileId));
        }

        /// <summary>
        /// Same as the overload above, for message-contract items. GetInvalidArchFiles uses it to
        /// check the archive files named in lookup responses.
        /// </summary>
        public static string GetDistinctArchiveFileIds(List<DM2ContentIndexingMsg.GResultItem> items)
        {
            var distinctIds = items.GroupBy(ii => ii.aFileId).Select(grp => grp.First());

            if (!distinctIds.Any())
            {
                return String.Empty;
            }

            return distinctIds.ToCommaSepValue(eachEntry => Convert.ToString(eachEntry.aFileId));
        }

        /// <summary>
        /// Ensures result items are restorable across commcell and cvsqlite or indexing
        /// </summary>
        /// <param name="searchResp">Search response with results from search cloud(s)</param>
        public static void EnsureRestorability(CVSearchResp searchResp)
        {
            // The request wrapper is built outside the try, so an exception from it reaches the
            // caller instead of becoming an error entry.
            var idxSyncReq = new ItemIndexSyncRequest(searchResp.searchResult);

            // SyncRestoreOffsets catches its own exceptions and rethrows only when its
            // ignoreSyncError value is true, so this catch mostly sees those rethrown failures.
            try
            {
                SyncRestoreOffsets(idxSyncReq);
            }
            catch (Exception)
            {
                // Replaces any existing error list with a new one that holds a single entry, so
                // earlier errors on the response are dropped. The message names this machine so
                // its log can be found.
                searchResp.errList = new List<Error>();
                searchResp.errList.Add(
                    new Error()
                    {
                        errorCode = 9527,
                        errLogMessage = string.Format("Error in attempting indexing/afcore lookup. See web server log on machine [{0}] for more details", Environment.MachineName)
                    });
            }
        }

        /// <summary>
        /// Compares offsets of restore with index to 
        /// ensure restore always happen from latest data when called by or directly from browse/search
        /// </summary>
        /// <param name="idxSyncReq"></param>
        /// <returns></returns>
        public static GResultItems SyncRestoreOffsets(ItemIndexSyncRequest idxSyncReq)
        {
            // Local logger, obtained from the same getter as the static field.
            EvDebugDM2Wrapper logger = GlobalInitializer.getLogger();
            GResultItems items = null;
            // Declared outside the try so the catch below can decide whether to rethrow.
            bool ignoreSyncError = false;
            try
            {
                // Items are updated in place, so the object returned here is the same one the
                // request holds.
                items = idxSyncReq.items;
                dmSetting dm = new dmSetting();
                // True only when IgnoreRestoreIndexLookupError is false (its default) and the
                // request asks for non-restorable data to be marked. For example, with the setting
                // absent and markNonRestorableData true, the value is true. It is then passed as
                // failOnAnyError and decides the rethrow below.
                ignoreSyncError = !dmSetting.GetSettingBoolValue("IgnoreRestoreIndexLookupError", false) && idxSyncReq.markNonRestorableData;

                object dbsetting = dm.GetSetting(EDMSetting.RestoreOffsetSyncOption.ToString());
                EDMRestoreOffsetSyncOption syncOption = EDMRestoreOffsetSyncOption.Disabled;

                // A missing setting keeps Disabled. An unparsable one makes TryParse write the
                // enum default, so Disabled is set again explicitly.
                if ((dbsetting != null) && !Enum.TryParse<EDMRestoreOffsetSyncOption>(Convert.ToString(dbsetting), out syncOption))
                {
                    syncOption = EDMRestoreOffsetSyncOption.Disabled;
                }

                logger.DebugLvl("IndexUtil::SyncRestoreOffsets", 2, "Current sync restore offset option:[{0}]", syncOption.ToString());

                // A disabled option returns the input before any database work, even when items is
                // empty.
                if (syncOption == EDMRestoreOffsetSyncOption.Disabled)
                {
                    logger.DebugLvl("IndexUtil::SyncRestoreOffsets", 2, "Exited with out synchronization as per current settings.");
                    return items;
                }

                // Null or empty input is only detected, and logged, after the option check passes.
                if ((items == null) || (items.resultItem == null) || (items.resultItem.Count <= 0))
                {
                    logger.DebugLvl("IndexUtil::SyncRestoreOffsets", 1, "No items provided in input");
                    return items;
                }

                // Maps a buildItemkey key to a GResultItemDataRow. PrepareItemsToSync fills it,
                // ShortListItemsToSyncIndex attaches rows, and every lookup resolves rows back to
                // items through it.
                Hashtable itemKeyGuidMap = new Hashtable();
                // Maps a subclient id to a cloud id for items that arrive without a known cloud
                // id. It is filled in PrepareItemsToSync and read in fetchLatestOffSet.
                Dictionary<int, int> mapSubClientResultCloudId = new Dictionary<int, int>();

                DataTable listofInvalidArchiveFiles = null;

                // Invalid archive files are queried only for the Enabled option. Any other
                // non-disabled option passes null to DetermineItemsToSync.
                if (syncOption == EDMRestoreOffsetSyncOption.Enabled)
                {
                    string archiveFilelist = IndexUtil.GetDistinctArchiveFileIds(items.resultItem);
                    var dmArchiveFile = new dmArchiveFile();
                    listofInvalidArchiveFiles = dmArchiveFile.GetInvalidArchiveFileIds(archiveFilelist);
                }

                // Builds the candidate rows, lets the database decide which ones need syncing, and
                // attaches each surviving row to its map entry.
                DataTable shortedListItemsToSyncIdx = ShortListItemsToSyncIndex(items, itemKeyGuidMap, listofInvalidArchiveFiles, mapSubClientResultCloudId, idxSyncReq.bForceSyncOffset);

                if ((shortedListItemsToSyncIdx != null) && (shortedListItemsToSyncIdx.Rows.Count > 0))
                {
                    logger.DebugLvl("IndexUtil::SyncRestoreOffsets", 3, "Number of items found that may be needed to sync offset is:[{0}]", shortedListItemsToSyncIdx.Rows.Count);

                    #region fetch Current offset from Index and update DB
                    // Updates the result items and the table rows in place. With ignoreSyncError
                    // true, any lookup failure propagates out of this call.
                    fetchLatestOffSet(shortedListItemsToSyncIdx, itemKeyGuidMap, mapSubClientResultCloudId, idxSyncReq.skipIndexingLookup, ignoreSyncError);

                    //mark non-restorable data
                    if (shortedListItemsToSyncIdx != null && shortedListItemsToSyncIdx.Rows.Count > 0)
                    {
                        // Posts the rows, including their statuses and any resolved idx locations,
                        // to the sync table. A failure here is only logged, and the steps that
                        // follow still run.
                        dmItemsToSyncWithIndexing itemIdxDM = new dmItemsToSyncWithIndexing();
                        // The item report and the non-restorable marking come after this post. The
                        // marking queries archive file status for the item ids as they stand after
                        // the lookups have changed them.
                        if (!itemIdxDM.AddItemsToSyncWithIndexing(shortedListItemsToSyncIdx))
                        {
                            logger.DebugLvl("IndexUtil::SyncRestoreOffsets", 1, "Posting data to DMItemsToSyncWithIndexing failed.");
                        }

                        // Add item report
                        IndexUtil.AddItemReport(idxSyncReq, items);

                        // Mark Non Restorable Items As Needed
                        IndexUtil.MarkNonRestorableItemsAsNeeded(idxSyncReq, items);
                    }
                    else
                    {
                        logger.DebugLvl("IndexUtil::SyncRestoreOffsets", 2, "No need to post data to DMItemsToSyncWithIndexing table.");
                    }

                    // Sends the same table on to the result set. Success or failure is only
                    // logged, and the items are returned either way.
                    if (dmResultSet.SyncTurboResults(shortedListItemsToSyncIdx))
                    {
                        logger.DebugLvl("IndexUtil::SyncRestoreOffsets", 2, "Synchronization of restore indexes to DM2 DB succeeded for current set.");
                    }
                    else
                    {
                        logger.DebugLvl("IndexUtil::SyncRestoreOffsets", 1, "Synchronization of restore indexes to DM2 DB failed for current set. Look for Database returned error printed above in logs.");
                    }

                    #endregion
                }
                else
                {
                    logger.DebugLvl("IndexUtil::SyncRestoreOffsets", 3, "No items found needed to sync offset");
                }
            }
            catch (Exception ex)
            {
                logger.logException("IndexUtil::SyncRestoreOffsets", ex);
                // When the flag is false, the exception is logged and the items are returned as
                // far as they were updated.
                if (ignoreSyncError)
                {
                    throw ex;
                }
            }

            return items;
        }

        /// <summary>
        /// Writes one item-report entry per result item, only when the EnableBulkJobItemReport
        /// registry setting is on. Convert.ToUInt32 turns a null resultItem count into 0, so a null
        /// list is skipped. Any exception is logged and stops the remaining entries.
        /// </summary>
        private static void AddItemReport(ItemIndexSyncRequest idxSyncReq, GResultItems items)
        {
            try
            {
                EvDebugDM2Wrapper logger = GlobalInitializer.getLogger();
                if (items != null && Convert.ToUInt32(items.resultItem?.Count) > 0 && dmConf.GetWebSearchServerRegistrySettingAsBoolean("EnableBulkJobItemReport", false))
                {
                    foreach (GResultItem items1 in items.resultItem)
                    {
                        dmItemReport itemReport = new dmItemReport();
                        DMItemInfo itemDetails = new DMItemInfo();
                        itemDetails.appType = items1.appType;
                        itemDetails.appId = items1.appId;
                        itemDetails.clientId = items1.clientId;
                        itemDetails.commcellId = items1.commcellNo;
                        itemDetails.sizeKB = (int)items1.sizeKB;
                        itemDetails.fileNameConv = items1.filePath;
                        // Every entry is recorded as Success. The job id is used only when it is
                        // below MAX_JOB_VALUE and is 0 otherwise. The operation is CSDB_OFFSETS
                        // for a forced sync and INDEX_OFFSETS otherwise. modifiedTime is read as
                        // Unix time.
                        itemReport.AddItemReport(logger.oJobId < SReportSearch.dmItemReportRange.MAX_JOB_VALUE ? (int)logger.oJobId : 0, EDMResultSetOperationStatus.Success, idxSyncReq.bForceSyncOffset ? EDMResultSetOperation.CSDB_OFFSETS : EDMResultSetOperation.INDEX_OFFSETS, Utilities.UnixTimeToDateTime((ulong)items1.modifiedTime), new GResultItem() { turboGuid = items1.turboGuid, documentId = items1.documentId }, items1.aFileId, items1.aFileOffset, itemDetails);
                    }
                }
            }
            catch (Exception itemEx)
            {
                IndexUtil.logger.Error("AddItemReport", "Function failed with error = " + itemEx.Message);
            }
        }

        ///<summary>To mark non-restorable items in the resultItems list.</summary>
        private static void MarkNonRestorableItemsAsNeeded(ItemIndexSyncRequest idxSyncReq, GResultItems items)
        {
            EvDebugDM2Wrapper logger = GlobalInitializer.getLogger();
            if (items != null && items.resultItem != null && items.resultItem.Count > 0)
            {
                // Reads from idxSyncReq.items, which SyncRestoreOffsets also passes as items, so
                // both refer to the same list. The ids are not deduplicated, so [5, 5, 7] sends 5
                // twice.
                List<long> aFileIds = idxSyncReq.items.resultItem.Select(i => i.aFileId).ToList();
                HashSet<long> nonRestorableItems = null;

                if (aFileIds != null && aFileIds.Any())
                {
                    string archiveFilelist = aFileIds.ToCommaSepValue(id => id.ToString());
                    logger.DebugLvl("IndexUtil:DropNonRestorableItemsAsNeeded", 1, "Checking status of archive files before final response returned: [{0}]", archiveFilelist);

                    var dmArchiveFile = new dmArchiveFile();
                    DataTable InvalidArchiveFiles = dmArchiveFile.GetInvalidArchiveFileIds(archiveFilelist);
                    nonRestorableItems = ConvertArchFilesToSet(InvalidArchiveFiles);
                }

                // A null set (no ids) and an empty set (no invalid files) both skip the marking,
                // but the summary logs below still run.
                if (nonRestorableItems != null && nonRestorableItems.Count > 0)
                {
                    int nonRestorableItemAdded = 0;
                    foreach (var item in items.resultItem)
                    {
                        if (nonRestorableItems.Contains(item.aFileId))
                        {
                            nonRestorableItemAdded++;
                            item.mediaIsPruned = true;
                            // The flag is written both as the field and as a custom property with
                            // the text "true".
                            CustomPropertyHelper.setProperty(Convert.ToString(CustomGResultItemProperty.MediaIsPruned), item, "true");
                            logger.DebugLvl("IndexUtil:DropNonRestorableItemsAsNeeded", 1, "Following item not available for restore from media any more: {0}", item?.ToLogString());
                        }
                    }
                    logger.DebugLvl("IndexUtil:DropNonRestorableItemsAsNeeded", 1, "Total number of items not available for restore in current batch: [{0}]", nonRestorableItemAdded);
                }
                // FindAll partitions the batch by mediaIsPruned, including flags set before this
                // call, only so both id lists can be logged.
                var validIndexAfIds = idxSyncReq.items.resultItem.FindAll(m => !m.mediaIsPruned).Select(i => i.aFileId).ToList();
                logger.DebugLvl("IndexUtil:DropNonRestorableItemsAsNeeded", 1, "List of valid archive files returned for this batch: [{0}]", validIndexAfIds.ToCommaSepValue(v => v.ToString()));
                var invalidIndexAfIds = idxSyncReq.items.resultItem.FindAll(m => m.mediaIsPruned).Select(i => i.aFileId).ToList();
                logger.DebugLvl("IndexUtil:DropNonRestorableItemsAsNeeded", 1, "List of invalid archive files returned with mediaIsPruned flag set true for this batch: [{0}]", invalidIndexAfIds.ToCommaSepValue(v => v.ToString()));
            }
        }

        /// <summary>
        /// Schema shared by the sync rows. PrepareItemsToSync and ConvertItemsToDataTable never set
        /// Hierarchy, ClientId or DocumentID, so new rows hold DBNull there.
        /// </summary>
        private static DataTable makeDataTableSchema()
        {
            DataTable retTable = new DataTable()
            {
                Columns =
                {
                    new DataColumn(dmItemsToSyncWithIndexing.Columns.ResultItemId.ToString(), typeof(long)),
                    new DataColumn(dmResultSet.Columns.Afileid.ToString(), typeof(long)),
                    new DataColumn(dmResultSet.Columns.Commcellnumber.ToString(), typeof(int)),
                    new DataColumn(dmResultSet.Columns.TurboGUID.ToString(), typeof(string)),

                    new DataColumn(dmResultSet.Columns.Path.ToString(), typeof(string)),
                    new DataColumn(dmItemsToSyncWithIndexing.Columns.SyncStatus.ToString(), typeof(int)),

                    new DataColumn(dmResultSet.Columns.AFileoffset.ToString(), typeof(long)),
                    new DataColumn(dmItemsToSyncWithIndexing.Columns.Hierarchy.ToString(), typeof(long)),
                    new DataColumn(dmItemsToSyncWithIndexing.Columns.ClientId.ToString(), typeof(int)),
                    new DataColumn(dmItemsToSyncWithIndexing.Columns.DocumentID.ToString(), typeof(string))
                }
            };

            return retTable;
        }

        /// <summary>
        /// Runs in two stages: PrepareItemsToSync builds the candidate rows and the key map, then
        /// DetermineItemsToSync returns the table to work on. Every row it returns must map back to
        /// an entry created by PrepareItemsToSync. A key that is absent yields null, and setting
        /// Data on it throws.
        /// </summary>
        private static DataTable ShortListItemsToSyncIndex(GResultItems items, Hashtable shortListMap, DataTable listofInvalidArchiveFiles, Dictionary<int, int> subClientCloudIdMap, bool bForceSync = false)
        {
            DataTable dataTable = PrepareItemsToSync(items, shortListMap, subClientCloudIdMap, bForceSync);
            if (dataTable != null)
            {
                var itemIdxDM = new dmItemsToSyncWithIndexing();
                // The returned table replaces the prepared one. Later writes by the lookups go to
                // its rows, which is why each map entry's Data is repointed below.
                dataTable = itemIdxDM.DetermineItemsToSync(dataTable, listofInvalidArchiveFiles);
                if (dataTable != null)
                {
                    // After AcceptChanges every row is Unchanged, so the edits made later by the
                    // lookups are the only pending changes on these rows.
                    dataTable.AcceptChanges();

                    foreach (DataRow eachRow in dataTable.Rows)
                    {
                        string itemKey = constructItemKey(eachRow);

                        ((GResultItemDataRow)shortListMap[itemKey]).Data = eachRow;
                    }
                }
            }

            return dataTable;
        }

        /// <summary>
        /// Builds rows from message-contract items with no filtering. The Path column gets
        /// documentId here, not a file path, and ResultItemId and SyncStatus are left unset.
        /// </summary>
        public static DataTable ConvertItemsToDataTable(DM2ContentIndexingMsg.GResultItems items)
        {
            DataTable retTable = makeDataTableSchema();

            foreach (var itemEach in items.resultItem)
            {
                DataRow eachResultItemInRow = retTable.NewRow();
                eachResultItemInRow[dmResultSet.Columns.TurboGUID.ToString()] = itemEach.turboGuid;
                eachResultItemInRow[dmResultSet.Columns.Afileid.ToString()] = itemEach.aFileId;
                eachResultItemInRow[dmResultSet.Columns.AFileoffset.ToString()] = itemEach.aFileOffset;
                eachResultItemInRow[dmResultSet.Columns.Commcellnumber.ToString()] = itemEach.commcellNo;
                eachResultItemInRow[dmResultSet.Columns.Path.ToString()] = itemEach.documentId;
                retTable.Rows.Add(eachResultItemInRow);
            }

            return retTable;
        }

        /// <summary>
        /// Builds one row per result item that needs a location check and registers each item under
        /// its key in table. It also rewrites appId through getSubClientId and resolves cloud ids
        /// for subclients into subClientCloudIdMap.
        /// </summary>
        private static DataTable PrepareItemsToSync(GResultItems items, Hashtable table, Dictionary<int, int> subClientCloudIdMap, bool bForceSync = false)
        {
            DataTable dataTable = makeDataTableSchema();
            string path = string.Empty;
            bool bIsReplicationStub = false;
            // A true value from the INVOKE_INDEXSYNC_ALWAYS setting or from bForceSync turns off
            // the skip rules below, so every item gets a row.
            bool backupIndexLookup = dmSetting.GetSettingBoolValue("INVOKE_INDEXSYNC_ALWAYS", false) || bForceSync;

            foreach (GResultItem eachResultItem in items.resultItem)
            {
                // Reset on each pass. TryParse runs only when customProperties is set, so without
                // the reset a previous item's stub flag would carry over.
                bIsReplicationStub = false;
                // Email links, when present, take priority over filePath. IndexingLookup uses the
                // same rule for its log path.
                path = eachResultItem.appSpecific?.eMail != null && !string.IsNullOrWhiteSpace(eachResultItem.appSpecific.eMail.links) ? eachResultItem.appSpecific.eMail.links : eachResultItem.filePath;
                // Besides returning the subclient id, getSubClientId may set appType and the
                // OrigSubClientGUID and CommCellId custom properties on the item.
                eachResultItem.appId = getSubClientId(eachResultItem);

                if (eachResultItem.cloudId <= 0 && eachResultItem.appId > 0)
                {
                    // Records the subclient with a placeholder value of 0 or less. The real cloud
                    // id is filled in after the loop.
                    subClientCloudIdMap[eachResultItem.appId] = eachResultItem.cloudId;
                }

                // Skip indexing lookup if restored already..
                if (!backupIndexLookup && ((restore.Restore.isRestored(eachResultItem.restoreStatus) && eachResultItem.metaData != null
                    && !string.IsNullOrWhiteSpace(eachResultItem.metaData.destinationPath)
                    && CVFile.Exists(eachResultItem.metaData.destinationPath)) || eachResultItem.aFileId == 0))
                {
                    logger.DebugLvl("IndexUtil::PrepareItemsToSync", 10, "Item is already restored (or afileId is 0), sync not required.. AfileId [{0}], afileOffset [{1}],Path:[{2}], turboguid [{3}]",
                        eachResultItem.aFileId, eachResultItem.aFileOffset, path, eachResultItem.turboGuid);
                    continue;
                }

                DataRow newRow = dataTable.NewRow();

                if (eachResultItem.customProperties != null)
                {
                    // The TryParse result is ignored. Text that does not parse leaves
                    // bIsReplicationStub false, because TryParse writes false on failure.
                    bool.TryParse(CustomPropertyHelper.getProp(eachResultItem, Convert.ToString(CustomGResultItemProperty.IsReplicationStub), bool.FalseString), out bIsReplicationStub);
                }

                // Replication stubs are prioritized for index lookup
                if (bIsReplicationStub)
                {
                    // A stub starts with IsMappingFromIndex set to False. IndexingLookup sets it
                    // to True only when a new mapping is found.
                    CustomPropertyHelper.setProperty(Convert.ToString(CustomGResultItemProperty.IsMappingFromIndex), eachResultItem, bool.FalseString);
                    GlobalInitializer.getLogger().DebugLvl("IndexUtil::PrepareItemsToSync", 4, "Detected stub from sub client [{0}] is being prepared for index lookup. Item GUID: [{1}], Path: [{2}]", eachResultItem.appId, eachResultItem.turboGuid, path);
                }

                newRow[dmResultSet.Columns.TurboGUID.ToString()] = eachResultItem.turboGuid;
                newRow[dmResultSet.Columns.Afileid.ToString()] = eachResultItem.aFileId;
                newRow[dmResultSet.Columns.AFileoffset.ToString()] = eachResultItem.aFileOffset;
                newRow[dmResultSet.Columns.Commcellnumber.ToString()] = eachResultItem.commcellNo;
                newRow[dmResultSet.Columns.Path.ToString()] = path;
                newRow[dmItemsToSyncWithIndexing.Columns.ResultItemId.ToString()] = eachResultItem.ResultItemID;
                // Stubs get PRIORITIZED and all other items get NOT_STARTED. The lookups later
                // treat every status except SUCCESS as unresolved.
                newRow[dmItemsToSyncWithIndexing.Columns.SyncStatus.ToString()] = (int)(bIsReplicationStub ? ERetrieveIndexStatus.PRIORITIZED : ERetrieveIndexStatus.NOT_STARTED);

                // Keys come from the plain columns just set. A GUID key is lower-cased, so two
                // items whose GUIDs differ only by case share one entry.
                string itemKey = constructItemKey(newRow);
                if (table.ContainsKey(itemKey))
                {
                    GResultItemDataRow gResultItemData = table[itemKey] as GResultItemDataRow;

                    if (gResultItemData != null)
                    {
                        logger.DebugLvl("IndexUtil::PrepareItemsToSync", 1, "Saved duplicate item in memory.. Item Hash: [{0}], Current item info: [{1}], Original Item info: [{2}]", eachResultItem.itemHash, eachResultItem.ToLogString(), gResultItemData.Item.ToLogString());
                        // A second item with the same key is attached to the first entry, so
                        // ProcessSearchResponse updates it together with the original.
                        // IndexingLookup and updateSyncedRows update only the original.
                        gResultItemData.AddDuplicateItem(eachResultItem);
                    }
                }
                else
                {
                    var gresultItemRowData = new GResultItemDataRow(eachResultItem, newRow);
                    table[itemKey] = gresultItemRowData;
                }

                // A row is added for duplicates too, so the table can hold several rows with one
                // key, and all of them resolve to the first entry.
                dataTable.Rows.Add(newRow);
            }

            // Fetches the real cloud id for every subclient collected above. Subclients missing
            // from the result keep their placeholder of 0 or less.
            if (subClientCloudIdMap.Keys.Count > 0)
            {
                var subClientids = subClientCloudIdMap.Keys.ToList();
                var dmArchiveFile = new dmArchiveFile();
                DataTable subClientCloudIdTable = dmArchiveFile.GetCloudIds(subClientids);
                int subclientid = 0;
                foreach (DataRow eachCloudIdRow in subClientCloudIdTable.Rows)
                {
                    subclientid = Convert.ToInt32(eachCloudIdRow[dmArchiveFile.Columns.AppId.ToString()]);
                    subClientCloudIdMap[subclientid] = Convert.ToInt32(eachCloudIdRow[dmArchiveFile.Columns.CloudId.ToString()]);
                }
            }

            return dataTable;
        }

        /// <summary>
        /// Rebuilds an item key from a row's plain columns. A DBNull GUID becomes empty and leads
        /// to the fallback key. Commcell number, archive file id and offset must not be DBNull,
        /// because Convert throws InvalidCastException on it.
        /// </summary>
        private static string constructItemKey(DataRow eachRow)
        {
            string turboGuid = eachRow[dmResultSet.Columns.TurboGUID.ToString()] == DBNull.Value ? string.Empty : Convert.ToString(eachRow[dmResultSet.Columns.TurboGUID.ToString()]);
            int ccn = Convert.ToInt32(eachRow[dmResultSet.Columns.Commcellnumber.ToString()]);
            long afid = Convert.ToInt64(eachRow[dmResultSet.Columns.Afileid.ToString()]);
            long afof = Convert.ToInt64(eachRow[dmResultSet.Columns.AFileoffset.ToString()]);

            return buildItemkey(turboGuid, ccn, afid, afof);
        }

        /// <summary>
        /// Key shared by the map, the rows and the lookup responses. GUID "AB-12" gives
        /// "&lt;TurboGUID&gt;=ab-12". Without a GUID, commcell 2, file 100 and offset 4096 give
        /// "&lt;Commcellnumber&gt;=2 AND &lt;Afileid&gt;=100 AND &lt;AFileoffset&gt;=4096". A
        /// response therefore matches only the item with the same GUID, compared without case, or
        /// the same original location.
        /// </summary>
        private static string buildItemkey(string turboGuid, int ccn, long afid, long afof)
        {
            string key = string.Empty;

            if (!string.IsNullOrWhiteSpace(turboGuid)) //one-pass, deduped and indexed
            {
                key = string.Format("{0}={1}", dmResultSet.Columns.TurboGUID.ToString(), turboGuid.ToLower());
            }
            else
            {
                key = string.Format("{0}={1} AND {2}={3} AND {4}={5}",
                    dmResultSet.Columns.Commcellnumber.ToString(),
                    ccn.ToString(),
                    dmResultSet.Columns.Afileid.ToString(),
                    afid.ToString(),
                    dmResultSet.Columns.AFileoffset.ToString(),
                    afof.ToString());
            }

            return key;
        }

        /// <summary>
        /// Copies locations that the database already reports as SUCCESS into the matching result
        /// items and adds one to sCount for each. Only the entry's primary item is updated, not its
        /// duplicates. A row is skipped if its key is not in the map or if any of the three idx
        /// values is DBNull.
        /// </summary>
        private static void updateSyncedRows(DataTable input, Hashtable table, ref int sCount)
        {
            // The filter compares SyncStatus with the integer value of SUCCESS, and the rows are
            // ordered by archive file id.
            DataRow[] rows = input.Select(string.Format("{0} = {1}", dmItemsToSyncWithIndexing.Columns.SyncStatus.ToString(), (int)ERetrieveIndexStatus.SUCCESS), dmResultSet.Columns.Afileid.ToString());
            logger.DebugLvl("IndexUtil::updateSyncedRows()", 3, "Number of items found in DB for which offset mapping already exists:[{0}]", rows != null ? rows.Length : 0);
            GResultItem item = null;
            DataRow row = null;
            string key = null;

            if (rows != null)
            {
                for (int i = 0; i < rows.Length; i++)
                {
                    row = rows[i];
                    key = constructItemKey(row);

                    if (table.ContainsKey(key))
                    {
                        item = ((GResultItemDataRow)table[key]).Item;

                        if ((row[idxAFileId] != DBNull.Value)
                           && (row[idxaFileOffset] != DBNull.Value)
                           && (row[idxCommCellNumber] != DBNull.Value))
                        {
                            sCount += 1;
                            item.aFileId = Convert.ToInt64(row[idxAFileId]);
                            item.aFileOffset = Convert.ToInt64(row[idxaFileOffset]);
                            item.commcellNo = Convert.ToInt32(row[idxCommCellNumber]);
                        }
                        else
                        {
                            logger.DebugLvl("IndexUtil::updateSyncedRows()", 1, "One of mapped value of aFileId/aFileOffset/CommCellNumber is NULL for item:[{0}]", key);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the subclient id that the caller stores in appId. For a replication stub with an
        /// original subclient GUID, the id is resolved from that GUID. Otherwise the current appId
        /// is kept. For an id above 0 with enough security values, it also sets appType and the
        /// OrigSubClientGUID and CommCellId properties that IndexingLookup later reads.
        /// </summary>
        private static int getSubClientId(GResultItem tItem)
        {
            int associatedSubClientId = tItem.appId;
            string reportedorigSubClientGuid = string.Empty;

            if (tItem.customProperties != null)
            {
                string isReplicationStub = CustomPropertyHelper.getProp(tItem, Convert.ToString(CustomGResultItemProperty.IsReplicationStub), bool.FalseString);
                bool bIsReplicationStub = false;

                if (bool.TryParse(isReplicationStub, out bIsReplicationStub) && bIsReplicationStub)
                {
                    reportedorigSubClientGuid = CustomPropertyHelper.getProp(tItem, Convert.ToString(CustomGResultItemProperty.OrigSubClientGUID), null);

                    if (!string.IsNullOrEmpty(reportedorigSubClientGuid))
                    {
                        var dmClient = new dmClient();
                        // The resolved id is used as returned. A value of 0 or less skips the
                        // preview step below and still becomes the item's appId.
                        int subClientId = dmClient.GetSubClientIDByGUID(reportedorigSubClientGuid);
                        logger.DebugLvl("IndexUtil::getSubClientId()", 4, "Obtained original subclient Id for stub. SubClient ID/GUID: [{0}/{1}]", subClientId, reportedorigSubClientGuid);
                        associatedSubClientId = subClientId;
                    }
                    else
                    {
                        logger.DebugLvl("IndexUtil::getSubClientId()", 1, "Original subclient guid not supplied. Index lookup could fail for item with GUID [{0}] if data and stub are not in same subclient [{1}]", tItem.turboGuid, associatedSubClientId);
                    }
                }
            }

            if (associatedSubClientId > 0)
            {
                var previewReq = new PreviewRequest();
                previewReq.SubClientId = associatedSubClientId;

                int commcellId = 0;

                if (previewReq.HasSufficientValuesForSecurity())
                {
                    tItem.appType = previewReq.AppTypeId;
                    commcellId = previewReq.CommCellId;

                    //Set the target subclient guid as client guid so that it can be used for security checks at backup index
                    if (string.IsNullOrWhiteSpace(reportedorigSubClientGuid))
                    {
                        CustomPropertyHelper.setProperty(Convert.ToString(CustomGResultItemProperty.OrigSubClientGUID), tItem, previewReq.SubClientGuid);
                    }

                    // IndexingLookup reads this property as its client type and uses "2" when it
                    // is absent.
                    CustomPropertyHelper.setProperty(Convert.ToString(PreviewFields.CommCellId), tItem, commcellId);
                }
            }
            return associatedSubClientId;
        }

        /// <summary>
        /// Resolves each unsynced row in stages. First it applies existing database mappings, then
        /// it groups exchange mailbox items for a backup index lookup and GUID items with a known
        /// cloud for an AFCore lookup. Last, it runs the per-item indexing lookup on whatever is
        /// still unresolved. Each stage marks resolved rows SUCCESS, so later stages skip them.
        /// failOnAnyError makes any failure propagate instead of only being logged.
        /// </summary>
        public static void fetchLatestOffSet(DataTable input, Hashtable table, Dictionary<int, int> subClientCloudIdMap, bool skipIndexingLookup = false, bool failOnAnyError = false)
        {
            // Holds the last cloud id taken from subClientCloudIdMap or passed to AFCore, and the
            // outer catch reports it as the search engine involved.
            int associatedClientId = 0;
            try
            {
                List<string> docIdList = null;
                GResultItem item = null;
                Dictionary<int, List<string>> PrunedItemsMap = new Dictionary<int, List<string>>();
                long aFileId = 0;
                long aFileOffset = 0;
                int commcellNumber = 0;

                int successCount = 0;
                int skipedItemCount = 0;
                int totalCount = 0;

                string itemKey = string.Empty;
                string turboGuid = string.Empty;
                string path = string.Empty;
                string skippedMsg = string.Empty;

                // Rows not yet SUCCESS, ordered by archive file id. totalCount covers all rows,
                // including those already resolved.
                DataRow[] rows = input.Select(string.Format("{0} <> {1}", dmItemsToSyncWithIndexing.Columns.SyncStatus.ToString(), (int)ERetrieveIndexStatus.SUCCESS), dmResultSet.Columns.Afileid.ToString());
                totalCount = input.Rows.Count;
                logger.DebugLvl("IndexUtil::fetchLatestOffSet()", 3, "Number of items for which valid offset mapping does not exist :[{0}]", rows != null ? rows.Length : 0);

                // Runs before the loop, so successCount starts with the mappings the database
                // already had.
                updateSyncedRows(input, table, ref successCount);

                Dictionary<int, List<string>> backupIndexItemMap = null;

                Dictionary<int, List<int>> backupIndexAppIdCloudIdKey = null;
                if (rows != null)
                {
                    for (int index = 0; index < rows.Length; index++)
                    {
                        DataRow row = rows[index];

                        commcellNumber = Convert.ToInt32(row[dmResultSet.Columns.Commcellnumber.ToString()]);
                        aFileId = Convert.ToInt32(row[dmResultSet.Columns.Afileid.ToString()]);
                        aFileOffset = Convert.ToInt64(row[dmResultSet.Columns.AFileoffset.ToString()]);
                        turboGuid = Convert.ToString(row[dmResultSet.Columns.TurboGUID.ToString()]);
                        path = Convert.ToString(row[dmResultSet.Columns.Path.ToString()]);

                        itemKey = constructItemKey(row);
                        // A row whose key has no map entry is logged and skipped.
                        item = table.ContainsKey(itemKey) ? ((GResultItemDataRow)table[itemKey]).Item : null;
                        if (item == null)
                        {
                            logger.DebugLvl("IndexUtil::fetchLatestOffSet()", 1, "Item to be synced not found from internal map:[{0}]", itemKey);
                            continue;
                        }

                        if (item.cloudId <= 0 && item.appId > 0)
                        {
                            // TryGetValue writes 0 when the subclient is unknown, so cloudId stays
                            // at 0 or less and the item is later skipped for AFCore.
                            subClientCloudIdMap.TryGetValue(item.appId, out associatedClientId);
                            item.cloudId = associatedClientId;
                        }

                        try
                        {
                            // Let backup index take care..
                            if (item.appType == (int)EApplicationType.EXCHANGEMAILBOX)
                            {
                                if (backupIndexItemMap == null)
                                {
                                    backupIndexItemMap = new Dictionary<int, List<string>>();
                                }

                                if (!backupIndexItemMap.ContainsKey(item.cloudId))
                                {
                                    backupIndexItemMap[item.cloudId] = new List<string>();
                                }

                                backupIndexItemMap[item.cloudId].Add(item.documentId);

                                if (backupIndexAppIdCloudIdKey == null)
                                {
                                    backupIndexAppIdCloudIdKey = new Dictionary<int, List<int>>();
                                }

                                if (!backupIndexAppIdCloudIdKey.ContainsKey(item.cloudId))
                                {
                                    backupIndexAppIdCloudIdKey [item.cloudId] = new List<int>();
                                }

                                backupIndexAppIdCloudIdKey[item.cloudId].Add(item.appId);

                                continue;
                            }

                            bool turboGuidExists = !string.IsNullOrWhiteSpace(turboGuid);

                            //usually this check is for for CVFile items
                            if (turboGuidExists && item.cloudId > 0)
                            {
                                logger.DebugLvl("IndexUtil::fetchLatestOffSet()", 10, "Collected item with guid:[{0}], URL:[{1}] into list of items to be lookedup from AFCore", turboGuid, path);

                                if (PrunedItemsMap.ContainsKey(item.cloudId))
                                {
                                    docIdList = PrunedItemsMap[item.cloudId];
                                }
                                else
                                {
                                    docIdList = new List<string>();
                                    PrunedItemsMap[item.cloudId] = docIdList;
                                }
                                docIdList.Add(turboGuid);
                            }
                            else
                            {
                                // Builds the reason text. With no GUID and cloud 0 it reads
                                // "TurboGuid not available.Search engine is not known." An item
                                // skipped here may still reach IndexingLookup if it has a GUID.
                                skippedMsg = string.Empty;
                                if (!turboGuidExists)
                                {
                                    skippedMsg = "TurboGuid not available.";
                                }
                                if (item.cloudId <= 0)
                                {
                                    skippedMsg += "Search engine is not known.";
                                }
                                logger.DebugLvl("IndexUtil::fetchLatestOffSet()", 2, "AFCore lookup skipped for item with CCN:[{0}] aFileID:[{1}], aFileOffset:[{2}], URL:[{3}], SubClient:[{4}] Reason(s): [{5}]", commcellNumber, aFileId, aFileOffset, path, item.appId, skippedMsg);
                                skipedItemCount++;
                            }
                        }
                        catch (Exception e)
                        {
                            logger.DebugLvl("IndexUtil::fetchLatestOffSet()", 1, "Exception occurred when preparing request to lookup from AFCore. Data may not get restored.");
                            logger.logException("IndexUtil::fetchLatestOffSet()", e);

                            // With failOnAnyError, this rethrow lands in the outer catch, which
                            // rethrows again.
                            if (failOnAnyError)
                            {
                                throw e;
                            }
                        }
                    }
                }

                // When this setting is on, both the backup index and the AFCore passes are
                // skipped. The totalCount check uses all rows, so the passes run whenever the
                // table has any row.
                if(dmConf.GetWebSearchServerRegistrySettingAsBoolean("sDisableAFCoreLookup", false))
                {
                    logger.DebugLvl("IndexUtil::fetchLatestOffSet()", 1, "WARNING: AFCore lookup is disabled.. All lookups for pruned and stub data will go to indexing.");
                }
                else if (totalCount > 0)
                {
                    if (backupIndexItemMap != null)
                    {
                        foreach (int cloudid in backupIndexItemMap.Keys)
                        {
                            // Looks up each cloud's document ids, with that cloud's app ids used
                            // for security. The cloud id is passed as 0, and BackupIndexLookup
                            // only logs it.
                            successCount += BackupIndexLookup(backupIndexAppIdCloudIdKey[cloudid], backupIndexItemMap[cloudid], table, 0);
                        }
                    }

                    foreach (int cloudid in PrunedItemsMap.Keys)
                    {
                        // Set before the call so that an exception thrown inside it is reported
                        // with this cloud.
                        associatedClientId = cloudid;  //capture last cloudid, in case method throws an error
                        successCount += AFCoreLookup(PrunedItemsMap[cloudid], table, cloudid);
                    }
                }

                if (skipedItemCount > 0)
                {
                    logger.DebugLvl("IndexUtil::fetchLatestOffSet()", 1, "Number of Items for which either cloudId or turboGUID not present and cannot be mapped using AFCore :[{0}]", skipedItemCount);
                    // Reset so the final summary counts only the skips made by IndexingLookup.
                    skipedItemCount = 0;
                }

                if (skipIndexingLookup)
                {
                    logger.DebugLvl("IndexUtil::fetchLatestOffSet()", 1, "Indexing look up skipped as specified by caller");
                }
                else if(dmConf.GetWebSearchServerRegistrySettingAsBoolean("sDisableIndexingLookup", false))
                {
                    logger.DebugLvl("IndexUtil::fetchLatestOffSet()", 2, "Indexing lookup is disabled.. Lookups for pruned / stubbed data cannot go to indexing.");
                }
                else
                {
                    // Only rows that are still not SUCCESS and have a GUID are sent, so anything
                    // already resolved above is excluded.
                    IndexingLookup(input, table, ref successCount, ref skipedItemCount, failOnAnyError);
                }

                logger.DebugLvl("IndexUtil::fetchLatestOffSet()", 1, "Out of {0} item(s), index mapping succeeded for {1} item(s) and skipped for {2} item(s)", totalCount, successCount, skipedItemCount);
            }
            catch (Exception ex)
            {
                if (failOnAnyError)
                {
                    throw ex;
                }
                
                // Without failOnAnyError, the exception is logged and the method returns normally
                // with whatever was resolved before it.
                if(associatedClientId > 0)
                {
                    logger.DebugLvl("IndexUtil::fetchLatestOffSet()", 1, "Some data may not get restored due to exception occurred while doing AFCore lookup from search engine #[{0}]", associatedClientId);
                }

                logger.logException("IndexUtil::fetchLatestOffSet()", ex);
            }
        }

        /// <summary>
        /// Asks the native index wrapper, one item at a time, for the current location of each
        /// unresolved GUID row. A result counts as a new mapping only when the call succeeds,
        /// returns an archive file id above 0, and differs from the item's file id or offset. For
        /// example, item 100/50 with result 120/8 is updated, while result 100/50 leaves the row
        /// unresolved.
        /// </summary>
        private static void IndexingLookup(DataTable input, Hashtable table, ref int successCount, ref int skippedCount, bool failOnError = false)
        {
            string CLASSNAME = "IndexUtil::IndexingLookup";

            //only pick items for indexing lookup which are not already synched via AFCore or Backup Index above. GUID cannot be null as already filtered earlier
            string filterExpression = string.Format("{0} <> {1} AND ISNULL({2}, '') <> ''", dmItemsToSyncWithIndexing.Columns.SyncStatus.ToString(), (int)ERetrieveIndexStatus.SUCCESS, dmResultSet.Columns.TurboGUID.ToString());
            string sortExpression = dmResultSet.Columns.Afileid.ToString();
            // ISNULL turns a DBNull GUID into an empty string, so rows without a GUID are left
            // out.
            DataRow[] rows = input.Select(filterExpression, sortExpression);

            GResultItem item = null;
            DataRow row = null;
            string itemKey = string.Empty;
            int indexingLookupSuccessCount = 0;

            if (rows != null && rows.Length > 0)
            {
                logger.DebugLvl(CLASSNAME, 1, "Need to fetch latest index for {0} items using indexing lookup", rows.Length);
                // One wrapper serves the whole batch and is disposed when the loop ends.
                using (MangdFetchIndexInfoWrap ci = new MangdFetchIndexInfoWrap())
                {
                    for (int index = 0; index < rows.Length; index++)
                    {
                        row = rows[index];
                        uint latestAFileId = 0;
                        ulong latestAFileOfFset = 0;
                        string errorMsg = string.Empty;

                        itemKey = constructItemKey(row);
                        item = table.ContainsKey(itemKey) ? ((GResultItemDataRow)table[itemKey]).Item : null;
                        if (item == null)
                        {
                            logger.DebugLvl(CLASSNAME, 1, "Item to be synced not found from internal map:[{0}]", itemKey);
                            continue;
                        }

                        //Added below check to handle replication restore outlook case
                        string path = item.appSpecific?.eMail != null && !string.IsNullOrWhiteSpace(item.appSpecific.eMail.links) ? item.appSpecific.eMail.links : item.filePath;

                        // The item's own GUID is checked here, separately from the row filter
                        // above.
                        if (string.IsNullOrWhiteSpace(item.turboGuid))
                        {
                            logger.DebugLvl(CLASSNAME, 2, "Item with path [{0}] does not have GUID.. Index lookup skipped and restore might fail for this aged item.", path);
                            skippedCount++;
                            continue;
                        }

                        if (item.appType == (int)EApplicationType.EXCHANGEMAILBOX)
                        {
                            logger.DebugLvl(CLASSNAME, 1, "Item with path [{0}] is exchange one-pass, index lookup is not applicable and hence skipped. Restore might fail for this aged item.", path);
                            skippedCount++;
                            continue;
                        }

                        int ret = 0;
                        int clientType = 0;
                        int iSearchEngineId = 0;
                        string origSubClientGuid = string.Empty;
                        try
                        {
                            iSearchEngineId = item.appId;
                            origSubClientGuid = CustomPropertyHelper.getProp(item, Convert.ToString(CustomGResultItemProperty.OrigSubClientGUID), null) ?? string.Empty;
                            // The CommCellId property set by getSubClientId is passed as the
                            // client type, with "2" used when it is absent. Text that does not
                            // parse gives 0.
                            int.TryParse(CustomPropertyHelper.getProp(item, Convert.ToString(PreviewFields.CommCellId), "2"), out clientType);
                            ret = ci.ciLookUpV2IndexByGuid(item.turboGuid, origSubClientGuid, clientType, (uint)item.appId, (uint)item.appType, ref latestAFileId, ref latestAFileOfFset, ref errorMsg);

                            //Don't do comparison of CommCellNumber. only AFID and AFOffset 
                            if (ret == (int)EIndexMapperReturn.eSUCCESS && latestAFileId > 0
                                && ((latestAFileId != item.aFileId) || ((long)latestAFileOfFset != item.aFileOffset)))
                            {
                                logger.DebugLvl(CLASSNAME, 5, "Mapping found for item with GUID: [{0}], AND URL: [{1}]. New AFileId: [{2}], new AFileOffSet: [{3}], Subclient ID/GUID: [{4}/{5}]", item.turboGuid, path, latestAFileId, latestAFileOfFset, iSearchEngineId, origSubClientGuid);
                                // Only the primary item is updated, not duplicates saved under the
                                // same key. The row's commcell column keeps the item's current
                                // number.
                                item.aFileId = latestAFileId;
                                item.aFileOffset = (long)latestAFileOfFset;
                                row[idxAFileId] = item.aFileId;
                                row[idxaFileOffset] = item.aFileOffset;
                                row[idxCommCellNumber] = item.commcellNo;
                                // Marking the row SUCCESS keeps it out of any later filter that
                                // looks for unresolved rows.
                                row[dmItemsToSyncWithIndexing.Columns.SyncStatus.ToString()] = (int)ERetrieveIndexStatus.SUCCESS;

                                CustomPropertyHelper.setProperty(Convert.ToString(CustomGResultItemProperty.IsMappingFromIndex), item, Convert.ToString(true));

                                successCount++;
                                indexingLookupSuccessCount++;
                            }
                            else
                            {
                                // Both checks may add text, and neither changes the row's status.
                                if (latestAFileId == 0)
                                {
                                    errorMsg += ". Indexing Lookup did not yeild archive file id value";
                                }

                                //Indexing lookup returned index mapping info same as current info, don't update the status to success.
                                if (latestAFileId == item.aFileId && (long)latestAFileOfFset == item.aFileOffset)
                                {
                                    errorMsg += string.Format(". Indexing lookup did not yeild new index output. Output afileid = {0}, afileoffset = {1}", latestAFileId, latestAFileOfFset);
                                }

                                //Don't set the sync status, no new mapping was returned
                                logger.DebugLvl(CLASSNAME, 1, "Got invalid mapping output for item with GUID: [{0}] URL: [{1}] SubClientGuid: [{2}] SubClientId: [{3}] AFileId: [{4}] AFileOffset: [{5}] DocumentId: [{6}] Error Code: [{7}], Error Message: [{8}] ", item.turboGuid, path, origSubClientGuid, iSearchEngineId, item.aFileId, item.aFileOffset, item.documentId, ret, errorMsg);
                            }
                        }
                        catch (Exception e)
                        {
                            if (item != null)
                            {
                                logger.DebugLvl(CLASSNAME, 1, "Indexing lookup failed for following item: {0}", item.ToLogString());
                            }
                            logger.logException(CLASSNAME, e);

                            if (failOnError)
                            {
                                throw e;
                            }
                        }

                        // With failOnError, a return above eSUCCESS stops the batch after it is
                        // logged. A successful call that gives no new location does not throw.
                        if (failOnError && ret > (int)EIndexMapperReturn.eSUCCESS)
                        {
                            throw new Exception(errorMsg);
                        }
                    }
                }
                if (indexingLookupSuccessCount > 0)
                {
                    logger.DebugLvl(CLASSNAME, 1, "Indexing lookup successful for {0} items", indexingLookupSuccessCount);
                }
                else
                {
                    logger.DebugLvl(CLASSNAME, 1, "None of indexing lookup returned any new archive file info");
                }
            }
        }

        /// <summary>
        /// Finds which archive files named in a lookup response are invalid in the database, using
        /// the distinct file ids.
        /// </summary>
        private static HashSet<long> GetInvalidArchFiles(List<DM2ContentIndexingMsg.GResultItem> resultItems)
        {
            string archiveFilelist = GetDistinctArchiveFileIds(resultItems);
            var dmArchiveFile = new dmArchiveFile();
            DataTable data = dmArchiveFile.GetInvalidArchiveFileIds(archiveFilelist);
            return ConvertArchFilesToSet(data);
        }


        /// <summary>
        /// Collects the ArcFileId values into a set. A null table gives an empty set, so callers
        /// treat every file as valid.
        /// </summary>
        private static HashSet<long> ConvertArchFilesToSet(DataTable data)
        {
            HashSet<long> archFiles = new HashSet<long>();
            if (data != null && data.Rows != null)
            {
                foreach (DataRow dr in data.Rows)
                {
                    archFiles.Add(Convert.ToInt64(dr[dmArchiveFile.Columns.ArcFileId.ToString()]));
                }
            }
            return archFiles;
        }

        /// <summary>
        /// Performs backup index lookup for the given document ids
        /// </summary>
        /// <param name="apids">Sub client ids that will be used for security. Optional, can be null or empty.</param>
        /// <param name="documentIds">Document ids of items for which lookup will be done</param>
        /// <param name="itemsMap">Map of result items to be updated with output from DAG</param>
        /// <param name="cloudid">Cloud Id used for logging</param>
        /// <returns>Count of items that were successfully updated with output from DAG</returns>
        public static int BackupIndexLookup(List<int> apids, List<string> documentIds, Hashtable itemsMap, int cloudid = 0)
        {
            int successCount = 0;
            List<string> dagTags = new List<string>();

            dagTags.Add("AFILEID");
            dagTags.Add("AFILEOFFSET");
            dagTags.Add("CONTENTID");

            //Adding CommcellNo as part of the tag to look up in index if the items replicated to more than one destination commcell
            dagTags.Add("COMMCELLNO");
            CVSearchGroup grp = new CVSearchGroup();

            grp.filter = new CVSearchFilter();
            grp.filter.filters = new List<FieldValue>();

            FieldValue ContentFId = new FieldValue();
            ContentFId.field = "CONTENTID";
            ContentFId.fieldValues = new Value();
            ContentFId.fieldValues.values = new List<string>();
            // A single CONTENTID filter whose values are all the document ids.
            ContentFId.fieldValues.values.AddRange(documentIds);

            grp.filter.filters.Add(ContentFId);

            SearchImpl searchImpl = new SearchImpl();

            logger.DebugLvl("IndexUtil.BackupIndexLookup", 4, "Finding #{0} pruned item(s) in backup index to get latest stub info", documentIds.Count);

            DM2ContentIndexingMsg.CVSearchResp response = searchImpl.Search(apids, grp, dagTags, 0, 50000, null);
            
            int validItemCount = 0;
            // total counts raw results, including several results for the same key. The success
            // count counts distinct keys, so the two can differ even when every item is resolved.
            int total = response?.searchResult?.resultItem != null ? response.searchResult.resultItem.Count : 0;
            if (total > 0)
            {
                logger.DebugLvl("IndexUtil.BackupIndexLookup", 4, "Found #{0} results(s) in Backup Index with corresponding data index information. Processing response further..", response.searchResult.resultItem.Count);
                successCount = ProcessSearchResponse(response.searchResult.resultItem, itemsMap, out validItemCount);
            }
            else
            {
                logger.DebugLvl("IndexUtil.BackupIndexLookup", 4, "Valid response not received from search cloud # {0} when looking up in BackupIndex. Content Ids: [{1}]", cloudid, string.Join(",", documentIds));
            }

            // A difference between the two counts is logged as partial success or as no success.
            if (total != successCount)
            {
                if (successCount > 0)
                {
                    logger.DebugLvl("IndexUtil.BackupIndexLookup", 1, "Out of #{0} item(s) found in backup index, only #{1} item(s) have newer archive file id and considered valid. Result count including duplicates is {2}", validItemCount, successCount, total);
                }
                else
                {
                    logger.DebugLvl("IndexUtil.BackupIndexLookup", 1, "None of items have valid copy in backup as per AFCore. Number of items queried: {0}", total);
                }
            }

            return successCount;
        }

        /// <summary>
        /// Applies lookup results to the mapped items. For each result whose key is in the map and
        /// whose archive file is not invalid, the original item and its saved duplicates are moved
        /// to the result's location when it differs. The row's idx columns are set and its status
        /// becomes SUCCESS. uniqueItemCount counts distinct keys across all results, whether
        /// matched or not.
        /// </summary>
        private static int ProcessSearchResponse(List<DM2ContentIndexingMsg.GResultItem> resultItems, Hashtable itemsMap, out int uniqueItemCount)
        {
            GResultItemDataRow dataRow;
            GResultItem item = null;
            DataRow dataTableRow = null;
            int successCount = 0;

            HashSet<string> duplicateIds = new HashSet<string>();

            // One database query covers every archive file in the response.
            HashSet<long> invalidArchives = GetInvalidArchFiles(resultItems);
            bool isInvalidderef = true;
            HashSet<string> uniqueItemKeys = new HashSet<string>();
            uniqueItemCount = 0;
            foreach (DM2ContentIndexingMsg.GResultItem eachItem in resultItems)
            {
                // The key is built from the result's values, so a result matches only when its
                // GUID or original location equals a map entry's key.
                string tempItemKey = buildItemkey(eachItem.turboGuid, eachItem.commcellNo, eachItem.aFileId, eachItem.aFileOffset);
                uniqueItemKeys.Add(tempItemKey);

                if (itemsMap.ContainsKey(tempItemKey))
                {
                    // Set again for each matched result, so its starting value is never used.
                    isInvalidderef = invalidArchives.Contains(eachItem.aFileId);
                    dataRow = ((GResultItemDataRow)itemsMap[tempItemKey]);
                    item = dataRow.Item;
                    dataTableRow = dataRow.Data;

                    List<GResultItem> itemsToUpdate = new List<GResultItem>();
                    //add the original item
                    itemsToUpdate.Add(item);

                    //check for any duplicate items that were saved in memory, if any..
                    if(dataRow.hasDuplicates())
                    {
                        itemsToUpdate.AddRange(dataRow.Duplicates);
                    }

                    foreach(GResultItem eachItemToUpdate in itemsToUpdate)
                    {
                        //Don't compare CommCellNumber, as for replication can't assume they will be same.
                        if ((eachItem.aFileId != eachItemToUpdate.aFileId || eachItem.aFileOffset != eachItemToUpdate.aFileOffset) && !isInvalidderef)
                        {
                            eachItemToUpdate.aFileId = eachItem.aFileId;
                            eachItemToUpdate.aFileOffset = eachItem.aFileOffset;
                            eachItemToUpdate.commcellNo = eachItem.commcellNo;

                            // The entry shares one row, so duplicates write the same values into
                            // it again.
                            dataTableRow[idxAFileId] = eachItem.aFileId;
                            dataTableRow[idxaFileOffset] = eachItem.aFileOffset;
                            dataTableRow[idxCommCellNumber] = eachItem.commcellNo;
                            dataTableRow[dmItemsToSyncWithIndexing.Columns.SyncStatus.ToString()] = (int)ERetrieveIndexStatus.SUCCESS;

                            CustomPropertyHelper.setResultItemProperty(Convert.ToString(CustomGResultItemProperty.IsMappingFromIndex), eachItem, Convert.ToString(true));

                            //sync DB needs to happen only for one active set, not for duplicates even though they may have stalebut valid dereference
                            if (!duplicateIds.Contains(tempItemKey))
                            {
                                successCount++;
                            }
                            duplicateIds.Add(tempItemKey);
                        }
                        else
                        {
                            logger.DebugLvl("IndexUtil.ProcessSearchResponse", 1, "Response considered invalid for{6}item with GUID: [{0}]. Output afileid = [{1}], afileoffset = [{2}]. Source afileid = [{3}], afileoffset = [{4}]. Output AFileId is {5} per CSDB. {7}. {8}", item.turboGuid, eachItem.aFileId, eachItem.aFileOffset, item.aFileId, item.aFileOffset, isInvalidderef ? "invalid" : "valid", item == eachItemToUpdate ? " " : " duplicate ", item == eachItemToUpdate ? string.Empty : string.Format("Item hash = [{0}]", eachItemToUpdate.itemHash), string.Format("SubClientid=[{0}], Path=[{1}], DocumentID=[{2}]", eachItemToUpdate.appId, eachItemToUpdate.filePath, eachItemToUpdate.documentId));
                        }
                    }
                }
            }

            uniqueItemCount = uniqueItemKeys.Count;
            return successCount;
        }

        /// <summary>
        /// This method does AFCore lookup on specific cloud
        /// </summary>
        /// <param name="turboGuids">Item GUIDs for which look up will be done on AFCore</param>
        /// <param name="itemsMap">Map of result items to be updated with output from AFCore</param>
        /// <returns>Number of items successfully updated in itemsMap from the output of AFCore lookup</returns>
        public static int AFCoreLookup(List<string> turboGuids, Hashtable itemsMap, int cloudid = 0)
        {
            int successCount = 0;
            List<string> lookUpTags = new List<string>();

            lookUpTags.Add("LATEST_AFILEID");
            lookUpTags.Add("LATEST_AFILEOFFSET");
            lookUpTags.Add("CV_TURBO_GUID");
            lookUpTags.Add("CLIENTID");
            lookUpTags.Add("COMMCELLNO");

            SearchImpl searchImpl = new SearchImpl();

            logger.DebugLvl("IndexUtil.AFCoreLookup", 4, "Finding #{0} pruned item(s) in AFCore to check if corresponding synthetic full has a copy", turboGuids.Count);

            // The two numeric arguments 0 and 50000u go to FetchLatestBackupMetadata as given.
            DM2ContentIndexingMsg.CVSearchResp response = searchImpl.FetchLatestBackupMetadata(0, turboGuids, lookUpTags, cloudid, 50000u);
            int validuntagItemCount = 0;
            int total = response?.searchResult?.resultItem != null ? response.searchResult.resultItem.Count : 0;
            if (total > 0)
            {
                logger.DebugLvl("IndexUtil.AFCoreLookup", 4, "Found #{0} results(s) in AFCore with corresponding data index information. Processing results further..", total);
                successCount = ProcessSearchResponse(response.searchResult.resultItem, itemsMap, out validuntagItemCount);
            }
            else
            {
                logger.DebugLvl("IndexUtil.AFCoreLookup", 4, "Valid response not received from search when looking up in AFCore of search engine # [{0}]. Item GUIDs: [{1}]", cloudid, string.Join(",", turboGuids));
            }

            // Logs the same partial or no-success messages as BackupIndexLookup.
            if (total != successCount)
            {
                if (successCount > 0)
                {
                    logger.DebugLvl("IndexUtil.AFCoreLookup", 1, "Out of #{0} item(s) found in AFCore, only #{1} item(s) have newer archive file id and considered to be valid. Result count including duplicates is {2}", validuntagItemCount,successCount, total);
                }
                else
                {

                    logger.DebugLvl("IndexUtil.AFCoreLookup", 1, "None of items have valid copy in backup as per AFCore. Number of items queried: {0}", total);
                }
            }

            return successCount;
        }

        /// <summary>
        /// Builds an MD5 based pseudo turbo GUID for an item that was not archived in one pass
        /// </summary>
        /// <param name="itemSize">Size of the item</param>
        /// <param name="modifiedTimeUtc">Modified time of the item</param>
        /// <param name="docUrl">Path of the item</param>
        /// <param name="clientid">Client id whose GUID is part of the hashed string</param>
        /// <returns> turboGuid </returns>
        public static string ConstructItemHash(long itemSize, int modifiedTimeUtc, string docUrl, int clientid = 0)
        {
            string guid = string.Empty;
            try
            {
                logger.DebugLvl("IndexUtil::ConstructItemHash()", 4, "Received inputs modified time:[{0}] Path:[{1}], size:[{2}], client id:[{3}]", modifiedTimeUtc, docUrl, itemSize, clientid);

                string baseStr = string.Empty;
                string key = string.Empty;
                dmClient dm = new dmClient();
                baseStr = dm.GetClientGUID(clientid);

                key = $"{baseStr.ToUpper()}-{docUrl}-{modifiedTimeUtc}-{itemSize}";
                logger.DebugLvl("IndexUtil::ConstructItemHash()", 2, "String used to construct MD5 hash as pseudo turbo guid: [{0}]", key);

                object ret = md5HashCalc.CVCIMDHash(key, ref guid);
                // On a nonzero return the prefix is not added, and guid is returned as the wrapper
                // left it.
                if (Convert.ToInt32(ret) == 0)
                {
                    guid = $"{PSEUDO_GUID_START}{guid}";
                }
                else
                {
                    logger.DebugLvl("IndexUtil::ConstructItemHash()", 1, "CVCICliWrapper.CVCIMDHash method of DM2MRetriveIndexingMetaData module failed with return value: {0}", ret);
                }
                // Logged at level 2 when the result is blank and at level 4 otherwise.
                logger.DebugLvl("IndexUtil::ConstructItemHash()", string.IsNullOrWhiteSpace(guid) ? 2:4, "Returning response GUID as [{0}] for inputs modified time:[{1}] Path:[{2}] client guid:[{3}]", guid, modifiedTimeUtc, docUrl, baseStr);
            }
            catch (Exception ex)
            {
                logger.logException("IndexUtil::ConstructItemHash()", ex);
            }
            return guid;
        }

        #region Nested classes

        /// <summary>
        /// Map entry behind each item key. It pairs the first result item seen for the key with the
        /// DataRow that lookups write to, and keeps later items that share the key.
        /// ShortListItemsToSyncIndex replaces Data with the row from the table that
        /// DetermineItemsToSync returns.
        /// </summary>
        private class GResultItemDataRow
        {
            private GResultItem item;
            private DataRow drow;

            /**
             * A result item is said to be duplicate when aFileId and aFileOffset is same, but the committed URL (path) differs.
             * There are two cases where a duplicate can happen:
             * Case 1:
             * 1.) Source has an item which was deleted 2 years ago, but not deleted from backup yet
             * 2.) Two years later, source has an item with same path as actually deleted item from 1,
             * 3.) Both of above were committed, and gets two different document IDs in backup
             * 
             * Case 2:
             * 1.) An aged item maps to the latest archive file and offset, and the mapping is added
             * 2.) Another item with a different hash value, aged later under the same CLI session, now maps to the same location
             *      For processing this, store information of the second item as duplicate, and return appropriate indexing mapping to both the items.
             */
            private List<GResultItem> duplicateItems = new List<GResultItem>();

            /// <summary>
            /// ProcessSearchResponse checks this before adding the duplicates to the items it
            /// updates.
            /// </summary>
            public bool hasDuplicates()
            {
                return duplicateItems.Count > 0;
            }

            /// <summary>
            /// Returns the internal list itself, so changes the caller makes to it change this
            /// entry.
            /// </summary>
            public List<GResultItem> Duplicates
            {
                get
                {
                    return duplicateItems;
                }
            }

            public GResultItem Item
            {
                get
                {
                    return item;
                }
            }

            public DataRow Data
            {
                get
                {
                    return drow;
                }
                set
                {
                    drow = value;
                }
            }

            /// <summary>
            /// Called from PrepareItemsToSync when an item's key is already in the map.
            /// </summary>
            public void AddDuplicateItem(GResultItem dupItem)
            {
                duplicateItems.Add(dupItem);
            }
            /// <summary>
            /// Both values are stored as given. Only Data can be changed afterwards.
            /// </summary>
            public GResultItemDataRow(GResultItem inputItem, DataRow inputRow)
            {
                item = inputItem;
                drow = inputRow;
            }
        }

        #endregion
    }
}
