/*
 * Runs content indexing for mailbox items on top of ContentIndexingEdge. Initialize must run
 * first: it stores the request, requires a user GUID, puts the exact-search flag into extraParams,
 * and builds an ExchangeIdxSearchCriteria once, from the CI servers found for the subclient. The
 * other methods read indexRequest for the job id and user GUID. For each item,
 * PreparePreviewRequest adjusts the base preview request and CompressPreview renames the preview
 * to Message_preview.html and zips its folder. GetRelativePreviewPath copies the preview to the
 * persistent preview location and returns a path relative to that location's base, CleanUp removes
 * the item file and its emptied GUID folder, and UpdateItemInIndex writes the item back through
 * Criteria with extraParams. Several of these methods log exceptions and swallow them, while
 * Initialize rethrows its exceptions.
 */
using static Pelvevel.InfoRetrieval.Constants;
using DM2ContentIndexingMsg;
using CvEntitiesMsg;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Tuple = System.Tuple;

namespace com.pelvevel.biz.com.pelvevel.biz.CentralIndex
{
    /// <summary>
    /// Content indexing for edge data source type Mailbox in Index based CI
    /// </summary>
    public class ContentIndexingExchange : ContentIndexingEdge
    {
        /// <summary>
        /// Only the subclient id is stored here; the request, the criteria and the flags are set
        /// later by Initialize.
        /// </summary>
        public ContentIndexingExchange(int subclientId)
        {
            base.subclientId = subclientId;
        }

