/*
 * Pulls batches of items still awaiting content indexing from the index, restores each one into a
 * per-item cache folder, has the preview service extract its text and preview, and writes the
 * text, preview path, CI status and the item's properties back to the index without committing.
 * Initialize must run first, since it sets indexRequest, Criteria and CloudLanguage, which every
 * later step reads. InsertText increments SuccessItemCount atomically on each successful write,
 * and FindItemsForCI uses that count to adjust its paging offset. Whether an item succeeds or
 * fails, InsertText ends in CleanUp, which can keep a copy of a failed file before removing the
 * item's files. Commit issues the final commit unless the request says noCommit.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using AppMsg;
using GenericResp = AppMsg.GenericResp;
using NameValueMap = AppMsg.NameValueMap;
using NameValueMaps = AppMsg.NameValueMaps;
using DM2ContentIndexingMsg;
using DM2WebLib;
using com.pelvevel.biz.search;

namespace com.pelvevel.biz.com.pelvevel.biz.CentralIndex
{
    /// <summary>
    /// Content indexing for edge clients: items come from the index, are restored from backup,
    /// their text and preview are extracted by the preview service and written back to the index.
    /// </summary>
    public class ContentIndexingEdge : ContentIndexingBase
    {
        /// <summary>
        /// Index field that receives the whole extracted text file, read into memory in InsertText.
        /// </summary>
        private const string CONTENT_FIELD = "content";
        /// <summary>
        /// Written only when storePreviewPathInIndex is on and GetRelativePreviewPath returns a
        /// non-empty value.
        /// </summary>
        private const string PREVIEW_PATH_FIELD = "PREVIEW_PATH";
        /// <summary>
        /// Paging offset into the items still awaiting CI: each batch advances it by its size, and
        /// the next call moves it back by the number of items indexed in between.
        /// </summary>
        private int _findOffset = 0;
        /// <summary>
        /// SuccessItemCount as it stood at the previous FindItemsForCI call.
        /// </summary>
        private int _indexedBeforeFind = 0;
        /// <summary>
        /// Built once by Initialize and null until then; every search, insert and commit goes
        /// through it.
        /// </summary>
        protected CentralIndexSearchCriteria Criteria;
        /// <summary>
        /// Language of the index server's cloud, read from the first CI server and sent with every
        /// preview request.
        /// </summary>
        protected IndexServerLanguage CloudLanguage;
        /// <summary>
        /// Off by default, so the preview path field is left out unless a derived class turns it
        /// on.
        /// </summary>
        protected bool storePreviewPathInIndex = false;

        public ContentIndexingEdge()
        {
        }

        /// <summary>
        /// subclientId picks the CI servers Initialize looks up and is sent with every restore and
        /// preview request.
        /// </summary>
        public ContentIndexingEdge(int subclientId)
        {
            this.subclientId = subclientId;
        }

        protected string CacheFolder
        {
            // Each item gets a subfolder named by its document id under this folder; CleanUp
            // removes that subfolder again.
            get { return Path.Combine(dmConf.GetFolderSetting("IndexCacheFolder", Path.Combine("Temp", "IndexCache")), "CIContent"); }
        }

        /// <summary>
        /// Criteria and CloudLanguage are built only on the first call, while indexRequest is
        /// replaced on every call.
        /// </summary>
        public override bool Initialize(CVCentralIndexItemReq req)
        {
            const string function = "ContentIndexingEdge:Initialize";
            indexRequest = req;
            if (Criteria == null)
            {
                if (indexRequest.indexingOptions == null)
                {
                    // Defaults are filled in before coreType is read from the options on the next
                    // line.
                    indexRequest.indexingOptions = SearchUtils.GetDefaultIndexingOption();
                }
                List<CIServer> servers = SearchImpl.GetCIServer(subclientId, indexRequest.cloudId, SearchUtils.GetRoleName(subclientId), indexRequest.indexingOptions.coreType);
                // The first server in the list supplies both the logged URL and the cloud whose
                // language is used.
                IndexLogger.Logger.DebugLvl(function, 2, indexRequest.jobId, "CIServer for the subclientid[{0}] is [{1}].", subclientId, servers[0].cIServerURL);
                CloudLanguage = global::com.pelvevel.biz.indexing.util.IndexingUtil.GetCloudLanguageProp(servers[0].cloudID);
                Criteria = CentralIndexSearchCriteria.Create(subclientId, servers);
            }
            // This runs on every call, even when Criteria already existed.
            setExactSearchEnabled();
            return true;
        }

        /// <summary>
        /// The next batch of items waiting for content indexing; the offset passes over the items earlier batches left
        /// waiting (failed ones), as the items they indexed no longer match.
        /// </summary>
        public override CVSearchResp FindItemsForCI()
        {
            // Example with a batch size of 100: the first call queries at offset 0 and moves it to
            // 100. If 80 items are indexed before the next call, the offset becomes 100 - (80 - 0)
            // = 20 and _indexedBeforeFind becomes 80, so the query skips only the 20 items that
            // are still waiting.
            _findOffset -= SuccessItemCount - _indexedBeforeFind;
            _indexedBeforeFind = SuccessItemCount;
            CVSearchResp resp = Criteria.FindItemsForCI(indexRequest, QueryBatchSize, _findOffset);
            // A null response or a missing result list adds 0, so the offset stays where it was.
            _findOffset += resp?.searchResult?.resultItem?.Count ?? 0;
            return resp;
        }

        public override RetrieveResp DownloadFile(GResultItem resultItem)
        {
            // The item is restored into its own cache subfolder, named by its document id, using
            // its archive file id and offset; with no appId the user GUID is null.
            return global::com.pelvevel.biz.restore.RetrieveItemThroughAPI.Retrieve(new RetrieveReq
            {
                ArchiveFileID = resultItem.aFileId,
                ArchiveFileOffset = resultItem.aFileOffset,
                AppType = resultItem.appType,
                SubclientId = subclientId,
                CommcellNumber = resultItem.commcellNo,
                UserGuid = indexRequest.appId?.userGUID,
                DestinationPath = Path.Combine(CacheFolder, resultItem.documentId),
                FileName = resultItem.fileName
            });
        }

        /// <summary>
        /// Restores one item into the cache and hands it on for text extraction.
        /// </summary>
        protected void DownloadTask(BlockingCollection<SearchTextReq> output, GResultItem resultItem)
        {
            const string function = "IndexBasedCI:DownloadTask";
            try
            {
                RetrieveResp resp = DownloadFile(resultItem);
                // Only a response whose download path exists on disk puts the item into the
                // buffer; otherwise the item is logged and never reaches extraction or InsertText.
                if (resp != null && CVFile.Exists(resp.DownloadPath))
                {
                    output.Add(new SearchTextReq
                    {
                        ItemPath = resp.DownloadPath,
                        ItemGuid = resultItem.documentId,
                        VersionGuid = resultItem.turboGuid,
                        CustomProperties = ToIndexProperties(resultItem.customProperties),
                        ExtractionType = CEOperationType.ceotExtractPreviewAndSearchText,
                        DataType = resultItem.dataType
                    });
                }
                else
                {
                    IndexLogger.Logger.DebugLvl(function, 1, indexRequest.jobId, "Download of item {0} returned no file", resultItem.documentId);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so one bad item does not fault the pipeline
                // task.
                IndexLogger.Logger.DebugLvl(function, 1, indexRequest.jobId, "Failed to download item {0}, error:{1}", resultItem.documentId, ex.Message);
            }
            finally
            {
                // The buffer is marked complete in finally, after at most one item, so consumers
                // stop waiting whether the download succeeded, failed or threw.
                output.CompleteAdding();
            }
        }

        /// <summary>
        /// The text and insert pipeline; an item found in the index is restored into its buffer, else the caller fills it.
        /// </summary>
        public override Tuple<List<Task>, BlockingCollection<SearchTextReq>> GetTaskDelegates(object input = null)
        {
            // The base builds the tasks and the buffer; the download task is added only when an
            // item was passed in.
            Tuple<List<Task>, BlockingCollection<SearchTextReq>> pipeline = GetTaskDelegatesImpl(input);
            if (input != null)
                pipeline.Item1.Add(Task.Factory.StartNew(() => DownloadTask(pipeline.Item2, (GResultItem)input), TaskCreationOptions.LongRunning));
            return pipeline;
        }

        private static NameValueMaps ToIndexProperties(DM2ContentIndexingMsg.NameValueMaps properties)
        {
            // Null properties or a null list give an empty list, never null, so InsertText can
            // AddRange without a check.
            NameValueMaps result = new NameValueMaps { nameValues = new List<NameValueMap>() };
            properties?.nameValues?.ForEach(p => result.nameValues.Add(new NameValueMap { name = p.name, value = p.value }));
            return result;
        }

        public virtual PreviewRequest PreparePreviewRequest(SearchTextReq req, string cachePath)
        {
            // The item GUID serves as both document id and content id, and the restored path is
            // passed as both the item path and the restored path.
            PreviewRequest previewReq = new PreviewRequest
            {
                documentId = req.ItemGuid,
                ContentId = req.ItemGuid,
                CVTurboGUID = req.VersionGuid,
                itemPath = req.ItemPath,
                RestoredItemPath = req.ItemPath,
                OutputDir = cachePath,
                ExtractionMode = req.ExtractionType,
                IsJournal = req.IsJournal,
                dataType = req.DataType,
                userGuid = indexRequest.appId?.userGUID,
                CloudId = indexRequest.cloudId,
                CIPreviewOnly = (req.SpecialFlags & (int)CECrawlSpecialInfo.preview_only) > 0,
                requestParamMap = new List<CEOpTypeAttrMap>
                {
                    new CEOpTypeAttrMap { attrKey = INDEXSERVERLANGUAGE, attrValue = CloudLanguage.ToString() }
                }
            };
            previewReq.SubClientId = subclientId;
            // Data-source indexing also passes the entity extraction policy id and the plan id.
            if (IsDataSource())
            {
                previewReq.requestParamMap.Add(new CEOpTypeAttrMap { attrKey = PREVIEW_DC_POLICY_ID, attrValue = entityExtractionPolicyId.ToString() });
                previewReq.requestParamMap.Add(new CEOpTypeAttrMap { attrKey = PREVIEWDCPLANID, attrValue = dcPlanId.ToString() });
            }
            return previewReq;
        }

        /// <summary>
        /// Extracts text and preview through the preview service; the shared semaphore caps the
        /// requests running at once across all batches.
        /// </summary>
        public override PreviewResponse CreateText(SearchTextReq req)
        {
            // This is the same per-item folder that CleanUp deletes, so the preview output is
            // removed with it.
            string cachePath = Path.Combine(CacheFolder, req.ItemGuid);
            CVDirectory.CreateDirectory(cachePath);
            PreviewRequest previewReq = PreparePreviewRequest(req, cachePath);
            PreviewResponse resp;
            // Wait comes before the try, so Release runs only after the slot was actually taken.
            _semaphoreSlim.Wait();
            try
            {
                resp = SearchUtils.invokePreviewService(previewReq);
            }
            finally
            {
                _semaphoreSlim.Release();
            }
            // Filtering runs after the semaphore is released, so it does not hold a service slot.
            if (FilterCAFields)
            {
                FilterContentAnalyzerResponse(ref resp);
            }
            return resp;
        }

        /// <summary>
        /// Writes the extracted text, the preview path and the item's properties to the index and
        /// cleans the item's files up.
        /// </summary>
        public override GenericResp InsertText(SearchTextReq req)
        {
            const string function = "IndexBasedCI:InsertText";
            GenericResp resp = new GenericResp();
            // Starts as true for an extraction error and is set to true by any exception below, so
            // CleanUp can keep the failed file.
            bool isErroneous = req.ErrNo != 0;
            try
            {
                // An extraction error, or no text file where text is pushed, fails the item: it is not written as indexed.
                if (isErroneous || (!PushMetaDataOnly && (string.IsNullOrEmpty(req.ItemPath) || !CVFile.Exists(req.ItemPath))))
                    throw new Exception("No text was extracted for item " + req.ItemGuid);
                NameValueMaps properties = new NameValueMaps { nameValues = new List<NameValueMap>() };
                // The key field comes first and holds the item GUID.
                properties.nameValues.Add(new NameValueMap { name = GetIndexingKey(), value = req.ItemGuid });
                // When only metadata is pushed, no content field is written, even if a text file
                // exists.
                if (!PushMetaDataOnly && !string.IsNullOrEmpty(req.ItemPath) && CVFile.Exists(req.ItemPath))
                {
                    properties.nameValues.Add(new NameValueMap { name = CONTENT_FIELD, value = CVFile.ReadAllText(req.ItemPath) });
                }
                if (!string.IsNullOrEmpty(req.PreviewPath) && CVFile.Exists(req.PreviewPath))
                {
                    // Compression is tried only when common preview generation is on; if it fails,
                    // the preview is still used and the failure is only logged.
                    if (dmConf.isGenerateCommonPreviewEnabled() && !CompressPreview(req))
                    {
                        IndexLogger.Logger.DebugLvl(function, 3, indexRequest.jobId, "Preview of {0} kept uncompressed", req.ItemGuid);
                    }
                    string previewPath = storePreviewPathInIndex ? GetRelativePreviewPath(req) : null;
                    if (!string.IsNullOrEmpty(previewPath))
                    {
                        properties.nameValues.Add(new NameValueMap { name = PREVIEW_PATH_FIELD, value = previewPath });
                    }
                }
                // Content indexed is CI_STATUS 1 (CentralIndexSearchCriteria.QueryCriteria.cs:529, ContentIndexingEmailDatasource.cs:153-155);
                // FindItemsForCI selects CI_STATUS_JOB.CONTENTINDEXING_SUCCESS, 0 as a fresh insert's READY
                // (CentralIndexSearchCriteria.IndexUpdates.cs:684-689): an indexed item is not taken again.
                properties.nameValues.Add(new NameValueMap { name = ContentIndexFields.CI_STATUS, value = "1" });
                // Custom properties come after the fields set above and are added as they are,
                // without removing duplicate names.
                if (req.CustomProperties?.nameValues != null)
                {
                    properties.nameValues.AddRange(req.CustomProperties.nameValues);
                }
                AddOtherIndexFields(ref properties);

                // noCommit is true, so each item's update stays pending until Commit.
                CVCentralIndexItemReq request = new CVCentralIndexItemReq
                {
                    appId = indexRequest.appId,
                    cloudId = indexRequest.cloudId,
                    jobId = indexRequest.jobId,
                    opType = indexRequest.opType,
                    indexingOptions = GetIndexingOptions(),
                    noCommit = true,
                    indexItems = new List<CVCentralIndexItem>
                    {
                        new CVCentralIndexItem { guid = req.ItemGuid, versionGuid = req.VersionGuid, customProperties = properties }
                    }
                };
                UpdateItemInIndex(request);
                // Interlocked is needed because inserts can run concurrently while FindItemsForCI
                // reads this count.
                Interlocked.Increment(ref SuccessItemCount);
            }
            catch (Exception ex)
            {
                isErroneous = true;
                // Any failure, including the one thrown above, is returned as errorCode 3001 with
                // the exception message instead of being thrown.
                resp.errorCode = 3001;
                resp.errorMessage = ex.Message;
            }
            finally
            {
                // Cleanup runs after both success and failure, with the final error flag.
                CleanUp(req, isErroneous);
            }
            return resp;
        }

        public override void Commit()
        {
            // noCommit is taken from the request passed to Initialize.
            if (indexRequest.noCommit)
            {
                IndexLogger.Logger.DebugLvl("ContentIndexingEdge:Commit", 5, indexRequest.jobId, "skipping commit as nocommit is true.");
                return;
            }
            // A request with no items and noCommit false only commits the updates InsertText left
            // pending.
            Criteria.InsertNewItems(new CVCentralIndexItemReq
            {
                appId = indexRequest.appId,
                indexingOptions = GetIndexingOptions(),
                noCommit = false
            }, true, false, extraParams);
        }

        public virtual string GetIndexingKey()
        {
            return ContentIndexFields.CONTENTID;
        }

        /// <summary>
        /// By default the full preview path is stored as it is.
        /// </summary>
        public virtual string GetRelativePreviewPath(SearchTextReq req)
        {
            return req.PreviewPath;
        }

        /// <summary>
        /// By default nothing is compressed, so with common preview enabled InsertText logs every
        /// preview as kept uncompressed.
        /// </summary>
        protected virtual bool CompressPreview(SearchTextReq req)
        {
            return false;
        }

        public virtual void UpdateItemInIndex(CVCentralIndexItemReq request)
        {
            Criteria.InsertNewItems(request, true, false, extraParams);
        }

        /// <summary>
        /// Edge items are marked as content indexed by the edge state.
        /// </summary>
        public virtual void AddOtherIndexFields(ref NameValueMaps properties)
        {
            properties.nameValues.Add(new NameValueMap { name = ContentIndexFields.CISTATE, value = ContentIndexConstants.CI_STATE_SUCCESS_EDGE });
        }

        /// <summary>
        /// Removes the extracted text and the restored copy of the item.
        /// </summary>
        public virtual void CleanUp(SearchTextReq req, bool isErroneous)
        {
            // PreserveFile must run before DeleteFile, because it copies the file at ItemPath.
            PreserveFile(req, isErroneous);
            DeleteFile(req.ItemPath);
            CVDirectory.TryDelete(Path.Combine(CacheFolder, req.ItemGuid));
        }

        /// <summary>
        /// Keeps a copy of an item whose indexing failed when the settings ask for it.
        /// </summary>
        protected void PreserveFile(SearchTextReq req, bool isErroneous)
        {
            // A copy is made only for a failed item with an existing file and only when
            // PreserveCIErroneousFiles is on.
            if (!isErroneous || string.IsNullOrEmpty(req.ItemPath) || !dmConf.GetGenericBoolValWithCache("PreserveCIErroneousFiles", false) || !CVFile.Exists(req.ItemPath))
            {
                return;
            }
            // The copy goes to the configured erroneous-files folder (default
            // Temp\CIErroneousFiles), under a subfolder named by the item GUID, keeping the file's
            // name.
            string target = Path.Combine(dmConf.GetFolderSetting("CIErroneousFilesFolder", Path.Combine("Temp", "CIErroneousFiles")), req.ItemGuid, Path.GetFileName(req.ItemPath));
            CVFile.CopyFile(req.ItemPath, target, true, true);
            IndexLogger.Logger.DebugLvl("IndexBasedCI:PreserveFile", 2, indexRequest.jobId, "Preserved file [{0}] as [{1}]", req.ItemPath, target);
        }

        protected void DeleteFile(string path)
        {
            // Deletion is tried only when the delete-file setting is on; a failed delete is only
            // logged.
            if (!string.IsNullOrEmpty(path) && dmConf.isDeleteFile() && CVFile.Exists(path) && !CVFile.TryDelete(path))
            {
                IndexLogger.Logger.DebugLvl("IndexBasedCI:DeleteFile", 3, indexRequest.jobId, "Could not delete file [{0}]", path);
            }
        }
    }
}
