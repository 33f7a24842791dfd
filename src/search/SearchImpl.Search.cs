/*
 * Runs search requests through a fixed sequence of checks and engine dispatch, downloads the file
 * behind a handler's result link, pulls a message out of an HTML error page, and resolves or
 * creates central index GUIDs for item paths. Both Search overloads follow the same order: null
 * check and optional audit, legal-hold processing, preparation, engine-type check, then criteria
 * initialization. They store the criteria object in the shared baseSearchCriteria field, and its
 * SearchResponse becomes the result. ProcessDumpRestoreMetaDataHandlerResponse hands the link to
 * DumpHttpReponse, which blocks on ReadWriteHttpToFS. FetchGUID sorts requested paths into files,
 * parent folders and other items, looks up those already indexed and inserts the rest.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using Pelvevel.InfoRetrieval;
using com.pelvevel.biz.legacy;
using DM2ContentIndexingMsg;
using DM2WebLib;
using SearchEngineDB;
using DM2WebDB;
using System.Data.SqlClient;
using DM2WebLib.Utils;
using System.Net.Http;
using System.Threading.Tasks;
using System.Threading;
using System.IO;
using System.IO.Compression;
using DM2WebLib.SolrInterface;
using com.pelvevel.biz.DM2Audit;
using Pelvevel.InfoRetrieval;
using Pelvevel.Utils;
using AppMsg;
using GenericResp = AppMsg.GenericResp;
using NameValueMap = AppMsg.NameValueMap;
using NameValueMaps = AppMsg.NameValueMaps;

namespace com.pelvevel.biz.search
{
    public partial class SearchImpl
    {
        /// <summary>
        /// Parse caine response and look for metadata handler outcome.
        /// If server indicates that the handler has completed successfully then 
        /// this function will read the data from the link returned by the handler,
        /// dump it to disk and return back the path of the dumped data.
        /// </summary>
        /// <returns>
        /// CVSimpleSearchResp
        /// </returns>
        private DM2ContentIndexingMsg.CVSimpleSearchResp ProcessDumpRestoreMetaDataHandlerResponse(Object objSearchResp)
        { 
            EvDebugDM2Wrapper logger = global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger();

            DM2ContentIndexingMsg.CVSimpleSearchResp cVResponse = new DM2ContentIndexingMsg.CVSimpleSearchResp();
            // Stays false unless the reslink check passes; the second phase reuses it for the
            // download outcome, so it decides which error code, if any, is attached.
            bool requestProcessedSuccessfully = false;

            try
            {
                // The raw handler output is kept as text first, because the XML parse below and
                // the failure log both work from this string form.
                cVResponse.searchResult = Convert.ToString(objSearchResp);

                XmlDocument xmlDoc = new XmlDocument();

                // Malformed XML throws here and lands in the catch below, which records
                // INVALID_RESPONSE_DUMPMDHANDLER_PARSE; the flag stays false, so the download
                // phase is skipped.
                xmlDoc.LoadXml(cVResponse.searchResult);

                System.Xml.XPath.XPathNavigator rootNode = xmlDoc.CreateNavigator();

                logger.DebugLvl("SearchImpl:ProcessDumpRestoreMetaDataHandlerResponse", 5, "Handler response root node value = {0}", rootNode.Value);

                // The XPath search is document-wide, so the first str element named reslink is
                // used wherever it sits; a missing node becomes an empty string on the next line.
                System.Xml.XPath.XPathNavigator resLinkNode = rootNode.SelectSingleNode("//str[@name='reslink']");
                
                string metadataHandlerResponse = ((resLinkNode == null) || (resLinkNode.Value == null)) ? (string.Empty) : (resLinkNode.Value.Trim(new char[] { '\n', '\r', '\f' }));
                
                // Any value starting with "http" is accepted, so https links pass as well; the
                // link replaces the raw response in searchResult for the second phase.
                if (!string.IsNullOrEmpty(metadataHandlerResponse) && metadataHandlerResponse.StartsWith("http"))
                {
                    cVResponse.searchResult = metadataHandlerResponse;
                    requestProcessedSuccessfully = true;
                }
                else
                {
                    // A missing or non-http link clears the result and records
                    // INVALID_RESPONSE_DUMPMDHANDLER; because the flag stays false, no download is
                    // tried.
                    cVResponse.searchResult = string.Empty;
                    cVResponse.errList = new List<Error>();
                    cVResponse.errList.Add(new Error { errorCode = ErrType.INVALID_RESPONSE_DUMPMDHANDLER, errLogMessage = "Invalid response returned by dumplatestrestoredata handler" });
                    
                    logger.DebugLvl("SearchImpl:ProcessDumpRestoreMetaDataHandlerResponse", 1, "Value is not a valid hyper link:[{0}]. Request processing considered failed.", metadataHandlerResponse);
                }
            }
            catch (Exception e)
            {
                logger.DebugLvl("SearchImpl:ProcessDumpRestoreMetaDataHandlerResponse", 1, "Failed parsing response from solr handler. Error:[{0}]", e.ToString());
                cVResponse.errList = new List<Error>();
                cVResponse.errList.Add(new Error { errorCode = ErrType.INVALID_RESPONSE_DUMPMDHANDLER_PARSE, errLogMessage = "Unable to parse response from dumplatestrestoredata handler" });
            }

            // Both failure branches above end here, and the full unparsed response is logged once
            // at level 1 for diagnosis.
            if (!requestProcessedSuccessfully)
            {
                logger.DebugLvl("SearchImpl:ProcessDumpRestoreMetaDataHandlerResponse", 1, "Response from server: [{0}]", Convert.ToString(objSearchResp));
            }
            else
            {
                // The flag is reset so that it now reports only whether the file phase succeeded;
                // it is set true only by streaming mode or by a successful dump.
                requestProcessedSuccessfully = false;

                //now object
                string metadataHandlerResponse = cVResponse.searchResult;

                string metadataFileFullName = null;

                try
                {
                    // In streaming mode nothing is written to disk, and the caller gets the link
                    // itself back as searchResult.
                    if (DM2WebLib.dmConf.isAllowDirectHttpResponseStreaming())
                    {
                        //in this mode we cant even form the file path. Before we read we dont know the attachment name returned in the header of the response. So
                        //going with the assumption that file needs to be formed after reading the content, we return the link itself.
                        requestProcessedSuccessfully = true;
                        metadataFileFullName = metadataHandlerResponse;
                    }
                    else
                    {
                        // The target folder is built from the configured restore path, a fixed
                        // CaseManagerJobs segment and the current thread's JobId, and is created
                        // before the file is opened.
                        metadataFileFullName = string.Format("{0}\\{1}\\{2}", DM2WebLib.dmConf.getRestoreFolderPath(), "CaseManagerJobs", DM2WebLib.ThreadSpecific.JobId);

                        DM2WebLib.CVDirectory.CreateDirectory(metadataFileFullName);

                        // The file name is the current Unix time plus ".txt". Two dumps for the
                        // same job within the same time unit would get the same name, and the
                        // later one replaces the earlier because the file is opened with
                        // FileMode.Create.
                        string destinationFileName = string.Format("{0}.{1}", Helpers.DateTimeToUnixTime(DateTime.Now).ToString(), "txt");
                        metadataFileFullName = Path.Combine(metadataFileFullName, destinationFileName);

                        // DumpHttpReponse returns false for a non-OK status or a copy that does
                        // not finish in time; a failed copy surfaces as AggregateException from
                        // Task.Wait and is caught below.
                        requestProcessedSuccessfully = DumpHttpReponse(metadataHandlerResponse, metadataFileFullName);
                    }
                }
                catch (AggregateException aggrEx)
                {
                    // Each inner exception of the aggregate is logged separately so the underlying
                    // I/O or HTTP cause is visible; the flag stays false.
                    logger.Error("SearchImpl:ProcessDumpRestoreMetaDataHandlerResponse", "Following errors occurred when writing data to disk by reading from uri: [{0}]", metadataHandlerResponse);

                    if (aggrEx.InnerExceptions != null)
                    {
                        foreach (Exception innerEx in aggrEx.InnerExceptions)
                        {
                            logger.logException("SearchImpl:ProcessDumpRestoreMetaDataHandlerResponse", innerEx);
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.Error("SearchImpl:ProcessDumpRestoreMetaDataHandlerResponse", "Failed to write data to disk by reading from uri: [{0}] due to error below:", metadataHandlerResponse);
                    logger.logException("SearchImpl:ProcessDumpRestoreMetaDataHandlerResponse", e);
                }

                // Any failure in the file phase clears searchResult and records
                // INVALID_RESPONSE_DUMPMDHANDLER_URI, so callers see either a usable path or link,
                // or an error entry.
                if (!requestProcessedSuccessfully)
                {
                    cVResponse.searchResult = string.Empty;
                    cVResponse.errList = new List<Error>();
                    cVResponse.errList.Add(new Error { errorCode = ErrType.INVALID_RESPONSE_DUMPMDHANDLER_URI, errLogMessage = "Unable to read response from url returned by dumplatestrestoredata handler" });
                }
                else
                {
                    // On success searchResult holds either the local file path or, in streaming
                    // mode, the original link.
                    cVResponse.searchResult = metadataFileFullName;

                    logger.DebugLvl("SearchImpl:ProcessDumpRestoreMetaDataHandlerResponse", 4, "Completed processing successfully. Return path: [{0}]", metadataFileFullName);
                }
            }

            return cVResponse;
        }

        /// <summary>
        /// Downloads the body at uri into filePath and returns true only when the GET returned 200
        /// OK and the copy finished within the wait.
        /// </summary>
        private static bool DumpHttpReponse(string uri, string filePath)
        {
            EvDebugDM2Wrapper logger = global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger();

            bool isSuccess = false;

            // 30 * 60 * 1000 = 1,800,000 ms, so 30 minutes; the same value is the HTTP timeout
            // and, plus one millisecond, the copy wait.
            int defaultTimeoutInMS = 30 * 60 * 1000;
            // getResponseAsStream asks HttpUtil for the live response object instead of a buffered
            // body, so this method casts it to HttpResponseMessage and owns its disposal in both
            // branches.
            HttpUtil.HttpResp resp = HttpUtil.HttpGet(new HttpUtil.HttpReq() { inputUrl = uri, getResponseAsStream = true, timeOut = defaultTimeoutInMS, logResp = false });

            // Only exactly 200 OK counts as success; any other status, including other 2xx codes,
            // returns false.
            if (resp.statusCode == System.Net.HttpStatusCode.OK)
            {
                using (HttpResponseMessage messageResp = (HttpResponseMessage)resp.responseObject)
                {
                    logger.DebugLvl("SearchImpl.DumpRestoreMetaData", 2, "Reading data from URL [{0}] and dumping to path [{1}].", uri, filePath);
                    
                    // Task.Wait(int) returns false if the copy is still running after the timeout;
                    // if the task faulted, it throws AggregateException to the caller instead of
                    // returning.
                    isSuccess = ReadWriteHttpToFS(messageResp, filePath).Wait(defaultTimeoutInMS + 1);
                    
                    logger.DebugLvl("SearchImpl.DumpRestoreMetaData", 2, "Dumping to path [{0}] completed.", filePath);
                }
            }
            else if (resp.responseObject != null)
            {
                ((HttpResponseMessage)resp.responseObject).Dispose();
            }

            // For non-OK statuses the response object is disposed above, when present, and false
            // is returned without touching the file system.
            return isSuccess;
        }

        /// <summary>
        /// Copies the response body into filePath as a stream, so the whole body is never held in
        /// memory at once.
        /// </summary>
        private static async Task ReadWriteHttpToFS(HttpResponseMessage responseMessage, string filePath)
        {
            // With a null message, the method completes without creating any file, and the
            // caller's Wait then returns true.
            if (responseMessage != null)
            {
                using (Stream streamToReadFrom = await responseMessage.Content.ReadAsStreamAsync())
                {
                    // FileMode.Create replaces an existing file, and FileShare.Read lets other
                    // readers open the file while it is being written.
                    using (Stream streamToWriteTo = CVFile.Open(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                    {
                        await streamToReadFrom.CopyToAsync(streamToWriteTo);
                    }
                }
            }
        }

        /// <summary>
        /// Strips a server error reply down to its description text. Given
        /// "x&lt;html&gt;...&lt;b&gt;description&lt;/b&gt; &lt;u&gt;Bad
        /// query&lt;/u&gt;...End-of-stream-response", it returns "Bad query"; each failed marker
        /// search stops further narrowing and returns what has been cut so far.
        /// </summary>
        protected virtual string ExtractSolrException(string message)
        {
            // Without an "<html>" marker the message is returned unchanged; with one, everything
            // before it is dropped.
            int index = message.IndexOf("<html>");
            if (index > -1)
            {
                message = message.Substring(index);

                // Cuts off the trailing section that starts at "End-of-stream-response"; if that
                // marker is absent, the text from "<html>" onward is returned whole.
                index = message.IndexOf("End-of-stream-response");
                if (index > -1)
                {
                    message = message.Substring(0, index);

                    // The exact opening markup, including its single space, must match for the
                    // description to be found; otherwise the html section cut out above is
                    // returned.
                    string headerMesage = "<b>description</b> <u>";
                    index = message.IndexOf(headerMesage);

                    if (index > -1)
                    {
                        // pos points just past "<u>", so the substring starts at the description
                        // text itself; the text up to the next "</u>" is the result.
                        int pos = index + headerMesage.Length;
                        string subMessage = message.Substring(pos);
                        index = subMessage.IndexOf("</u>");

                        if (index > -1)
                        {
                            return subMessage.Substring(0, index);
                        }
                    }
                }
            }
            // Returned when any narrowing step found no marker, so callers may get the original
            // text, the html section, or the html section without the end-of-stream part.
            return message;
        }

        /// <summary>
        /// Runs one search request and always returns a response object; every handled failure
        /// becomes an error entry instead of an exception.
        /// </summary>
        public virtual CVSearchResp Search(CVSearchReq req)
        {

            CVSearchResp finalResp = new CVSearchResp();
            
            Stopwatch stopwatch = new Stopwatch();
            
            stopwatch.Start();

            try
            {
                if (req != null)
                {
                    // Auditing happens only when it is enabled, the request is in DataSource mode
                    // and it carries no queryId, so follow-up calls that pass a queryId are not
                    // audited again.
                    if (searchAuditRequired && req.mode == SiteMode.DataSource && String.IsNullOrEmpty(req.queryId))
                    {
                        Audit auditInstance = new Audit();
                        auditInstance.searchAudit(req);
                    }
                }
                else
                {
                    AddSearchResponseError("Search request supplied is NULL.", ErrType.INVALID_SEARCH_REQUESTED, finalResp);
                    return finalResp;
                }

                // When legal-hold processing rejects the request, the fresh response is returned
                // without an added error entry.
                if (!processLegalHoldSearchCriteria(req))
                {
                    return finalResp;
                }

                // The checks run in a fixed order: preparation must succeed before the engine-type
                // check, and both before the criteria object is built.
                if (!prepareForSearch(req))
                {
                    AddSearchResponseError("Search preparation failed.", ErrType.INTERNAL_CONFIG_ERR, finalResp);
                    return finalResp;
                }

                // Requests limited to SOLR engines are refused with
                // OPERATION_NOT_SUPPORTED_ON_SEARCH_SUITE when the target engine is of another
                // type.
                if (supportSolrOnlyCheckFailed(req))
                {
                    global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("SearchImpl:Search", 1, "Search not supported on target search engine, as it is not of type SOLR.");
                    AddSearchResponseError("Search not supported on target search engine, as it is not of type SOLR.", ErrType.OPERATION_NOT_SUPPORTED_ON_SEARCH_SUITE, finalResp);
                    return finalResp;
                }

                if (VERBOSE)
                {
                    global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("SearchImpl:Search", 5, "Search Request after processing : [{0}]", global::com.pelvevel.biz.common.utils.EncodeWrapper(req));
                }

                // The criteria object is stored in an instance field, so each call replaces the
                // one left by the previous call on this instance.
                baseSearchCriteria = this.GetSearchCriteria(req.mode);
                global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("SearchImpl:Search", 2, "Initializing Base Search Criteria..");
                // init may record errors in SearchResponse.errList instead of throwing; a
                // non-empty list skips execution, and that response is returned as is.
                baseSearchCriteria.init(req);

                if ((baseSearchCriteria.SearchResponse.errList == null) || (baseSearchCriteria.SearchResponse.errList.Count == 0))
                {
                    global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("SearchImpl:Search", 5, "Initializing Base Search Criteria completed..");
                    
                    // Configuration chooses between federated and single-engine execution; both
                    // fill the same SearchResponse that becomes the result.
                    if (dmConf.isFederation())
                    {
                        global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("SearchImpl:Search", 2, "Initiating Federated Search...");
                        baseSearchCriteria.InitiateFederatedSearch();
                    }
                    else
                    {
                        global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("SearchImpl:Search", 2, "Initiating Search...");
                        baseSearchCriteria.InitiateSearch();
                    }

                    global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("SearchImpl:Search", 5, "Search Initiation completed...");
                }
                else
                {
                    global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("SearchImpl:Search", 2, "BaseCriteria returned with error..");
                }

                // The criteria's response replaces the local one, so the finally block below
                // stamps engine type and id onto the criteria's response object.
                finalResp = baseSearchCriteria.SearchResponse;

                return finalResp;
            }
            catch (SolrServerInitializationFailedException ex)
            {
                // Solr initialization and server failures report the failed host names, joined by
                // commas, as the error message with SOLR_SERVER_ERROR.
                AddSearchResponseError(string.Join(",", ex.GetFailedSolrHostnames()), ErrType.SOLR_SERVER_ERROR, finalResp);
                return finalResp;
            }
            catch (NoAssociatedClientsException)
            {
                AddSearchResponseError(string.Empty, ErrType.SOLR_USERS_UNAVAILABLE, finalResp);
                return finalResp;
            }
            catch (NoResultsException)
            {
                // An empty result set is not an error: a response with zero hits and the requested
                // result offset is returned, with no error entry.
                finalResp = new CVSearchResp()
                {
                    engineid = (req.listOfCIServer != null && req.listOfCIServer.Count > 0) ? req.listOfCIServer[0].cloudID.ToString() : string.Empty,
                    searchResult = new GResultItems(),
                    proccessingInfo = new GProcessingInfo()
                    {
                        totalHits = 0,
                        fromResultOffset = req.searchProcessingInfo.resultOffset
                    }
                };
                return finalResp;
            }
            catch (SearchServerTimeoutException)
            {
                AddSearchResponseError("Search Engine timed out", ErrType.SEARCH_ENGINE_TIMED_OUT, finalResp);
                return finalResp;
            }
            catch (SearchServerException ex)
            {
                AddSearchResponseError(String.Join(",", ex.GetFailedSolrHostnames()), ErrType.SOLR_SERVER_ERROR, finalResp);
                return finalResp;
            }
            catch (InvalidArchivingRetentionRuleException)
            {
                AddSearchResponseError("Invalid retention rule set on subclient(s)", ErrType.INVALID_ARCHIVING_RETENTION_RULE, finalResp);
                return finalResp;
            }
            catch (CustomException customEx)
            {
                AddSearchResponseError(customEx.Message, customEx.ErrorCode, finalResp);
                return finalResp;
            }
            catch (AggregateException aggEx)
            {
                // Flatten unwraps nested aggregates, so each leaf exception adds one error;
                // CustomException keeps its own code, and all others map to DM2_EXCEPTION.
                foreach (var ex in (aggEx?.Flatten().InnerExceptions))
                {
                    if (ex is CustomException)
                    {
                        AddSearchResponseError(ex.Message, (ex as CustomException).ErrorCode, finalResp);
                    }
                    else
                    {
                        AddSearchResponseError(ex.Message, ErrType.DM2_EXCEPTION, finalResp);
                    }
                }

                return finalResp;
            }
            catch (Exception e)
            {
                // The error entry carries the stack trace as its log message and
                // INTERNAL_CONFIG_ERR as its code.
                global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().logException("SearchImpl:Search", e);

                Error commcellErr = new Error();
                commcellErr.errLogMessage = e.StackTrace;
                commcellErr.errorCode = ErrType.INTERNAL_CONFIG_ERR;

                // finalResp can be null at this point if the criteria object's SearchResponse was
                // null when assigned, so a response is created before the error is added.
                if (finalResp == null)
                {
                    finalResp = new CVSearchResp();
                }

                if (finalResp.errList == null)
                {
                    finalResp.errList = new List<Error>();
                }

                finalResp.errList.Add(commcellErr);

                return finalResp;
            }
            finally
            {
                // Runs on every return path, including the early returns, so each response leaves
                // with currCIEngineType and engineid taken from the instance fields.
                if (finalResp != null)
                {
                    finalResp.currCIEngineType = ciServerType;
                    finalResp.engineid = engineid;
                }

                stopwatch.Stop();

                global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("SearchImpl:Search", 2, "Time taken by Search [{0}]ms", stopwatch.ElapsedMilliseconds);
            }
        }

        /// <summary>
        /// This method generate solr query and returns CVSearchResp back to client
        /// </summary>
        /// <param name="req"> Search request pram</param>
        /// <param name="returnQuery"> if returnQuery is true then it will return Solr query in query out pram, otherwise empty </param>
        /// <param name="executeSearch"> if executeSearch is true then it will execute Solr query and send the result in searchResp out pram, otherwise empty </param>
        /// <param name="query"> Out pram : contain search by guid query on successful,otherwise empty</param>
        /// <param name="searchResp"> Out pram : contain result generated by solr query execution on successful,otherwise empty</param>
        /// <newparam name="cacheQueryBuilder"> whether the generated queryBuilder is to be stored in cache or not</newparam>
        /// <newparam name="queryBuilderCacheKey"> Cache key for query builder object</newparam>

        public virtual void Search(CVSearchReq req, bool returnQuery, bool executeSearch, ref string query, ref CVSearchResp searchResp, bool cacheQueryBuilder = false, String queryBuilderCacheKey = "")
        {
            // searchResp is replaced at once, so any object the caller passed in is discarded, and
            // every exit path returns a fresh or criteria-owned response.
            searchResp = new CVSearchResp();

            try
            {
                if (req != null)
                {
                    if (searchAuditRequired && req.mode == SiteMode.DataSource && String.IsNullOrEmpty(req.queryId))
                    {
                        Audit auditInstance = new Audit();
                        auditInstance.searchAudit(req);
                    }
                }
                else
                {
                    AddSearchResponseError("Search request supplied is NULL.", ErrType.INVALID_SEARCH_REQUESTED, searchResp);
                    return;
                }

                if (!processLegalHoldSearchCriteria(req))
                {
                    return;
                }

                if (!prepareForSearch(req))
                {
                    AddSearchResponseError("Search preparation failed.", ErrType.INTERNAL_CONFIG_ERR, searchResp);
                    return;
                }

                if (supportSolrOnlyCheckFailed(req))
                {
                    global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("SearchImpl:Search", 1, "Search not supported on target search engine, as it is not of type SOLR.");
                    AddSearchResponseError("Search not supported on target search engine, as it is not of type SOLR.", ErrType.OPERATION_NOT_SUPPORTED_ON_SEARCH_SUITE, searchResp);
                    return;
                }

                if (VERBOSE)
                {
                    global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("SearchImpl:Search", 5, "Search Request after processing : [{0}]", global::com.pelvevel.biz.common.utils.EncodeWrapper(req));
                }

                baseSearchCriteria = this.GetSearchCriteria(req.mode);
                global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("SearchImpl:Search", 2, "Initializing Base Search Criteria..");
                baseSearchCriteria.init(req);

                if ((baseSearchCriteria.SearchResponse.errList == null) || (baseSearchCriteria.SearchResponse.errList.Count == 0))
                {
                    global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("SearchImpl:Search", 5, "Initializing Base Search Criteria completed..");

                    if (dmConf.isFederation())
                    {
                        global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("SearchImpl:Search", 2, "Initiating Federated Search...");
                        baseSearchCriteria.InitiateFederatedSearch();
                    }
                    else
                    {
                        global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("SearchImpl:Search", 2, "Initiating Search...");
                        // InitiateSearch returns the generated query; executeSearch,
                        // cacheQueryBuilder and queryBuilderCacheKey are passed through to decide
                        // whether to run it and whether to cache the builder.
                        query = (baseSearchCriteria.InitiateSearch(executeSearch, cacheQueryBuilder, queryBuilderCacheKey));
                        searchResp = baseSearchCriteria.SearchResponse;
                    }

                    global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("SearchImpl:Search", 5, "Search Initiation completed...");
                }
                else
                {
                    global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("SearchImpl:Search", 2, "BaseCriteria returned with error..");
                    // On init errors only the error list is copied over, so searchResp keeps its
                    // own fields while reporting the criteria's errors.
                    searchResp.errList = baseSearchCriteria.SearchResponse.errList;
                }

                return;
            }
            catch (SolrServerInitializationFailedException ex)
            {
                AddSearchResponseError(string.Join(",", ex.GetFailedSolrHostnames()), ErrType.SOLR_SERVER_ERROR, searchResp);
                return;
            }
            catch (NoAssociatedClientsException)
            {
                AddSearchResponseError(string.Empty, ErrType.SOLR_USERS_UNAVAILABLE, searchResp);
                return;
            }
            catch (NoResultsException)
            {
                // As in the other overload, no results yields a zero-hit response at the requested
                // offset, and query keeps whatever value it had before.
                searchResp = new CVSearchResp()
                {
                    engineid = (req.listOfCIServer != null && req.listOfCIServer.Count > 0) ? req.listOfCIServer[0].cloudID.ToString() : string.Empty,
                    searchResult = new GResultItems(),
                    proccessingInfo = new GProcessingInfo() { totalHits = 0, fromResultOffset = req.searchProcessingInfo.resultOffset }
                };
                return;
            }
            catch (SearchServerTimeoutException)
            {
                AddSearchResponseError("Search Engine timed out", ErrType.SEARCH_ENGINE_TIMED_OUT, searchResp);
                return;
            }
            catch (SearchServerException ex)
            {
                AddSearchResponseError(String.Join(",", ex.GetFailedSolrHostnames()), ErrType.SOLR_SERVER_ERROR, searchResp);
                return;
            }
            catch (InvalidArchivingRetentionRuleException)
            {
                AddSearchResponseError("Invalid retention rule set on subclient(s)", ErrType.INVALID_ARCHIVING_RETENTION_RULE, searchResp);
                return;
            }
            catch (CustomException customEx)
            {
                AddSearchResponseError(customEx.Message, customEx.ErrorCode, searchResp);
                return;
            }
            catch (AggregateException aggEx)
            {
                // Each leaf of the flattened aggregate adds its own error to searchResp, in order,
                // after any errors already there.
                foreach (var ex in (aggEx?.Flatten().InnerExceptions))
                {
                    if (ex is CustomException)
                    {
                        AddSearchResponseError(ex.Message, (ex as CustomException).ErrorCode, searchResp);
                    }
                    else
                    {
                        AddSearchResponseError(ex.Message, ErrType.DM2_EXCEPTION, searchResp);
                    }
                }

                return;
            }
            catch (Exception e)
            {
                global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().logException("SearchImpl:Search", e);

                Error commcellErr = new Error();
                commcellErr.errLogMessage = e.StackTrace;
                commcellErr.errorCode = ErrType.INTERNAL_CONFIG_ERR;

                if (searchResp == null)
                {
                    searchResp = new CVSearchResp();
                }

                if (searchResp.errList == null)
                {
                    searchResp.errList = new List<Error>();
                }

                searchResp.errList.Add(commcellErr);

                return;
            }
            finally
            {
                // The engine fields are stamped on all paths, matching the other overload.
                if (searchResp != null)
                {
                    searchResp.currCIEngineType = ciServerType;
                    searchResp.engineid = engineid;
                }
            }
        }


        /// <summary>
        /// Resolves each requested path to a central index entry, creating missing files and
        /// folders, and returns the resolved items with any error in resp.error.
        /// </summary>
        public CVCentralIndexItemResp FetchGUID(CVCentralIndexItemReq itemReq)
        {
            String funcName = "SearchImpl:FetchGUID";
            CVCentralIndexItemResp resp = new CVCentralIndexItemResp();
            CVCentralIndexItemResp syntheticResp = new CVCentralIndexItemResp();

            try
            {
            // Failures while creating the diagnostic scope are caught by the outer catch and
            // reported as INTERNAL_CONFIG_ERR; failures inside the scope are sorted by the inner
            // catches.
            using (MethodDiag diag = MethodDiagFactory.CreateMethodDiag(funcName, EdgeOperationType.CreateGUID, itemReq.appId.subclientId, itemReq, resp, "Mutex_Central_Index_", 30 * 60 * 1000))
            {
                try
                {
                    if (itemReq.indexingOptions == null)
                    {
                        itemReq.indexingOptions = SearchUtils.GetDefaultIndexingOption();
                    }

                    // The comparer is fixed by the first path that contains a separator. A
                    // backslash keeps case-insensitive ordinal matching, and a forward slash
                    // switches to case-sensitive culture matching. For example, ["C:\a", "/x"]
                    // stays case-insensitive, while ["a", "/x"] becomes case-sensitive.
                    StringComparer fileComparer = StringComparer.OrdinalIgnoreCase;
                    foreach (var item in itemReq.indexItems)
                    {
                        if (item.itemPath.Contains(@"\"))
                        {
                            break;
                        }
                        else if (item.itemPath.Contains(@"/"))
                        {
                            fileComparer = StringComparer.CurrentCulture;
                            break;
                        }
                    }

                    // All path-keyed sets and maps below share this comparer, so "A/b" and "a/b"
                    // are one key or two depending on the choice above.
                    HashSet<String> parentFolders = new HashSet<String>(fileComparer);
                    HashSet<String> files = new HashSet<String>(fileComparer);
                    List<String> otherItems = new List<String>();
                    Dictionary<String, ResponseItem> itemDictionary = new Dictionary<string, ResponseItem>(fileComparer);
                    Dictionary<String, IndexItem> requestItems = new Dictionary<String, IndexItem>(fileComparer);
                    Dictionary<String, NameValueMaps> customProperties = new Dictionary<String, NameValueMaps>(fileComparer);
                    PathImpl pathImpl = new PathImpl(new dmClient().GetDelimiter(itemReq.appId.subclientId));

                    Dictionary<String, String> filesExternalGuidMapping = new Dictionary<string, string>(fileComparer);

                    // Properties are adjusted on the request before any item is read, so the loop
                    // below sees the adjusted values.
                    AdjustProperties(itemReq, true, false);

                    foreach (var item in itemReq.indexItems)
                    {
                        // An empty path or one with a doubled separator throws ArgumentException,
                        // which the catch below turns into TRY_AGAIN for the whole request.
                        if (String.IsNullOrEmpty(item.itemPath) || item.itemPath.Contains(@"\\") || item.itemPath.Contains("//"))
                        {
                            throw new ArgumentException(String.Format("Invalid path:{0}", item.itemPath));
                        }

                        // Trailing separators are removed first and trailing whitespace second, so
                        // "C:\data\" becomes the key "C:\data".
                        String itemPath = item.itemPath.TrimEnd('\\', '/').TrimEnd();

                        // Items that already carry a guid skip all lookups; they are appended
                        // unchanged to the response after the index work.
                        if (!String.IsNullOrEmpty(item.guid))
                        {
                            if (syntheticResp.indexItems == null) { syntheticResp.indexItems = new List<CVCentralIndexItem>(); }
                            syntheticResp.indexItems.Add(item);
                        }
                        else
                        {
                            if (item.customProperties != null)
                            {
                                // Dictionary.Add throws on a second item with the same trimmed
                                // path and custom properties; that ArgumentException becomes
                                // TRY_AGAIN.
                                customProperties.Add(itemPath, item.customProperties);
                            }
                            if (!itemReq.includeAllParents)
                            {
                                // Only when includeAllParents is off is each requested path
                                // recorded here for the response; an indexer assignment lets a
                                // repeated path overwrite its earlier entry.
                                itemDictionary[itemPath] = new ResponseItem(itemPath, item.processingInfo);
                            }
                            // Items that name a parent guid are looked up under that parent
                            // directly; no parent folders are extracted for them.
                            if (!String.IsNullOrWhiteSpace(item.parentGuid))
                            {
                                requestItems[itemPath] = new IndexItem(item.parentGuid, item.datatype, false, false, null);
                                if (item.datatype == 1)
                                {
                                    files.Add(itemPath);
                                }
                                else
                                {
                                    otherItems.Add(itemPath);
                                }
                            }
                            else if (item.datatype == 1)
                            {
                                // Items with datatype 1 are treated as files: their ancestor
                                // folders are queued for lookup, and an externalGuid is kept per
                                // file path, with a duplicate path throwing ArgumentException.
                                ExtractParentFolders(itemPath, ref parentFolders, pathImpl);
                                files.Add(itemPath);
                                if (!String.IsNullOrEmpty(item.externalGuid))
                                {
                                    filesExternalGuidMapping.Add(itemPath, item.externalGuid);
                                }
                                // The file path is removed from parentFolders so that it is not
                                // looked up or inserted as a folder.
                                parentFolders.Remove(itemPath);
                            }
                            else if (item.datatype == (int)SubclientType.FS)
                            {
                                // Items of the FS datatype without a parent guid only add their
                                // parent folders. Items of other datatypes without a parent guid
                                // take part only through itemDictionary and customProperties.
                                ExtractParentFolders(itemPath, ref parentFolders, pathImpl);
                            }
                        }
                    }

                    // Every parent folder without caller-supplied properties gets MODIFIEDTIME set
                    // to the current Unix time and SIZEINKB set to "0", so after this loop every
                    // parent folder has an entry in customProperties.
                    foreach (string path in parentFolders)
                    {
                        if (!customProperties.ContainsKey(path))
                        {
                            NameValueMaps nameValues = new NameValueMaps();
                            nameValues.nameValues = new List<NameValueMap>();
                            NameValueMap nameValueMap = new NameValueMap();
                            nameValueMap.name = "MODIFIEDTIME";
                            nameValueMap.value = Helpers.DateTimeToUnixTime(System.DateTime.Now).ToString();
                            nameValues.nameValues.Add(nameValueMap);

                            NameValueMap nameValueSizeMap = new NameValueMap();
                            nameValueSizeMap.name = "SIZEINKB";
                            nameValueSizeMap.value = "0";
                            nameValues.nameValues.Add(nameValueSizeMap);

                            customProperties[path] = nameValues;
                        }
                    }

                    // The criteria object is bound to this subclient and its index server and is
                    // used for all lookups and inserts below.
                    var centralIndexSearchCriteria = CentralIndexSearchCriteria.Create(itemReq.appId.subclientId, GetIndexServer(itemReq), 0, false);


                    Dictionary<string, IndexItem> validItems = new Dictionary<string, IndexItem>(fileComparer);

                    legacy.GlobalInitializer.getLogger().DebugLvl(funcName, 2, "Checking presence of the parent folders");
                    // validItems holds the parent folders and parent-guid items that already exist
                    // in the index, keyed by path.
                    validItems = centralIndexSearchCriteria.SearchGUIDs(parentFolders.ToList(), requestItems);

                    // folders is the list of folder-like paths that may need inserting; those
                    // already found are removed next.
                    List<string> folders = parentFolders.ToList();
                    folders.AddRange(otherItems);
                    if (itemReq.indexingOptions.updateType == IndexUpdateType.All) //we are considering all the customproperties associated with these folders valid
                    {
                        // Under updateType All, found items are kept when they have custom
                        // properties, so that those properties get rewritten. Because every parent
                        // folder was given properties above, no parent folder is dropped here;
                        // only other items that were found and have no properties are dropped.
                        folders.RemoveAll(x => validItems.ContainsKey(x) && (customProperties == null || !customProperties.ContainsKey(x)));
                    }
                    else
                    {
                        // For any other update type, every item already in the index is skipped.
                        folders.RemoveAll(x => validItems.ContainsKey(x));
                    }



                    // Builds lookups for files whose parent folder exists, using the parent's
                    // DocumentID as the parent reference. Files whose parent is missing are not
                    // looked up and go straight to insertion.
                    Dictionary<string, IndexItem> fileRequestsItems = new Dictionary<string, IndexItem>(StringComparer.OrdinalIgnoreCase);
                    //create file requests
                    foreach (string currentFile in files)
                    {
                        string fileParentPath = pathImpl.GetDirectoryName(currentFile);

                        if (validItems.ContainsKey(fileParentPath))
                        {
                            if (!requestItems.ContainsKey(currentFile))
                            {
                                // Files that already came with their own parentGuid are in
                                // requestItems and were looked up in the first search, so they are
                                // not added here.
                                fileRequestsItems[currentFile] = new IndexItem(validItems[fileParentPath].DocumentID, 1, false, false, null);
                            }
                        }
                    }

                    List<String> unCheckedFilePaths = files.ToList();

                    if (fileRequestsItems != null && fileRequestsItems.Count > 0)
                    {
                        legacy.GlobalInitializer.getLogger().DebugLvl(funcName, 2, "Checking presence of the files");
                        centralIndexSearchCriteria.SearchGUIDs(null, fileRequestsItems);

                    }
                    // Files already in validItems and without custom properties are not inserted
                    // again; the rest go to InsertDocuments.
                    unCheckedFilePaths.RemoveAll(x => validItems.ContainsKey(x) && (customProperties == null || !customProperties.ContainsKey(x)));

                    // Commit is the inverse of noCommit, and the sync flag is set only for
                    // IndexOperationType.Sync; options, operation type and external guid mapping
                    // are passed along for the inserts.
                    centralIndexSearchCriteria.InsertDocuments(unCheckedFilePaths, folders, customProperties, itemReq.tranClientId.ToString(), !itemReq.noCommit, itemReq.opType == IndexOperationType.Sync, itemReq.indexingOptions, itemReq.opType, filesExternalGuidMapping);

                    // A true result together with CreateNewOnly sets ALREADY_EXISTING_ITEM on
                    // resp; with other operation types a true result leaves resp without an error.
                    if (centralIndexSearchCriteria.PopulateAllDocuments(itemDictionary, resp))
                    {
                        if (itemReq.opType == IndexOperationType.CreateNewOnly)
                        {
                            resp.error = new GenericResp();
                            resp.error.errorCode = ErrType.ALREADY_EXISTING_ITEM; resp.error.errorMessage = "Existing item found with this path";
                        }
                    }

                    // Items that came with a guid are appended after the populated entries, so
                    // they come last in resp.indexItems.
                    if (syntheticResp.indexItems != null && syntheticResp.indexItems.Count > 0)
                    {
                        resp.indexItems.AddRange(syntheticResp.indexItems);
                    }
                }
                catch (ArgumentException ae)
                {
                    // This branch also receives ArgumentNullException and duplicate-key errors
                    // from the dictionary adds, since both derive from ArgumentException; all
                    // become TRY_AGAIN with the exception message.
                    legacy.GlobalInitializer.getLogger().Error(funcName, ae.Message);
                    resp.error = new GenericResp();
                    resp.error.errorCode = ErrType.TRY_AGAIN;
                    resp.error.errorMessage = ae.Message;
                }
                catch (TimeoutException)
                {
                    // A TimeoutException from inside the scope is reported as
                    // PENDING_OPERATION_IN_PROGRESS for the subclient.
                    legacy.GlobalInitializer.getLogger().Error(funcName, "Mutex timeout for subclient:{0}", itemReq.appId.subclientId);
                    resp.error = new GenericResp();
                    resp.error.errorCode = ErrType.PENDING_OPERATION_IN_PROGRESS; resp.error.errorMessage = "Another operation is in process for this subclient";
                }
                catch (ExistingFilePathException)
                {
                    // ExistingFilePathException is reported as ALREADY_EXISTING_ITEM with a
                    // message about a matching path of a different datatype.
                    legacy.GlobalInitializer.getLogger().Error(funcName, "Path already exists for subclient:{0}", itemReq.appId.subclientId);
                    resp.error = new GenericResp();
                    resp.error.errorCode = ErrType.ALREADY_EXISTING_ITEM; resp.error.errorMessage = "Another item found with similar path, but different datatype";
                }
                catch (CustomException customEx)
                {
                    resp.error = new GenericResp() { errorCode = customEx.ErrorCode, errorMessage = customEx.Message };
                    global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().logException(funcName, customEx);
                }
                catch (Exception ex)
                {
                    resp.error = new GenericResp();
                    resp.error.errorMessage = ex.Message;
                    resp.error.errorCode = ErrType.INTERNAL_CONFIG_ERR;
                    legacy.GlobalInitializer.getLogger().logException(funcName, ex);
                }
            }
            }
            catch (Exception ex)
            {
                // Catches failures outside the inner handlers, such as a null itemReq or appId
                // when the scope is created, and reports INTERNAL_CONFIG_ERR.
                resp.error = new GenericResp();
                resp.error.errorMessage = ex.Message;
                resp.error.errorCode = ErrType.INTERNAL_CONFIG_ERR;
                legacy.GlobalInitializer.getLogger().logException(funcName, ex);
            }

            return resp;
        }


        /// <summary>
        /// Reads the INHERIT_FROM_PARENT property with "true" passed as the default and compares it
        /// ignoring case, so "TRUE" gives true and "false" gives false.
        /// </summary>
        private bool IsInheritFromParent(AppMsg.CVCentralIndexItem item)
        {
            return (String.Compare(CentralIndexHelper.getProp(item, "INHERIT_FROM_PARENT", "true"), "true", true) == 0);
        }
    }
}