        /// <summary>
        /// To get a value whether exact search should be enabled or not
        /// </summary>
        /// <returns> bool - true or false </returns>
        public override bool IsExactSearchEnabled()
        {
            // Starts as false, so a failed lookup or missing properties leave exact search off.
            bool shouldEnableExact = false;
            string function = $"{nameof(ContentIndexingExchange)}:{nameof(IsExactSearchEnabled)}";
            try
            {
                // dcPlanId and subclientId come from the base class; the branches below treat the
                // result as tri-state, with -1 for no override and any other value as the plan's
                // own setting.
                int enablePlanLevel = new DM2WebDB.dmCloud().GetExactSearchFlagFromDCPlanId(dcPlanId, subclientId);

                if (enablePlanLevel == -1)
                {
                    // if plan override is switched off ( not overridden ) , take the regular flag
                    IdaMsg.EmailContentIndexingProps emailContentIndexingProps = search.CVPreviewPath.GetEmailContentIndexingProps(subclientId, indexRequest.appId.userGUID);

                    // With no email indexing properties for the subclient and user, the flag stays
                    // false.
                    if (emailContentIndexingProps != null)
                    {
                        shouldEnableExact = emailContentIndexingProps.enableExactSearch;
                    }
                }
                else
                {
                    // if plan override is set , take the value from plan level. The value will be 1 for enabling and 0 for disabling.
                    shouldEnableExact = enablePlanLevel != 0;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so a database failure reads the same as
                // exact search being disabled.
                IndexLogger.Logger.logException(function, ex);
            }
            return shouldEnableExact;
        }

        /// <summary>
        /// To set the exact flag based on rregular and plan level bits from database
        /// </summary>
        protected override void setExactSearchEnabled()
        {
            // Only the enabled case touches extraParams; the key check stops a repeated call from
            // adding the entry twice, and the value stored is the text of true.ToString().
            if (IsExactSearchEnabled())
            {
                if (!extraParams.ContainsKey(EdgeExtendedParams.exactSearchEnabled.ToString()))
                {
                    extraParams.Add(EdgeExtendedParams.exactSearchEnabled.ToString(), true.ToString());
                }
            }
        }

        /// <summary>
        /// Returns whether its a native data source or not 
        /// </summary>
        /// <returns></returns>
        public override bool IsDataSource()
        {           
            // Mailbox content is reported as not being a native data source.
            return false;
        }

        /// <summary>
        /// Hands off to the base implementation; IndexBasedCI passes a single GResultItem here in
        /// its search-driven loop and null in its file-driven path.
        /// </summary>
        public override Tuple<List<Task>, BlockingCollection<SearchTextReq>> GetTaskDelegates(object input = null)
        {
            return GetTaskDelegatesImpl(input);
        }

        /// <summary>
        /// Prepares CVPreviewReq object for Preview generation
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public override search.PreviewRequest PreparePreviewRequest(SearchTextReq req, string cachePath)
        {
            // Collects the extra parameters for this request; they are appended after whatever map
            // the base request already carries.
            List<CEOpTypeAttrMap> reqParam = new List<CEOpTypeAttrMap>();
            string function = $"IndexBasedCI:{nameof(PreparePreviewRequest)}";
            var previewReq = base.PreparePreviewRequest(req, cachePath);

            // Tests the preview_only bit of SpecialFlags: when it is set, neither image
            // replacement nor on-demand attachment processing is done; otherwise attachments are
            // processed on demand.
            if ((req.SpecialFlags & (int)CECrawlSpecialInfo.preview_only) > 0)
            {
                previewReq.IsImageToBeReplaced = false;
                previewReq.OnDemandProcessAttachments = false;
            }
            else
            {
                previewReq.OnDemandProcessAttachments = true;
            }

            IndexLogger.Logger.DebugLvl(function, 10, indexRequest.jobId, "Setting {0} [{1}]", nameof(previewReq.OnDemandProcessAttachments), previewReq.OnDemandProcessAttachments);

            // Tests the OP_PREVIEW bit of the extraction type, so other bits set alongside it
            // don't change the outcome.
            if ((req.ExtractionType & CEOperationType.OP_PREVIEW) == CEOperationType.OP_PREVIEW)
            {
                // This is for one pass, cicontroller WILL NOT send preview request .... cpm job will do it.
                if(previewReq.IsCompressPreviewSupported)
                {
                    IndexLogger.Logger.DebugLvl(function, 10, indexRequest.jobId, "Request is from mailbox one pass, NOT setting {0} to true as common preview feature is enabled", "cimodepreview");
                }
                else
                {
                    IndexLogger.Logger.DebugLvl(function, 10, indexRequest.jobId, "Request is from mailbox one pass, setting {0} to true in the CEConfigParam.CEOpTypeAttrMap", "cimodepreview");
                    // This list is local and is added to the request's parameter map below.
                    reqParam.Add(new CEOpTypeAttrMap { attrKey = "cimodepreview", attrValue = "true" });
                }
            }

            // The base request may leave the map null; a list is created first so the AddRange and
            // Add calls below have a target.
            previewReq.requestParamMap = previewReq.requestParamMap ?? new List<CEOpTypeAttrMap>();
            previewReq.requestParamMap.AddRange(reqParam);
            // The global setting is lowercased, so a true value is sent as "true", the same form
            // cimodepreview uses.
            previewReq.requestParamMap.Add(new CEOpTypeAttrMap { attrKey = GENERATE_ORIG_ATTACH, attrValue = DM2WebDB.dmGlobalParam.GenerateOriginalAttachmentDuringCI.ToString().ToLower() });

            return previewReq;
        }

        /// <summary>
        /// Remove files after CI (when preview and media is fetched)
        /// </summary>
        /// <param name="req"></param>
        /// <param name="isErroneous"></param>
        public override void CleanUp(SearchTextReq req, bool isErroneous)
        {
            string function = $"ContentIndexingExchange:CleanUp";

            try
            {
                // PreserveFile runs while the item file still exists, and only after it does the
                // file get deleted; an exception from either call skips the folder cleanup below.
                PreserveFile(req, isErroneous);
                DeleteFile(req.ItemPath);

                // Takes the parent folder without a trailing separator; TrimEnd still strips one
                // if present, so the Contains and Exists checks see a bare folder path.
                string parentFolder = DM2WebLib.CVFile.GetParentDirectory(req.ItemPath, recursive: true, addDirSeparatorAtEnd: false);
                if (!string.IsNullOrWhiteSpace(parentFolder))
                {
                    string parentFolderPath = parentFolder.TrimEnd(Path.DirectorySeparatorChar);
                    // Only a folder whose path contains the item GUID is considered, and it is
                    // removed only once it holds no files. This keeps shared parent folders in
                    // place.
                    if (parentFolderPath.Contains(req.ItemGuid) && DM2WebLib.CVDirectory.Exists(parentFolderPath))
                    {
                        if (DM2WebLib.CVDirectory.GetFiles(parentFolderPath).Count == 0)
                        {
                            IndexLogger.Logger.DebugLvl(function, 3, indexRequest.jobId, "Deleting folder [{0}]", parentFolderPath);
                            DM2WebLib.CVDirectory.Delete(parentFolderPath, recursive: true);
                        } 
                    }
                }
            }
            catch (Exception ex)
            {
                // Cleanup failures are logged only, so they never fail the item being indexed.
                IndexLogger.Logger.logException(function, ex);
            }
        }

        /// <summary>
        /// Function for compressing the preview folder in mailbox subclient if common preview is enabled.
        /// </summary>
        /// <param name="req"> SearchTextReq </param>
        /// <returns>True, if preview folder compressed successfully otherwise false</returns>
        protected override bool CompressPreview(SearchTextReq req)
        {
            bool compressPreview = false;

            try
            {
                // A preview that is already compressed counts as success, and no rename or zip is
                // done.
                if(search.SearchUtils.IsCompressedPreview(req.PreviewPath))
                {
                    compressPreview = true;
                    IndexLogger.Logger.DebugLvl(nameof(ContentIndexingExchange) + ":" + nameof(CompressPreview), 2, indexRequest.jobId,
                    $"Common preview feature is enabled. But we already find compressed preview in cache folder. So skipping rename and zip ");
                }
                else
                {
                    Stopwatch timerWatchingRenameCompress = new Stopwatch();
                    timerWatchingRenameCompress.Start();
                    
                    IndexLogger.Logger.DebugLvl(nameof(ContentIndexingExchange) + ":" + nameof(CompressPreview), 2, indexRequest.jobId,
                        "Common preview feature is enabled. Renaming the preview file {0} to {1}", req.PreviewPath, "Message_preview.html");

                    // The fixed name that the preview file gets inside its folder before the
                    // folder is zipped.
                    string mailPreviewFileName = "Message_preview.html";
                    string mailPreviewFolderPath = DM2WebLib.CVFile.GetParentDirectory(req.PreviewPath, true, false);
                    string mailPreviewFilePathWithNewName = Path.Combine(mailPreviewFolderPath, mailPreviewFileName);

                    // An older file with the target name is removed before the move.
                    if (DM2WebLib.CVFile.Exists(mailPreviewFilePathWithNewName))
                    {
                        IndexLogger.Logger.DebugLvl(nameof(ContentIndexingExchange) + ":" + nameof(CompressPreview), 5, indexRequest.jobId,
                        "Deleting existing preview file {0} ", mailPreviewFilePathWithNewName);
                        DM2WebLib.CVFile.TryDelete(mailPreviewFilePathWithNewName);
                    }

                    // If the move fails, PreviewPath is left unchanged, nothing is zipped, and the
                    // method returns false.
                    if (DM2WebLib.CVFile.MoveFile(req.PreviewPath, mailPreviewFilePathWithNewName, false))
                    {
                        // PreviewPath points at the renamed file from here on, even if the zip
                        // step below fails.
                        req.PreviewPath = mailPreviewFilePathWithNewName;

                        IndexLogger.Logger.DebugLvl(nameof(ContentIndexingExchange) + ":" + nameof(CompressPreview), 5, indexRequest.jobId,
                            "Compressing the preview folder {0} ", mailPreviewFolderPath);

                        // Item1 is the zip status and Item2 the archive path; on success
                        // PreviewPath becomes the archive, which is the path later written to the
                        // index.
                        var resultTupleOfStatusCompressedPreviewFileName = search.SearchUtils.CompressPreview(mailPreviewFolderPath, req.ItemGuid);
                        if (resultTupleOfStatusCompressedPreviewFileName.Item1)
                        {
                            compressPreview = true;
                            req.PreviewPath = resultTupleOfStatusCompressedPreviewFileName.Item2;
                            IndexLogger.Logger.DebugLvl(nameof(ContentIndexingExchange) + ":" + nameof(CompressPreview), 5, indexRequest.jobId,
                            "Compressing the preview folder {0} succeeded. Using preview path as {1} to update in index ", mailPreviewFolderPath, req.PreviewPath);
                        }
                    }
                    // The elapsed time is logged for both outcomes of the rename and zip branch.
                    timerWatchingRenameCompress.Stop();
                    IndexLogger.Logger.DebugLvl(nameof(ContentIndexingExchange) + ":" + nameof(CompressPreview), 2, indexRequest.jobId,
                        "Zipped the preview folder: [status:{0}] TimeTaken [{1}]", compressPreview ? "success" : "Fail", timerWatchingRenameCompress.ElapsedMilliseconds);
                }
            }
            catch (Exception ex)
            {
                // Returns false after an exception, but a rename that already happened is not
                // undone, so PreviewPath may name Message_preview.html.
                IndexLogger.Logger.DebugLvl(nameof(ContentIndexingExchange) + ":" + nameof(CompressPreview), 1, indexRequest.jobId,
                    "Exception in compressing the preview. Reason[{0}]", ex.Message);
            }

            return compressPreview;
        }

        /// <summary>
        /// Get the relative preview path after the copying the preview from Temp to persistent
        /// Applicable only for dataype : EMail, moving the files from the   ...\UccLoc1\Temp\IndexCache\CIContent folder to persistent  ....\UccLoc1\Temp\IndexCache\SU_xxxxxxxx_xx...    \        CoreID\ClientID
        /// after copying StorePath will be assigned to new location path
        /// Only done when storePreviewPathInIndex is enabled
        /// e.g. IndexPreviewPath= Temp/IndexCache/SU_xxxxxxxx_xx... /        CoreID/ClientID/0cfe1e4a-e29d-402c-a875-10324167678e/2DK6+XTQaOA6yO5Uytjv9H3p6SQ=
        /// </summary>
        /// <param name="req"></param>
        public override string GetRelativePreviewPath(SearchTextReq req)
        {
            string function = $"ContentIndexingExchange:{nameof(GetRelativePreviewPath)}";
            // Stays null on every failure path: no preview location, an empty copy result, or an
            // exception.
            string indexPreviewPath = null;
            try
            {
                // The persistent preview location is looked up per subclient and user GUID; null
                // means the preview is not moved and null is returned.
                search.CVPreviewPath cVPreviewPath = search.CVPreviewPath.GetPreviewPathObject(subclientId, indexRequest.appId.userGUID);
                if (cVPreviewPath != null)
                {
                    IndexLogger.Logger.DebugLvl(function, 5, indexRequest.jobId, "Performing copying to new previewpath location");

                    // The copy is named after the item GUID plus the preview's own extension; for
                    // example, a zipped preview becomes the GUID followed by .zip.
                    string newFilePath = cVPreviewPath.Copy(req.PreviewPath, req.ItemGuid + Path.GetExtension(req.PreviewPath));

                    // The temporary preview is deleted only after the copy returns a path. The
                    // relative path is then made by removing the base preview path text from the
                    // new full path, so a base of P\ and a copy at P\X\12\guid.zip give
                    // X\12\guid.zip.
                    if (!string.IsNullOrEmpty(newFilePath))
                    {
                        // deleting files from temporary location - core cache folder CIContent
                        DM2WebLib.CVFile.Delete(req.PreviewPath);

                        // Get IndexPreviewPath will be relative; Remove new basepath component from the full path. IndexPreviewPath= XreName/subclientid/Itemguid/attachmentGUID
                        indexPreviewPath = newFilePath.Replace(cVPreviewPath.BasePreviewPath, "");
                        IndexLogger.Logger.DebugLvl(function, 5, indexRequest.jobId, "updating 'previewpath' in index [{0}] , item[{1}]", indexPreviewPath, req.ItemGuid);
                    }
                    else
                    {
                        IndexLogger.Logger.DebugLvl(function, 5, indexRequest.jobId, "previewpath returned empty");
                    }
                }
                else
                {
                    IndexLogger.Logger.DebugLvl(function, 5, indexRequest.jobId, "GetPreviewPathObject returned null");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged at level 1, and null is returned.
                IndexLogger.Logger.DebugLvl(function, 1, indexRequest.jobId, "Exception:{0}", ex);
            }

            return indexPreviewPath;
        }

        public override string GetIndexingKey()
        {
            // Mailbox items are keyed by CONTENTID in the index.
            return "CONTENTID";
        }

        /// <summary>
        /// Returns true on success, but every failure, including a missing user GUID, reaches the
        /// caller as a new Exception that carries only the "Error connecting to Indexing Server"
        /// text.
        /// </summary>
        public override bool Initialize(AppMsg.CVCentralIndexItemReq req)
        {          
            string function = $"{nameof(ContentIndexingExchange)}:{nameof(Initialize)}";
            bool result = false;

            try
            {
                // The request is stored before anything else, because setExactSearchEnabled and
                // the later per-item methods read indexRequest.
                indexRequest = req;
                if (string.IsNullOrEmpty(indexRequest.appId.userGUID))
                {
                    IndexLogger.Logger.Error(function, "CVCentralIndexItemReq.appId.userGUID wasn't supplied.");
                    throw new Exception("CVCentralIndexItemReq.appId.userGUID must be supplied.");
                }

                IndexLogger.Logger.DebugLvl(function, 4, JobId, "userGuid[{0}] and subclientid [{1}]", indexRequest.appId.userGUID, subclientId);

                // A single client entity holding the user GUID is passed to GetCIServer along with
                // the subclient, cloud, Exchange role and core type.
                var cIServers = new CIServers
                {
                    listOfCIServer = new List<CIServer>
                        {
                            new CIServer
                            {
                                entityType = EntityType.CLIENT, 
                                entityGUID = indexRequest.appId.userGUID
                            }
                        }
                };

                // Runs on every Initialize call, even when Criteria already exists.
                setExactSearchEnabled();

                // Criteria is built only once; a later Initialize reuses the existing criteria and
                // skips the server lookup.
                if (Criteria == null)
                {
                    if (indexRequest.indexingOptions == null)
                    {
                        // Default options are filled in so that coreType can be read below.
                        indexRequest.indexingOptions = search.SearchUtils.GetDefaultIndexingOption();
                    }

                    List<CIServer> servers = search.SearchImpl.GetCIServer(subclientId, indexRequest.cloudId, CIEngineRole.ExchangeRole, indexRequest.indexingOptions.coreType, cIServers);

                    // Only the first server is used to read the cloud language; with no servers,
                    // CloudLanguage is left as it was, but Criteria is still built from the null
                    // or empty list.
                    if (servers != null && servers.Count > 0)
                    {
                        IndexLogger.Logger.DebugLvl(function, 2, indexRequest.jobId, "CIServer for the subclientid[{0}] is [{1}].", subclientId, servers[0].cIServerURL);

                        CloudLanguage = global::com.pelvevel.biz.indexing.util.IndexingUtil.GetCloudLanguageProp(servers[0].cloudID);
                        IndexLogger.Logger.DebugLvl(function, 4, indexRequest.jobId, "Cloud Langauge for the cloud ID[{0}] is [{1}].", servers[0].cloudID, CloudLanguage);
                    }

                    Criteria = new search.ExchangeIdxSearchCriteria(indexRequest.appId.subclientId, servers);
                }

                // Mailbox previews always have their path stored in the index.
                storePreviewPathInIndex = true;
                result = true;
            }
            catch (Exception ex)
            {
                string msg = $"Error connecting to Indexing Server, exception during creating criteria.Exception[{ex.Message}] ";
                IndexLogger.Logger.DebugLvl(function, 1, indexRequest.jobId, "Exception in getting criteria :", ex.Message);
                // Only the original message is carried into the new exception; the inner exception
                // and its stack are not attached.
                throw new Exception(msg);
            }

            return result;
        }

        /// <summary>
        /// To update index with newly generated preview path and images
        /// </summary>
        /// <param name="request"></param>
        public override void UpdateItemInIndex(AppMsg.CVCentralIndexItemReq request)
        {
            string function = $"ContentIndexingExchange:{nameof(UpdateItemInIndex)}";

            IndexLogger.Logger.DebugLvl(function, 10, JobId, "calling  InsertNewItems to update the entry in the index server.");
            // Replaces the item's attachment entries without deleting the existing item, and
            // passes extraParams, which may hold the exact-search flag.
            Criteria.InsertNewItems(request, replaceItemAttachment: true, deleteExisting: false, extraParams);
        }

        /// <summary>
        /// Mailbox items add no extra index fields.
        /// </summary>
        public override void AddOtherIndexFields(ref AppMsg.NameValueMaps properties)
        {

        }
    }
}
