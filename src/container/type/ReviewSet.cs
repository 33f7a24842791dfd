/*
 * Manages review-set containers, whose items are kept as rows in a database result-set table and,
 * when the review-set index store is enabled, also as indexed documents. Adding items either takes
 * an explicit list of result items or pages through a search request; each page goes through
 * InsertItems. InsertItems filters the items, then turns each one into a delimited line of a local
 * bulk file or a row of a DataTable bound for a remote database, and loads the batch with a single
 * bulk insert. The text writer, DataTable, delimiter, search-hit total and bulk counters are
 * instance fields, so calls on one instance share and build up this state. A bulk job saves its
 * offset to an XML file after each batch so that a restarted job resumes there. Deletion, paged
 * reads, creation of data sources and handlers, and data analysis follow the same two-store split.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using com.pelvevel.biz.legacy;
using DM2ContentIndexingDataContract;
using DM2WebDB;
using DM2WebLib;

namespace com.pelvevel.biz.container.type
{
    /// <summary>
    /// Container subtype whose overrides send each operation to the database, to the review-set
    /// index store, or to both. The instance fields below are not reset between calls. Earlier
    /// calls on an instance therefore affect later ones: the first search total is kept, and the
    /// bulk counters keep growing.
    /// </summary>
    public class ReviewSet : global::com.pelvevel.biz.container.core.Container
    {
        /// <summary>
        /// Writer for the local bulk data file. InsertItems and InsertItemsToDB create a new one
        /// per batch, but only when remote database mode is off; it stays null in remote mode.
        /// setValuesOnFile appends one delimited line per item to it.
        /// </summary>
        private DM2WebLib.TextFileWriter txtWriterObj;
        /// <summary>
        /// Table of rows for remote database mode, one per prepared item. It is created fresh per
        /// batch from GetBulkResultSetTable and is null in local file mode. setValuesOnFile needs
        /// it non-null when it is not writing to the file.
        /// </summary>
        private System.Data.DataTable rsData = null;
        /// <summary>
        /// Field delimiter for the bulk file. It is read from the DMBulkInsert_Delim setting on the
        /// first call to setValuesOnFile and then cached for the life of the instance, so a later
        /// change to the setting has no effect on this instance.
        /// </summary>
        private string separator = "";
        /// <summary>
        /// Items returned by ProcessResultSet after the last bulk insert that produced rows. A
        /// later failed batch does not clear it, and AddItemsReturnResults hands it out.
        /// </summary>
        private GResultItems BulkInsertResp = null;
        /// <summary>
        /// Set once the first search page has reported its total hit count. Because it is never
        /// cleared, later searches on the same instance keep the first total.
        /// </summary>
        private bool searchHitsInit = false;
        /// <summary>
        /// Total hits reported by the first page of a search-request insert. The final check in
        /// InsertItemToReviewSet compares the cumulative insert count against it.
        /// </summary>
        private long totalSearchHits = 0;
        /// <summary>
        /// Bulk-job counter: adds up the insertedCount that InsertBulk reports for each batch. It
        /// is only updated when running as a bulk job, and AuditBulk reports it.
        /// </summary>
        private long totallBulkItemsInsertedCount = 0;
        /// <summary>
        /// Bulk-job counter: adds up the items prepared for each successful batch
        /// (insertedDataCount). AuditBulk reports it next to the inserted total.
        /// </summary>
        private long totalBulkItemsSuccessCount = 0;
        public const int PRE_11_MIGRATED_REVIEWSET_ATTRIBUTE = 0x0001;
        public const string CLIENT_REVIEWSETS_MIGRATION_STATE_PROPNAME = "ReviewSetMigrationStatus";
        // The review-set store reads the mode as the message's SiteMode of the same name (the two enums number their modes
        // differently); a name the message lacks reads as its unset mode.
        private new DM2ContentIndexingMsg.SiteMode CurrentSiteMode =>
            System.Enum.TryParse(base.CurrentSiteMode.ToString(), out DM2ContentIndexingMsg.SiteMode mode) ? mode : default;

        public ReviewSet()
        {
        }

        /// <summary>
        /// Returns the hit total captured from the first page of the first search-request insert on
        /// this instance, or 0 if none has run.
        /// </summary>
        public long GetSearchHits()
        {
            return totalSearchHits;
        }
        /// <summary>
        /// Delete items of the container from the database
        /// </summary>
        /// <param name="items"></param>
        /// <param name="containerGuid"></param>
        /// <returns></returns>

        private bool DeleteItemsFromDb(GResultItems items, string containerGuid)
        {
            // Collects the documentId of every item, in order and duplicates included, and deletes
            // them for the container in one call. A return of -1 counts as failure and any other
            // value as success. The caller must pass a non-null resultItem list, because the loop
            // does not check it.
            System.Collections.Generic.List<string> resultItemList = new System.Collections.Generic.List<string>();

            foreach (GResultItem eachItem in items.resultItem)
            {
                resultItemList.Add(eachItem.documentId);
            }
            // The count returned by the database call is only compared with -1 and is not logged.
            // The logged count is the number of ids sent.
            int deletionResult = new DM2WebDB.dmContainer().DeleteContainerItems(resultItemList, containerGuid);
            if (deletionResult == -1)
            {
                GlobalInitializer.getLogger().DebugLvl("ReviewSet:DeleteItemsFromDb", 1, "Error while deleting container items");
                return false;
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl("ReviewSet:DeleteItemsFromDb", 2, "Delete {0} container items", resultItemList.Count);
            }
            return true;
        }
        /// <summary>
        /// Deletes items in one of two modes. Explicit resultItems: removed from the index store
        /// first, then from the database, then audited. AllItemsParentFolderOnly: all of the
        /// container's rows are deleted from the database first, then from the index. Errors are
        /// added to errList, and an empty errList means success.
        /// </summary>
        public override GenericResp DeleteItems(ContainerItemOpearationReq deleteItemReq)
        {
            string METHOD_NAME = "ReviewSet:DeleteItems";
            GenericResp respList = new GenericResp();
            respList.errList = new global::System.Collections.Generic.List<Error>();
            respList.messageName = METHOD_NAME;
            if (deleteItemReq != null)
            {
                // Precondition: userInfo and container must be non-null. Only their guid strings
                // are checked, and only here, for emptiness.
                if (!string.IsNullOrEmpty(deleteItemReq.userInfo.userGuid))
                {
                    // An empty container guid adds no error and deletes nothing, so the response
                    // comes back with an empty errList.
                    if (!string.IsNullOrEmpty(deleteItemReq.container.containerGuid))
                    {
                        string containerGuid = deleteItemReq.container.containerGuid;
                        if (deleteItemReq.resultItems != null && deleteItemReq.resultItems.resultItem != null && deleteItemReq.resultItems.resultItem.Count > 0)
                        {
                            // The index store goes first. If it cannot be reached, the method
                            // returns with 4514 before touching the database, so the rows and the
                            // audit stay as they were.
                            if (global::com.pelvevel.biz.search.ReviewSetIndexStore.IsEnabled)
                            {
                                // The using block limits the TimerLog to the index deletion, so
                                // the database step and the audit fall outside it.
                                using (var tl = new global::com.pelvevel.biz.common.TimerLog(GlobalInitializer.getLogger(), METHOD_NAME, 1, "Delete Reviewset items from RSolr"))
                                {
                                    global::com.pelvevel.biz.search.ReviewSetIndexStore pelvevelBizReviewSetIndexStore = new global::com.pelvevel.biz.search.ReviewSetIndexStore();
                                    try
                                    {
                                        pelvevelBizReviewSetIndexStore.DeleteItems(deleteItemReq.userInfo.userGuid, deleteItemReq.resultItems, deleteItemReq.container);
                                    }
                                    catch (Pelvevel.InfoRetrieval.SearchServerException)
                                    {
                                        respList.errList.Add(global::com.pelvevel.biz.common.utils.AddError(4514, "Error deleting container items from ReviewSet Index as there was an error communicating with Reviewset Indexing Engine.", METHOD_NAME));
                                        return respList;
                                    }
                                }
                            }

                            // A database failure adds 4510, but execution carries on to the audit
                            // below. The index entries are already gone at this point.
                            if (!DeleteItemsFromDb(deleteItemReq.resultItems, containerGuid))
                            {
                                respList.errList.Add(biz.common.utils.AddError(4510, "Error deleting container items from database.", METHOD_NAME));
                            }
                            (new global::com.pelvevel.biz.DM2Audit.Audit()).performReviewSetAudit(deleteItemReq, 0);
                        }
                        else if (deleteItemReq.operationOn == ContainerItemOpOn.AllItemsParentFolderOnly)
                        {
                            // The all-items path passes null in place of an item list, together
                            // with the container guid, to the bulk delete. This is the same call
                            // that DeleteContainerItems makes.
                            DM2WebDB.dmInterface.IdmContainerItem containerItem = DM2WebDB.dmRestoreBinItem.instance();
                            GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Request received to delete all items in the review set. ContainerId : [{0}]", containerGuid);
                            bool result = containerItem.deleteResultSetItemsBulk(null, containerGuid);
                            if (result)
                            {
                                GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 2, "Successfullly deleted items for container Guid : [{0}]..", containerGuid);
                                // Here the order is reversed: the index is cleared only after the
                                // database delete has succeeded. A failed database delete leaves
                                // the index untouched and adds 4510.
                                if (global::com.pelvevel.biz.search.ReviewSetIndexStore.IsEnabled)
                                {
                                    global::com.pelvevel.biz.search.ReviewSetIndexStore pelvevelBizReviewSetIndexStore = new global::com.pelvevel.biz.search.ReviewSetIndexStore();
                                    try
                                    {
                                        // This overload passes no item list, only the user and
                                        // container, so the whole container is cleared from the
                                        // index.
                                        pelvevelBizReviewSetIndexStore.DeleteItems(deleteItemReq.userInfo.userGuid, deleteItemReq.container);
                                        GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 2, "Successfullly deleted items for container Guid :[{0}] from RSolr", containerGuid);
                                    }
                                    catch (Pelvevel.InfoRetrieval.SearchServerException)
                                    {
                                        respList.errList.Add(global::com.pelvevel.biz.common.utils.AddError(4514, "Error deleting container items from ReviewSet Index as there was an error communicating with Reviewset Indexing Engine.", METHOD_NAME));
                                        return respList;
                                    }
                                }
                            }
                            else
                            {
                                respList.errList.Add(global::com.pelvevel.biz.common.utils.AddError(4510, String.Format("Delete items failed for container Guid : [{0}]..", containerGuid), METHOD_NAME));
                            }

                        }
                        else
                        {
                            // A request with neither items nor the all-items option is only
                            // logged. The errList stays empty.
                            GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, " No item selected for deletion");
                        }
                    }
                }
                else
                {
                    respList.errList.Add(global::com.pelvevel.biz.common.utils.AddError(4510, "Unable to process this request as the user id is null or empty", METHOD_NAME));
                    GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Unable to process this request as the user id is null or empty");
                }
            }
            else
            {
                respList.errList.Add(global::com.pelvevel.biz.common.utils.AddError(4510, "Unable to process this request as the request object is nul", METHOD_NAME));
                GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Unable to process this request as the request object is null");
            }
            return respList;
        }

        /// <summary>
        /// Deletes one container's index core and reports the outcome only through the log. It
        /// catches every exception, so it never throws into the caller and never leaves a
        /// background task faulted.
        /// </summary>
        private void execDeleteContainer(Container c)
        {
           EvDebugDM2Wrapper logger = GlobalInitializer.getLogger();
            try
            {
                global::com.pelvevel.biz.search.ReviewSetIndexStore rssi = new global::com.pelvevel.biz.search.ReviewSetIndexStore();
                if (rssi.DeleteContainer(c))
                {
                    logger.DebugLvl("ReviewSet:execDeleteContainer", 2, "Successfully deleted review set core with container id: [{0}] and name: [{1}]", c.containerId, c.containerName);
                }
                else
                {
                    logger.DebugLvl("ReviewSet:execDeleteContainer", 1, "Unexpected failure deleting review set core. Container Id: [{0}] and name: [{1}]", c.containerId, c.containerName);
                }
            }
            catch (Exception e)
            {
                logger.DebugLvl("ReviewSet:execDeleteContainer", 1, "Failed to delete review set core of container with id: [{0}] and name: [{1}]. Exception details below.", c.containerId, c.containerName);
                logger.logException("ReviewSet:execDeleteContainer", e);
            }
        }

        /// <summary>
        /// For each container it deletes the index core, then the XML export cache, the download
        /// cache and finally the database items. It stops after the first container whose database
        /// delete fails. Any exception becomes error 1003 in the response.
        /// </summary>
        public override GenericResp DeleteContainerItems(ContainerDeleteRequest deletionReq)
        {
            string METHOD_NAME = "ReviewSet:DeleteContainerItems";
            GenericResp respList = new GenericResp();
            respList.errList = new global::System.Collections.Generic.List<Error>();
            respList.messageName = METHOD_NAME;
            GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 3, "Request received..");
            try
            {
                if (deletionReq != null)
                {
                    if (!string.IsNullOrEmpty(deletionReq.userInfo.userGuid))
                    {
                        // A null containers list throws here, and the outer catch reports it as
                        // 1003.
                        if (deletionReq.containers.Count > 0)
                        {
                            foreach (Container eachContainer in deletionReq.containers)
                            {
                                // The SynchronousRSolrCoreDelete setting decides whether the core
                                // delete blocks this request or runs in the background.
                                if (DM2WebDB.dmSetting.SynchronousRSolrCoreDelete)
                                {
                                    execDeleteContainer(eachContainer);
                                }
                                else // ASYNC THREAD
                                {
                                    // The task starts on the thread pool and nobody waits for it,
                                    // so this method can return before the core is gone. Since C#
                                    // 5 a foreach variable is fresh on every pass, so each lambda
                                    // captures its own container.
                                    Task taskRsDelete = new Task(() =>
                                    {
                                        execDeleteContainer(eachContainer);
                                    });
                                    taskRsDelete.Start();
                                }

                                // The core delete has already started before this guid check. A
                                // container without a guid still gets that attempt but skips the
                                // cache and database steps.
                                string containerGuid = eachContainer.containerGuid;
                                if (string.IsNullOrEmpty(containerGuid))
                                {
                                    GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Delete Items from the container request.");
                                    continue;
                                }
                                GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 5, "contianerIds : [{0}]", containerGuid);
                                // Cache cleanup failures here and for downloads below are only
                                // logged. They never add to errList, so they do not stop the loop.
                                if (new global::com.pelvevel.biz.reviewSet.SaveReviewSetXml().DeleteDestPathForContainer(containerGuid))
                                {
                                    GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 5, "Successfully deleted exportToXML files in Cache");
                                }
                                else
                                {
                                    GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 2, "Failed to deleted exportToXMl files inn Cache");
                                }
                                if (new DownLoadSet().UpdateItemsByContainerId(containerGuid))
                                {
                                    GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 5, "Successfully deleted download files in Cache");
                                }
                                else
                                {
                                    GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 2, "Failed to deleted download  files inn Cache");
                                }

                                // The database delete is the only step in the loop that adds an
                                // error, and that error is what triggers the break below.
                                bool result = DM2WebDB.dmRestoreBinItem.instance().deleteResultSetItemsBulk(null, containerGuid);
                                if (result)
                                {
                                    GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 5, "Successfullly deleted items for container Guid : [{0}]..", containerGuid);
                                }
                                else
                                {
                                    respList.errList.Add(global::com.pelvevel.biz.common.utils.AddError(4510, String.Format("Delete items failed for container Guid : [{0}]..", containerGuid), METHOD_NAME));
                                }

                                // Stopping is not a rollback. With containers A, B and C, if B's
                                // database delete fails: A is fully deleted, B's core delete has
                                // been launched, and C is not touched at all.
                                if (respList.errList != null && respList.errList.Count > 0)
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 5, "container count is 0 or null");
                        }
                    }
                    else
                    {
                        respList.errList.Add(global::com.pelvevel.biz.common.utils.AddError(4510, "Unable to process this request as the user id is null or empty", METHOD_NAME));
                    }
                }
                else
                {
                    respList.errList.Add(global::com.pelvevel.biz.common.utils.AddError(4510, "Unable to process this request as the request object is nul", METHOD_NAME));
                }
            }
            catch (Exception ex)
            {
                respList.errList.Add(global::com.pelvevel.biz.common.utils.AddError(1003, ex.Message, METHOD_NAME));
                GlobalInitializer.getLogger().logException(METHOD_NAME, ex);
            }
            GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 3, "Response Sent..");
            return respList;
        }
        /// <summary>
        /// Not Being Used Currently
        /// </summary>
        /// <param name="updateItemReq"></param>
        /// <returns></returns>
        public override GenericResp UpdateItem(ContainerItemOpearationReq updateItemReq)
        {
            // Callers receive null rather than a response object, so any caller has to check for
            // null.
            return null;
        }

        private CVSearchReq ContainerReqToSearchReq( GetContainerItemReq pagingContainerReq)
        {
            // Builds a search for one page of a container's items. It has a single AND group
            // filtering CONTAINER_ID, page size and offset from the paging data, and one galaxy
            // filter choosing the application type.
            CVSearchReq req = new CVSearchReq();
            string containerGuid = pagingContainerReq.containerOpReq.container.containerGuid;
            int containerId = pagingContainerReq.containerOpReq.container.containerId;
            // Create Field Value
            FieldValue containerFilter = new FieldValue();
            containerFilter.field = "CONTAINER_ID";
            containerFilter.fieldValues = new Value();
            containerFilter.fieldValues.values = new System.Collections.Generic.List<string>();
            // The filter uses the integer containerId, not the guid. A container with id 0 filters
            // on the string "0".
            containerFilter.fieldValues.values.Add(containerId.ToString());

            // Create Search Group
            CVSearchGroup group = new CVSearchGroup();
            group.interGroupOP = IRBooleanOperator.AND;

            group.filter = new CVSearchFilter();
            group.filter = new CVSearchFilter();
            group.filter.filters = new System.Collections.Generic.List<FieldValue>();
            group.filter.filters.Add(containerFilter);

            // Add Group to request
            req.advSearchGrp = new CvAdvancedSearchGroup();
            req.advSearchGrp.commonFilter = new System.Collections.Generic.List<CVSearchGroup>();
            req.advSearchGrp.commonFilter.Add(group);

            // Create Search proc info filter
            req.searchProcessingInfo = new SearchProcessingInfo();
            // The cast to uint wraps a negative page size. For example, -1 becomes 4294967295.
            req.searchProcessingInfo.pageSize = (uint)pagingContainerReq.pagingData.pageSize;
            req.searchProcessingInfo.resultOffset = pagingContainerReq.pagingData.startIndex;

            // Create Galaxy filter
            req.advSearchGrp.galaxyFilter = new System.Collections.Generic.List<CVGalaxySecurityGroup>();
            CVGalaxySecurityGroup galaxyFilter = new CVGalaxySecurityGroup();
            // Both flags select ALL_TYPE, and fetchEmails alone selects EMAIL. Every other case,
            // including neither flag set, falls to FILE.
            if (pagingContainerReq.pagingData.fetchEmails && pagingContainerReq.pagingData.fetchFiles)
                galaxyFilter.applicationType = CVSearchType.ALL_TYPE;
            else if (pagingContainerReq.pagingData.fetchEmails)
                galaxyFilter.applicationType = CVSearchType.EMAIL;
            else
                galaxyFilter.applicationType = CVSearchType.FILE;

            req.advSearchGrp.galaxyFilter.Add(galaxyFilter);

            return req;
        }
        /// <summary>
        /// Passes the search straight to the index store. On a SearchServerException it returns a
        /// response carrying 4512 instead of throwing. Exceptions of other types still propagate to
        /// the caller.
        /// </summary>
        public override CVSearchResp GetItems(CVSearchReq request)
        {
           string METHOD_NAME = "ReviewSet:GetItems (CVSearchReq)";
            GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 4, "Enter");
            CVSearchResp resp;
            try
            {
                var impl = new global::com.pelvevel.biz.search.ReviewSetIndexStore();
                // Search is performed here
                resp = impl.GetItems(request);
                GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 4, "Exit");

            }
            catch (Pelvevel.InfoRetrieval.SearchServerException ex)
            {
                // A timeout skips the restart logic but still yields 4512 below.
                if (!(ex is Pelvevel.InfoRetrieval.SearchServerTimeoutException))
                {
                    // Only the first CI server in the request is looked at. A missing or empty
                    // list gives 0.
                    var cloudId = request != null && request.listOfCIServer != null && request.listOfCIServer.Count > 0 ? request.listOfCIServer[0].cloudID : 0;
                    // The service is started again only when the failing engine's cloud id equals
                    // the local index store's CloudId. For other positive ids this is logged and
                    // skipped.
                    if (cloudId == global::com.pelvevel.biz.search.ReviewSetIndexStore.CloudId)
                    {
                        global::com.pelvevel.biz.search.ReviewSetIndexStore.CheckStatusAndStartService();
                    }
                    else if (cloudId > 0)
                    {
                        GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 2, "Analytics service is not on local machine for this review set. Start service skipped for engine with cloud id: [{0}]", cloudId);
                    }
                }

                resp = new CVSearchResp();
                resp.errList = new System.Collections.Generic.List<Error>();
                resp.errList.Add(biz.common.utils.AddError(4512, "Could not communicate with Reviewset Indexing Engine", METHOD_NAME));
            }
            return resp;
        }
        /// <summary>
        /// Validates the paging request and picks the source. The index store is used whenever it
        /// is enabled, whether or not a filter is given. Otherwise the database is used: plain
        /// paging without a filter, or the grouped query with one.
        /// </summary>
        public override GetContainerItemResp GetItems(GetContainerItemReq pagingContainerReq)
        {
            string METHOD_NAME = "ReviewSet:GetItems";
            GetContainerItemResp resp = new GetContainerItemResp();

            try
            {
                // Missing paging data, operation request or container returns 1001 at once, before
                // anything is queried.
                if (pagingContainerReq == null || pagingContainerReq.pagingData == null || pagingContainerReq.containerOpReq == null || pagingContainerReq.containerOpReq.container == null)
                {
                    resp.errList = new System.Collections.Generic.List<Error>();
                    resp.errList.Add(global::com.pelvevel.biz.common.utils.AddError(1001, "Required Inputs not provided.", METHOD_NAME));
                    return resp;
                }
                   
                    string containerGuid = pagingContainerReq.containerOpReq.container.containerGuid;
                    PagingData pageData = pagingContainerReq.pagingData;

                    // The filter decides the database path only. With the index store enabled,
                    // both branches call the same method.
                    if (pagingContainerReq.filter == null)
                    {
                        if (global::com.pelvevel.biz.search.ReviewSetIndexStore.IsEnabled)
                        {
                            GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 2, "Incorrect method called when RSolr is enabled. This should be used in test environment only!!!!!");
                            // GetResultItemsFromRSolr calls the store without the
                            // GetItems(CVSearchReq) wrapper, so a communication failure lands in
                            // the catch below as 1003 and triggers no service restart.
                            resp = GetResultItemsFromRSolr(pagingContainerReq);
                        }
                        else
                        {
                            resp = GetResultItems(containerGuid, pageData);
                        }
                    }                       
                    else
                    {
                        if (global::com.pelvevel.biz.search.ReviewSetIndexStore.IsEnabled)
                        {
                            GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 2, "Incorrect method called when RSolr is enabled. This should be used in test environment only!!!!!");
                            resp = GetResultItemsFromRSolr(pagingContainerReq);
                        }
                        else
                        {
                            resp = GetResultItemsWithGroupItems(containerGuid, pageData, pagingContainerReq.filter,
                                                                pagingContainerReq.containerOpReq != null ? pagingContainerReq.containerOpReq.userGuid : string.Empty);
                        }
                    }
                      

            }
            catch (Exception ex)
            {
                resp.errList = new System.Collections.Generic.List<Error>();
                resp.errList.Add(global::com.pelvevel.biz.common.utils.AddError(1003, ex.Message, METHOD_NAME));
                GlobalInitializer.getLogger().logException(METHOD_NAME, ex);
            }
            return resp;
        }
        /// <summary>
        /// Note: This method calls AddITems(), as such all existing checks will remain there
        /// This function returns GResultItems with populated ResultItemID
        /// so this is being used by container::duplicate and container::merge method
        /// </summary>
        /// <param name="addItemReq"></param>
        /// <param name="GetGResultItem"></param>
        /// <param name="addToIndexing"></param>
        /// <returns></returns>

        public GResultItems AddItemsReturnResults(ContainerItemOpearationReq addItemReq, bool GetGResultItem, bool addToIndexing )
        {
            // The flag chooses between full insertion (index plus database) and metadata-only
            // insertion. Any error returns null. Otherwise it returns BulkInsertResp, which is
            // instance state. When AddItems ends without errors and without inserting (for example
            // a null request), that value is whatever an earlier call left, or null on a new
            // instance.
            GenericResp res = addToIndexing ? AddITems(addItemReq) : AddItemsMetadataOnly(addItemReq);

            if (res.errList != null && res.errList.Count > 0)
            {
                return null;
            }
            return BulkInsertResp;
        }

        public override GenericResp AddITems(ContainerItemOpearationReq addItemsReq)
        {
            // Full add: items go into the index store (when enabled) and the database.
            return AddItems(addItemsReq, addToIndexing: true);
        }
        public override GenericResp AddItemsMetadataOnly(ContainerItemOpearationReq addItemReq)
        {
            // Metadata-only add: the index step is turned off for explicit items, so only database
            // rows are written.
            return AddItems(addItemReq, addToIndexing: false);
        }
        /// <summary>
        /// Add items to review set along with the tags applied for those items
        /// </summary>
        /// <param name="addItemsReq"></param>
        /// <param name="addToIndexing"></param>
        /// <returns></returns>
        private GenericResp AddItems(ContainerItemOpearationReq addItemsReq, bool addToIndexing)
        {
            // Validation failures here are only logged. The returned errList stays empty, so
            // callers see them as success. A container without a guid but with a name is created
            // first, and its items are then inserted directly.
            string METHOD_NAME = "ReviewSet:AddItems";
            GenericResp respList = new GenericResp();
            respList.errList = new System.Collections.Generic.List<Error>();
            respList.messageName = METHOD_NAME;
            if (addItemsReq != null)
            {
                // Precondition: userInfo and container must be non-null. Only the guid strings are
                // checked.
                if (!string.IsNullOrEmpty(addItemsReq.userInfo.userGuid))
                {
                    if (!string.IsNullOrEmpty(addItemsReq.container.containerGuid))
                    {
                        InsertItemToReviewSet(addItemsReq, ref respList, addToIndexing);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(addItemsReq.container.containerName))
                        {
                            // The new container is built from the request's own container data,
                            // its type and the user guid.
                            ContainerOperationReq containerOperationTemp = createContainerOperationReq(addItemsReq);
                            ContainerOperationResp containerTemp = (ContainerOperationResp)biz.container.factory.ContainerFactory.getContainer().create(containerOperationTemp);
                            if (containerTemp != null && containerTemp.container != null)
                            {
                                GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 2, "Container creation succeeded..");
                                // The new guid is written back into the request, so InsertItems
                                // and any later reader of the request see the created container.
                                addItemsReq.container.containerGuid = containerTemp.container.containerGuid;
                                // This path inserts only explicit resultItems. Indexing follows
                                // the store's IsEnabled flag and ignores addToIndexing. A request
                                // that carries only a search request reaches InsertItems with null
                                // items and gets 1001.
                                InsertItems(addItemsReq, ref respList, global::com.pelvevel.biz.search.ReviewSetIndexStore.IsEnabled);
                            }
                            else
                            {
                                GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Unable to service request as container creation failed..");
                            }
                        }
                        else
                        {
                            GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Unable to Add Item(s) as the container id or name is not specified");
                        }
                    }
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Unable to process this request as the user id is null or empty");
                }
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Unable to process this request as the request object is null");
            }
            return respList;
        }

        private bool IsRunningAsBulkJob(ContainerItemOpearationReq req)
        {
            // True only when the global bulk-as-job flag is on and the request has a non-zero job
            // id. A negative id also counts.
            return biz.BulkJobOption.Helper.isBulkOperAsJobFlagSet() && req.jobId != 0;
        }
        /// <summary>
        /// Add items to review set along with the tags applied for those items
        /// </summary>
        /// <param name="req"></param>
        /// <param name="resp"></param>
        /// <param name="addToIndexing"></param>
        /// 
        private void InsertItemToReviewSet(ContainerItemOpearationReq req, ref GenericResp resp, bool addToIndexing)
        {
            // Case 1 inserts the given items in a single InsertItems call. Case 2 loops over
            // pages: ReviewSetIndexStore.InsertItems runs the search and indexes each page itself,
            // and InsertItems then writes only the database rows for that page. In case 2,
            // addToIndexing has no effect.
            string METHOD_NAME = "ReviewSet:InsertItemToReviewSet";
            // case:1  resultItems (doc ids of items already in indexing)
            if (req != null && req.resultItems != null && req.resultItems.resultItem != null && req.resultItems.resultItem.Count > 0)
            {
                // Indexing happens only when the store is enabled and the caller asked for it.
                // InsertItems may still switch it off when the source and target containers match.
                InsertItems(req, ref resp, global::com.pelvevel.biz.search.ReviewSetIndexStore.IsEnabled && addToIndexing);               
            }
            // case:2  searchRequest (CLOUD_QUERY_SDK_REQ)
            else if (!string.IsNullOrEmpty(req.searchRequest))
            {
                // offset is the search start position, and it advances by the page size.
                // insertCount is cumulative and includes counts restored from a saved job.
                // thisRunInsertCount holds only the current page's count.
                int offset = 0;
                int insertCount = 0; // used to track the total bulk job items inserted so far.
                int thisRunInsertCount = 0;
                biz.com.pelvevel.biz.BulkJobOption.BulkJobData oldSavedJobData = null;
                // With the bulk flag on, job id 0 means this call only submits a job and returns.
                // A non-zero id means the call is already running inside that job.
                if (biz.BulkJobOption.Helper.isBulkOperAsJobFlagSet())
                {
                    if (req.jobId == 0) // job will be created and process done as a job
                    {
                        GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Bulk operation as Job option is enabled.");
                        // The caller's response object is replaced by the submit response. No
                        // items are inserted in this call.
                        resp = SubmitJob(biz.BulkJobOption.BulkJobCreateReqFactory.BulkOperationType.AddItemsToRS, req);
                        GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Submitted the job to commserver and processing will be done as job option");
                        return;
                    }
                    else // running under an existing bulk job
                    {
                        GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Running under context of bulk job operation");                        
                        // Only positive job ids load or create saved progress. A negative id under
                        // the bulk flag leaves oldSavedJobData null, so no progress is saved.
                        if (req.jobId > 0)
                        {
                            // A saved file restores the offset and the running total. For example,
                            // LastOffset 2000 with a page size of 1000 resumes at the third page,
                            // and insertCount starts at the saved totalInserted.
                            oldSavedJobData = GetSavedBulkJob(req.jobId);
                            if (oldSavedJobData != null)
                            {
                                insertCount = oldSavedJobData.totalInserted;

                                offset = oldSavedJobData.LastOffset;
                                GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Bulk job file [{0}] found. Offset will start from [{1}].", GetJobDataFile(req.jobId), offset);
                            }
                            else
                            {
                                offset = 0;
                                // This record exists only in memory. SaveBulkJob first writes it
                                // after the first non-empty page.
                                oldSavedJobData = new biz.com.pelvevel.biz.BulkJobOption.BulkJobData()
                                {
                                    JobId = req.jobId,
                                    LastOffset = 0,
                                    LastStartUtc = System.DateTime.UtcNow,
                                    totalInserted = 0
                                };
                                GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Bulk job file [{0}] not found. Offset will start from 0.", GetJobDataFile(req.jobId));
                            }
                        }
                    }

                }
                string queryId = req.queryId;  // 1st call will return it
                // The batch limit is both the search page size and the amount the offset advances
                // per page.
                int searchReqCount = global::pelvevel.utils.WebUtilities.getBatchLimit(); // search request page count

                CVSearchResp cvSearchResp = null;
                DM2ContentIndexingMsg.CVSearchResp newCvSearchResp = null;
                int searchReturnCount = 0;

                biz.search.ReviewSetIndexStore RSolr = null;
                // Inside a bulk job, strategy 1 commits on every page and strategy 0 commits once
                // in the finally block. Outside a bulk job every page commits inline.
                int commitStrategy = global::pelvevel.utils.WebUtilities.getRSolrCommitStrategy();
                bool commitInline = false;

                if (IsRunningAsBulkJob(req))
                {
                    commitInline = commitStrategy == 1;
                }
                else
                { // assume v11sp14 web console usage in synchronous operation flow
                    commitInline = true;
                }

                RSolr = new biz.search.ReviewSetIndexStore();
                // The store receives this class's CurrentSiteMode, converted to the message enum
                // by the property above.
                RSolr.CurrentSiteMode = this.CurrentSiteMode;
                bool haveAddedAllItemsAsPerSearchHits = false;
                try
                {
                    // The loop ends when a page returns no items. It returns early on the quit
                    // flag, a search server exception, an error list in the response, or a missing
                    // response or processing info. The finally block runs on every one of these
                    // exits.
                    while (true)
                    {
                        searchReturnCount = 0;
                        thisRunInsertCount = 0;
                        GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 2, " Start index : [{0}], page size [{1}]", offset, searchReqCount);
                        // The quit flag is checked only when jobId is positive, once before each
                        // page. It ends the run with 1008 and keeps the job file for a later
                        // resume.
                        if (req.jobId > 0)  // only provide a non-trivial value when it is a bulk job
                        {
                            if (isQuitFlagSet)
                            {
                                if (resp == null)
                                {
                                    resp = new GenericResp();
                                }
                                if (resp.errList == null)
                                {
                                    resp.errList = new System.Collections.Generic.List<Error>();
                                }
                                resp.errList.Add(biz.common.utils.AddError(1008, " Quit flag is set, exiting the process", METHOD_NAME));
                                return;
                            }
                        }
                        try
                        {
                            var simpleReq = biz.BulkJobOption.Helper.getSearchReq(req.searchRequest);
                            // The returned response describes the page the store searched and
                            // indexed. Its result items become the database batch below.
                            newCvSearchResp = RSolr.InsertItems(req, searchReqCount, offset, commitInline);
                        }
                        catch (Pelvevel.InfoRetrieval.SearchServerException ex)
                        {
                            GlobalInitializer.getLogger().logException(METHOD_NAME, ex);
                            if (resp == null)
                            {
                                resp = new GenericResp();
                            }
                            if (resp.errList == null)
                            {
                                resp.errList = new System.Collections.Generic.List<Error>();
                            }
                            resp.errList.Add(biz.common.utils.AddError(4516, ex.Message, METHOD_NAME));
                            // A search server failure adds 4516 and returns. Pages already written
                            // stay, and the saved offset points after the last completed page.
                            return;
                        }
                        // convert back to older messages
                        cvSearchResp = biz.common.GenericConverter.Convert(newCvSearchResp, newCvSearchResp.GetType(), typeof(CVSearchResp)) as CVSearchResp;
                        // Errors reported by the search replace the response's errList instead of
                        // being appended to it.
                        if (cvSearchResp != null && cvSearchResp.errList != null && cvSearchResp.errList.Count > 0)
                        {
                            GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Failed to get the search result for Query ID [{0}] ", req.queryId);
                            resp.errList = cvSearchResp.errList;
                            return;
                        }
                        // A null here also covers the converter failing to produce the older
                        // message type, because the conversion uses 'as'.
                        if (cvSearchResp == null || cvSearchResp.proccessingInfo == null)
                        {
                            GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, " Either search response is empty or the processing info is not retuned,for Query ID [{0}]] ", req.queryId);
                            GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, " Response returned [{0}]", pelvevel.biz.common.utils.EncodeWrapper(cvSearchResp));
                            if (resp == null)
                            {
                                resp = new GenericResp();
                            }
                            if (resp.errList == null)
                            {
                                resp.errList = new System.Collections.Generic.List<Error>();
                            }
                            resp.errList.Add(biz.common.utils.AddError(1002, "Invalid or empty search response", METHOD_NAME));
                            return;
                        }
                        // Only the first page sets the total. Because searchHitsInit is never
                        // cleared, a second search-request run on the same instance compares
                        // against the first run's total.
                        if (!searchHitsInit)
                        {
                            totalSearchHits = cvSearchResp.proccessingInfo.totalHits;
                            searchHitsInit = true;
                        }

                        // The request object is changed in place so InsertItems reads this page.
                        // After the loop it holds the last, empty page.
                        req.resultItems = cvSearchResp.searchResult;

                        // use this per batch
                        int thisCount = insertCount;
                        // A missing result list counts as zero items, which ends the loop.
                        if (cvSearchResp.searchResult == null || cvSearchResp.searchResult.resultItem == null)
                        {
                            searchReturnCount = 0;
                        }
                        else
                        {
                            searchReturnCount = cvSearchResp.searchResult.resultItem.Count;
                            thisRunInsertCount = searchReturnCount;
                        }

                        // The count is of items returned, not items stored. Items that InsertItems
                        // skips or fails still count towards insertCount.
                        insertCount = thisCount + searchReturnCount;
                        GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 2, "Total hits: [{0}], Total items inserted so far: [{1}]. Number of items inserted in this batch: [{2}] ", totalSearchHits, insertCount, thisRunInsertCount);
                        // Only the first response's query id is kept, and only when the request
                        // had none. It is local and is not written back to req.
                        if (string.IsNullOrEmpty(queryId))
                        {
                            queryId = cvSearchResp.queryId;
                        }

                        // A reuse id is generated once per eventOperation when it has none. Later
                        // batches and the item audit reuse the same id.
                        if (eventOperation != null && string.IsNullOrEmpty(eventOperation.reuseRequestId))
                        {
                            String reUsedRecallRequestId = System.Guid.NewGuid().ToString();
                            eventOperation.reuseRequestId = reUsedRecallRequestId;
                        }

                        // The offset moves by the page size even on a short page. With a page size
                        // of 1000, a page of 400 still moves the offset by 1000, and the next page
                        // normally comes back empty and ends the loop.
                        if (searchReturnCount > 0)
                        {
                            // The page is already indexed, so only database rows are written here.
                            // Errors from InsertItems are added to resp, and the loop carries on.
                            InsertItems(req, ref resp, false);
                            offset = offset + searchReqCount;
                            // For each batch of items added to the Review set, the running job option is preserved so that if the web console quits for some reason
                            // then a resumption of the add items job will be possible
                            if (oldSavedJobData != null)
                            {
                                // Progress is saved after the database batch, before the next
                                // page. If the run stops between indexing a page and this save, a
                                // resumed job starts that page again.
                                oldSavedJobData.LastOffset = offset;
                                oldSavedJobData.totalInserted = insertCount;
                                SaveBulkJob(oldSavedJobData);
                            }

                        }
                        else
                        {
                            // An empty page means the search is exhausted. For example, with 2500
                            // hits and pages of 1000, 1000 and 400, insertCount is 2400 and error
                            // 4515 is added. A higher count is only logged.
                            haveAddedAllItemsAsPerSearchHits = true;
                            if (insertCount < totalSearchHits)
                            {
                                GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Total number of items added [{0}] is less than initial number of hits [{1}].", insertCount, totalSearchHits);
                                if (resp == null)
                                {
                                    resp = new GenericResp();
                                }
                                if (resp.errList == null)
                                {
                                    resp.errList = new System.Collections.Generic.List<Error>();
                                }
                                resp.errList.Add(biz.common.utils.AddError(4515, "Total number of hits does not match the number of items inserted", METHOD_NAME));
                            }
                            else if (insertCount > totalSearchHits)
                            {
                                GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Total number of items added [{0}] is more than initial number of hits [{1}].", insertCount, totalSearchHits);
                            }
                        }

                        if (searchReturnCount == 0)
                            break;
                    } // while true
                }
                finally
                {
                    
                    // Runs on every exit, including early returns and exceptions, but only in
                    // bulk-job mode. It audits the cumulative counters, commits once under
                    // strategy 0, and removes the job file only after a complete run.
                    if (IsRunningAsBulkJob(req))
                    {
                        AuditBulk(req);
                        // insertCount includes totals restored from a saved job, so a resumed run
                        // commits even if it added nothing itself.
                        if (insertCount > 0 && commitStrategy == 0)
                        {
                            using (var tl = new global::com.pelvevel.biz.common.TimerLog(GlobalInitializer.getLogger(), METHOD_NAME, 2,
                                "RSolr commit of " + insertCount.ToString() + " item(s)"))
                            {
                                new global::com.pelvevel.biz.search.ReviewSetIndexStore().Commit(req.container);
                            }
                        }
                        // The flag is set only when an empty page was reached. A quit or an error
                        // leaves the job file in place so the job can resume.
                        if (haveAddedAllItemsAsPerSearchHits && oldSavedJobData != null)
                        {
                            RemoveBulkJobFile(oldSavedJobData.JobId);
                            oldSavedJobData = null;
                        }
                    }
                }
            }
            else
            {
                // A request with neither items nor a search request is only logged. No error is
                // added.
                GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "No items selected for add to review set.");
            }
        }

        bool IsDocPresent(string docId,  DM2ContentIndexingMsg.CVSearchResp searchResp)
        {
            // A null response or document id gives false, so when the index returned nothing every
            // item is treated as absent and skipped.
            if (searchResp == null || searchResp.searchResult == null || searchResp.searchResult.resultItem == null
                || docId == null)
                return false;
            // A linear scan per call. For n items checked against m returned documents, this costs
            // n×m comparisons in total.
            return searchResp.searchResult.resultItem.Any(resItem => resItem.documentId == docId);
        }

        /// <summary>
        /// Writes one batch of result items to the database. It optionally indexes them first,
        /// drops items the index did not accept and items with no archive file id, prepares each
        /// remaining item as a file line or table row, and bulk-inserts the batch. It adds to
        /// resp.errList directly, so the caller has to supply an errList.
        /// </summary>
        private void InsertItems(ContainerItemOpearationReq req, ref GenericResp resp, bool insertToReviewStore)
        {
            string METHOD_NAME = "ReviewSet:InsertItems";
            if (req == null || req.resultItems == null || req.resultItems.resultItem == null
                || req.userInfo == null || string.IsNullOrEmpty(req.userInfo.userGuid)
                || req.container == null || string.IsNullOrEmpty(req.container.containerGuid))
            {
                GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Add items to reviewSet failed.Due to invalid/insufficiect input");
                if (GlobalInitializer.getLogger().GetLogLevel() >= 5)
                    GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 5, "Input => [{0}]", pelvevel.biz.common.utils.EncodeWrapper(req));
                resp.errList.Add(global::com.pelvevel.biz.common.utils.AddError(1001, "Insufficient data to proceed", METHOD_NAME));
                return;
            }
            // An empty but non-null list returns 1002. This is how an empty page would be reported
            // if one were passed in.
            if (req.resultItems.resultItem.Count == 0)
            {
                GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "No Items to Add to ReviewSet");
                resp.errList.Add(global::com.pelvevel.biz.common.utils.AddError(1002, "No Items to Add to ReviewSet", METHOD_NAME));
                return;
            }

            GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 4, "Start populating result items for Container :[{0}] with total Items : [{1}]", req.container.containerGuid, req.resultItems.resultItem.Count);

            DM2ContentIndexingMsg.CVSearchResp newResp = null;
            if (insertToReviewStore && req.orgContainer != null && !string.IsNullOrEmpty(req.orgContainer.containerGuid))
            {
                // When the source and destination containers are the same, the items are not added
                // to the index again. The database step below still runs.
                if (req.container.containerGuid == req.orgContainer.containerGuid)
                {
                    insertToReviewStore = false;
                    GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 2, "Not adding item(s) to review set index since both source and destination review sets are same. Container ID: {0}", req.orgContainer.containerGuid);
                }
            }
            if (insertToReviewStore)
            {
                var rs = new biz.search.ReviewSetIndexStore();
                rs.CurrentSiteMode = CurrentSiteMode; // copy CurrentSite mode across
                // Inside a bulk job the index commit is left to the job's commit strategy.
                // Otherwise every insert commits inline.
                rs.CommitInline = !IsRunningAsBulkJob(req);
                try
                {
                    // The response lists the documents the index accepted, and only those get
                    // database rows below.
                    newResp = rs.InsertItems(req);
                    var cnt = newResp != null && newResp.searchResult != null && newResp.searchResult.resultItem != null ? newResp.searchResult.resultItem.Count : 0;
                    GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 2, "Added {0} items to review set indexing store", cnt);
                }
                catch (Pelvevel.InfoRetrieval.SearchServerException)
                {
                    if (resp.errList == null)
                        resp.errList = new System.Collections.Generic.List<Error>();
                    // When the index cannot be reached, 4513 is added and nothing is written to
                    // the database.
                    resp.errList.Add(biz.common.utils.AddError(4513, "Could not communicate with Reviewset Indexing Engine", METHOD_NAME));
                    return;
                }                
            }

            // The two modes are exclusive. A remote database gets a DataTable passed in memory,
            // and a local one gets a delimited text file loaded by path.
            bool enableSearchIndexUpdate = DM2WebLib.dmConf.IsRemoteDM2Enabled();
            // The writer is created per batch, from the user guid. It is null in remote mode.
            txtWriterObj = enableSearchIndexUpdate ? null : global::pelvevel.utils.WebUtilities.createTextWriter(req.userInfo.userGuid);
            int insertedDataCount = 0;
            int skippedDataCount = 0;
            System.Collections.Generic.List<GResultItem> resultItems = new System.Collections.Generic.List<GResultItem>();
            rsData = enableSearchIndexUpdate ? new DM2WebDB.dmResultSet().GetBulkResultSetTable() : null;
            foreach (GResultItem eachItem in req.resultItems.resultItem)
            {
                // This filter applies only when this call indexed the items. In the paged flow the
                // flag is false, so every page item is considered.
                if (insertToReviewStore)
                {
                    if (!IsDocPresent(eachItem.documentId, newResp))
                    {
                        GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 4, "Skipped Online Item DocId :[{0}] as it was not populated in RSolr", eachItem.documentId);
                        skippedDataCount++;
                        continue;
                    }

                }
                // Items with aFileId 0 are skipped unless appType is 106 or the item is an edge
                // drive folder. InsertItemsToDB skips every item with aFileId 0, without these
                // exceptions.
                if (eachItem.aFileId == 0 && eachItem.appType != 106 && !pelvevel.biz.common.utils.isEdgeDriveFolder(eachItem))
                {
                    GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 4, "Skipped online item with DocId :[{0}]", eachItem.documentId);
                    skippedDataCount++;
                    continue;
                }
                // A failed item adds 9526 with its document id, and the loop moves on to the next
                // item.
                if (populateRestoreBinItem(eachItem, req.container.containerGuid, enableSearchIndexUpdate))
                {
                    GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 10, "Prepared item with DocId: [{0}] for inserting to DB.", eachItem.documentId);
                    resultItems.Add(eachItem);
                    insertedDataCount++;
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Failed to Insert Item with DocId :[{0}] ", eachItem.documentId);

                    Error err = new Error();
                    err.errorCode = 9526;
                    err.errLogMessage = string.Format("Failed to prepare item with DocId: [{0}] for adding to DB.", eachItem.documentId);
                    resp.errList.Add(err);
                }
            }

            //save resultItems data to file
            if (insertedDataCount > 0)
            {
                // Remote mode inserts only if rows were added. Local mode inserts only if the file
                // closed successfully, and isLocalRun then tells InsertBulk to read that file.
                bool perfomInsert = false;
                bool isLocalRun = false;
                if (enableSearchIndexUpdate)
                {
                    perfomInsert = rsData != null && rsData.Rows.Count > 0;
                }
                else
                {
                    bool result = txtWriterObj != null && txtWriterObj.close();
                    isLocalRun = result;
                    perfomInsert = result;
                }
                if (perfomInsert)
                {
                    DM2WebDB.dmInterface.IdmContainerItem containerItem = DM2WebDB.dmRestoreBinItem.instance();
                    if (containerItem != null)
                    {
                        int insertedCount = 0;
                        if (isLocalRun)
                        {
                            GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 3, "Container ID: [{0}],Query ID: [{1}], File Path: [{2}]",
                                                                   req.container.containerGuid, req.queryId, txtWriterObj.DataFilePath);
                        }
                        else if (enableSearchIndexUpdate)
                        {
                            GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 3, "Container ID: [{0}],Query ID: [{1}], Number of rows:[{2}]",
                                                                   req.container.containerGuid, req.queryId, rsData.Rows.Count);
                        }
                        else
                        {
                            GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "ERROR: Unexepcted code path detected!!");
                        }

                        // The table is passed in remote mode and the file path in local mode.
                        // InsertBulk fills insertedCount through the ref parameter.
                        DataSet dataSetObj = containerItem.InsertBulk(req.container.containerGuid, req.queryId, req.userInfo.userGuid,
                                                                      rsData, isLocalRun ? txtWriterObj.DataFilePath : string.Empty,
                                                                      enableSearchIndexUpdate, req.isCompliancePolicy, ref insertedCount);
                        // Success means the returned DataSet has at least one row in any table.
                        // Those rows become BulkInsertResp for AddItemsReturnResults and the item
                        // audit.
                        if (getRowsCount(dataSetObj) > 0)
                        {
                            BulkInsertResp = ProcessResultSet(dataSetObj);
                            if (isLocalRun)
                            {
                                // The local bulk file is deleted only after a successful insert.
                                txtWriterObj.delete();
                            }
                            GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 2, "Successfully saved {0} out of {1} items of current batch in DB", insertedDataCount, req.resultItems.resultItem.Count);
                            // Bulk jobs add to the counters that AuditBulk reports at the end.
                            // Otherwise the audit runs now with insertedDataCount minus
                            // insertedCount: 100 prepared and 95 reported gives 5.
                            if (IsRunningAsBulkJob(req))
                            {
                                totallBulkItemsInsertedCount += insertedCount;
                                totalBulkItemsSuccessCount += insertedDataCount;
                            }
                            else
                            {
                                (new global::com.pelvevel.biz.DM2Audit.Audit()).performReviewSetAudit(req, insertedDataCount - insertedCount);
                            }

                            (new global::com.pelvevel.biz.DM2Audit.ItemAudit()).AddItemsToReviewSet(req, this.eventOperation, BulkInsertResp);
                        }
                        else
                        {
                            // A bulk insert that returns no rows adds 9526, and BulkInsertResp
                            // keeps its previous value.
                            GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Insert failed for review set with containerid: [{0}]", req.container.containerGuid);

                            Error err = new Error();
                            err.errorCode = 9526;
                            err.errLogMessage = string.Format("Bulk Insert failed");
                            resp.errList.Add(err);
                        }

                    } //inner if

                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Cannot proceed as object is null.");

                        Error err = new Error();
                        err.errorCode = 9526;
                        err.errLogMessage = string.Format("Cannot proceed as object is null");
                        resp.errList.Add(err);
                    }
                } // if perfomInsert
                else
                {
                    // Remote mode with no rows only logs a warning. In local mode, a file that
                    // fails to close adds 1015 with the file path.
                    if (enableSearchIndexUpdate)
                    {
                        GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Warning: No records supplied for inserting to database.");
                    }
                    else
                    {
                        Error err = new Error();
                        err.errorCode = 1015;
                        err.errLogMessage = string.Format("Unable to close the file [{0}] ", txtWriterObj != null ? txtWriterObj.DataFilePath : "Unknown");
                        resp.errList.Add(err);
                        GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, err.errLogMessage);
                    }
                }
            } // outer if
            else
            {
                // Reached when no item was prepared. This includes a batch in which every item was
                // skipped.
                Error err = new Error();
                err.errLogMessage = string.Format("Unable to import any items into review set from specified source engine.");
                err.errorCode = 9528;
                resp.errList.Add(err);
                GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, err.errLogMessage);
            }
        }

        private int getRowsCount(DataSet ds)
        {
            // Adds up rows across every table of the DataSet. For example, tables with 3 and 0
            // rows give 3, and a null DataSet gives 0.
            int numRows = 0;
            if (ds != null)
            {
                // Iterate through all tables looking for rows.
                foreach (DataTable dt in ds.Tables)
                {
                    numRows += dt.Rows.Count;
                }
            }
            return numRows;
        }

        /// <summary>
        /// DB insertion for ResultSet
        /// </summary>
        /// <param name="gItems"></param>
        public GenericResp InsertItemsToDB(GResultItems gItems, string userGuid, string containerGuid, bool isCompPolicy)
        {
            // Writes result items to the database without any index step. Every aFileId 0 item is
            // skipped, queryId is null, and no audit is done and BulkInsertResp is not set.
            // Failures are thrown inside the try and come back as error entries carrying only a
            // message.
            string METHOD_NAME = "ReviewSet:InsertItemsToDB";
            GenericResp resp = new GenericResp();
            resp.errList = new global::System.Collections.Generic.List<Error>();
            try
            {
                bool enableSearchIndexUpdate = DM2WebLib.dmConf.IsRemoteDM2Enabled();
                if (gItems == null || gItems.resultItem == null || gItems.resultItem.Count == 0 || string.IsNullOrEmpty(userGuid) || string.IsNullOrEmpty(containerGuid))
                {
                    // The thrown exception is caught below and becomes a single error entry with
                    // this message.
                    throw new Exception("Insufficent input to add entries to DMResultSet table");
                }
                GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 4, "Start populating result items for Container :[{0}] with total Items : [{1}]", containerGuid, gItems.resultItem.Count);
                txtWriterObj = enableSearchIndexUpdate ? null : global::pelvevel.utils.WebUtilities.createTextWriter(userGuid);
                int insertedDataCount = 0;
                int skippedDataCount = 0;
               
                rsData = enableSearchIndexUpdate ? new DM2WebDB.dmResultSet().GetBulkResultSetTable() : null;
                foreach (GResultItem eachItem in gItems.resultItem)
                {
                    if (eachItem.aFileId == 0)
                    {
                        //Skipping online items
                        GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 4, "Skipped online item with DocId :[{0}]", eachItem.documentId);
                        skippedDataCount++;
                        continue;
                    }
                    if (populateRestoreBinItem(eachItem, containerGuid, enableSearchIndexUpdate))
                    {
                        GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 10, "Prepared item with DocId: [{0}] for inserting to DB.", eachItem.documentId);
                        insertedDataCount++;
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Failed to Insert Item with DocId :[{0}] ", eachItem.documentId);
                        Error err = new Error();
                        err.errLogMessage = string.Format("Failed to Insert Item with DocId :[{0}]", eachItem.documentId);
                        resp.errList.Add(err);
                    }
                }
                // Reached whenever nothing was prepared, so this message is also used when items
                // were not skipped but failed to be prepared.
                if (insertedDataCount == 0)
                {
                    throw new Exception("All selected items are online items");
                }
                //save resultItems data to file
                bool perfomInsert = false;
                bool isLocalRun = false;
                if (enableSearchIndexUpdate)
                {
                    perfomInsert = rsData != null && rsData.Rows.Count > 0;
                }
                else
                {
                    bool result = txtWriterObj != null && txtWriterObj.close();
                    isLocalRun = result;
                    perfomInsert = result;
                }
                if (perfomInsert)
                {
                    DM2WebDB.dmInterface.IdmContainerItem containerItem = DM2WebDB.dmRestoreBinItem.instance();
                    int insertedCount = 0;
                    GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 3, "Container ID: [{0}], Number of items in input: [{1}], Bulk file path: [{2}]",
                                                           containerGuid, enableSearchIndexUpdate ? rsData.Rows.Count : insertedDataCount, isLocalRun ? txtWriterObj.DataFilePath : string.Empty);
                    DataSet dataSetObj = containerItem.InsertBulk(containerGuid, null, userGuid, rsData, isLocalRun ? txtWriterObj.DataFilePath : string.Empty,
                                                                  enableSearchIndexUpdate, isCompPolicy, ref insertedCount);
                    // Success is again any returned row. Otherwise an exception turns into an
                    // error entry below.
                    if (getRowsCount(dataSetObj) > 0)
                    {
                        GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 2, "Successfully inserted {0}/{1} items into the resultSet", insertedCount, gItems.resultItem.Count);
                    }
                    else
                    {
                        throw new Exception("Insert to DMResultSet failed");
                    }
                }
                else
                {
                    if (enableSearchIndexUpdate)
                    {
                        GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Warning: No items supplied as input for inserting to database.");
                    }
                    else
                    {
                        Error err = new Error();
                        err.errLogMessage = string.Format("Unable to close the file [{0}] ", txtWriterObj != null ? txtWriterObj.DataFilePath : "Unknown");
                        resp.errList.Add(err);
                        GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, err.errLogMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, string.Format("Exception caught in InsertItemsToDB : {0} ", ex.Message));
                Error err = new Error();
                err.errLogMessage = ex.Message;
                resp.errList.Add(err);
            }
            return resp;
        }

        private void AuditBulk(ContainerItemOpearationReq req)
        {
            // Reports the cumulative bulk counters. The finally block of a search-request run
            // calls this once. The counters are not reset here, so one instance keeps adding
            // across runs.
            GlobalInitializer.getLogger().DebugLvl("ResultSet:AuditBulk", 2, " Running as Bulk job, total successful items: [{0}], total inserted: [{1}]",
                                                   totalBulkItemsSuccessCount, totallBulkItemsInsertedCount);
            (new global::com.pelvevel.biz.DM2Audit.Audit()).performReviewSetAuditBulk(req, totalBulkItemsSuccessCount,
                totallBulkItemsInsertedCount);
        }
        private ContainerOperationReq createContainerOperationReq(ContainerItemOpearationReq req)
        {
            //Create Container Operation Request
            ContainerOperationReq containerOperationTemp = new ContainerOperationReq();
            // Builds a CreateContainer request from the item request's container, its container
            // type as entity type, and the requesting user's guid.
            containerOperationTemp.container = req.container;
            containerOperationTemp.entityType = req.container.containerType;
            containerOperationTemp.operationType = CommonDataContract.OperationType.CreateContainer;
            containerOperationTemp.userGuid = req.userInfo.userGuid;
            return containerOperationTemp;
        }

        private bool populateRestoreBinItem(GResultItem eachItem, string containerGuid, bool enableRemoteDB = false)
        {
            // Sizes in the range above 0 up to 1 are stored as 1. Zero and negative sizes pass
            // through unchanged.
            if (eachItem.sizeKB > 0 && eachItem.sizeKB <= 1)
            {
                eachItem.sizeKB = 1;
            }
            // A missing id gets a new GUID written onto the item itself. The same id then travels
            // into the bulk record and into the response built from it.
            if (eachItem.ResultItemID == null || eachItem.ResultItemID == "")
            {
                eachItem.ResultItemID = System.Guid.NewGuid().ToString();
            }
            return setValuesOnFile(eachItem, enableRemoteDB);
        }

        private bool setValuesOnFile(GResultItem eachItem, bool enableRemoteDB = false)
        {
            // Builds one record per item: a delimited line in local file mode, or a DataRow in
            // remote mode. The file order is: ids, archive location, app type, size, time, job,
            // encoded XML, path, document and client ids, empty metadata, mailbox, sender, folder,
            // turbo guid, subject, stub flag, app id, attributes, then four SMTP fields. The last
            // field has no trailing delimiter. Any exception returns false.
            bool result = false;
            try
            {
                // File mode needs a writer. Otherwise rsData must exist; when it is null, NewRow
                // throws and the item returns false.
                bool isLocalRun = !enableRemoteDB && txtWriterObj != null;
                StringBuilder lineStringBuilderObj = new StringBuilder(4096);
                if (string.IsNullOrEmpty(separator))
                {
                    // When the setting is missing, a fixed fallback delimiter is used.
                    separator = (new DM2WebDB.dmSetting()).GetSetting("DMBulkInsert_Delim") != null ?
                        (new DM2WebDB.dmSetting()).GetSetting("DMBulkInsert_Delim").ToString() : "CV0X12";
                }
                DataRow rsRow = null;

                string modifiedTimeStr = null;
                if (isLocalRun)
                {
                    // File mode formats the time with en-US, which puts the month before the day.
                    // Table mode uses the current thread culture, so the same time can be written
                    // differently in the two modes.
                    modifiedTimeStr = Utilities.UnixTimeToDateTime((ulong)eachItem.modifiedTime).ToString(new CultureInfo("en-US"));
                    lineStringBuilderObj.Append(eachItem.ResultItemID);
                    lineStringBuilderObj.Append(separator);
                    lineStringBuilderObj.Append(eachItem.commcellNo);
                    lineStringBuilderObj.Append(separator);
                    lineStringBuilderObj.Append(eachItem.aFileId);
                    lineStringBuilderObj.Append(separator);
                    lineStringBuilderObj.Append(eachItem.aFileOffset);
                    lineStringBuilderObj.Append(separator);
                    lineStringBuilderObj.Append(eachItem.aFileLength);
                    lineStringBuilderObj.Append(separator);
                    lineStringBuilderObj.Append(eachItem.appType);
                    lineStringBuilderObj.Append(separator);
                    lineStringBuilderObj.Append(eachItem.sizeKB);
                    lineStringBuilderObj.Append(separator);
                    lineStringBuilderObj.Append(modifiedTimeStr);
                    lineStringBuilderObj.Append(separator);
                    lineStringBuilderObj.Append(eachItem.jobId);
                    lineStringBuilderObj.Append(separator);
                }
                else
                {
                    modifiedTimeStr = Utilities.UnixTimeToDateTime((ulong)eachItem.modifiedTime).ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
                    rsRow = rsData.NewRow();
                    rsRow[DM2WebDB.dmResultSet.Columns.ResultItemID.ToString()] = eachItem.ResultItemID;
                    rsRow[DM2WebDB.dmResultSet.Columns.CommCellID.ToString()] = eachItem.commcellNo;
                    rsRow[DM2WebDB.dmResultSet.Columns.AFileId.ToString()] = eachItem.aFileId;
                    rsRow[DM2WebDB.dmResultSet.Columns.AFileOffset.ToString()] = eachItem.aFileOffset;
                    rsRow[DM2WebDB.dmResultSet.Columns.AFileLength.ToString()] = eachItem.aFileLength;
                    rsRow[DM2WebDB.dmResultSet.Columns.AppType.ToString()] = eachItem.appType;
                    rsRow[DM2WebDB.dmResultSet.Columns.SizeKb.ToString()] = eachItem.sizeKB;
                    rsRow[DM2WebDB.dmResultSet.Columns.ModifiedTime.ToString()] = modifiedTimeStr;
                    rsRow[DM2WebDB.dmResultSet.Columns.JobId.ToString()] = eachItem.jobId;

                }
                
                string mailBox = string.Empty;
                string from = string.Empty;
                // The mailbox is copied into owner before the item is XML-encoded below, so the
                // stored XML carries the mailbox as owner.
                bool haveEmailInfo = eachItem.appSpecific != null && eachItem.appSpecific.eMail != null;
                if (haveEmailInfo)
                {
                    mailBox = eachItem.appSpecific.eMail.mailBox;
                    eachItem.appSpecific.eMail.owner = mailBox;
                    from = eachItem.appSpecific.eMail.from;
                }

                // The whole item, including the owner change above, is stored encoded as the
                // complete-data field.
                string encodedStr = DM2WebLib.XMLHelper.encode(eachItem);
                if (isLocalRun)
                {
                    lineStringBuilderObj.Append(encodedStr);
                    lineStringBuilderObj.Append(separator);
                }
                else
                {
                    rsRow[DM2WebDB.dmResultSet.Columns.CompleteData.ToString()] = encodedStr;
                }
                string filePath = string.Empty;

                // Checking the Email file type. For Lotus Notes file type will be different
                // That,s why used isEmailTypeIDA(eachItem.appType)
                bool isEmail = DM2WebLib.Utilities.isEmailTypeIDA(eachItem.appType, eachItem.dataType);
                // Documentum and email items take their path from the email links, or an empty
                // path if there is no email info. Their SMTP columns are set here only in table
                // mode; file mode writes SMTP fields at the end of the line.
                if (DM2WebLib.Utilities.isDocumentumTypeIDA(eachItem.appType) || isEmail)
                {
                    if (haveEmailInfo)
                    {
                        filePath = eachItem.appSpecific.eMail.links;
                        if (isEmail && !isLocalRun)
                        {
                            rsRow[DM2WebDB.dmResultSet.Columns.SmtpFrom.ToString()] = eachItem.appSpecific.eMail.smtpFrom;
                            rsRow[DM2WebDB.dmResultSet.Columns.SmtpTo.ToString()] = eachItem.appSpecific.eMail.smtpTo;
                            rsRow[DM2WebDB.dmResultSet.Columns.SmtpCC.ToString()] = eachItem.appSpecific.eMail.smtpCC;
                            rsRow[DM2WebDB.dmResultSet.Columns.SmtpBcc.ToString()] = eachItem.appSpecific.eMail.smtpBCC;
                        }
                    }
                }
                else if (DM2WebLib.Utilities.isSharePointTypeIDA(eachItem.appType))
                {
                    if (!string.IsNullOrEmpty(eachItem.filePath))
                    {
                        // The four-character prefix \MB\ is removed after character 19 is replaced
                        // with '/'. For example, "\MB\abc" becomes "abc".
                        if (eachItem.filePath.StartsWith("\\MB\\"))
                        {
                            // ListItem id be  converted back to '/' i.e ListItem2 so that it matches with format ListItem2/24
                            eachItem.filePath = eachItem.filePath.Replace(((char)19).ToString(), "/");
                            eachItem.filePath = eachItem.filePath.Substring(4, eachItem.filePath.Length - 4);
                        }

                        filePath = eachItem.filePath;
                    }
                }
                else
                {
                    // All other types use the item's filePath as it is.
                    filePath = eachItem.filePath;
                }
                GlobalInitializer.getLogger().DebugLvl("ReviewSet:setValuesOnFile", 10, "File path is [{0}] for documentid [{1}]", filePath, eachItem.documentId);
                if (isLocalRun)
                {
                    lineStringBuilderObj.Append(filePath);
                    lineStringBuilderObj.Append(separator);
                    lineStringBuilderObj.Append(eachItem.documentId);
                    lineStringBuilderObj.Append(separator);
                    lineStringBuilderObj.Append(eachItem.clientId);
                    lineStringBuilderObj.Append(separator);
                    lineStringBuilderObj.Append(string.Empty);
                    lineStringBuilderObj.Append(separator);
                    lineStringBuilderObj.Append(mailBox);
                    lineStringBuilderObj.Append(separator);
                    lineStringBuilderObj.Append(from);
                    lineStringBuilderObj.Append(separator);
                    lineStringBuilderObj.Append(eachItem.folderPath);
                    lineStringBuilderObj.Append(separator);
                    lineStringBuilderObj.Append(string.IsNullOrWhiteSpace(eachItem.turboGuid) ? string.Empty : eachItem.turboGuid);
                    lineStringBuilderObj.Append(separator);
                }
                else
                {
                    rsRow[DM2WebDB.dmResultSet.Columns.FilePath.ToString()] = filePath;
                    rsRow[DM2WebDB.dmResultSet.Columns.DocId.ToString()] = eachItem.documentId;
                    rsRow[DM2WebDB.dmResultSet.Columns.ClientId.ToString()] = eachItem.clientId;
                    rsRow[DM2WebDB.dmResultSet.Columns.MetaData.ToString()] = string.Empty;
                    rsRow[DM2WebDB.dmResultSet.Columns.MailBox.ToString()] = mailBox;
                    rsRow[DM2WebDB.dmResultSet.Columns.FromAddress.ToString()] = from;
                    rsRow[DM2WebDB.dmResultSet.Columns.FolderPath.ToString()] = eachItem.folderPath;
                    rsRow[DM2WebDB.dmResultSet.Columns.TurboGuid.ToString()] = string.IsNullOrWhiteSpace(eachItem.turboGuid) ? string.Empty : eachItem.turboGuid;
                }

                string subject = null;
                // Email items with a non-empty subject store the subject; all other items store
                // the file name. A null value becomes empty, and text longer than 1024 characters
                // is cut to its first 1024.
                if (Utilities.isEmailTypeIDA(eachItem.appType, eachItem.dataType) && haveEmailInfo &&
                    !string.IsNullOrEmpty(eachItem.appSpecific.eMail.subject))
                {
                    //subject is required for DOCX and PPTX
                    //attempt passing subject field on context of just email items, and check to see if fileName property is more appropriate
                    subject = eachItem.appSpecific.eMail.subject;
                }
                else
                {
                    subject = eachItem.fileName;
                }
                subject = subject == null ? string.Empty : subject.Length > 1024 ? subject.Substring(0, 1024) : subject;

                if (isLocalRun)
                {
                    lineStringBuilderObj.Append(subject);
                    lineStringBuilderObj.Append(separator);
                }
                else
                {
                    rsRow[DM2WebDB.dmResultSet.Columns.SearchText.ToString()] = subject;
                }

                // True when the stub flag is set and the lookup did not succeed. It is written as
                // the text of the bool.
                bool isStubSkipLookup = DM2WebLib.CustomGen.CustomPropertyHelper.isStubFlagSet(eachItem) && !DM2WebLib.CustomGen.CustomPropertyHelper.isLookupSuccess(eachItem);

                // dataType 4 sets ADMIN. Otherwise an email whose document id starts with
                // "emailxml-" sets ENCODE_FILEPATH. Because of the else-if, both are never set
                // together.
                int hasAttribute = 0;
                if (eachItem.dataType == 4)
                {
                    hasAttribute |= (int)dmResultSet.HasAttributes.ADMIN;
                }

                // We need same encoded by file path for new Lotus notes file must not start with "emailxml-"
                else if(isEmail && eachItem.documentId != null) 
                {

                    if (eachItem.documentId.StartsWith("emailxml-") == true)
                        hasAttribute |= (int)dmResultSet.HasAttributes.ENCODE_FILEPATH;
                }

                if (isLocalRun)
                {
                    lineStringBuilderObj.Append(isStubSkipLookup.ToString());     //isStubSkipLookup
                    lineStringBuilderObj.Append(separator);
                    lineStringBuilderObj.Append(eachItem.appId);                                //AppID
                    lineStringBuilderObj.Append(separator);
                    lineStringBuilderObj.Append(hasAttribute);     //Attribute-Has
                    lineStringBuilderObj.Append(separator);
                    //SMTP Info
                    lineStringBuilderObj.Append(isEmail ? eachItem.appSpecific.eMail.smtpFrom : string.Empty);
                    lineStringBuilderObj.Append(separator);
                    lineStringBuilderObj.Append(isEmail ? eachItem.appSpecific.eMail.smtpTo : string.Empty);
                    lineStringBuilderObj.Append(separator);
                    lineStringBuilderObj.Append(isEmail ? eachItem.appSpecific.eMail.smtpCC : string.Empty);
                    lineStringBuilderObj.Append(separator);
                    lineStringBuilderObj.Append(isEmail ? eachItem.appSpecific.eMail.smtpBCC : string.Empty);
                }
                else
                {
                    rsRow[DM2WebDB.dmResultSet.Columns.SearchLookupStatus.ToString()] = isStubSkipLookup.ToString();     //isStubSkipLookup
                    rsRow[DM2WebDB.dmResultSet.Columns.AppId.ToString()] = eachItem.appId;                                //AppID
                    rsRow[DM2WebDB.dmResultSet.Columns.Attribute.ToString()] = hasAttribute;     //Attribute-Has
                }
                if (isLocalRun)
                {
                    // The record is appended to the bulk file, and the writer's result becomes
                    // this item's success value.
                    result = txtWriterObj.write(lineStringBuilderObj.ToString(), false, true);
                }
                else
                {
                    // In table mode, adding the row counts as success. The data reaches the
                    // database only when InsertBulk runs.
                    rsData.Rows.Add(rsRow);
                    result = true;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged, and result stays false. The callers then count the item
                // as failed.
                GlobalInitializer.getLogger().logException("ReviewSet:setValuesOnFile", ex);
            }
            return result;
        }

        private string getResultSetIds(GResultItems resultItems)
        {
            string resultSetIds = string.Empty;
            try
            {
                // Keeps the first occurrence of each non-empty ResultItemID in input order and
                // joins them with the semicolon constant. For example, ids a, b, a and empty give
                // the two ids a and b. Any exception returns an empty string.
                if (resultItems != null && resultItems.resultItem != null && resultItems.resultItem.Count > 0)
                {
                    GlobalInitializer.getLogger().DebugLvl("ReviewSet:getResultSetIds", 5, "ResultItem count  : [{0}]", resultItems.resultItem.Count);
                    System.Collections.Generic.List<string> resultSetIdList = new System.Collections.Generic.List<string>();
                    for (int i = 0; i < resultItems.resultItem.Count; i++)
                    {
                        string resultItemId = resultItems.resultItem[i].ResultItemID;
                        if (!string.IsNullOrEmpty(resultItemId) && !resultSetIdList.Contains(resultItemId))
                            resultSetIdList.Add(resultItemId);
                    }
                    resultSetIds = global::com.pelvevel.biz.common.utils.GetStringFromList(resultSetIdList, Constants.SEMICOLON_SEPARATOR);
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl("ReviewSet:getResultSetIds", 5, "ResultItem is null or count is equal to 0");
                }

                GlobalInitializer.getLogger().DebugLvl("ReviewSet:getResultSetIds", 5, "The List of ResultSetIds:[{0}]", resultSetIds);
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().DebugLvl("ReviewSet:getResultSetIds", 1, "Error while creating resultitem id lists:{0}", ex.Message);
            }
            return resultSetIds;
        }
        /// <summary>
        /// Reads a page directly from the index store. Exceptions, including a missing processing
        /// info, propagate to GetItems, which reports them as 1003.
        /// </summary>
        private GetContainerItemResp GetResultItemsFromRSolr(GetContainerItemReq pagingContainerReq)
        {
            var search = new global::com.pelvevel.biz.search.ReviewSetIndexStore();
            CVSearchReq request = ContainerReqToSearchReq(pagingContainerReq);
            // Search is performed here
            CVSearchResp searchResp = search.GetItems(request);
            GetContainerItemResp resp = new GetContainerItemResp();
            resp.resultItems = searchResp.searchResult;
            resp.fromResultOffset = pagingContainerReq.pagingData.startIndex;
            resp.totalHits = searchResp.proccessingInfo.totalHits;
            return resp;
        }
        private GetContainerItemResp GetResultItems(string containerGuid, PagingData pageData)
        {
            string METHOD_NAME = "ReviewSet:GetResultItems";
            GetContainerItemResp resp = new GetContainerItemResp();
            try
            {
                DM2WebDB.dmInterface.IdmContainerItem containerItem = DM2WebDB.dmRestoreBinItem.instance();
                //Query here
                System.Data.DataTable dt = containerItem.GetResultSet(containerGuid, pageData.startIndex == 0 ? 1 : pageData.startIndex, pageData.pageSize, pageData.orderByClause, pageData.fetchEmails, pageData.fetchFiles);
                resp.resultItems = ProcessResult(dt);
                resp.fromResultOffset = pageData.startIndex;
                // The total comes from a separate count query, using the same email and file flags
                // as the page.
                resp.totalHits = containerItem.GetRestoreBinItemCount(containerGuid, pageData.fetchEmails, pageData.fetchFiles);
            }
            catch (Exception ex)
            {
                resp.errList = new System.Collections.Generic.List<Error>();
                resp.errList.Add(global::com.pelvevel.biz.common.utils.AddError(1003, ex.Message, METHOD_NAME));
                GlobalInitializer.getLogger().logException(METHOD_NAME, ex);
            }
            return resp;
        }

        /// <summary>
        /// Builds a where clause and stored-procedure parameters from the filter and runs the
        /// grouping procedure. It then fills result items, local groups and groups according to the
        /// procedure's ignore flags. A null filter returns an empty response with no error.
        /// </summary>
        private GetContainerItemResp GetResultItemsWithGroupItems(string containerGuid, PagingData pageData, AdvancedFilter filter, string userGuid)
        {
            string METHOD_NAME = "ReviewSet:GetResultItemsWithGroupItems";
            GetContainerItemResp resp = new GetContainerItemResp();
            try
            {
                if (filter != null)
                {
                    string conditionClause = string.Empty;
                    //create condition clause
                    conditionClause = ContainerUtils.CreateConditionClause(filter.whereClauses, typeof(dmResultSet.Columns));
                    //create sp variables
                    dmResultSet.GetItems getitemsVariables = ContainerUtils.CreateGetItemsObject(dmResultSet.GetItems.GetItemContext.UI_RESULT, containerGuid, conditionClause, pageData, filter);
                    
                    // The user's tag ids are loaded only when grouping or filtering on TAG_ID. The
                    // where-clause match ignores case, while the group-by match uses the default
                    // ordinal, case-sensitive comparison.
                    if (string.Equals(filter.groupByColumn, dmResultSet.GroupAndFilterColumns.TAG_ID.ToString()) ||
                        (filter.whereClauses != null && filter.whereClauses.Exists(cond => string.Equals(cond.columnName, dmResultSet.GroupAndFilterColumns.TAG_ID.ToString(), StringComparison.InvariantCultureIgnoreCase))))
                    {
                        getitemsVariables.allUserTagIdList = new global::com.pelvevel.biz.helper.tag.TagHelper().GetTagIDListForUser(userGuid);
                    }
                    // The tag condition is set after the tag list has been loaded, so it can use
                    // that list.
                    dmResultSet.SetTagIdConditionClause(filter, getitemsVariables);
                    //call store procedure
                    if (dmRestoreBinItem.instance().GetResultSetWithGrouping(getitemsVariables))
                    {
                        //table will be null if only grouping condition "SUBJECT" is passed and "IGNORE_RESULT_ITEM = 1"
                        System.Data.DataTable tbl = getitemsVariables.resultItemsTable;
                        //process result
                        if (!getitemsVariables.ignoreResultItems && tbl != null && tbl.Rows != null && tbl.Rows.Count > 0)
                        {
                            // Items, totals and offset are set only when the procedure returned
                            // rows and did not ignore them. Otherwise those fields keep their
                            // defaults.
                            resp.resultItems = ProcessResult(tbl); //ignored in the SP
                            resp.totalHits = getitemsVariables.o_resultItemsCount;
                            resp.fromResultOffset = pageData.startIndex;

                            GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 5, "Total Items in the table : [{0}].", tbl.Rows.Count);
                        }
                        else
                        {
                            GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 3, "Result Items will not be returned in the response.");
                        }

                        // Local grouping is returned with the items, when they are not ignored and
                        // a group-by clause exists.
                        if (!getitemsVariables.ignoreResultItems && !string.IsNullOrEmpty(getitemsVariables.groupFilter.groupByClause))
                        {
                            resp.localGroupItems = new GroupItemsResp();
                            resp.localGroupItems.items = getitemsVariables.o_localGroupingList;
                            GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 5, "Total Items in the local grouping table : [{0}].", (getitemsVariables.o_localGroupingList != null ? getitemsVariables.o_localGroupingList.Count : 0));
                        }

                        // The group page offset comes from the filter's group paging when present,
                        // and from the procedure's group filter otherwise.
                        if (!getitemsVariables.ignoreGrouping && !string.IsNullOrEmpty(getitemsVariables.groupFilter.groupByClause))
                        {
                            resp.groupItems = new GroupItemsResp();
                            resp.groupItems.fromOffset = filter.groupByPagingData != null ? filter.groupByPagingData.startIndex : getitemsVariables.groupFilter.startIndex;
                            resp.groupItems.totalCount = getitemsVariables.o_groupingCount;
                            resp.groupItems.items = new System.Collections.Generic.List<GroupItem>();
                            resp.groupItems.items.AddRange(getitemsVariables.o_groupingList);

                            GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 5, "Total Items in the group table : [{0}].", (getitemsVariables.o_groupingList != null ? getitemsVariables.o_groupingList.Count : 0));
                        }
                        else
                        {
                            GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 3, "GroupItemsResp will not be returned.");
                        }
                    }
                    else
                    {
                        // A false return from the procedure is reported as 1005.
                        resp.errList = new System.Collections.Generic.List<Error>();
                        resp.errList.Add(global::com.pelvevel.biz.common.utils.AddError(1005, "Unknown SQL exception", METHOD_NAME));
                    }
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 4, "Filter condition is null.");
                }
            }
            catch (Exception ex)
            {
                resp.errList = new System.Collections.Generic.List<Error>();
                resp.errList.Add(global::com.pelvevel.biz.common.utils.AddError(1003, ex.Message, METHOD_NAME));
                GlobalInitializer.getLogger().logException(METHOD_NAME, ex);
            }
            return resp;
        }

        public string GetJobDataFile(int jobId)
        {
            // The path is the restore folder plus BulkJobs\{jobId}.xml. For example, job 42 gives
            // BulkJobs\42.xml. When no restore folder is configured the result is an empty string.
            var restoreFolder = DM2WebLib.dmConf.getRestoreFolderPath(null);
            string fileName = string.Empty;
            if (!string.IsNullOrEmpty(restoreFolder))
            {
                fileName = System.IO.Path.Combine(restoreFolder, String.Format("BulkJobs\\{0}.xml", jobId));
            }
            return fileName;
        }

        biz.com.pelvevel.biz.BulkJobOption.BulkJobData GetSavedBulkJob(int jobId)
        {

            var fileName = GetJobDataFile(jobId);
            // An empty path never exists, so a missing restore folder means no saved job and null
            // is returned. Deserialization errors are not caught here.
            if (!System.IO.File.Exists(fileName))
            {
                GlobalInitializer.getLogger().DebugLvl("ReviewSet:GetSavedBulkJob", 3, "[{0}] does not exist", fileName);
                return null;
            }

            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(biz.com.pelvevel.biz.BulkJobOption.BulkJobData));

            biz.com.pelvevel.biz.BulkJobOption.BulkJobData jobData = null;
            using (System.IO.TextReader tr = new System.IO.StreamReader(fileName))
            {
                jobData = (biz.com.pelvevel.biz.BulkJobOption.BulkJobData)serializer.Deserialize(tr);
            }
            return jobData;
        }

        void SaveBulkJob(biz.com.pelvevel.biz.BulkJobOption.BulkJobData data)
        {
            // Serializes the whole job record to its file, creating the BulkJobs folder first if
            // needed.
            var fileName = GetJobDataFile(data.JobId);
            var dir = System.IO.Path.GetDirectoryName(fileName);

            if (!System.IO.Directory.Exists(dir))
            {
                GlobalInitializer.getLogger().DebugLvl("ReviewSet:SavedBulkJob", 5, "[{0}] does not exist, creating it.", dir);
                System.IO.Directory.CreateDirectory(dir);
            }

            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(biz.com.pelvevel.biz.BulkJobOption.BulkJobData));

            using (System.IO.FileStream writer = System.IO.File.OpenWrite(fileName))
            {
                serializer.Serialize(writer, data);
            }
        }

        void RemoveBulkJobFile(int jobId)
        {
            // Only IOException is caught and logged. Other exceptions, such as access being
            // denied, propagate to the caller.
            var fileName = GetJobDataFile(jobId);
            if (System.IO.File.Exists(fileName))
            {
                try
                {
                    System.IO.File.Delete(fileName);
                }
                catch (System.IO.IOException ioEx)
                {
                    GlobalInitializer.getLogger().logException("ReviewSet:RemoveBulkJobFile", ioEx);
                }
            }
        }

        public override object create(object containercreationreq)
        {
            string METHOD_NAME = "Reviewset:create";
            System.Collections.Generic.List<Error> errList = new System.Collections.Generic.List<Error>();
            object resp = null;
            // The base class creates the container first. Everything below only adds data-source
            // and handler registration, and the base response is what is returned.
            resp = base.create(containercreationreq);
            ContainerOperationReq req = (ContainerOperationReq) containercreationreq;
            ContainerOperationResp result = null;
            if (resp != null && resp is ContainerOperationResp)
            {
                result = (ContainerOperationResp)resp;
            }
            if (result != null)
            {
                // Registration runs when the RsDataSourceCreateRenameEnabled setting is on
                // (default off) or when the request already names a data source. It also needs the
                // base create to have reported no errors.
                if (dmSetting.GetSettingBoolValue(EDMSetting.RsDataSourceCreateRenameEnabled.ToString(), false) || req.container.dataSourceId > 0)
                {
                    if (result.errList == null || ((result.errList != null) && (result.errList.Count == 0)))
                    {
                        // No supplied data source means one is created, then its default handler
                        // is fetched, and both ids are saved. Otherwise the supplied ids are saved
                        // as given.
                        if (req.container.dataSourceId == 0)
                        {
                        int cloudId = global::com.pelvevel.biz.search.ReviewSetIndexStore.CloudId;
                        // The collection name comes from the new container's numeric id.
                        string collectionName = biz.search.ReviewSetSearchImpl.GetCoreName(result.container.containerId);
                        string datasourceName = result.container.containerName;

                        DM2ContentIndexingMsg.CreateDataSourceReq newReq = new DM2ContentIndexingMsg.CreateDataSourceReq();
                        DM2ContentIndexingMsg.CreateCollectionReq newColReq = new DM2ContentIndexingMsg.CreateCollectionReq();
                        DM2ContentIndexingMsg.CIServer newCiServer = new DM2ContentIndexingMsg.CIServer();
                        DM2ContentIndexingMsg.SEDataSource newSeDs = new DM2ContentIndexingMsg.SEDataSource();
                        DM2ContentIndexingMsg.SEDSType dsType = DM2ContentIndexingMsg.SEDSType.EMAIL_FILE_DISCOVERY;

                        newColReq.attribute = (int)DM2ContentIndexingMsg.SECoreCollectionAttribute.SEARCH_UI_INDEX_COLLECTION;
                        newColReq.collectionName = collectionName;
                        newCiServer.cloudID = cloudId;
                        newColReq.ciserver = newCiServer;
                        newSeDs.attribute = 0;
                        newSeDs.datasourceName = datasourceName;
                        newSeDs.datasourceType = dsType;
                        newReq.collectionReq = newColReq;
                        newReq.dataSource = newSeDs;

                        int userId = DM2WebDB.dmSecurity.getUserIdFromUserGuid(req.userGuid);


                        global::com.pelvevel.biz.sea.DatasourceHandler dsHandler = new global::com.pelvevel.biz.sea.DatasourceHandler();
                        DM2ContentIndexingMsg.GetCollectionsResp datasourceInfo = null;


                        int datasourceId = 0;
                        int handlerId = 0;

                        try
                        {
                            // Failures in any step are collected in errList and logged. A failed
                            // step leaves its id at 0, which skips the later steps.
                            datasourceInfo = dsHandler.CreateDatasource(newReq, userId);
                            if (datasourceInfo != null)
                            {
                                if (datasourceInfo.error != null && datasourceInfo.error.errorCode > 0)
                                {
                                    errList.Add(biz.common.utils.AddError(4501, "Error while creating data source for ReviewSet...", METHOD_NAME));
                                    GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Error while creating data source for ReviewSet :" + datasourceName);
                                    GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Error code: " + datasourceInfo.error.errorCode);
                                    GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Error msg: " + datasourceInfo.error.errLogMessage);
                                }
                                else
                                {
                                    // The last data source of the last collection that has any
                                    // wins. For example, collections with sources 7 and then 9
                                    // give 9.
                                    foreach (DM2ContentIndexingMsg.SECollectionInfo col in datasourceInfo.collections)
                                    {
                                        if (col.datasources != null)
                                        {
                                            foreach (DM2ContentIndexingMsg.SEDataSource vs in col.datasources)
                                            {
                                                datasourceId = vs.datasourceId;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            errList.Add(biz.common.utils.AddError(4501, "Error while creating data source for ReviewSet...", METHOD_NAME));
                            GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Error while creating data source for ReviewSet :" + datasourceName);
                            GlobalInitializer.getLogger().logException(METHOD_NAME, ex);
                        }

                        //2. Create Handler
                        if (datasourceId > 0)
                        {
                            // The handler is looked up only after a data source id was obtained.
                            try
                            {
                                global::com.pelvevel.biz.sea.SearchHandler sh = new global::com.pelvevel.biz.sea.SearchHandler();
                                global::com.pelvevel.biz.sea.DCubeDataContract.SearchHandlerInfoResp handlerInfo = sh.GetDefaultHandler(userId, datasourceId);
                                if (handlerInfo != null)
                                {
                                    if (handlerInfo.error != null && handlerInfo.error.errorCode > 0 )
                                    {
                                        errList.Add(biz.common.utils.AddError(4501, "Error while creating handler for ReviewSet...", METHOD_NAME));
                                        GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Error while creating handler for ReviewSet :" + datasourceName);
                                        GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Error code: " + handlerInfo.error.errorCode);
                                        GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Error msg: " + handlerInfo.error.errLogMessage);
                                    }
                                    else
                                    {
                        
                                        // As with data sources, the last handler listed is the one
                                        // kept.
                                        foreach (global::com.pelvevel.biz.sea.DCubeDataContract.SearchHandlerInfo handler in handlerInfo.handlerInfos)
                                        {
                                            handlerId = handler.handlerId;
                                        }
                                    }
                                }

                            }
                            catch (System.Exception ex)
                            {
                                errList.Add(biz.common.utils.AddError(4501, "Error while creating handler for ReviewSet...", METHOD_NAME));
                                GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Error while creating handler for ReviewSet :" + datasourceName);
                                GlobalInitializer.getLogger().logException(METHOD_NAME, ex);
                            }

                        }
                        // Nothing is saved unless both a data source and a handler were obtained.
                        if (handlerId > 0)
                        {
                            //3. Save Datasource and Handler to DCLookupEntity

                            try
                            {
                                // Two lookup entries keyed by the container id record the data
                                // source id and the handler id, each as text in the description
                                // field.
                                AppDataContract.DCSaveLookupEntityReq saveReq = new AppDataContract.DCSaveLookupEntityReq();
                                List<AppDataContract.DCLookupEntity> entityList = new List<AppDataContract.DCLookupEntity>();
                                AppDataContract.DCLookupEntity entityEntry = new AppDataContract.DCLookupEntity();
                                entityEntry.entityType = AppDataContract.DCEntityType.REVIEWSET;
                                entityEntry.id = result.container.containerId;
                                entityEntry.name = DM2WebDB.ReviewsetProperty.DataSourceId;
                                entityEntry.description = datasourceId.ToString();
                                entityList.Add(entityEntry);

                                AppDataContract.DCLookupEntity entityEntry1 = new AppDataContract.DCLookupEntity();
                                entityEntry1.entityType = AppDataContract.DCEntityType.REVIEWSET;
                                entityEntry1.id = result.container.containerId;
                                entityEntry1.name = DM2WebDB.ReviewsetProperty.HandlerId;
                                entityEntry1.description = handlerId.ToString();
                                entityList.Add(entityEntry1);
                                saveReq.entitiesToSave = entityList;

                                AppMsg.GenericResp propSaveResp = new DM2WebDB.DownloadCenter.dbDCLookupEntity().SaveEntityProperties(saveReq);
                                if (propSaveResp != null && propSaveResp.errorCode > 0)
                                {
                                    errList.Add(biz.common.utils.AddError(4501, "Error while saving data soure and handler id info for ReviewSet...", METHOD_NAME));
                                    GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Error while saving data soure and handler id info for ReviewSet :" + datasourceName);
                                }
                            }
                            catch (System.Exception ex)
                            {
                                errList.Add(biz.common.utils.AddError(4501, "Error while saving data soure and handler id info for ReviewSet...", METHOD_NAME));
                                GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Error while saving data soure and handler id info for ReviewSet :" + datasourceName);
                                GlobalInitializer.getLogger().logException(METHOD_NAME, ex);
                            }

                        }
                        }
                        else
                        {
                            // Supplied ids are saved without checks. A handlerId of 0 is stored as
                            // "0".
                            int datasourceId = req.container.dataSourceId;
                            try
                            {
                                AppDataContract.DCSaveLookupEntityReq saveReq = new AppDataContract.DCSaveLookupEntityReq();
                                List<AppDataContract.DCLookupEntity> entityList = new List<AppDataContract.DCLookupEntity>();
                                AppDataContract.DCLookupEntity entityEntry = new AppDataContract.DCLookupEntity();
                                entityEntry.entityType = AppDataContract.DCEntityType.REVIEWSET;
                                entityEntry.id = result.container.containerId;
                                entityEntry.name = DM2WebDB.ReviewsetProperty.DataSourceId;
                                entityEntry.description = datasourceId.ToString();
                                entityList.Add(entityEntry);

                                int handlerId = req.container.handlerId;
                                AppDataContract.DCLookupEntity entityEntry1 = new AppDataContract.DCLookupEntity();
                                entityEntry1.entityType = AppDataContract.DCEntityType.REVIEWSET;
                                entityEntry1.id = result.container.containerId;
                                entityEntry1.name = DM2WebDB.ReviewsetProperty.HandlerId;
                                entityEntry1.description = handlerId.ToString();
                                entityList.Add(entityEntry1);
                                saveReq.entitiesToSave = entityList;

                                AppMsg.GenericResp propSaveResp = new DM2WebDB.DownloadCenter.dbDCLookupEntity().SaveEntityProperties(saveReq);
                                if (propSaveResp != null && propSaveResp.errorCode > 0)
                                {
                                    errList.Add(biz.common.utils.AddError(4501, "Error while saving data soure and handler id info for ReviewSet...", METHOD_NAME));
                                    GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Error while saving data soure and handler id info for ReviewSet");
                                }
                            }
                            catch (System.Exception ex)
                            {
                                errList.Add(biz.common.utils.AddError(4501, "Error while saving data soure and handler id info for ReviewSet...", METHOD_NAME));
                                GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Error while saving data soure and handler id info for ReviewSet");
                                GlobalInitializer.getLogger().logException(METHOD_NAME, ex);
                            }
                        }
                    }
                }
            }
            return resp;
        }

        public DM2ContentIndexingMsg.GenericResp analyseReviewSetData(DM2ContentIndexingMsg.AnalyzeDataReq req, string userGuid)
        {
            // Finds or creates the data source and handler for the requested analysis, then writes
            // a JSON file for the core and runs the R script. Setup errors skip the script, and
            // all errors are returned in the response.
            string METHOD_NAME = "Reviewset:analyseReviewSetData";

            //create datasource
            //create handler
            //save to lookup table
            //create json file
            //run rscript

            DM2ContentIndexingMsg.GenericResp resp = new DM2ContentIndexingMsg.GenericResp();

            List<DM2ContentIndexingMsg.Error> errList = new List<DM2ContentIndexingMsg.Error>();
            int userId = dmSecurity.getUserIdFromUserGuid(userGuid);

            global::com.pelvevel.biz.reviewSet.ReviewSetDataAnalysis reviewSetDataAnalysis = new global::com.pelvevel.biz.reviewSet.ReviewSetDataAnalysis();

            DM2WebDB.DownloadCenter.dbDCLookupEntity lookupEntity = new DM2WebDB.DownloadCenter.dbDCLookupEntity();
            int entityType = (int)DM2WebLib.DCEntityType.REVIEWSET;
            // The container's stored properties are looked up to decide whether the data source
            // already exists.
            Dictionary<string, string> customProperties = lookupEntity.GetAllEntityProperties(entityType, req.containerId);

            string dataSourceDescription = DM2WebDB.ReviewsetProperty.DataSourceId;
            // The analysis option picks the property name. Conversation and email-network analyses
            // each have their own, and every other option uses the plain data source id.
            if (req.analyzeDataOption.CompareTo(DM2ContentIndexingMsg.AnalyzeDataOptions.CONVERSATION_DATA) == 0)
            {
                dataSourceDescription = DM2WebDB.ReviewsetProperty.ConversationDataSourceId;
            }
            else if (req.analyzeDataOption.CompareTo(DM2ContentIndexingMsg.AnalyzeDataOptions.EMAIL_NETWORK_DATA) == 0)
            {
                dataSourceDescription = DM2WebDB.ReviewsetProperty.EmailNetworkDataSourceId;
            }

            // The lookup key is the container id, an underscore and the property name. For
            // container 15 it is "15_" followed by the name.
            dataSourceDescription = req.containerId.ToString() + '_' + dataSourceDescription;

            string descValue = null;
            int datasourceId = 0;
            int handlerId = 0;
            string coreName = null;
            // check if exists/fail, no then create.
            if ((customProperties == null) || (!customProperties.TryGetValue(dataSourceDescription, out descValue)))
            {
                // Creating a data source also creates a handler from the first data source and
                // records the lookup entry. That helper returns the error list that replaces
                // errList.
                DM2ContentIndexingMsg.GetCollectionsResp datasourceInfo = reviewSetDataAnalysis.createDataSource(req, userId);
                if (datasourceInfo.error != null && datasourceInfo.error.errorCode > 0)
                {
                    errList.Add(biz.common.utils.AddMsgError(4501, "Error while creating data source ...", METHOD_NAME));
                }
                else
                {
                    System.Collections.Generic.List<DM2ContentIndexingMsg.SECollectionInfo> collectionInfo = datasourceInfo.collections;
                    if (collectionInfo != null && collectionInfo.Count > 0)
                    {
                        DM2ContentIndexingMsg.SECollectionInfo collection = collectionInfo.First();
                        coreName = collection.coreName;
                        if (collection != null && collection.datasources.Count > 0)
                        {
                            // The first data source and, below, the first handler are used. The
                            // create method above takes the last ones instead.
                            datasourceId = collection.datasources.First().datasourceId;
                        }

                        global::com.pelvevel.biz.sea.DCubeDataContract.SearchHandlerInfoResp searchHandlerInfo = reviewSetDataAnalysis.createHandler(datasourceId, userId);
                        if (searchHandlerInfo.error != null && searchHandlerInfo.error.errorCode > 0)
                        {
                            errList.Add(biz.common.utils.AddMsgError(4501, "Error while creating handler", METHOD_NAME));
                        }
                        else
                        {
                            if (searchHandlerInfo != null && searchHandlerInfo.handlerInfos.Count > 0)
                            {
                                handlerId = Convert.ToInt32(searchHandlerInfo.handlerInfos.First().handlerId);
                                errList = reviewSetDataAnalysis.createDCEntityLookUpEntry(datasourceId, handlerId, req, errList);
                            }
                        }
                    }
                }
            }
            else
            {
                // The stored id is parsed with Convert.ToInt32. A non-numeric value throws, and
                // this method does not catch it.
                datasourceId = Convert.ToInt32(descValue);
                global::com.pelvevel.biz.sea.DatasourceHandler dsHandler = new global::com.pelvevel.biz.sea.DatasourceHandler();
                coreName = dsHandler.GetDataSourceInfo(userId, datasourceId).coreName;
            }


            // run the analyze/repivot script if no error occured in evntire process so far.
            if (errList.Count == 0)
            {
                // -1 means the JSON file failed and the script is not run. Values above -1 run the
                // script, and a null result from the script adds 4520.
                int jsonFileCreationStatus = reviewSetDataAnalysis.createJsonFile(req, coreName);
                if (jsonFileCreationStatus == -1)
                {
                    errList.Add(biz.common.utils.AddMsgError(4520, "Json file creation failed", METHOD_NAME));
                    GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "Json file creation failed");
                    GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 1, "RScript did not execute !!");
                }
                else if (jsonFileCreationStatus > -1)
                {
                    GlobalInitializer.getLogger().DebugLvl(METHOD_NAME, 3, "Json file created succesfully");
                    if (reviewSetDataAnalysis.runRscript(req) == null) errList.Add(biz.common.utils.AddMsgError(4520, "Error occurred while running R script", METHOD_NAME));
                }

                // Any error goes into the response. Only a fully clean run sets the success text
                // in messageName.
                if (errList != null && errList.Count > 0)
                {
                    if ((resp.errList == null) || resp.errList.Count == 0)
                    {
                        resp.errList = new List<DM2ContentIndexingMsg.Error>();
                    }
                    resp.errList.AddRange(errList);
                }
                else
                {
                    resp.messageName = "RScript Executed succesfully";
                }
            }
            else
            {
                // Setup errors are returned without creating the JSON file or running the script.
                resp.errList = errList;
            }
            return resp;
        }       
    }
}
