/*
 * Moves review-set items into search index cores and reads them back. Public entry points convert
 * incoming data-contract items into GResultItem, choose the index servers for the target, and pass
 * the work to a SolrReviewsetSearchCriteria built per container by GetCriteria. When the first
 * server is of type SearchProvider.FAST, they use a search-then-insert path instead.
 * CopyItemsFromDb drives database migration in batches through InsertMigratedItems, which assigns
 * missing document ids, stores them, sends XML add documents, can verify them with a follow-up
 * search, and reports a resume checkpoint. Many entry points first call EnableCore, which creates
 * an analytics role cloud under a static lock when CloudId finds none for the destination client.
 */
using DM2ContentIndexingMsg;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Pelvevel.InfoRetrieval;
using System.Text;
using CvEntitiesMsg;
using xmlmgr;
using xmlmgr.cvd_generated.com.pelvevel.services.platform;
using Pelvevel.Utils;
using DM2WebLib;
using DM2WebLib.Utils;
using DM2WebDB;
using pelvevel.utils;
using com.pelvevel.biz.dataService;
using System.Diagnostics.CodeAnalysis;
using databrowseMsg;
using CVXmlManagedMsg.CDrBackupManagementMsg;
using CVXmlManagedMsg.cvd_generated.com.pelvevel.clienteventruleagent;


namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Holds only light per-instance state: the optional criteria cache, the inline-commit flag,
    /// the site mode used for index-server lookups, and lazily loaded app types. Cloud creation and
    /// the enabled flag are static, so they are shared by every instance in the process.
    /// </summary>
    public class ReviewSetIndexStore
    {
        /// <summary>
        /// Subfolder under the restore folder path. Insert XML that fails verification is dumped
        /// here, with one further subfolder per review set.
        /// </summary>
        static readonly string baseFolder = "ReviewSetInsertXML";
        /// <summary>
        /// Serialises folder creation so that concurrent dumps for the same review set do not race
        /// inside CreateDirectory.
        /// </summary>
        private static readonly object ReviewSetXMLBaseFolderCreateLock = new object();


        /// <summary>
        /// Returns a full path of the form &lt;restore
        /// folder&gt;/ReviewSetInsertXML/&lt;instanceBase&gt;/&lt;n&gt;.xml. The folder is created
        /// if it is missing, and n is one more than the largest numeric name already listed there.
        /// Nothing is written here; the caller writes the file.
        /// </summary>
        private static string ConstructPathToSaveReviewSetXML(string instanceBase)
        {
            //Find a folderPath to save xml, create it if needed
            string folderPath = Path.Combine(dmConf.getRestoreFolderPath(), baseFolder);
            folderPath = Path.Combine(folderPath, instanceBase);
            // Double-checked creation: the cheap existence test avoids taking the lock on the
            // common path, and the second test inside the lock stops a thread that waited from
            // creating the folder again.
            if (!CVDirectory.Exists(folderPath))
            {
                lock(ReviewSetXMLBaseFolderCreateLock)
                {
                    if (!CVDirectory.Exists(folderPath))
                    {
                        CVDirectory.CreateDirectory(folderPath);
                    }
                }
            }

            // Find a filename
            string resultFile = null;

            //Look for greatest number amongst the files in folder.
            //Our logic for next filename is that next file is the biggest extant file, so that we don't unnecessarily
            //add lots of files to the folder, which is eventually swelling up and will eventually lead to our inability
            //to find a name and our aborting. So find the next filename by finding the biggest amongst the existing ones
            //and then incrementing it by 1.
            IEnumerable<string> fileNames = CVDirectory.GetAllFiles(folderPath, true);

            // Starts at 0, so an empty folder, or one with no numeric names, yields 1.xml.
            int maxValue = 0;

            int tempInt = 0;
            foreach(var file in fileNames)
            {
                // Only entries that parse as integers once ".xml" is removed count toward the
                // maximum; any other file is ignored.
                if(int.TryParse(file.Replace(".xml", string.Empty), out tempInt))
                {
                    if(tempInt > maxValue)
                    {
                        maxValue = tempInt;
                    }
                }
            }

            // If the listed entries are 3.xml, 7.xml and notes.txt, maxValue ends at 7 and the
            // pre-increment gives 8.xml. The next dump reuses neither existing name.
            resultFile = $"{++maxValue}.xml";

            return Path.Combine(folderPath, resultFile);
        }

        /// <summary>
        /// Zero doubles as "no cloud". CloudId also returns 0 when no server matches, so that
        /// result compares equal to this constant.
        /// </summary>
        public const int INVALID_CLOUD_ID = 0;

        /// <summary>
        /// Created on first use in GetFileTypeSummary. It then keeps its loaded table for the life
        /// of this instance.
        /// </summary>
        private AppTypes m_appTypes;

        /// <summary>
        /// Backing flag for UseCachedCriteria. It is read only by the two-argument GetCriteria.
        /// </summary>
        private bool m_useCachedCriteria = false;
        /// <summary>
        /// When true, the list-based SendInsertRequest asks InsertDocs to commit as part of the
        /// insert.
        /// </summary>
        private bool m_commitInline = false;
        public bool UseCachedCriteria
        {
            get { return m_useCachedCriteria; }
            set
            {
                // Each time this is set to true, a fresh dictionary replaces any earlier cache, so
                // criteria built before are dropped. Setting it to false keeps the dictionary, but
                // GetCriteria then stops reading or filling it.
                m_useCachedCriteria = value;
                if (m_useCachedCriteria)
                {
                    m_containerTocriteriaDict = new Dictionary<int, SolrReviewsetSearchCriteria>();
                }
            }
        }

        /// <summary>
        /// Maps container id to the criteria first built for it. A cached criteria keeps the server
        /// list it was first created with, even if later calls pass different servers.
        /// </summary>
        private Dictionary<int, SolrReviewsetSearchCriteria> m_containerTocriteriaDict;

        /// <summary>
        /// Guards the one-time lazy read of m_isEnabled.
        /// </summary>
        private static object gLock = new object();
        /// <summary>
        /// Null means the global parameter has not been read yet. Once set, it is never reset in
        /// this process.
        /// </summary>
        private static bool? m_isEnabled = null;

        /// <summary>
        /// Ensures an analytics role cloud exists for the destination client. The userId and
        /// userGUID are passed through to the cloud creation call.
        /// </summary>
        public static bool EnableCore(int userId, string userGUID = "")
        {
            // CloudId looks for a server whose client id is the destination client; a match means
            // the cloud already exists.
            if (CloudId != INVALID_CLOUD_ID)
            {
                return true; // nothing to do, enabled already
            }

            int clientId = WebUtilities.getDestinationClientID();
            bool success = true;
            AppMsg.GenericResp createRoleResp = null;
            string indexPath = new dmFastServer().GetDefaultAnalyticsIndexPath(clientId);

            // gCreateCloudLock is shared with any other index-cloud creation, so only one creation
            // call runs at a time across the process.
            lock (gCreateCloudLock) // lock across all rsolr cloud creates as may create an index cloud
            {
                createRoleResp = pelvevel.biz.cloud.CloudUtils.CreateLegacyCloud(userId, userGUID, clientId, (int)roleType.ROLE_ANALYTICS, indexPath, 4096, 20000);
                // A null response or ERR_DUPLICATE_ANALYTICS_ROLE is treated as success; only
                // other non-success codes clear the flag.
                if ((createRoleResp != null) && (createRoleResp.errorCode != (int)EVErrorCode.ERR_SUCCESS) && (createRoleResp.errorCode != (int)EVErrorCode.ERR_DUPLICATE_ANALYTICS_ROLE))
                {
                    EvDebugHelper.getLogger().DebugLvl("ReviewSetIndexStore::EnableCore", 1, "Could not create analytics role for review set on media agent.");
                    success = false;
                }
            }

            return success || CloudId == INVALID_CLOUD_ID;
        }

        /// <summary>
        /// Inserts the items in solr
        /// </summary>
        public CVSearchResp InsertItems(DM2ContentIndexingDataContract.ContainerItemOpearationReq req)
        {
            // A null request is logged and yields null rather than a response object.
            if(req == null)
            {
                EvDebugHelper.getLogger().DebugLvl("ReviewSetIndexStore:InsertItems", 1, "Input request is null");
                return null;
            }
            // The user GUID, when present, is forwarded so that a cloud created on demand is tied
            // to the requesting user.
            EnableCore(0, req.userInfo != null ? req.userInfo.userGuid : string.Empty);

            DM2ContentIndexingDataContract.GResultItems resultItems = req.resultItems;

            // Nothing to insert: returns null without contacting any server.
            if(resultItems == null || resultItems.resultItem == null || resultItems.resultItem.Count == 0)
            {
                return null;
            }

            List<GResultItem> dm2Items = new List<GResultItem>(resultItems.resultItem.Count);

            foreach(var item in resultItems.resultItem)
            {
                // Converts each data-contract item to the internal GResultItem shape. The list
                // keeps the input order, which matters because later server lookup uses the first
                // item's cloud id.
                GResultItem dm2Item = pelvevel.biz.common.GenericConverter.Convert(item, item.GetType(), typeof(GResultItem)) as GResultItem;
                dm2Items.Add(dm2Item);
            }

            // Passes both the destination container and the originating container. GetCIServers
            // uses the originating one to recognise case-based sources.
            return SendInsertRequest(dm2Items, req.container, req.orgContainer, req.userInfo);
        }

        /// <summary>
        /// Variant with no originating container and no user info; the list-based SendInsertRequest
        /// then falls back to the logged-in user. This overload does not call EnableCore.
        /// </summary>
        public CVSearchResp InsertItems(DM2ContentIndexingDataContract.GResultItems gItems, DM2ContentIndexingDataContract.Container destContainer)
        {
            // Treats an empty list as nothing to insert; gItems.resultItem is assumed to be
            // non-null.
            if(gItems == null || gItems.resultItem.Count == 0)
            {
                return null;
            }

            List<GResultItem> dm2Items = new List<GResultItem>(gItems.resultItem.Count);

            foreach(var item in gItems.resultItem)
            {
                GResultItem dm2Item = pelvevel.biz.common.GenericConverter.Convert(item, item.GetType(), typeof(GResultItem)) as GResultItem;
                dm2Items.Add(dm2Item);
            }

            return SendInsertRequest(dm2Items, destContainer, null, null);
        }

        /// <summary>
        /// Inserts the items in solr
        /// </summary>
        public CVSearchResp InsertItems(DM2ContentIndexingDataContract.ContainerItemOpearationReq req, int limit, int offset, bool commit)
        {
            if(req == null)
            {
                EvDebugHelper.getLogger().DebugLvl("ReviewSetIndexStore:InsertItems(2)", 1, "Input request is null");
                return null;
            }
            EnableCore(0, req.userInfo != null ? req.userInfo.userGuid : string.Empty);

            // Hands the whole request on, so the items come from running its embedded search page
            // by page (limit and offset) rather than from an explicit list.
            return SendInsertRequest(req, limit, offset, commit);
        }

        /// <returns>-1 in case of any errors. 0 if container does not have any migratable results exist. 1..n the total number of records inserted on success.</returns>
        public int CopyItemsFromDb(int userId, string containerGuid, string lastResultSetId, int dbBatchSize, int solrBatchSize)
        {
            // Returns -1 on any failure, 0 when the first database fetch is empty, and otherwise
            // the running sum of inserted plus skipped items across all batches.
            EvDebugHelper.getLogger().DebugLvl("ReviewSetIndexStore:CopyItemsFromDb", 2, "containerGuid: [{0}], lastResultSetId: [{1}], dbBatchSize: [{2}], solrBatchSize: [{3}]", containerGuid == null ? "null" : containerGuid, lastResultSetId == null ? "null" : lastResultSetId, dbBatchSize, solrBatchSize);

            if (string.IsNullOrEmpty(containerGuid))
            {
                EvDebugHelper.getLogger().DebugLvl("ReviewSetIndexStore:CopyItemsFromDb", 1, "Invalid containerGuid, it is null or empty.");
                return -1;
            }

            dmContainer c = new dmContainer();

            Container con = c.GetContainer(containerGuid);
            if (con == null)
            {
                EvDebugHelper.getLogger().DebugLvl("ReviewSetIndexStore:CopyItemsFromDb", 1, "Did not find any container with guid = [{0}]", containerGuid);
                return -1;
            }
            EvDebugHelper.getLogger().DebugLvl("ReviewSetIndexStore:CopyItemsFromDb", 2, "Container name for containerguid [" + con.containerGuid + "] found: [" + con.containerName + "]");
            // Fetches up to dbBatchSize items that follow lastResultSetId. The loop below
            // refetches with the checkpoint that InsertMigratedItems advances, so each round picks
            // up after the last inserted batch.
            IList<MigrationItem> migrationItems = c.GetItemsForContainer(containerGuid, lastResultSetId, dbBatchSize);

            //we will pass along this container to the insert code to make sure no roundtrip results in failure.
            List<KeyValuePair<string, string>> customParams = new List<KeyValuePair<string, string>>();
            customParams.Add(new KeyValuePair<string, string>("itemver", "2"));
            customParams.Add(new KeyValuePair<string, string>("contid", con.containerId.ToString()));
            // The value sent is 17, the sum of the two flags labelled inline.
            customParams.Add(new KeyValuePair<string, string>("cistate", (1 /*PSI_ON_DISK*/ + 16 /*PSI_ARCHIVED*/).ToString()));

            int totalItemsInserted = 0;

            dmResultSet restoreResults = new dmResultSet();
            // Ends when a fetch returns no items, or on the first failure or exception.
            while (migrationItems.Count > 0)
            {
                int itemsInserted, itemsSkipped;
                int docIdsGenerated;
                string serverError;
                List<GResultItem> serverErrorItems;

                try
                {
                    // lastResultSetId is passed by ref, so a successful call moves the database
                    // cursor forward for the next GetItemsForContainer call.
                    bool b = InsertMigratedItems(migrationItems, con, ref lastResultSetId, solrBatchSize, customParams, out itemsInserted, out itemsSkipped, out docIdsGenerated, out serverError, out serverErrorItems, false, userId);
                    if (!b)
                    {
                        EvDebugHelper.getLogger().DebugLvl("ReviewSetIndexStore:CopyItemsFromDb", 1, "Insertion of items for container [{0}] id:[{1}] to cloud-id:[{2}] failed. Migrating items for this container will be halted.", con.containerName, con.containerId, con.cloudId);

                        totalItemsInserted = -1;
                        break; //Do not continue migration, as we know there is something wrong that will continue to happen
                    }

                    // Removes this batch's result-info rows from the database, but only after the
                    // index insert reported success, so rows for a failed batch stay available for
                    // a later run.
                    restoreResults.DeleteResultInfoItems(migrationItems.Select(i => i.ResultSetInfoId));
                    // Skipped items are counted as handled too. For example, 95 inserted and 5
                    // skipped adds 100 to the total.
                    totalItemsInserted += itemsInserted + itemsSkipped;
                    EvDebugHelper.getLogger().DebugLvl("ReviewSetIndexStore:CopyItemsFromDb", 1, $"Summary: Inserted # {itemsInserted}, skipped # {itemsSkipped}, generated docids for # {docIdsGenerated} items in review set {con.containerName}. Input items # {migrationItems.Count}");

                    migrationItems = c.GetItemsForContainer(containerGuid, lastResultSetId, dbBatchSize);
                }
                catch(Exception ex)
                {
                    EvDebugHelper.getLogger().DebugLvl("ReviewSetIndexStore:CopyItemsFromDb", 1, "Insertion of items for container [{0}] id:[{1}] to cloud-id:[{2}] failed. Migrating items for this container will be halted.", con.containerName, con.containerId, con.cloudId);
                    EvDebugHelper.getLogger().logException("ReviewSetIndexStore:CopyItemsFromDb", ex);

                    // Any exception stops the migration of this container and reports -1, just
                    // like a false return.
                    totalItemsInserted = -1;
                    break; //Do not continue migration, as we know there is something wrong that will continue to happen
                }

            }
            return totalItemsInserted; //If we have not note migratable items in db for this container, we will reach here in the first iteration with totalItemsInserted returned as 0.
        }

        /// <summary>
        /// Fills item.documentId in place; an id that is already non-blank is left alone.
        /// </summary>
        private void GenerateDocumentId(GResultItem item)
        {
            int retryAttempt = 0;
            // The pre-increment makes retryAttempt 1, then 2, so CreateDocumentId is tried at most
            // twice.
            while (++retryAttempt < 3 && string.IsNullOrWhiteSpace(item.documentId))
            {
                item.documentId = pelvevel.biz.common.GenericUtils.CreateDocumentId(item.commcellNo, item.clientId, item.filePath, item.aFileId, item.aFileOffset);
            }

            // Fallback when generation produced nothing: the id is PSEUDO_GUID_START followed by a
            // lowercase string, so it still has the pseudo-GUID prefix.
            if (string.IsNullOrWhiteSpace(item.documentId))
            {
                if (!string.IsNullOrWhiteSpace(item.ResultItemID))
                {
                    // ResultItemID "AB-12-CD" becomes PSEUDO_GUID_START + "ab12cd"; dashes are
                    // removed and letters lowercased.
                    item.documentId = string.Format("{0}{1}", IndexUtil.PSEUDO_GUID_START, item.ResultItemID?.Replace("-", string.Empty).ToLower());
                }
                else
                {
                    // With no ResultItemID, a random GUID is used. Unlike the branch above, its
                    // dashes are kept.
                    item.documentId = string.Format("{0}{1}", IndexUtil.PSEUDO_GUID_START, Guid.NewGuid().ToString().ToLower());
                }
            }
        }

        /// <summary>
        /// Returns true when every batch was accepted or when items is empty. On success,
        /// lastMigratedResultSetId holds the ResultSetId of the last item sent. On failure it still
        /// holds the last batch that succeeded, batchErrorItems holds the unsent batch, and
        /// batchErrorXml holds its XML. The useCsvInsert argument is not read here.
        /// </summary>
        public bool InsertMigratedItems(IList<MigrationItem> items, Container container, ref string lastMigratedResultSetId, int insertBatchSize, List<KeyValuePair<string, string>> customParams, out int itemsInserted, out int itemsSkipped, out int docIdsGenerated, out string batchErrorXml, out List<GResultItem> batchErrorItems, bool useCsvInsert, int userId)
        {
            EvDebugDM2Wrapper logger = EvDebugHelper.getLogger();

            // All out values are set before any early return, so callers always receive defined
            // counts.
            itemsInserted = itemsSkipped = docIdsGenerated = 0;
            batchErrorXml = null;
            batchErrorItems = null;
            List<string> docIds = null;

            if (items == null || items.Count == 0)
            {
                logger.DebugLvl("ReviewSetIndexStore:InsertMigratedItems", 1, "Found no items to migrate.");
                return true; //Not an error, when there are no items to migrate
            }
            if (container == null)
            {
                logger.DebugLvl("ReviewSetIndexStore:InsertMigratedItems", 1, "Cannot migrate item, container is null.");
                return false;
            }
            // Migration needs a cloud already assigned to the container; this path does not look
            // one up.
            if (container.cloudId == INVALID_CLOUD_ID)
            {
                logger.DebugLvl("ReviewSetIndexStore:InsertMigratedItems", 1, "Cannot migrate item, container does not have a valid cloud-Id.");
                return false;
            }

            // Called only after validation, with the numeric user id and no GUID.
            EnableCore(userId);
            string userGuid = dmSecurity.getUserGuidFromUserId(userId);
            dmResultSet dmResults = new dmResultSet();
            int documentIndex = 0;

            StringBuilder sb = new StringBuilder();
            List<GResultItem> itemsToSend = new List<GResultItem>();

            docIds = new List<string>();

            try
            {
                // When this registry setting is true, it is passed as the commit argument of
                // SendInsertRequest. That call then commits and also checks, by searching, that
                // each document landed.
                bool enableVerification = dmConf.GetWebSearchServerRegistrySettingAsBoolean("EnableRestoreToReviewSetDataVerification", false);

                foreach (var item in items)
                {
                    // Converts the stored migration payload into a GResultItem; the original
                    // MigrationItem is not changed.
                    GResultItem newItem = pelvevel.biz.common.GenericConverter.Convert(item.Item, item.Item.GetType(), typeof(GResultItem)) as GResultItem;

                    // Items that arrive without a document id get one generated and written back
                    // to the database before they are sent, so the database and the index agree on
                    // the id.
                    if (string.IsNullOrWhiteSpace(newItem.documentId))
                    {
                        using (new pelvevel.biz.common.TimerLog(logger, "ReviewSetIndexStore:InsertMigratedItems", 3, "DocumentId generation and process completed", true))
                        {
                            GenerateDocumentId(newItem);

                            logger.DebugLvl("ReviewSetIndexStore:InsertMigratedItems", 4, "Item with resultSetId " + item.ResultSetId + " does not have a documentId. New docId generated is: [" + newItem.documentId + "].");

                            // A missing ResultSetId or an empty generated id is only logged. The
                            // item is still added to the batch below, unlike a failed database
                            // update, which aborts the whole call.
                            if (string.IsNullOrWhiteSpace(item.ResultSetId))
                            {
                                logger.Error("ReviewSetIndexStore:InsertMigratedItems", "No resultsetid for item with meta-data: " + GetGResultItemLogString(newItem));
                            }
                            else if (string.IsNullOrWhiteSpace(newItem.documentId))
                            {
                                logger.Error("ReviewSetIndexStore:InsertMigratedItems", "Generated documentid is empty for item with meta-data: " + GetGResultItemLogString(newItem));
                            }
                            else if (!dmResults.UpdateDocumentId(item.ResultSetId, newItem.documentId))
                            {
                                logger.DebugLvl("ReviewSetIndexStore:InsertMigratedItems", 1, "Failed to update documentId [{0}] for resultSetId [{1}] in db", newItem.documentId, item.ResultSetId);
                                // Returning from inside the try still runs the finally block,
                                // which logs the ids collected so far.
                                return false;
                            }
                            else
                            {
                                docIds.Add(newItem.documentId);
                                logger.DebugLvl("ReviewSetIndexStore:InsertMigratedItems", 10, "DocId generated [{0}] for item with ResultSetId [{1}] has been updated to database successfully.", newItem.documentId, item.ResultSetId);
                                docIdsGenerated++;
                            }
                        }
                    }
                    else
                    {
                        docIds.Add(newItem.documentId);
                        logger.DebugLvl("ReviewSetIndexStore:InsertMigratedItems", 10, "Valid DocId [" + newItem.documentId + "] already exists for item with ResultSetId [" + item.ResultSetId + "]");
                    }

                    // Every converted item is queued, including those whose id could not be stored
                    // in the database.
                    itemsToSend.Add(newItem); //Ignore any results with issues.
                    documentIndex++;
                    // Flushes whenever the count reaches a multiple of insertBatchSize. With 250
                    // items and a size of 100, batches go at items 100 and 200, and the remaining
                    // 50 go in the residual send below.
                    if ((documentIndex % insertBatchSize) == 0)
                    {
                        logger.DebugLvl("ReviewSetIndexStore:InsertMigratedItems", 2, "Insert batch size [{0}] reached. Sending items for insertion.", insertBatchSize);

                        // Set before the send so that, if the batch fails, the caller still sees
                        // which items were in it.
                        batchErrorItems = itemsToSend;
                        int batchInserted, batchSkipped;
                        // On success the batch XML out value comes back null; on failure it keeps
                        // the generated XML.
                        var resp = SendInsertRequest(itemsToSend, container, customParams, out batchInserted, out batchSkipped, out batchErrorXml, enableVerification);
                        // On success the checkpoint moves to this item, which is the last one in
                        // the batch just sent.
                        if (resp.errList == null || resp.errList.Count == 0)
                        {
                            //Save checkpoint. The insert batch has succeeded, we should not need to send these items anymore
                            lastMigratedResultSetId = item.ResultSetId; //Frequent serialization to persist progress.
                            // The queue is cleared so the next batch starts empty, and the counts
                            // add up only the batches that succeeded.
                            logger.DebugLvl("ReviewSetIndexStore:InsertMigratedItems", 4, "Migration items inserted successfully. Last resultSetID is [{0}]", lastMigratedResultSetId);
                            itemsToSend.Clear();
                            itemsInserted += batchInserted;
                            itemsSkipped += batchSkipped;
                            batchErrorItems = null;
                        }
                        else
                        {
                            // Only the first error code is logged; any earlier successful batches
                            // stay committed, and the checkpoint reflects them.
                            int statusCode = (resp.errList != null && resp.errList.Count > 0) ? resp.errList[0].errorCode : 0;

                            logger.DebugLvl("ReviewSetIndexStore:InsertMigratedItems", 1, "Failed to insert items. Status code is [{0}]", statusCode);
                            return false;
                        }
                    }
                }

                // Sends whatever is left after the last full batch. If the item count was an exact
                // multiple of the batch size, this block is skipped and the method reaches the
                // final return true.
                if (itemsToSend.Count > 0)
                {
                    logger.DebugLvl("ReviewSetIndexStore:InsertMigratedItems", 2, $"Sending # {itemsToSend.Count} items in current batch for insertion.");
                    batchErrorItems = itemsToSend;
                    int batchInserted, batchSkipped;
                    var resp = SendInsertRequest(itemsToSend, container, customParams, out batchInserted, out batchSkipped, out batchErrorXml, enableVerification);
                    if (resp.errList == null || resp.errList.Count == 0)
                    {
                        // The residual batch always ends with the last input item, so the
                        // checkpoint becomes that item's ResultSetId.
                        lastMigratedResultSetId = items[items.Count - 1].ResultSetId; //Frequent serialization to persist progress.
                        logger.DebugLvl("ReviewSetIndexStore:InsertMigratedItems", 2, "Residual migration items inserted successfully. Last resultSetID is [{0}]", lastMigratedResultSetId);
                        itemsToSend.Clear();
                        itemsInserted += batchInserted;
                        itemsSkipped += batchSkipped;
                        batchErrorItems = null;
                        return true;
                    }

                    int errorCode = (resp.errList != null && resp.errList.Count > 0) ? resp.errList[0].errorCode : 0;
                    logger.DebugLvl("ReviewSetIndexStore:InsertMigratedItems", 1, "Failed to insert migration items. Status code is [{0}]", errorCode);
                    batchErrorItems = itemsToSend;
                    return false;
                }
            }
            finally
            {
                // docIds holds every id seen before the method exited, whether it failed or
                // succeeded; it is not limited to the ids that were indexed.
                if (docIds != null && docIds.Count > 0)
                {
                    logger.DebugLvl("ReviewSetIndexStore:InsertMigratedItems", 2, "Successfully pushed items to review set [" + container.containerName + "].. DocumentIDs: [" + StringUtil.ToCommaSepValue(docIds, i => i.ToString()) + "]");
                }
                else
                {
                    logger.DebugLvl("ReviewSetIndexStore:InsertMigratedItems", 2, "Unable to push any items in this batch for review set [" + container.containerName + "].. Container Guid: [" + container.containerGuid + "]");
                }
            }

            // Reached when items divided exactly into full batches and all of them succeeded.
            return true;
        }

        public DM2ContentIndexingDataContract.CVSearchResp GetItems(DM2ContentIndexingDataContract.CVSearchReq request)
        {
            // Ensures the cloud exists before searching. The search itself is fully delegated to
            // ReviewSetSearchImpl.
            EnableCore(0, request.userInformation == null ? string.Empty : request.userInformation.userGuid);

            ReviewSetSearchImpl searchImpl = new ReviewSetSearchImpl();
            return searchImpl.Search(request);
        }

        /// <summary>
        /// Deletes the items in solr
        /// </summary>
        public int DeleteItems(string userGUID, DM2ContentIndexingDataContract.GResultItems gItems, DM2ContentIndexingDataContract.Container container)
        {
            // EnableCore runs even when there is nothing to delete.
            EnableCore(0, userGUID);

            // Returns 0 deleted when the list is null or empty, without calling the server.
            if (gItems == null || gItems.resultItem == null || gItems.resultItem.Count == 0)
            {
                return 0;
            }

            List<GResultItem> dm2Items = new List<GResultItem>(gItems.resultItem.Count);

            foreach (var item in gItems.resultItem)
            {
                GResultItem dm2Item = pelvevel.biz.common.GenericConverter.Convert(item, item.GetType(), typeof(GResultItem)) as GResultItem;
                dm2Items.Add(dm2Item);
            }

            // Only the documentId of each converted item is used by the delete.
            return SendDeleteRequest(dm2Items, container);
        }


        /// <summary>
        /// Deletes the container id in solr
        /// </summary>
        public int DeleteItems(string userGUID, DM2ContentIndexingDataContract.Container container)
        {
            EnableCore(0, userGUID);

            // Deletes by container id alone, with no document list, through the criteria's
            // DeleteDocs.
            return SendDeleteRequest(container);
        }

        public void Commit(DM2ContentIndexingDataContract.Container container)
        {
            SendCommitRequest(container);
        }

        public bool DeleteContainer(DM2ContentIndexingDataContract.Container container)
        {
            return SendDeleteContainerRequest(container);
        }

        /// <summary>
        /// Returns two buckets, "Email" and "File", each with a count and a size summed from the
        /// container's app-type stats. Both buckets are always present, even when empty.
        /// </summary>
        public Dictionary<string, FileTypeSummary> GetFileTypeSummary(DM2ContentIndexingDataContract.Container container, string userGuid)
        {
            EnableCore(0, userGuid);

            //Get facet query for subclient id for this container id
            CVSearchResp facetResp = GetCriteria(container).GetAppTypeSummary(container.containerId);

            // These zero-valued entries are the result whenever the facet response lacks stats,
            // groups or group items.
            Dictionary<string, FileTypeSummary> defaultRes = new Dictionary<string, FileTypeSummary>();
            defaultRes.Add("Email", new FileTypeSummary() { TotalCount = 0, TotalSize = 0 });
            defaultRes.Add("File", new FileTypeSummary() { TotalCount = 0, TotalSize = 0 });

            var statsResults = facetResp.facetResults.statsResult;
            if (statsResults == null || statsResults.Count == 0)
            {
                EvDebugHelper.getLogger().DebugLvl("ReviewSetIndexStore:GetFileTypeSummary", 1, "No statsResult found");
                return defaultRes;
            }

            if (statsResults[0].statsGroup == null || statsResults[0].statsGroup.Count == 0)
            {
                EvDebugHelper.getLogger().DebugLvl("ReviewSetIndexStore:GetFileTypeSummary", 1, "No statsGroup found");
                return defaultRes;
            }

            // Only the first stats result and its first group are read.
            var groupItems = statsResults[0].statsGroup[0].groupItem;

            if (groupItems == null || groupItems.Count == 0)
            {
                EvDebugHelper.getLogger().DebugLvl("ReviewSetIndexStore:GetFileTypeSummary", 1, "No groupItems found");
                return defaultRes;
            }

            // The app-type table is loaded once per instance and then reused for every group.
            if (m_appTypes == null)
            {
                m_appTypes = new AppTypes();
            }

            foreach (var item in groupItems)
            {
                // Group names are expected to be numeric app-type ids; int.Parse throws on
                // anything else.
                int id = int.Parse(item.groupItemName);

                // A null count counts as 0. The sum is cast to long, which drops any fraction:
                // 1024.7 becomes 1024.
                long count = item.statistics.count ?? 0;
                long size = (long)item.statistics.sum;
                // Anything that is not an email type, including unknown ids, is added to the File
                // bucket.
                if (m_appTypes.IsEmailType(id))
                {
                    defaultRes["Email"].TotalCount += count;
                    defaultRes["Email"].TotalSize += size;
                }
                else
                {
                    defaultRes["File"].TotalCount += count;
                    defaultRes["File"].TotalSize += size;
                }
            }

            return defaultRes;
        }

        /// <summary>
        /// Mutable totals; GetFileTypeSummary adds to them in place through the dictionary.
        /// </summary>
        public class FileTypeSummary
        {
            public long TotalCount;
            public long TotalSize;
        }

        /// <summary>
        /// Resolves the cloud for the destination client from the static server list in
        /// ReviewSetSearchImpl. Because this is recomputed on every read, a cloud created by
        /// EnableCore becomes visible once that list includes it.
        /// </summary>
        public static int CloudId
        {
            get
            {
                // No servers known at all: report no cloud.
                if (ReviewSetSearchImpl.AllServers == null || ReviewSetSearchImpl.AllServers.Count == 0)
                {
                    return INVALID_CLOUD_ID;
                }
                int cId = 0;
                int clid = WebUtilities.getDestinationClientID();
                // The first server whose clientId matches wins; if none match, cId stays 0, which
                // equals INVALID_CLOUD_ID.
                foreach (var server in ReviewSetSearchImpl.AllServers)
                {
                    if (server.clientId == clid)
                    {
                        cId = server.cloudID;
                        break;
                    }
                }
                return cId;
            }
        }

        /// <summary>
        /// Lazy lookup of app-type ids, each classed as file or mail, loaded from the database on
        /// first query.
        /// </summary>
        public class AppTypes
        {
            /// <summary>
            /// Set after the first Load whether or not it succeeded, so a failed or empty load is
            /// not retried by this instance.
            /// </summary>
            bool m_loaded;

            /// <summary>
            /// Maps an app-type id to APPTYPE_FILE or APPTYPE_MAIL. Ids flagged as neither are not
            /// stored, so both queries return false for them.
            /// </summary>
            readonly Dictionary<int, int> m_appTypes = new Dictionary<int, int>();

            const int APPTYPE_FILE = 1;
            const int APPTYPE_MAIL = 2;

            public bool IsFileType(int appTypeId)
            {
                if (!m_loaded)
                {
                    Load();
                    m_loaded = true;
                }

                // An unknown id returns false rather than throwing.
                return m_appTypes.ContainsKey(appTypeId) && (m_appTypes[appTypeId] == APPTYPE_FILE);
            }

            public bool IsEmailType(int appTypeId)
            {
                if (!m_loaded)
                {
                    Load();
                    m_loaded = true;
                }

                return m_appTypes.ContainsKey(appTypeId) && (m_appTypes[appTypeId] == APPTYPE_MAIL);
            }

            void Load()
            {
                try
                {
                    // Rows are read through the IsEmailAppType, IsFileAppType and AppTypeId
                    // columns below.
                    System.Data.DataTable dt = new dmAppTypes().GetAppTypes();
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        EvDebugHelper.getLogger().DebugLvl("AppTypes::Load", 1, "No app-types found");
                    }

                    // Any exception in this loop, such as a repeated AppTypeId rejected by
                    // Dictionary.Add, is caught below; rows after that point are then not loaded.
                    foreach (System.Data.DataRow dr in dt.Rows)
                    {
                        // The email flag is checked first, so a row flagged both email and file is
                        // stored as mail.
                        if ((bool)dr["IsEmailAppType"])
                        {
                            m_appTypes.Add((int)dr["AppTypeId"], APPTYPE_MAIL);
                        }
                        else if ((bool)dr["IsFileAppType"])
                        {
                            m_appTypes.Add((int)dr["AppTypeId"], APPTYPE_FILE);
                        }
                    }
                }
                catch (Exception e)
                {
                    EvDebugHelper.getLogger().DebugLvl("AppTypes::Load", 1, "Exception while loading app-types {0}", e);
                }
            }
        }

        private void AppendField(StringBuilder sb, string field, object value)
        {
            sb.AppendFormat("<field name=\"{0}\">{1}</field>", field, value);
        }

        /// <summary>
        /// Builds one Solr XML &lt;add&gt; document containing a &lt;doc&gt; per item that has a
        /// content id. Items without one are skipped and counted, so itemsInserted plus
        /// itemsSkipped always equals items.Count.
        /// </summary>
        private string GetXmlInsertString(IList<GResultItem> items, Container container, List<KeyValuePair<string, string>> customParams, out int itemsInserted, out int itemsSkipped)
        {
            itemsInserted = itemsSkipped = 0;
            StringBuilder addXmlBuilder = new StringBuilder("<add>");

            // Changes for introducing configurable indexing scheme.
            IQueryLayer webSearch = QueryLayerFactory.GetQueryLayer(SearchProvider.RSOLR, QueryLayerType.Normal);
            // The field set for each item comes from the RSOLR normal query layer, not from this
            // class.
            foreach (GResultItem item in items)
            {
                Dictionary<string, string> indexingParams = webSearch.GetIndexingNameValues(item);
                // An item without FN_CONTENTID produces no <doc> at all.
                if (!indexingParams.ContainsKey(IndexUtil.FN_CONTENTID))
                {
                    EvDebugHelper.getLogger().DebugLvl("ReviewSetIndexStore:GetXmlInsertString", 1, $"No content id found in Container # [{container.containerId}] for item with details: {GetGResultItemLogString(item)}");
                    itemsSkipped++;
                    continue;
                }
                addXmlBuilder.Append("\t<doc>");
                // Add in custom overriding params from user.
                foreach (KeyValuePair<string, string> customparam in customParams)
                {
                    // Custom params only fill gaps: if the indexing scheme already yields a key
                    // such as contid, the scheme's value is kept and the custom one is ignored.
                    if (!indexingParams.ContainsKey(customparam.Key))
                    {
                        indexingParams.Add(customparam.Key, customparam.Value);
                    }
                }

                foreach (string indexkey in indexingParams.Keys)
                {
                    // Each value goes through Helpers.EncodeStringInCDATA; field names are written
                    // as they are.
                    addXmlBuilder.AppendFormat("\t\t<field name=\"{0}\">{1}</field>", indexkey, Helpers.EncodeStringInCDATA(indexingParams[indexkey]));
                }
                addXmlBuilder.Append("\t</doc>");
                itemsInserted++;
            }

            // With no items, or all items skipped, the result is just "<add></add>".
            addXmlBuilder.Append("</add>");

            return addXmlBuilder.ToString();
        }

        /// <summary>
        /// Formats identifying fields of an item for log lines; it reads only the item and has no
        /// other effect.
        /// </summary>
        public static string GetGResultItemLogString(GResultItem item)
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendFormat("ArchiveFileId:[{0}], Offset:[{1}], Item Path:[{2}], Modified Time:[{3}], Size:[{4}], Guid:[{5}], SubClient Id:[{6}]", item.aFileId, item.aFileOffset, item.filePath, item.modifiedTime, item.sizeKB, item.turboGuid, item.appId);

            return builder.ToString();
        }

        // Changed to construct a CSV String instead of xmlstring.
        private string GetCsvInsertString(IList<GResultItem> items, Container container, List<KeyValuePair<string, string>> customParams, out int itemsInserted, out int itemsSkipped)
        {
            // Builds a comma-and-space separated text: a header row of field names, then one row
            // per item that has a content id.
            IQueryLayer webSearch = QueryLayerFactory.GetQueryLayer(SearchProvider.RSOLR, QueryLayerType.Normal);

            itemsInserted = itemsSkipped = 0;
            // Changes for introducing configurable indexing scheme.
            StringBuilder returnStringBuilder = new StringBuilder();
            // An empty or null list returns an empty string; both counts stay 0.
            if (items == null || items.Count == 0)
            {
                return string.Empty;
            }

            // Find all the fields to give in first row.
            Dictionary<string, string> indexingParams = webSearch.GetIndexingNameValues(items[0]);
            // The header keys come from the first item's indexing fields plus any custom params it
            // lacks.
            foreach (KeyValuePair<string, string> customparam in customParams)
            {
                if (!indexingParams.ContainsKey(customparam.Key))
                {
                    indexingParams.Add(customparam.Key, customparam.Value);
                }
            }
            foreach (KeyValuePair<string, string> customparam in customParams)
            {
                if (!indexingParams.ContainsKey(customparam.Key))
                {
                    indexingParams.Add(customparam.Key, customparam.Value);
                }
            }
            // For example, keys contentid, contid and cistate produce the header "contentid,
            // contid, cistate".
            foreach (string indexkey in indexingParams.Keys)
            {
                if (returnStringBuilder.Length > 0)
                {
                    returnStringBuilder.Append(", ");
                }
                returnStringBuilder.Append(indexkey);
            }

            // We have the list of header columns, let's now start formatting the actual csv body of the file.
            foreach (GResultItem item in items)
            {

                // Each row is built from its own item's indexing fields, listed in that
                // dictionary's key order.
                indexingParams = webSearch.GetIndexingNameValues(item);

                if (!indexingParams.ContainsKey(IndexUtil.FN_CONTENTID))
                {
                    EvDebugHelper.getLogger().DebugLvl("ReviewSetIndexStore:GetXmlInsertString", 1, "No content id found for an item in ContainerId: [{0}]", container.containerId);
                    itemsSkipped++;
                    continue;
                }
                // Rows are separated by CRLF, and the separator is written before each row, so the
                // text never ends with a line break.
                returnStringBuilder.Append("\r\n");
                // Add in custom overriding params from user.
                foreach (KeyValuePair<string, string> customparam in customParams)
                {
                    if (!indexingParams.ContainsKey(customparam.Key))
                    {
                        indexingParams.Add(customparam.Key, customparam.Value);
                    }
                }

                // Values are joined with ", " and are written as they are.
                bool first = true;
                foreach (string indexkey in indexingParams.Keys)
                {
                    string param = indexingParams[indexkey];
                    if (first)
                    {
                        returnStringBuilder.Append(param);
                        first = false;
                    }
                    else
                    {
                        returnStringBuilder.AppendFormat(", {0}", param);
                    }
                }
                itemsInserted++;
            }

            return returnStringBuilder.ToString();
        }

        /// <summary>
        /// Sends one batch as an XML add to the container's cloud and returns the criteria's
        /// response. When commit is true, it also verifies the batch by search and, if that fails,
        /// dumps the XML to disk. itemsXml comes back null on success and keeps the sent XML when
        /// the response has errors.
        /// </summary>
        private CVSearchResp SendInsertRequest(IList<GResultItem> items, Container container, List<KeyValuePair<string, string>> customParams, out int itemsInserted, out int itemsSkipped, out string itemsXml, bool commit = false)
        {
            EvDebugDM2Wrapper logger = EvDebugHelper.getLogger();
            itemsSkipped = itemsInserted = 0;
            itemsXml = null;
            SolrReviewsetSearchCriteria cri = null;

            // A container with no cloud gets the cloud of the first server listed for its id. This
            // writes back into the caller's Container object.
            if (container.cloudId == 0)
            {
                container.cloudId = ReviewSetSearchImpl.GetServersForContainer(container.containerId)[0].cloudID;
            }

            // An empty result is only logged, and the criteria is still built with that list.
            List<CIServer> allServers = ReviewSetSearchImpl.GetServersForCloud(container.cloudId);

            if (allServers == null || allServers.Count == 0)
            {
                EvDebugHelper.getLogger().DebugLvl("ReviewSetIndexStore:SendInsertRequest", 1, "No RSolr servers found for cloud id: [{0}]", CloudId);
            }

            // May return a cached criteria when UseCachedCriteria is on, in which case its
            // original servers are used instead of allServers.
            cri = GetCriteria(container, allServers);

            // The XML is built once and reused for the send, for the dump and as the returned
            // itemsXml.
            itemsXml = GetXmlInsertString(items, container, customParams, out itemsInserted, out itemsSkipped);

            CVSearchResp resp = null;
            using (new pelvevel.biz.common.TimerLog(EvDebugHelper.getLogger(), "ReviewSetIndexStore:SendInsertRequest", 3, $"Inserting {items.Count} items to rsolr cloud: [{container.cloudId}] completed", true))
            {
                // commit is passed straight to InsertDocs, so the documents can be searched before
                // the check below runs.
                resp = cri.InsertDocs(itemsXml, container, commit);

                if (commit)
                {
                    logger.DebugLvl("ReviewSetIndexStore:SendInsertRequest", 2, "Verifying documents of current batch saved as expected..");
                    // Any document missing from the follow-up search adds one error to the
                    // response, which makes the caller treat the batch as failed.
                    Error err = checkDocumentsInReviewSet(container.containerId, items);
                    if (err != null)
                    {
                        resp.errList.Add(err);

                        //Try to debug something that should have succeeded and did not. Collect and dump some parameters for future debugging.
                        try
                        {
                            string containerIdOrGuid;
                            // The guid is preferred for the dump folder name; the numeric id is
                            // used only when there is no guid.
                            if(!string.IsNullOrEmpty(container.containerGuid))
                            {
                                containerIdOrGuid = container.containerGuid;
                            }
                            else
                            {
                                containerIdOrGuid = container.containerId.ToString();
                            }

                            // Each failed batch gets its own numbered file, for example
                            // .../ReviewSetInsertXML/<guid>/4.xml after 3.xml.
                            string restoreToReviewSetWebCacheFolder = ConstructPathToSaveReviewSetXML(containerIdOrGuid);
                            // Dump failures are caught and logged, so they never change the
                            // returned response.
                            CVFile.WriteAllText(restoreToReviewSetWebCacheFolder, itemsXml);
                            logger.DebugLvl("ReviewSetIndexStore:SendInsertRequest", 1, "ReviewSet meta-data xml dumped at path: [" + restoreToReviewSetWebCacheFolder + "], ReviewSet ID: [" + containerIdOrGuid + "]");
                        }
                        catch(Exception ex)
                        {
                            logger.Error("ReviewSetIndexStore:SendInsertRequest", "Unable to dump reviewset meta-data xml to web cache due to error: [" + ex.Message + "]");
                        }
                    }
                }

                // Clears itemsXml only when the response has no errors, including the one the
                // verification may have added.
                if (resp.errList == null || resp.errList.Count == 0)
                {
                    itemsXml = null;
                }
            }

            return resp;
        }

        /// <summary>
        /// Searches the container for the batch's document ids and returns null when all of them
        /// are found. Otherwise it returns an ERR_IS_REVIEWSET_ADD_ITEMS_FAILED error listing the
        /// missing ids.
        /// </summary>
        private Error checkDocumentsInReviewSet(int containerId, IList<GResultItem> items)
        {
            EvDebugDM2Wrapper logger = EvDebugHelper.getLogger();
            bool success = true;
            Error error = null;

            // Ids on both sides are lowercased before comparing, so "ABC" sent and "abc" returned
            // count as a match.
            List<string> docIds = items.Select(i => i.documentId?.ToLower()).ToList();//Make sure we are comparing at core-level, same case for guids.

            var req = ReviewSetSearchImpl.GetSearchRequest(docIds, containerId);
            if (req.searchProcessingInfo == null)
            {
                req.searchProcessingInfo = new SearchProcessingInfo();
            }

            if (req.searchProcessingInfo.queryParams == null)
            {
                req.searchProcessingInfo.queryParams = new List<SearchParameters>();
            }

            // Limits returned fields to CONTENTID, which keeps the verification response small.
            SearchParameters contentReturnParam = new SearchParameters() { param = "RESPONSE_FIELD_LIST", value = "CONTENTID"}; //Reduce data transfer from solr to our web server. Assume contentid to be unique.

            req.searchProcessingInfo.queryParams.Add(contentReturnParam);

            ReviewSetSearchImpl searchImpl = new ReviewSetSearchImpl();

            var resp = searchImpl.Search(req);
            // An empty or null result is treated as every document missing.
            if (resp?.searchResult?.resultItem?.Count > 0)
            {
                HashSet<string> docIdsCol = new HashSet<string>();

                foreach (var searchResultItem in resp.searchResult.resultItem)
                {
                    if (!string.IsNullOrWhiteSpace(searchResultItem.documentId))
                    {
                        docIdsCol.Add(searchResultItem.documentId.ToLower());
                    }
                }

                StringBuilder sb = new StringBuilder();

                bool comma = false;

                // Walks the ids that were sent, not the ids returned: sent a, b, c with a and c
                // returned gives the message "Documents failed to insert: [b]".
                foreach (string resultItemDocIdFromSolrResponse in docIds)
                {
                    if (!docIdsCol.Contains(resultItemDocIdFromSolrResponse))
                    {
                        success = false;
                        if (comma) //Don't puts commas till first time we append
                        {
                            sb.Append(",");
                        }
                        else
                        {
                            comma = true;
                        }
                        sb.Append(resultItemDocIdFromSolrResponse);
                    }
                }

                if (!success)
                {
                    error = new Error() { errorCode = (int)EVErrorCode.ERR_IS_REVIEWSET_ADD_ITEMS_FAILED, errLogMessage = "Documents failed to insert: [" + sb.ToString() + "]" };
                    logger.Error("ReviewSetIndexStore:checkDocumentsInReviewSet", error.errLogMessage);
                }
            }
            else
            {
                // No hits at all: the message lists every sent id rather than comparing them one
                // by one.
                success = false;
                error = new Error() { errorCode = (int)EVErrorCode.ERR_IS_REVIEWSET_ADD_ITEMS_FAILED, errLogMessage = "All documents in this request failed to insert: DocIDs: [" + StringUtil.ToCommaSepValue(docIds, i => i) + "]" };
                logger.Error("ReviewSetIndexStore:checkDocumentsInReviewSet", error.errLogMessage);
            }

            if (success)
            {
                logger.DebugLvl("ReviewSetIndexStore:checkDocumentsInReviewSet", 2, "All documents saved as expected for current batch");
            }

            return error;
        }

        public static string GetFullCIServerUrl(CIServer s)
        {
            if (s == null)
            {
                EvDebugHelper.getLogger().DebugLvl("GetFullCIServerUrl", 1, "Null CIServer passed");
                return null;
            }
            return string.Format("http://{0}:{1}/solr", s.hostName, s.basePort);
        }

        /// <summary>
        /// Returns an empty string when documentId is empty or the cloud has no servers. Otherwise
        /// it returns a view-source servlet URL on the first server, with the document id and a
        /// fixed query and return type.
        /// </summary>
        static public string BuildViewSourceURL(string documentId, int cloudId)
        {
            string viewSourceURL = string.Empty;
            List<CIServer> ciServers = pelvevel.biz.dataService.CIServerImpl.getCIServersByCloudId(cloudId);
            int ciServerCount = ciServers != null ? ciServers.Count : 0;
            if ((!string.IsNullOrEmpty(documentId)) && 0 < ciServerCount)
            {
                viewSourceURL = string.Format("http://{0}:{1}/viewsourceservlet?docid={2}&juniper=query.ANY(*)&returntype=xml", ciServers[0].hostName, ciServers[0].basePort, documentId);
                // Append replica,if cloud has more than one index server.
                if (1 < ciServerCount)
                {
                    // With servers h1:80 and h2:81, this appends "&nodes=h1:80/solr,h2:81/solr";
                    // the first server appears both as the host and in the list.
                    viewSourceURL = viewSourceURL + string.Format("&nodes={0}", string.Join(",", ciServers.Select(server => string.Format("{0}:{1}/{2}", server.hostName, server.basePort, "solr"))));
                }
                pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("ReviewSetIndexStore::BuildViewSourceURL", 10, "View source URL Built: [{0}]", viewSourceURL); // should avoid objects in the params
            }
            else
            {
                // should avoid objects in the params
                pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("ReviewSetIndexStore::BuildViewSourceURL", 5, "DocId: [{0}]. CIServers count = {1} for cloudid {2}", documentId, ciServerCount, cloudId);
            }
            return viewSourceURL;
        }
        private string GetFullRSolrServerUrl(string url, int containerId)
        {
            if (string.IsNullOrEmpty(url))
            {
                return url;
            }

            string coreName = ReviewSetSearchImpl.GetCoreName(containerId);
            if (!url.EndsWith("/"))
            {
                url += string.Format("/solr/{0}", coreName);
            }
            else
            {
                url += string.Format("solr/{0}", coreName);
            }
            return url;
        }

        /// <summary>
        /// Overwrites cIServerURL on each server object in place and returns the same list. Any
        /// other holder of these objects sees the change.
        /// </summary>
        private List<CIServer> EnsureFullCIServerUrl(List<CIServer> ciServers)
        {
            if (ciServers == null || ciServers.Count == 0)
            {
                return ciServers;
            }

            foreach (CIServer c in ciServers)
            {
                c.cIServerURL = GetFullCIServerUrl(c);
            }
            return ciServers;
        }

        /// <summary>
        /// Returns null, and logs, for a null or empty list; otherwise the servers of the first
        /// item's cloud.
        /// </summary>
        private List<CIServer> GetCIServersForItems(List<GResultItem> items)
        {
            if (items == null || items.Count == 0)
            {
                EvDebugHelper.getLogger().DebugLvl("ReviewSetIndexStore::GetCIServersForItems", 1, "GResultItem list is [{0}]", items == null ? "null" : "Empty");
                return null;
            }

            //CIServers depend on the cloud id of the items being modified, not the items being modified themselves.
            //Therefore, we do not (and shouldn't) have any iteration here, we should use the first item to figure out the cloud
            //he nature of impl of method here should not be changed to impact how this method is used all across the code base.
            return CIServerImpl.getCIServersByCloudId(items[0].cloudId);
        }

        /// <summary>
        /// Read by GetCIServers for index-server clouds; INVALID there means PRIMARY.
        /// </summary>
        public SiteMode CurrentSiteMode { get; set; }

        //For caller convenience sending both container and originatingContainer. Only one is expected to have valid information.
        private List<CIServer> GetCIServers(List<GResultItem> items, DM2ContentIndexingDataContract.Container originatingContainer, DM2ContentIndexingDataContract.UserInfo userInfo = null)
        {
            // Returns the servers used to read the source items, by one of three routes:
            // per-container servers with core URLs when the originating container is a case, an
            // index-server lookup filtered by the items' subclients, or plain servers of the first
            // item's cloud.
            EvDebugDM2Wrapper logger = EvDebugHelper.getLogger();

            logger.DebugLvl("ReviewSetIndexStore::GetCIServers", 5, "items: [{0}], originatingContainer: [{1}] ", items == null ? "null" : items.Count.ToString(), originatingContainer == null ? "null" : originatingContainer.containerId + " type " + originatingContainer.containerType);

            List<CIServer> returnServers = null;

            // Case route: requires a positive id. Every server for the case container is copied,
            // and its URL gets the case core path.
            if (originatingContainer != null && originatingContainer.containerType == DM2ContentIndexingDataContract.ContainerType.CT_CASE && originatingContainer.containerId > 0)
            {
                //For Case
                //First get a full list
                var servers = ReviewSetSearchImpl.GetServersForContainer(originatingContainer.containerId);

                returnServers = new List<CIServer>();
                //Create a copy.
                foreach (var item in servers)
                {
                    // The URL is changed on the object returned by SearchUtils.GetCopyOf, not on
                    // the entry fetched above.
                    var clonedServer = SearchUtils.GetCopyOf(item);

                    if (!clonedServer.cIServerURL.EndsWith("/"))
                    {
                        clonedServer.cIServerURL = clonedServer.cIServerURL + "/solr/" + ReviewSetSearchImpl.GetCoreName(originatingContainer.containerId);
                    }
                    else
                    {
                        clonedServer.cIServerURL = clonedServer.cIServerURL + "solr/" + ReviewSetSearchImpl.GetCoreName(originatingContainer.containerId);
                    }
                    returnServers.Add(clonedServer);
                }
            }
            else if (IndexServerImpl.IsIndexServer(items[0].cloudId))
            { // Non custom text search, but a selection search in cloud-view.Empty case when for an index server and multiple index clouds created

                //For File System or Other Data Source Browse or single user desktop
                //First get a full list

                logger.DebugLvl("ReviewSetIndexStore::GetCIServers", 2, "Items are from index server clouds. Fetching server information using selected items subclient Id");
                logger.DebugLvl("ReviewSetIndexStore::GetCIServers", 1, string.Format("First item's cloudid = {0}. Input user GUID = [{1}], Name = [{2}]", items[0].cloudId, userInfo?.userGuid, userInfo?.userName));
                List<int> subclientIds = new List<int>();
                // Distinct appIds become the galaxy filter, so items from subclients 5, 5 and 9
                // give the list [5, 9].
                subclientIds = items.Select(i => i.appId).Distinct().ToList();

                //Build searchreq=> userInfo, SearchMode
                UserInfo userInformation = userInfo == null ? null : pelvevel.biz.common.GenericConverter.Convert(userInfo, userInfo.GetType(), typeof(UserInfo)) as UserInfo;
                // The request is built only to scope the server lookup: mode, converted user info
                // and the subclient filter, with no query text.
                var request = new CVSearchReq()
                {
                    mode = (CurrentSiteMode == SiteMode.INVALID) ? SiteMode.PRIMARY : CurrentSiteMode,
                    userInformation = userInformation,
                    advSearchGrp = new CvAdvancedSearchGroup()
                    {
                        galaxyFilter = new List<CVGalaxySecurityGroup>()
                        {new CVGalaxySecurityGroup() { appIdList = subclientIds } }
                    }
                };

                // Server selection for index clouds is delegated, using the default galaxy
                // security computed for this same request.
                returnServers = IndexServerImpl.GetIndexServers(request, items[0].cloudId, new SearchImpl().GetDefaultGalaxySecurity(request));
            }
            else
            { //For Custom Text Search

                //For Multi-user desktop
                List<CIServer> servers = GetCIServersForItems(items);

                // The route for everything else: the first item's cloud, with each URL reset to
                // host:port/solr.
                returnServers = EnsureFullCIServerUrl(servers);
            }

            return returnServers;
        }

        /// <summary>
        /// Maps the role properties of a cloud to a search type: searchable only gives
        /// CT_ANALYTICS, recoverable only gives CT_DISCOVERY, and both or neither give CT_SEARCH.
        /// </summary>
        private CVSearchType GetSearchType(int ciCloudId)
        {
            CVSearchType retVal = CVSearchType.CT_SEARCH;

            bool searchable = false;
            bool recoverable = false;

            IndexServerImpl.GetIndexSeverRoleProperty(ciCloudId, ref searchable, ref recoverable);

            if (searchable && !recoverable)
            {
                retVal = CVSearchType.CT_ANALYTICS;
            }
            else if (recoverable && !searchable)
            {
                retVal = CVSearchType.CT_DISCOVERY;
            }

            return retVal;
        }

        /// <summary>
        /// Resolves a user, finds source servers, sorts item identifiers into three lists, then
        /// either inserts through the FAST path or asks the criteria to copy the referenced
        /// documents into the container's core.
        /// </summary>
        private CVSearchResp SendInsertRequest(List<GResultItem> items, DM2ContentIndexingDataContract.Container container, DM2ContentIndexingDataContract.Container originatingContainer, DM2ContentIndexingDataContract.UserInfo userInfo = null)
        {
            const string _logkey_ = "ReviewSetIndexStore:SendInsertRequest";

            // Without an input GUID, the logged-in user's GUID is used. If that is also missing,
            // this is only logged and the insert continues with the original userInfo.
            if (string.IsNullOrWhiteSpace(userInfo?.userGuid))
            {
                // This is mostly safeguard for any unattended code path. We can resolve logged in user info and try. Even with this, the request may fail in cvd when comp ops, simple /legacy way of our connectToCommcell call etc come into play.
                UserEntity ue = new UserEntity();
                pelvevel.biz.security.LogInInfo.GetLoggedInUserInfo(out ue);
                if (string.IsNullOrWhiteSpace(ue?.userGUID))
                {
                    pelvevel.biz.legacy.GlobalInitializer.getLogger().Error(_logkey_, "Input user not specified and no logged-in user token found.");
                }
                else
                {
                    userInfo = new DM2ContentIndexingDataContract.UserInfo();
                    userInfo.userGuid = ue.userGUID;
                }
            }

            // The server list feeds both the FAST check and the criteria insert, so its first
            // entry decides the path.
            List<CIServer> rsolrServers = GetCIServers(items, originatingContainer, userInfo);

            IList<string> docIds = null, turboGuids = null;
            IList<SolrReviewsetSearchCriteria.LegacyRestoreData> restoreData = null;

            // Passed on to InsertDocs as the source cloud; taken from the first item only.
            int cloudId = items != null && items.Count > 0 ? items[0].cloudId : INVALID_CLOUD_ID;

            foreach (var item in items)
            {
                // Each item contributes one identifier, in priority order: documentId, then
                // turboGuid, then the archive file id and offset. Items with none of these are
                // left out of all three lists.
                if (!string.IsNullOrEmpty(item.documentId))
                {
                    if (docIds == null)
                    {
                        docIds = new List<string>();
                    }
                    docIds.Add(item.documentId);
                }
                else if (!string.IsNullOrEmpty(item.turboGuid))
                {
                    if (turboGuids == null)
                    {
                        turboGuids = new List<string>();
                    }
                    turboGuids.Add(item.turboGuid);
                }
                else if (item.aFileId != 0)
                {
                    if (restoreData == null)
                    {
                        restoreData = new List<SolrReviewsetSearchCriteria.LegacyRestoreData>();
                    }
                    restoreData.Add(new SolrReviewsetSearchCriteria.LegacyRestoreData(item.aFileId, item.aFileOffset));
                }
            }

            // Only the first server's type is checked; the list is treated as coming from a single
            // provider.
            bool isFastServer = rsolrServers != null && rsolrServers.Count > 0 && rsolrServers[0].type == SearchProvider.FAST;

            CVSearchResp resp = null;

            if (isFastServer)
            {
                resp = InsertFastItems(rsolrServers, items, container);
            }
            else
            {
                //We assume CiServer list does not have type starting with a http:// as we have not yet enabled global search on search-index server
                // We enable this in future in phases: Ability to retrieve across multiple clouds and across both index sever and searchproxy.
                resp = GetCriteria(container).InsertDocs(rsolrServers, container.containerId, docIds, turboGuids, restoreData, cloudId, container.attribute == 0, commit: m_commitInline);//The 0 container.attribute check is trying to determine whether this item is being inserted in case container or a review set as case containers have non-zero container attribute.
            }

            // The 0-attribute test tells InsertDocs that the container is a review set, because
            // case containers have a non-zero attribute; commit follows the CommitInline setting.
            return resp;
        }

        /// <summary>
        /// FAST path for an explicit item list: converts the container and sends the items with the
        /// same three custom params as migration. ciServers is not read.
        /// </summary>
        private CVSearchResp InsertFastItems(List<CIServer> ciServers, List<GResultItem> itemsToInsert, DM2ContentIndexingDataContract.Container container)
        {
            Container containerForJobMgr = pelvevel.biz.common.GenericConverter.Convert(container, container.GetType(), typeof(Container)) as Container;

            // Same params as CopyItemsFromDb, so items land with itemver 2, the container id and
            // cistate 17.
            List<KeyValuePair<string, string>> customParams = new List<KeyValuePair<string, string>>();
            customParams.Add(new KeyValuePair<string, string>("itemver", "2"));
            customParams.Add(new KeyValuePair<string, string>("contid", container.containerId.ToString()));
            customParams.Add(new KeyValuePair<string, string>("cistate", (1 /*PSI_ON_DISK*/ + 16 /*PSI_ARCHIVED*/).ToString()));

            int itemsInserted, itemsSkipped;
            string serverError;
            // Verification is off (commit false), so no follow-up search or dump happens on this
            // path.
            CVSearchResp resp = SendInsertRequest(itemsToInsert, containerForJobMgr, customParams, out itemsInserted, out itemsSkipped, out serverError, false);

            // On success the response echoes the items that were sent, as its search result.
            if (resp.errList == null || resp.errList.Count == 0)
            {
                resp.searchResult = new GResultItems();
                resp.searchResult.resultItem = itemsToInsert;
            }

            return resp;
        }

        /// <summary>
        /// FAST path for search-driven inserts: runs the caller's search for one page and inserts
        /// its results. The commit and ciCloudId arguments are not read here.
        /// </summary>
        private CVSearchResp InsertFastItems(DM2ContentIndexingDataContract.CVSearchReq searchReq, List<CIServer> ciServers, int limit, int offset, bool commit, int ciCloudId, DM2ContentIndexingDataContract.Container container)
        {
            //Craft a new request
            searchReq.searchProcessingInfo.resultOffset = offset;
            // Sets the page on the caller's request object, so the change is visible to the
            // caller. For example, limit 100 and offset 200 fetch results 200 to 299.
            searchReq.searchProcessingInfo.pageSize = (uint)limit;

            CVSearchReq searchReqInDM2 = pelvevel.biz.common.GenericConverter.Convert(searchReq, searchReq.GetType(), typeof(CVSearchReq)) as CVSearchReq;

            SearchImpl searchImp = new SearchImpl();

            CVSearchResp resp = searchImp.Search(searchReqInDM2);

            // The page's items go through the list-based FAST insert; the search response's errors
            // are not checked before this.
            CVSearchResp retVal = InsertFastItems(ciServers, resp.searchResult.resultItem, container);

            // Paging info from the search is copied across only when the search reported no
            // errors.
            if (resp.errList == null || resp.errList.Count == 0)
            {
                retVal.proccessingInfo = resp.proccessingInfo;
            }

            return retVal;
        }

        /// <summary>
        /// Decides by an exact match of the first server's version string; null or empty lists give
        /// false.
        /// </summary>
        private bool AreServersForRSolr(List<CIServer> servers)
        {
            if (servers == null || servers.Count == 0)
            {
                return false;
            }
            return servers[0].version == "RSolr 1.0";
        }

        /// <summary>
        /// Like EnsureFullCIServerUrl, this edits the server objects in place, but it appends the
        /// container's core path to their existing URLs.
        /// </summary>
        private List<CIServer> EnsureFullRSolrServers(List<CIServer> servers, int containerId)
        {
            if (servers == null || servers.Count == 0)
            {
                return servers;
            }
            foreach (CIServer c in servers)
            {
                c.cIServerURL = GetFullRSolrServerUrl(c.cIServerURL, containerId);
            }
            return servers;
        }

        /// <summary>
        /// Chooses source servers from the embedded search request, then inserts either through the
        /// FAST path or through the criteria, for one page (limit and offset).
        /// </summary>
        private CVSearchResp SendInsertRequest(DM2ContentIndexingDataContract.ContainerItemOpearationReq req, int limit, int offset, bool commit)
        {
            // dm2CVSearchReq is kept in the data-contract form for the FAST path, while the
            // converted copy is used for server selection.
            DM2ContentIndexingDataContract.CVSearchReq dm2CVSearchReq = pelvevel.biz.BulkJobOption.Helper.getSearchReq(req.searchRequest);

            var dm2SearchReq = pelvevel.biz.common.GenericConverter.Convert(dm2CVSearchReq, dm2CVSearchReq.GetType(), typeof(CVSearchReq)) as CVSearchReq;

            List<CIServer> allServers = null;
            int ciCloudId = 0;

            // RSolr servers already in the request are pointed at the review-set core; ciCloudId
            // stays 0 on this route.
            if (AreServersForRSolr(dm2SearchReq.listOfCIServer))
            {
                // The request is already modified to analytics by this time.
                int containerId = ReviewSetSearchImpl.GetReviewsetId(dm2SearchReq);
                // The container id is read from the search request, not from req.container.
                allServers = EnsureFullRSolrServers(dm2SearchReq.listOfCIServer, containerId);
                EvDebugHelper.getLogger().DebugLvl("SendInsertRequest", 2, "[{0}] CIServers are for RSolr", (allServers == null ? 0 : allServers.Count));
            }
            else
            {                
                if (dm2SearchReq.listOfCIServer == null || dm2SearchReq.listOfCIServer.Count == 0)
                {
                    EvDebugHelper.getLogger().DebugLvl("SendInsertRequest", 2, "CIServers is null or zero for Search. Will use default server for user [{0}]", req.userInfo?.userGuid);
                    // With no servers in the request, the user's default servers in INDEX
                    // compliance mode are used.
                    dm2SearchReq.listOfCIServer = CIServerImpl.getDefaultCIServers(req.userInfo?.userGuid, dm2SearchReq.mode, ComplianceSearchMode.INDEX); //First try non-compliance servers
                    if (dm2SearchReq.listOfCIServer == null || dm2SearchReq.listOfCIServer.Count == 0)
                    {
                        EvDebugHelper.getLogger().DebugLvl("SendInsertRequest", 2, "Could not find a default server for user [{0}]", req.userInfo?.userGuid);
                    }

                    allServers = EnsureFullCIServerUrl(dm2SearchReq.listOfCIServer);
                    // Takes the cloud id from the first server, so the list is assumed to be
                    // non-empty here.
                    ciCloudId = allServers[0].cloudID;
                    EvDebugHelper.getLogger().DebugLvl("SendInsertRequest", 2, "[{0}] CIServers are for Search", (allServers == null ? 0 : allServers.Count));
                }
                else
                {
                    //All list of CIServers are from a same cloud, because clould-id must be set in the requests to do a search.
                    List<CIServer> dumbList = CIServerImpl.getCIServersByCloudId(dm2SearchReq.listOfCIServer[0].cloudID);
                    // Refetches the full server list of the first server's cloud and resets each
                    // URL to host:port/solr.
                    allServers = EnsureFullCIServerUrl(dumbList);
                    ciCloudId = allServers[0].cloudID;
                }
            }

            CVSearchResp retVal;

            // As in the list-based path, the first server's type chooses between FAST and the
            // criteria insert.
            if (allServers[0].type == SearchProvider.FAST)
            {
                retVal = InsertFastItems(dm2CVSearchReq, allServers, limit, offset, commit, ciCloudId, req.container);
            }
            else
            {
                // The criteria re-runs the request's search against allServers and inserts the
                // page into the container's core.
                retVal = GetCriteria(req.container).InsertDocs(req, allServers, limit, offset, commit, ciCloudId);
            }
            return retVal;
        }
        private void SendCommitRequest(DM2ContentIndexingDataContract.Container container)
        {
            GetCriteria(container).Commit();
        }
        /// <summary>
        /// Deletes by document id only; items with a null documentId still add a null entry to the
        /// sequence.
        /// </summary>
        private int SendDeleteRequest(IList<GResultItem> items, DM2ContentIndexingDataContract.Container container)
        {
            // Deferred LINQ projection: the ids are enumerated only when DeleteDocs reads them.
            var docIds = from item in items
                         select item.documentId;

            return GetCriteria(container).DeleteDocs(container.containerId, docIds);
        }

        private int SendDeleteRequest(DM2ContentIndexingDataContract.Container container)
        {
            return GetCriteria(container).DeleteDocs(container.containerId);
        }

        /// <summary>
        /// Returns false without a server call for a null container or a non-positive id; otherwise
        /// returns the criteria's DeleteContainer result.
        /// </summary>
        private bool SendDeleteContainerRequest(DM2ContentIndexingDataContract.Container container)
        {
            if (container == null)
            {
                EvDebugHelper.getLogger().DebugLvl("ReviewSetIndexStore:SendDeleteContainerRequest", 1, "Container object is null.");
                return false;
            }
            //uses container Id only
            if (container.containerId <= 0)
            {
                EvDebugHelper.getLogger().DebugLvl("ReviewSetIndexStore:SendDeleteContainerRequest", 1, "Container id: [{0}] is invalid", container.containerId);
                return false;
            }

            // The core to delete is derived from the container id alone.
            string reviewsetCoreName = ReviewSetSearchImpl.GetCoreName(container.containerId);

            //ask rsolr IS to moved the core to recycle bin folder.
            return GetCriteria(container).DeleteContainer(reviewsetCoreName);
        }

        private string GetCIServersUrlPart()
        {
            ///solr/select returns all the documents when the number of search servers is one and just one
            List<CIServer> ciServers = CIServerImpl.getAllCIServers(false, SiteMode.INVALID);
            StringBuilder sb = new StringBuilder();
            foreach (CIServer server in ciServers)
            {
                if (sb.Length > 0)
                {
                    sb.Append(",");
                }
                sb.AppendFormat("http://{0}:{1}/solr", server.hostName, server.basePort);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Always reports true and performs no check.
        /// </summary>
        public static bool CheckStatusAndStartService()
        {
            return true;
        }

        /// <summary>
        /// Builds a fresh criteria on every call, initialised from an empty search request for the
        /// container. Unlike the two-argument overload, it never uses the cache.
        /// </summary>
        protected SolrReviewsetSearchCriteria GetCriteria(DM2ContentIndexingDataContract.Container container)
        {
            var req = ReviewSetSearchImpl.GetEmptySearchReq(container.containerId);
            SolrReviewsetSearchCriteria cri = new SolrReviewsetSearchCriteria();
            CIServer ciServer = CIServerImpl.getCIServerByCloudId(CloudId);

            cri.init(req);
            return cri;
        }

        /// <summary>
        /// Returns the cached criteria for the container when caching is on; otherwise it builds
        /// one bound to the given servers, caching it if enabled.
        /// </summary>
        protected SolrReviewsetSearchCriteria GetCriteria(Container container, List<CIServer> rsolrServers)
        {
            SolrReviewsetSearchCriteria cri = null;
            // UseCachedCriteria being true guarantees that the dictionary exists, because its
            // setter creates it.
            if (this.UseCachedCriteria && m_containerTocriteriaDict.ContainsKey(container.containerId))
            {
                cri = m_containerTocriteriaDict[container.containerId];
            }

            if (cri == null)
            {
                var req = ReviewSetSearchImpl.GetEmptySearchReq(container.containerId);
                
                req.listOfCIServer = rsolrServers;

                cri = new SolrReviewsetSearchCriteria();
                cri.init(req);

                // Only newly built criteria are added, so Add never sees a duplicate key for a
                // container already present.
                if (this.UseCachedCriteria)
                {
                    m_containerTocriteriaDict.Add(container.containerId, cri);
                }
            }

            return cri;
        }

        /// <summary>
        /// When true, inserts from explicit item lists commit as part of the InsertDocs call; other
        /// paths take commit from their own arguments.
        /// </summary>
        public bool CommitInline
        {
            get
            {
                return m_commitInline;
            }
            set
            {
                m_commitInline = value;
            }
        }

        /// <summary>
        /// Static, so every instance shares it with any other cloud creation that locks this
        /// object.
        /// </summary>
        static object gCreateCloudLock = new object(); // use when needing to create any cloud for index clouds + for createcloudlock (analytics role) create

        /// <summary>
        /// Reads the "EnableReviewsetSolr" global parameter once and caches the result for the life
        /// of the process.
        /// </summary>
        public static bool IsEnabled
        {
            get
            {
                lock (gLock)
                {
                    if (!m_isEnabled.HasValue)
                    {
                        dmGlobalParam dmGp = new dmGlobalParam();
                        try
                        {
                            // An absent parameter counts as enabled.
                            if (dmGp.GetGlobalParam("EnableReviewsetSolr") == null)
                            {
                                m_isEnabled = true;
                            }
                            else
                            {
                                var value = (string)dmGp.GetGlobalParam("EnableReviewsetSolr");
                                value = value.Trim();
                                // Only "1", after trimming, enables the feature: " 1 " is true,
                                // while "true" or "0" is false.
                                m_isEnabled = (value == "1");
                            }
                        }
                        catch (Exception ex)
                        {
                            EvDebugHelper.getLogger().DebugLvl("ReviewSetIndexStore:IsEnabled", 1, "Error while reading GxGlobalParam: [{0}]. Exception: [{1}]","EnableReviewsetSolr",ex);

                            //If exception occurred reading GXGlobalParam then the method should return false
                            m_isEnabled = false;
                        }
                        finally
                        {
                            EvDebugHelper.getLogger().DebugLvl("ReviewSetIndexStore:IsEnabled", 2, "ReviewSetSolr enabled values is: [{0}]", m_isEnabled);
                        }
                    }
                }

                // Read outside the lock; the value is always set by then, because the block above
                // assigns it on every path.
                return m_isEnabled.Value;
            }
        }

    }
}
