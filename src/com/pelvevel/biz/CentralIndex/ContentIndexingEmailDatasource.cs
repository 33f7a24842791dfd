/*
 * Indexes email items for one subclient through a chain of three long-running tasks joined by
 * bounded blocking collections. Items that a caller adds to the returned collection go first to
 * TextGeneratorTask. They then pass through QueryMetadataTask, which looks up each item's latest
 * backup metadata by its GUID and appends email fields such as subject, sender, recipients and
 * attachment details as name-value pairs, and end in InsertTextTask. Initialize must run first: it
 * stores the request and builds Criteria from the subclient's data sources, and it accepts only
 * the Twitter-monitoring operation type. After each successful text insert, a second criteria
 * object, built lazily for the source index server, sets the item's EE_STATUS. Commit later sends
 * a request with noCommit false through that same object.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using AppMsg;
using GenericResp = AppMsg.GenericResp;
using NameValueMap = AppMsg.NameValueMap;
using NameValueMaps = AppMsg.NameValueMaps;
using static Pelvevel.InfoRetrieval.Constants;
using com.pelvevel.biz.common;
using com.pelvevel.biz.search;
using CvEntitiesMsg;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.com.pelvevel.biz.CentralIndex
{
    public class ContentIndexingEmailDatasource : ContentIndexingExchange
    {
        /// <summary>
        /// Value that UpdateBackupIndex writes into EE_STATUS once an item's text insert reports
        /// error code 0.
        /// </summary>
        private const string EE_STATUS_SUCCESS = "1";
        /// <summary>
        /// Criteria for the source index server. InsertNewItems builds it on first use, and every
        /// later EE_STATUS update and commit reuses it; it is separate from the Criteria set in
        /// Initialize.
        /// </summary>
        private CentralIndexSearchCriteria criteriaForSourceIndexServer;
        public ContentIndexingEmailDatasource(int subclientId) : base(subclientId)
        {
            // The subclient id is handed to the base constructor and also stored here. The
            // data-source, metadata and server lookups in this class all read it.
            this.subclientId = subclientId;
        }

        public override bool IsDataSource()
        {
            return true;
        }
        
        public override bool Initialize(CVCentralIndexItemReq req)
        {
            // Returns true only when it builds Criteria. If Criteria is already set, nothing
            // changes and false is returned.
            const string methodName = nameof(ContentIndexingEmailDatasource) + ":" + nameof(Initialize);
            var retVal = false;
            try
            {
                indexRequest = req;
                if (Criteria == null)
                {
                    // Only the Twitter-monitoring operation type is accepted; any other type is
                    // logged and thrown, and the catch below wraps that exception again.
                    if (req.opType == IndexOperationType.IndexOperationTypeTwitterMonitoring)
                    {
                        //Get the Solr endpoints from the Service
                        var dataSource= DataSourceImpl.GetDataSourceBySubClient(subclientId);
                        if (dataSource != null && dataSource.Count > 0)
                        {
                            // Every returned data source is set to schema version 2 before the
                            // criteria are built from the list.
                            dataSource.ForEach(item => item.schemaVersion = 2);
                            IndexLogger.Logger.DebugLvl(methodName,  IndexLogLevel.Verbose,
                                indexRequest.jobId, "CIServer for the subclientid[{0}] is [{1}].", subclientId, dataSource[0].cIServerURL);
                        }
                        setExactSearchEnabled();
                        // Criteria is built even when the lookup returned null or an empty list;
                        // the check above only guards the schema update and the log line.
                        Criteria = new ExchangeIdxSearchCriteria(indexRequest.appId.subclientId, dataSource, false);
                        if (indexRequest.indexingOptions == null)
                        {
                            // Default indexing options are filled in only after Criteria exists,
                            // so the criteria constructor never sees them.
                            indexRequest.indexingOptions = SearchUtils.GetDefaultIndexingOption();
                        }
                        retVal = true;
                    }
                    else
                    {
                        var ex = string.Format("Error operation type is not set to " +
                                               " ENTITY_EXTRACTION" , "");
                        IndexLogger.Logger.DebugLvl(methodName, IndexLogLevel.Information,
                            indexRequest.jobId, ex);
                        throw new Exception(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the try block, including the operation-type rejection, is
                // rethrown as a new Exception that carries only the inner message text.
                var errMessage = string.Format(
                    "Error connecting to Indexing Server, exception during creating criteria." +
                    "Exception[{0}] ", ex.Message);
                IndexLogger.Logger.DebugLvl(methodName, IndexLogLevel.Information,
                    indexRequest.jobId, "Exception in getting criteria :", ex.Message);
                throw new Exception(errMessage);
            }
            return retVal;
        }

        public override Tuple<List<Task>, BlockingCollection<SearchTextReq>> GetTaskDelegates(object input)
        {
            // Each collection is bounded by BufferSize, so a producer blocks on Add when its
            // consumer falls behind. The caller adds items to the returned collection,
            // QueryMetadataTask reads the collection named err and writes out1, and InsertTextTask
            // is given out1.
            var factory = new TaskFactory(TaskCreationOptions.LongRunning, TaskContinuationOptions.None);
            var taskList = new List<Task>();
            var backup = new BlockingCollection<SearchTextReq>(BufferSize);
            var err = new BlockingCollection<SearchTextReq>(BufferSize);
            var out1 = new BlockingCollection<SearchTextReq>(BufferSize);
            
            taskList.Add(factory.StartNew(() => TextGeneratorTask(err, backup)));
            taskList.Add(factory.StartNew(() => QueryMetadataTask(out1, err)));
            taskList.Add(factory.StartNew(() => InsertTextTask(out1)));
            return Tuple.Create(taskList, backup);
        }
        
        private void QueryMetadataTask(BlockingCollection<SearchTextReq> output, BlockingCollection<SearchTextReq> buffer1)
        {
            var searcher = new SearchImpl();
            const string methodName = nameof(ContentIndexingEmailDatasource) + ":" + nameof(QueryMetadataTask);
            try
            {
                // Consumes items until the upstream stage completes adding.
                foreach (var item in buffer1.GetConsumingEnumerable())
                {
                    //fatal error is checked not to run stuff after any error
                    if (this.FatalErrorOccured)
                    {
                        // Once a fatal error is flagged, the remaining input is cleared and the
                        // loop ends; the finally block still completes the output.
                        IndexLogger.Logger.DebugLvl(methodName, IndexLogLevel.Information,
                            indexRequest.jobId,
                            "Fatal error occured, skipping remaining items.");
                        ClearBlock(buffer1);
                        break;
                    }
                    
                    var item1 = item;
                    // Looks up the latest backup metadata for this one item's GUID and asks for
                    // all fields through the star field list.
                    var res = searcher.FetchLatestBackupMetadata(this.subclientId, new List<string>() {item1.ItemGuid},
                        new List<string>() { "*" }, 0, 0);
                    // Items with no result are forwarded unchanged. When several results come
                    // back, only the first one is used.
                    if (res != null && (res.searchResult?.resultItem?.Count ?? 0) > 0)
                    {
                        var resItem = res.searchResult.resultItem[0];
                        // Entries are appended and never replaced, so a name already present in
                        // the item's properties ends up listed twice.
                        item1.CustomProperties = item1.CustomProperties ?? new NameValueMaps();
                        item1.CustomProperties.nameValues =
                            item1.CustomProperties.nameValues ?? new List<NameValueMap>();
                        
                        //Setting the CISTATE and CI_STATUS to small numbers
                        item1.CustomProperties.nameValues.Add(new NameValueMap { name = "CISTATE", value = "1" });
                        item1.CustomProperties.nameValues.Add(new NameValueMap { name = "CI_STATUS", value = "1" });
                        
                        // The data source id is looked up again for every item.
                        item1.CustomProperties.nameValues.Add(new NameValueMap
                            {
                                name = "data_source", value = DataSourceImpl.GetDataSourceIdForSubClient(subclientId).ToString()
                            }); 
                        
                        // Optional email fields are added only when present. The file id, size,
                        // offset, app type, data type, client id and app id are always added.
                        if (resItem?.appSpecific?.eMail?.subject != null)
                            item1.CustomProperties.nameValues.Add(new NameValueMap { name = "EMAIL_SUBJECT", value = resItem.appSpecific.eMail.subject });
                        if (resItem?.appSpecific?.eMail?.from != null)
                            item1.CustomProperties.nameValues.Add(new NameValueMap { name = "FROM_DISPLAY", value = resItem.appSpecific.eMail.from });
                        if (resItem?.appSpecific?.eMail?.to != null)
                            item1.CustomProperties.nameValues.Add(new NameValueMap { name = "TO_DISPLAY", value = resItem.appSpecific.eMail.to });
                        if (resItem?.modifiedTime != null)
                            item1.CustomProperties.nameValues.Add(new NameValueMap { name = "EMAIL_RECEIVED_TIME", value = resItem.modifiedTime.ToString() });
                        item1.CustomProperties.nameValues.Add(new NameValueMap { name = "AFILEID", value = resItem.aFileId.ToString() });
                        item1.CustomProperties.nameValues.Add(new NameValueMap { name = "SIZEINKB", value = resItem.sizeKB.ToString() });
                        item1.CustomProperties.nameValues.Add(new NameValueMap { name = "AFILEOFFSET", value = resItem.aFileOffset.ToString() });
                        item1.CustomProperties.nameValues.Add(new NameValueMap { name = "APPTYPE", value = resItem.appType.ToString() });
                        item1.CustomProperties.nameValues.Add(new NameValueMap { name = "DATA_TYPE", value = resItem.dataType.ToString() });
                        if (resItem?.appSpecific?.eMail?.attachments != null)
                            item1.CustomProperties.nameValues.Add(new NameValueMap { name = "EMAIL_ATTACHMENTS", value = resItem.appSpecific.eMail.attachments });
                        item1.CustomProperties.nameValues.Add(new NameValueMap { name = "CLIENTID", value = resItem.clientId.ToString() });
                        item1.CustomProperties.nameValues.Add(new NameValueMap { name = "APPID", value = resItem.appId.ToString() });
                        if (resItem?.appSpecific?.eMail?.entryId != null)
                            item1.CustomProperties.nameValues.Add(new NameValueMap { name = "EMAIL_ENTRY_ID", value = resItem.appSpecific.eMail.entryId });
                        if (resItem?.appSpecific?.eMail?.links != null)
                            item1.CustomProperties.nameValues.Add(new NameValueMap { name = "LINKS", value = resItem.appSpecific.eMail.links });
                        if (resItem?.appSpecific?.eMail?.owner != null)
                            item1.CustomProperties.nameValues.Add(new NameValueMap { name = "OWNER", value = resItem.appSpecific.eMail.owner });
                        if (resItem?.folderPath != null)
                            item1.CustomProperties.nameValues.Add(new NameValueMap { name = "FOLDER", value = resItem.folderPath });
                        if (resItem?.appSpecific?.eMail?.mailBox != null)
                            item1.CustomProperties.nameValues.Add(new NameValueMap { name = "CUSTODIAN", value = resItem.appSpecific.eMail.mailBox });
                        // Non-string values such as the modified time, the attachment flags and
                        // importance are stored as their ToString text.
                        if(resItem?.appSpecific?.eMail?.msgModifiedTime!=null)
                            item1.CustomProperties.nameValues.Add(new NameValueMap { name = "EMAIL_MODIFIED_TIME", value = resItem.appSpecific.eMail.msgModifiedTime.ToString() });
                        if (resItem?.appSpecific?.eMail?.hasAttach != null)
                            item1.CustomProperties.nameValues.Add(new NameValueMap { name = "HAS_ATTACHMENT", value = resItem.appSpecific.eMail.hasAttach.ToString() });
                        if(resItem?.appSpecific?.eMail?.hasAnyAttach!=null)
                            item1.CustomProperties.nameValues.Add(new NameValueMap { name = "HAS_ANY_ATTACHMENT", value = resItem.appSpecific.eMail.hasAnyAttach.ToString() });
                        if (resItem?.appSpecific?.eMail?.attachedTo != null)
                            item1.CustomProperties.nameValues.Add(new NameValueMap { name = "EMAIL_ATTACHEDTO", value = resItem.appSpecific.eMail.attachedTo });
                        if (resItem?.appSpecific?.eMail?.cc != null)
                            item1.CustomProperties.nameValues.Add(new NameValueMap { name = "CC_DISPLAY", value = resItem.appSpecific.eMail.cc });
                        if (resItem?.appSpecific?.eMail?.bcc != null)
                            item1.CustomProperties.nameValues.Add(new NameValueMap { name = "BCC_DISPLAY", value = resItem.appSpecific.eMail.bcc });
                        if ((resItem.appSpecific?.eMail?.smtpTo != null))
                            item1.CustomProperties.nameValues.Add(new NameValueMap { name = "EMAIL_SMTPTO", value = resItem.appSpecific.eMail.smtpTo });
                        if ((resItem.appSpecific?.eMail?.smtpFrom != null))
                            item1.CustomProperties.nameValues.Add(new NameValueMap { name = "EMAIL_SMTPFROM", value = resItem.appSpecific.eMail.smtpFrom });
                        if ((resItem.appSpecific?.eMail?.smtpCC != null))
                            item1.CustomProperties.nameValues.Add(new NameValueMap { name = "EMAIL_SMTPCC", value = resItem.appSpecific.eMail.smtpCC });
                        if ((resItem.appSpecific?.eMail?.attachmentName != null))
                            item1.CustomProperties.nameValues.Add(new NameValueMap {
                                name = "EMAIL_ATTACHMENTNAME", value = resItem.appSpecific.eMail.attachmentName
                            });
                        if ((resItem.appSpecific?.eMail?.convtopic != null))
                            item1.CustomProperties.nameValues.Add(new NameValueMap {
                                name = "EMAIL_CONVTOPIC", value = resItem.appSpecific.eMail.convtopic
                            });
                        if ((resItem.appSpecific?.eMail?.category != null))
                            item1.CustomProperties.nameValues.Add(new NameValueMap { name = "EMAIL_CATEGORY", value = resItem.appSpecific.eMail.category });
                        if (resItem.appSpecific?.eMail?.importance != null)
                            item1.CustomProperties.nameValues.Add(new NameValueMap { name = "EMAIL_IMPORTANCE", value = resItem.appSpecific.eMail.importance.ToString() });
                    }
                    // Every consumed item reaches the output, whether or not metadata was found
                    // for it.
                    output.Add(item1);
                }
            }
            finally
            {
                // Completing the output tells the insert stage that no more items will come, even
                // when the loop breaks or throws.
                output.CompleteAdding();
            }
        }
        
         /// <summary>
        /// this method override the InsertText method from base class.
        /// Also updates the EE_STATUS to SUCCESS for the item id.
        /// This will mark succefull indexing of extidied entities.
        /// </summary>
        public override GenericResp InsertText(SearchTextReq req)
        {
            // retVal?.errorCode == 0 is false when the base returns null, so a null response skips
            // the status update just as a nonzero error code does.
            var retVal = base.InsertText(req);
            if (retVal?.errorCode == 0)
            {
                UpdateBackupIndex(req.ItemGuid);
            }
            return retVal;
        }

        
        /// <summary>
        /// This will update EE_STATUS with EE_STATUS_SUCCESS.
        /// </summary>
        private void UpdateBackupIndex(string documentId)
        {

            // The request uses noCommit true and holds one item identified by CONTENTID. Commit
            // later sends a request with noCommit false through the same source-index criteria.
            var request = new CVCentralIndexItemReq();
            request.appId = new GenericEntity() { subclientId = this.subclientId };
            request.indexingOptions = GetIndexingOptions();
            request.opType = IndexOperationType.IndexOperationTypeUpdateSystemFields;
            request.noCommit = true;
            request.indexItems = new List<CVCentralIndexItem>();

            var item = new CVCentralIndexItem();
            item.customProperties = new NameValueMaps();
            item.customProperties.nameValues = new List<NameValueMap>();
            var p1 = new NameValueMap { name = "CONTENTID", value = documentId };
            item.customProperties.nameValues.Add(p1);
            p1 = new NameValueMap { name = "EE_STATUS", value = EE_STATUS_SUCCESS };
            item.customProperties.nameValues.Add(p1);
            request.indexItems.Add(item);
            InsertNewItems(request);
        }
        
        private void InsertNewItems(CVCentralIndexItemReq request)
        {
            const string methodName = nameof(ContentIndexingEmailDatasource)  + ":" + nameof(InsertNewItems);
            try
            {
                // The object is built once. The first request's indexing options, defaulted here
                // if missing, choose the core type. Later requests reuse this server even if their
                // options differ.
                if (this.criteriaForSourceIndexServer == null)
                {
                    var ciServices = new CIServers()
                    {
                        listOfCIServer = new List<CIServer>()
                    };
                    // The server entry is an instance-type entity keyed by the user GUID from the
                    // stored index request, not from the request passed in.
                    var ser = new CIServer()
                    {
                        entityType = EntityType.Instance,
                        entityGUID = this.indexRequest.appId.userGUID
                    };
                    ciServices.listOfCIServer.Add(ser);

                    if (request.indexingOptions == null)
                    {
                        request.indexingOptions = SearchUtils.GetDefaultIndexingOption();
                    }
                    var dataSource= SearchImpl.GetCIServer(this.subclientId, this.indexRequest.cloudId, CIEngineRole.ExchangeRole, request.indexingOptions.coreType, ciServices, 0);
                    if (dataSource != null && dataSource.Count > 0)
                    {
                        IndexLogger.Logger.DebugLvl(methodName, IndexLogLevel.Verbose, indexRequest.jobId,
                            "CIServer for the subclientid[{0}], userGuid[{1}] is [{2}].", subclientId,
                            request.appId.userGUID, dataSource[0].cIServerURL);
                    }
                    this.criteriaForSourceIndexServer = new ExchangeIdxSearchCriteria(request.appId.subclientId, dataSource, false);
                }
                this.criteriaForSourceIndexServer?.InsertNewItems(request, false, true , extraParams);
            }
            catch (Exception ex)
            {
                // Errors are logged and rethrown, so a failed EE_STATUS update propagates out of
                // InsertText after the text insert has already succeeded.
                IndexLogger.Logger.logException(methodName, ex);
                throw ex;
            }
        }
        
        public override void UpdateItemInIndex(CVCentralIndexItemReq request)
        {
            // Updates go through the main Criteria from Initialize, not the source-index criteria,
            // so Initialize must have run first.
            const string methodName = nameof(ContentIndexingExchange)  + ":" + nameof(UpdateItemInIndex);
            IndexLogger.Logger.DebugLvl(methodName, IndexLogLevel.Debug,
                "calling  InsertNewItems to update the entry in the index server.");
            Criteria.InsertNewItems(request, false, false, extraParams);
        }
        
        public override void Commit()
        {
            const string methodName = nameof(ContentIndexingEmailDatasource)  + ":" + nameof(Commit);
            // When the original request sets noCommit, neither the base commit nor the
            // source-index commit runs.
            if (!this.indexRequest.noCommit)
            {
                base.Commit();

                var timer = Stopwatch.StartNew();
                // The request carries no index items. It is sent with noCommit false to the
                // source-index criteria after the base commit.
                var request = new CVCentralIndexItemReq();
                request.appId = new GenericEntity() { subclientId = this.subclientId };
                request.indexingOptions = GetIndexingOptions();
                request.noCommit = false;

                InsertNewItems(request);
                // Elapsed milliseconds are integer-divided, so 2500 ms is logged as 2 sec.
                IndexLogger.Logger.DebugLvl(methodName, IndexLogLevel.Detailed,
                    this.indexRequest.jobId, "Time taken to Commit the index : {0} sec", timer.ElapsedMilliseconds / 1000);
            }
            else
            {
                IndexLogger.Logger.DebugLvl(methodName, IndexLogLevel.Trace, indexRequest.jobId, "skipping commit as nocommit is true.");
            }
        }
    }
}
