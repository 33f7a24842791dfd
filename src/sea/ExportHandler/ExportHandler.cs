/*
 * Starts CSV exports on a remote REST service and tracks each one by a token that the service
 * returns. Either exportCSV overload checks the user and the "fl" search parameter, then an
 * exportCSVData overload posts the job as JSON. It stores the first response under the token in
 * both the cache and a status file, and starts a thread that runs exporterStatusPoller. The poller
 * checks the job every ten seconds and records running, failed and Exception states; on finished
 * it calls downloadExportedCsv, which saves the file locally, registers a download entry and asks
 * the service to delete its copy. getExportStatus reads the stored status for a token, from the
 * cache first and then from the status file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Mime;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;

using com.pelvevel.biz.sea.DCubeDataContract;
using com.pelvevel.biz.sea.customobjects;

using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2WebLib.DM2Cache;
using DM2WebLib.Utils;


namespace com.pelvevel.biz.sea.ExportHandler
{
    /// <summary>
    /// Holds no fields. Calls share work only through the cache entity and the status files, both
    /// keyed by export token.
    /// </summary>
    public class ExportHandler
    {
        /// <summary>
        /// Status names are compared with the service's "status" text through ToString, so each
        /// member name, including the capitalised Exception, must match that text exactly. Only
        /// starting is produced locally, as the first value handed back to the caller.
        /// </summary>
        private enum exportStatus
        {
            starting,
            running,
            finished,
            Exception,
            failed
        }

        /// <summary>
        /// Returns the value of the first pair whose key equals paramName, matched
        /// case-sensitively, or null when no key matches. A pair with a null key throws.
        /// </summary>
        private string getParam(List<NameValuePair> inputData, string paramName)
        {
            foreach(NameValuePair param in inputData)
            {
                if(param.key.Equals(paramName))
                {
                    return param.value;
                }
            }
            return null;
        }

        /// <summary>
        /// Exports against a REST base derived from solrUrl and a named core. Checks run in order
        /// and the first failure returns: a non-positive userId or an empty userGuid gives 10551,
        /// and a missing or empty "fl" value gives 10734. A null reqObj throws inside the try and
        /// comes back as error 1003 with the exception message.
        /// </summary>
        public Error exportCSV(int userId, string userGuid, string solrUrl, string coreName, DCubeSearchRequest reqObj, Object dataObject)
        {
            Error errorObj = new Error();

            try
            {
                if(userId <= 0 )
                {
                    errorObj = global::com.pelvevel.biz.common.utils.AddMsgError(10551, "Input userinformation is emtpy", "ExportHandler:ExportCSV");
                    return errorObj;
                }

                if(string.IsNullOrEmpty(userGuid))
                {
                    errorObj = global::com.pelvevel.biz.common.utils.AddMsgError(10551, "Input userinformation is emtpy", "ExportHandler:ExportCSV");
                    return errorObj;
                }
                if(string.IsNullOrEmpty(getParam(reqObj.searchParams, "fl")))
                {
                    errorObj = global::com.pelvevel.biz.common.utils.AddMsgError(10734, "Required parameter fl is not supplied", "ExportHandler:ExportCSV");
                    return errorObj;
                }

                LogUtil.getLogger().DebugLvl("ExportHandler:ExportCSV", 2, "Export initiated for core {0}", coreName);

                // The Error from exportCSVData is returned unchanged. On success its customMap
                // carries the token as name and "starting" as value.
                errorObj = this.exportCSVData(userId, userGuid, solrUrl, coreName, reqObj, dataObject);
                
            }
            catch(Exception ex)
            {
                errorObj = global::com.pelvevel.biz.common.utils.AddMsgError(1003, ex.Message, "ExportHandler:ExportCSV");
                LogUtil.getLogger().logException("ExportHandler:ExportCSV", ex);
            }

            return errorObj;
        }

        /// <summary>
        /// Uses the same checks and error codes as the other overload. Here the core, handler and
        /// REST base are resolved from handlerId and searchType instead of being passed in.
        /// </summary>
        public Error exportCSV(int userId, string userGuid, int handlerId, DCubeSearchRequest reqObj, DCubeSearch.DCubeSearchType searchType, Object dataObject)
        {
            Error errorObj = new Error();

            try
            {
                if(userId <= 0 )
                {
                    errorObj = global::com.pelvevel.biz.common.utils.AddMsgError(10551, "Input userinformation is emtpy", "ExportHandler:ExportCSV");
                    return errorObj;
                }

                if(string.IsNullOrEmpty(userGuid))
                {
                    errorObj = global::com.pelvevel.biz.common.utils.AddMsgError(10551, "Input userinformation is emtpy", "ExportHandler:ExportCSV");
                    return errorObj;
                }
                if(string.IsNullOrEmpty(getParam(reqObj.searchParams, "fl")))
                {
                    errorObj = global::com.pelvevel.biz.common.utils.AddMsgError(10734, "Required parameter fl is not supplied", "ExportHandler:ExportCSV");
                    return errorObj;
                }

                LogUtil.getLogger().DebugLvl("ExportHandler:ExportCSV", 2, "Export initiated with search type {0}", searchType.ToString());

                errorObj = this.exportCSVData(userId, userGuid, handlerId, reqObj, searchType, dataObject);
                
            }
            catch(Exception ex)
            {
                errorObj = global::com.pelvevel.biz.common.utils.AddMsgError(1003, ex.Message, "ExportHandler:ExportCSV");
                LogUtil.getLogger().logException("ExportHandler:ExportCSV", ex);
            }

            return errorObj;
        }

        /// <summary>
        /// Serves the status JSON stored for a token. A cache hit is returned directly; on a miss
        /// the status file is read, returned and put back into the cache, so later calls hit it. An
        /// unknown token and any exception both give error 10560. On success the JSON sits in
        /// customMap.value under the name "statusObject".
        /// </summary>
        public Error getExportStatus(Int32 userId, Int32 handlerId, string token)
        {
            string fileComponent = "getExportStatus";
            Error errorObj = new Error();

            try 
            { 
                Object cachedValue = CacheImpl.Get(token, ExportStatusHandler.EntityName);
                if(cachedValue == null)
                {
                    string statusObject = ExportStatusHandler._instance.readFileToCache(token);
                    if(string.IsNullOrEmpty(statusObject))
                    {
                        errorObj = global::com.pelvevel.biz.common.utils.AddMsgError(10560, "Invalid token supplied", fileComponent);
                    }
                    else 
                    {
                        errorObj.errorCode = 0;
                        errorObj.customMap = new NameValueMap();
                        errorObj.customMap.name = "statusObject";
                        errorObj.customMap.value = statusObject;
                        CacheImpl.AddToCustomEntity(token, statusObject, ExportStatusHandler.EntityName);

                    }
                }
                else
                {
                    errorObj.errorCode = 0;
                    errorObj.customMap = new NameValueMap();
                    errorObj.customMap.name = "statusObject";
                    // The cast to string holds because every writer in this class stores
                    // serialized JSON text under the token.
                    errorObj.customMap.value = (string)cachedValue;
                }

            }
            catch(Exception ex)
            {
                errorObj = global::com.pelvevel.biz.common.utils.AddMsgError(10560, ex.Message, fileComponent);
            }

            return errorObj;
        }

        /// <summary>
        /// Turns a query string such as "q=a%20b&amp;rows=10" into the pairs ("q","a b") and
        /// ("rows","10"), URL-decoding values but not keys. A segment without "=" throws on
        /// fragment[1]; the exception is logged and the pairs parsed before it are returned. An
        /// empty or null param therefore yields an empty list. A second "=" inside a value cuts the
        /// value there, because only fragment[1] is kept.
        /// </summary>
        private List<NameValuePair> populateHandlerParam(string param)
        {
            string fileComponent = "function";
            List<NameValuePair> list = new List<NameValuePair>();
            try
            {
                string[] splirArray = param.Split('&');
                NameValuePair nvPair = null;
                foreach (string nvp in splirArray)
                {
                    nvPair = new NameValuePair();
                    string[] fragment = nvp.Split('=');

                    nvPair.key = fragment[0];
                    nvPair.value = HttpUtility.UrlDecode(fragment[1]);
                    list.Add(nvPair);
                }
            }
            catch (Exception ex)
            {
                DM2WebLib.Utils.LogUtil.getLogger().logException(fileComponent, ex);
            }
            return list;
        }

        /**
        * Function to make export api handler query for csv donwload
        **/
        internal Error exportCSVData(Int32 userId, string userGuid, string solrUrl, string coreName, DCubeSearchRequest reqObj, Object dataObject)
        {
            Error errorObj = new Error();

            String restUrl;
            string token;

            try 
            {
                restUrl = SEACommonUtils.getRestBaseURL(solrUrl);
                string URLBase = string.Format("{0}/DSExportData/exportCSV", restUrl);

                JobRequestParams jobData = new JobRequestParams();
                // The posted job is the request's search parameters with a coreName pair appended.
                jobData.crawlParamList = reqObj.searchParams;

                /* Add parameter Core Name here */
                NameValuePair cName = new NameValuePair();
                cName.key = "coreName";
                cName.value = coreName;
                jobData.crawlParamList.Add(cName);

                String errMsg = string.Empty;
                string jsondatastr = JsonConvert.SerializeObject(jobData); 
                // A non-empty errMsg after the post counts as failure even if a body came back,
                // and gives 10559 with that message.
                string jsonResultData = DM2WebLib.HttpUtil.Post(URLBase, jsondatastr, "application/json", ref errMsg, true, false);

                /* Parse Results and populate status structure */
                JObject jexportresp = null;
                if(!string.IsNullOrEmpty(jsonResultData))
                {
                    jexportresp = JObject.Parse(jsonResultData);
                }

                if(jexportresp != null && string.IsNullOrEmpty(errMsg))
                {
                    if((int)jexportresp["errorCode"] == 0)
                    {
                        // The token is the second colon-separated field of "response". For
                        // "token:ab12" it is "ab12", and any later fields are ignored. A response
                        // without a colon throws and is reported as 10559.
                        String[] res = ((String) jexportresp["response"]).Split(':');
                        token = res[1];
                        errorObj.errorCode = 0;
                        errorObj.errLogMessage = (string)jexportresp["errorMsg"];
                        errorObj.customMap = new NameValueMap();
                        errorObj.customMap.name = token;
                        errorObj.customMap.value = exportStatus.starting.ToString();
                        
                        // Status is stored in cache and file before the poller starts, so
                        // getExportStatus can answer for the token at once. The poller overwrites
                        // both entries as the job moves on.
                        CacheImpl.AddToCustomEntity(token, jsonResultData, ExportStatusHandler.EntityName);
                        ExportStatusHandler._instance.writeToFile(token, jsonResultData);
                        //start poller
                        Thread th = new Thread(()=> exporterStatusPoller(userGuid, restUrl, token));
                        th.Start();
                    }
                    else
                    {
                        // A service-side failure passes its errorCode and errorMsg straight
                        // through, and no poller is started.
                        errorObj.errorCode = (int)jexportresp["errorCode"];
                        errorObj.errLogMessage = (string)jexportresp["errorMsg"];
                    }
                }
                else
                {
                    errorObj = global::com.pelvevel.biz.common.utils.AddMsgError(10559, errMsg, "ExportHandler:exportCSVdata");
                }

            }
            catch (Exception ex)
            {
                errorObj = global::com.pelvevel.biz.common.utils.AddMsgError(10559, ex.Message, "ExportHandler:exportCSVdata");
                LogUtil.getLogger().logException("ExportHandler:exportCSVdata", ex);
            }

            return errorObj;
        }

        /**
        * Function to make export api handler query for csv donwload
        **/
        internal Error exportCSVData(Int32 userId, string userGuid, int handlerId, DCubeSearchRequest reqObj, DCubeSearch.DCubeSearchType searchType, Object dataObject)
        {
            Error errorObj = new Error();

            String restUrl;
            string token;

            try 
            {
                SearchHandler shandler = new SearchHandler();
                string solrParams = string.Empty;
                CustomSearchViewGenericResp searchViewInfo = null;
                if (shandler != null) 
                {
                    // getSearchQuery fills solrParams and searchViewInfo and may replace
                    // reqObj.searchParams through the ref argument. Its Error decides whether the
                    // export goes on.
                    errorObj = shandler.getSearchQuery(userId, handlerId, searchType, dataObject, ref solrParams, ref searchViewInfo, ref reqObj.searchParams);
                }

                // An errorCode of zero or below continues. A positive code is returned to the
                // caller without contacting the service, and a null Error is returned as null.
                if (errorObj != null && errorObj.errorCode <= 0)
                {
                    string handlerName = string.Empty;
                    string coreName = string.Empty;
                    int cloudId = 0;
                    int clientId = 0;
                    // The empty names and zero ids set just above remain for search types the
                    // helper does not handle.
                    getExportInfoFromCustomSearchViewResp(searchType, searchViewInfo, ref cloudId, ref clientId, ref coreName, ref handlerName);

                    restUrl = SEACommonUtils.getRestBaseURL(cloudId, clientId);
                    string URLBase = string.Format("{0}/DSExportData/exportCSV", restUrl);

                    JobRequestParams jobData = new JobRequestParams();
                    jobData.crawlParamList = reqObj.searchParams;
                    // The Solr query built for the view is sent as its own decoded pair list,
                    // apart from the crawl parameters.
                    jobData.solrParamList = this.populateHandlerParam(solrParams);

                    /* Add parameter Core Name here */
                    NameValuePair cName = new NameValuePair();
                    // Two pairs are appended to the crawl parameters, handler first and then
                    // coreName.
                    cName.key = "handler";
                    cName.value = handlerName;
                    jobData.crawlParamList.Add(cName);

                    cName = new NameValuePair();
                    cName.key = "coreName";
                    cName.value = coreName;
                    jobData.crawlParamList.Add(cName);

                    String errMsg = string.Empty;
                    string jsondatastr = JsonConvert.SerializeObject(jobData); 
                    string jsonResultData = DM2WebLib.HttpUtil.Post(URLBase, jsondatastr, "application/json", ref errMsg, true, false);

                    /* Parse Results and populate status structure */
                    JObject jexportresp = null;
                    if (!string.IsNullOrEmpty(jsonResultData))
                    {
                        jexportresp = JObject.Parse(jsonResultData);
                    }

                    if (jexportresp != null && string.IsNullOrEmpty(errMsg))
                    {
                        if ((int)jexportresp["errorCode"] == 0)
                        {
                            String[] res = ((String)jexportresp["response"]).Split(':');
                            // The token is parsed as in the other overload: the second
                            // colon-separated field of "response".
                            token = res[1];
                            errorObj.errorCode = 0;
                            errorObj.errLogMessage = (string)jexportresp["errorMsg"];
                            errorObj.customMap = new NameValueMap();
                            errorObj.customMap.name = token;
                            errorObj.customMap.value = exportStatus.starting.ToString();

                            CacheImpl.AddToCustomEntity(token, jsonResultData, ExportStatusHandler.EntityName);
                            ExportStatusHandler._instance.writeToFile(token, jsonResultData);
                            //start poller
                            Thread th = new Thread(() => exporterStatusPoller(userGuid, restUrl, token));
                            th.Start();
                        }
                        else
                        {
                            errorObj.errorCode = (int)jexportresp["errorCode"];
                            errorObj.errLogMessage = (string)jexportresp["errorMsg"];
                        }
                    }
                    else
                    {
                        errorObj = global::com.pelvevel.biz.common.utils.AddMsgError(10559, errMsg, "ExportHandler:exportCSVdata");
                    }
                }

            }
            catch (Exception ex)
            {
                errorObj = global::com.pelvevel.biz.common.utils.AddMsgError(10559, ex.Message, "ExportHandler:exportCSVdata");
                LogUtil.getLogger().logException("ExportHandler:exportCSVdata", ex);
            }

            return errorObj;
        }



        /// <summary>
        /// Runs on the thread started by exportCSVData and stops on its own. Errors are only
        /// logged, so callers learn the outcome only through the stored status. errMsg from Get is
        /// never checked, and any non-empty body is parsed.
        /// </summary>
        internal void exporterStatusPoller(string userGuid, string restUrl, string token)
        {
            string fileComponent = "ExportHandler:exporterStatusPoller";

            try 
            {
                string URLBase = string.Format("{0}/DSExportData/exportCSV/status?token={1}", restUrl, token);

                string errMsg = string.Empty;
                // This flag makes sure the running status is stored once rather than on every
                // poll.
                Boolean first = false;

                // Polls every 10 seconds with no upper bound; the loop ends only on finished,
                // Exception, failed, an empty response or a thrown exception. Other statuses just
                // keep it polling.
                while(true)
                {
                    string jsonResultData = DM2WebLib.HttpUtil.Get(URLBase, ref errMsg, true, false);
                    /* Parse Results and populate status structure */
                    JObject jobDataUpdates = null;
                    if (!string.IsNullOrEmpty(jsonResultData))
                    {
                        jobDataUpdates = JObject.Parse(jsonResultData);
                    }

                    if(jobDataUpdates != null)
                    { 
                        // A response without response.status makes status null, and Equals then
                        // throws. That ends the poller through the catch and leaves the stored
                        // status as it was.
                        string status = ((string)jobDataUpdates["response"]["status"]);
                        if (status.Equals(exportStatus.finished.ToString()))
                        {
                            // download csv from rest api
                            downloadExportedCsv(userGuid, restUrl, token, jsonResultData);
                            break;
                        }
                        else if (!first && status.Equals(exportStatus.running.ToString()))
                        {
                            first = true;
                            CacheImpl.AddToCustomEntity(token, jsonResultData, ExportStatusHandler.EntityName);
                            ExportStatusHandler._instance.writeToFile(token, jsonResultData);
                        }
                        else if(status.Equals(exportStatus.Exception.ToString()) || status.Equals(exportStatus.failed.ToString()))
                        {
                            CacheImpl.AddToCustomEntity(token, jsonResultData, ExportStatusHandler.EntityName);
                            ExportStatusHandler._instance.writeToFile(token, jsonResultData);
                            break;
                        }
                    }
                    else
                    {
                        // An empty body stops polling without touching the stored status, which
                        // keeps its last value.
                        break;
                    }
                    System.Threading.Thread.Sleep(10 * 1000);
                }
            }
            catch(Exception ex)
            {
                LogUtil.getLogger().logException(fileComponent, ex);
            }

        }

        /// <summary>
        /// Saves the finished export locally and records it. The fileSaveAs request header names
        /// the zip on the service, while the local name comes from the response's
        /// Content-Disposition. On success the status gains downloadGuid and the service copy is
        /// deleted; if no download entry could be added, the status is rewritten as failed. Any
        /// exception removes both the stored status file and the cache entry for the token.
        /// </summary>
        internal void downloadExportedCsv(string userGuid, string restUrl, string token, string jsondatastr)
        {
            string fileComponent = "ExportHandler:downloadExportedCsv";
            try
            {
                string fileName = global::com.pelvevel.biz.security.TokenHelper.GetWebRequestHeaderValue("fileSaveAs");
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = token;
                }
                LogUtil.getLogger().DebugLvl(fileComponent, 1, "Trying to download csv file for token " + token + " with file name " + fileName + " from " + restUrl);
                // The server file is addressed by token and saved as "<name>.zip"; the name comes
                // from the fileSaveAs request header, or from the token when that header is absent.
                string URLBase = string.Format("{0}/DSExportData/exportCSV/downloadcsv?fileName={1}&saveAs={2}.zip", restUrl, token, Uri.EscapeDataString(fileName));
                URLBase = CvNetworkClient.GetUri(URLBase, (String)null, NetworkClientType.SEA);


                string downloadPath = string.Empty;
                using (WebClient Client = new WebClient())
                {
                    // This first request is used only to read the response headers. The file
                    // itself is fetched by a second request in DownloadFile.
                    Client.OpenRead(URLBase);
                    // A missing content-disposition header makes ContentDisposition throw, and
                    // control goes to the catch below.
                    string fn = Path.GetFileName(new ContentDisposition(Client.ResponseHeaders["content-disposition"]).FileName);
                    string downloadDir = ExportStatusHandler._instance.getDownloadPath(token);
                    downloadPath = Path.Combine(downloadDir, fn);
                    // Both directories are made absolute and lose any trailing separator, so they
                    // compare equal only when the resolved file sits directly inside downloadDir.
                    // A name of ".." resolves to the parent of downloadDir, whose own parent
                    // differs, so it is rejected.
                    string fullDir = Path.TrimEndingDirectorySeparator(Path.GetFullPath(downloadDir));
                    string fullFileDir = Path.GetDirectoryName(Path.GetFullPath(downloadPath));
                    if (string.IsNullOrEmpty(fn) || fullFileDir == null || !string.Equals(Path.TrimEndingDirectorySeparator(fullFileDir), fullDir, StringComparison.Ordinal))
                    {
                        throw new InvalidDataException("Invalid file name in export download response");
                    }
                    Client.DownloadFile(new System.Uri(URLBase), downloadPath);
                }

                // Existence and size are only logged. The flow continues even if the file is
                // absent.
                bool flag = CVFile.Exists(downloadPath);
                LogUtil.getLogger().DebugLvl(fileComponent, 1, "CSV file downloaded in path {0}, with file stats exists {1} and size {2}", downloadPath, flag, flag ? CVFile.GetFileLength(downloadPath) : 0);

                string downloadGuid = string.Empty;
                // A null result means AddExportEntry could not register the file.
                downloadGuid = AddExportEntry(userGuid, token, downloadPath);
                if (downloadGuid != null)
                {
                    JObject jobDataUpdates = JObject.Parse(jsondatastr);
                    if (jobDataUpdates != null)
                    { 
                        // The id is placed under response, so status readers get the download id
                        // next to status finished.
                        jobDataUpdates["response"]["downloadGuid"] = downloadGuid;
                        jsondatastr = JsonConvert.SerializeObject(jobDataUpdates);
                        CacheImpl.AddToCustomEntity(token, jsondatastr, ExportStatusHandler.EntityName);
                        ExportStatusHandler._instance.writeToFile(token, jsondatastr);

                        // The service copy is deleted only after the local download entry and the
                        // status are recorded.
                        deleteFile(restUrl, token);
                    }            
                }
                else
                {
                    JObject jobDataUpdates = JObject.Parse(jsondatastr);
                    if (jobDataUpdates != null)
                    {
                        // The reported status becomes failed even though the service finished,
                        // because nothing downloadable was registered.
                        jobDataUpdates["response"]["status"] = exportStatus.failed.ToString();
                        jsondatastr = JsonConvert.SerializeObject(jobDataUpdates);
                        CacheImpl.AddToCustomEntity(token, jsondatastr, ExportStatusHandler.EntityName);
                        ExportStatusHandler._instance.writeToFile(token, jsondatastr);
                    }
                }
            }
            catch(Exception ex)
            {
                // Removing both copies of the status means later status lookups no longer find
                // this token in the cache.
                ExportStatusHandler._instance.deleteFile(token);
                CacheImpl.Remove(token);

                LogUtil.getLogger().logException(fileComponent, ex);
            }
        }

        /**
        * Add Download entry to CS 
        **/
        internal string AddExportEntry(string userGuid, string token, string filePath)
        {

            string fileComponent = "AddExportEntry";
            try
            {
                global::com.pelvevel.biz.container.type.DownLoadSet addNewSet = new global::com.pelvevel.biz.container.type.DownLoadSet(userGuid);
                // Returns the new download id only when Insert succeeds and both updates complete.
                // If Insert returns false or anything throws, the result is null, which the caller
                // turns into a failed status.
                if (addNewSet.Insert(string.Empty, 12))
                {
                    DM2WebDB.dmDownload addNewFile = new DM2WebDB.dmDownload();

                    String downLOadGuid = addNewSet.getDownLoadID();

                    // The entry records the local path, the current file length and the label
                    // "DataCubeExport_" followed by the token. A missing file would make
                    // GetFileLength throw, which also leads to null.
                    addNewFile.Update(downLOadGuid, 0, filePath, DM2WebLib.CVFile.GetFileLength(filePath), "DataCubeExport_" + token, DM2WebDB.EDMDownload.scaninvalid, 0);
                    addNewFile.UpdateDownloadStatus(downLOadGuid, 100);
                    return downLOadGuid;
                }
            }
            catch (Exception ex)
            {
                DM2WebLib.Utils.LogUtil.getLogger().logException(fileComponent, ex);
            }

            return null;
        }

        /// <summary>
        /// Asks the service to delete its copy of the export named by the token. The response and
        /// errMsg are ignored and exceptions are only logged, so a failed delete leaves the stored
        /// status unchanged.
        /// </summary>
        internal void deleteFile(string restUrl, string token)
        {
            string fileComponent = "deleteFile";
            try
            {
                string URLBase = string.Format("{0}/DSExportData/exportCSV/deleteFile?fileName={1}", restUrl, token);
                string errMsg = string.Empty;
                string jsonResultData = DM2WebLib.HttpUtil.Get(URLBase, ref errMsg, true, false);
            }
            catch(Exception ex)
            {
                LogUtil.getLogger().logException(fileComponent, ex);
            }
        }

        // In some cases, CS2.0 does not have core type in solrCoreMap and 
        // the search type from appmgr would be a multinode case. In such cases,
        // we have to send query to all riage nodes by /cvbaseshards handler 
        private void getExportInfoFromCustomSearchViewResp(DCubeSearch.DCubeSearchType searchType, CustomSearchViewGenericResp searchViewInfo, ref int cloudId, ref int clientId, ref string coreName, ref string handlerName)
        {
            // Only the first view's data source supplies the cloud and client ids. An empty view
            // list throws, which exportCSVData reports as 10559.
            DataSourceInfo dsInfo = searchViewInfo.searchViewList.First().datasourceInfo;
            cloudId = dsInfo.cloudID;
            clientId = dsInfo.clientId;
            // Example: the Handler type with multinodeDSId 3 gives core "cvemptyshard" and handler
            // "/cvbaseshards". With multinodeDSId 0 it gives the collection name and
            // "/cvshardsquery".
            switch (searchType)
            {
                case DCubeSearch.DCubeSearchType.Handler:
                    if (dsInfo.multinodeDSId > 0)
                    {
                        // CS 2.0 case
                        coreName = "cvemptyshard";
                        handlerName = "/cvbaseshards";
                    }
                    else
                    {
                        // CS 1.0 case
                        coreName = CollectionHandler.GetCollectionName(dsInfo);
                        handlerName = "/cvshardsquery";
                    }
                    break;
                case DCubeSearch.DCubeSearchType.csvExportByCoreAndViewList:
                case DCubeSearch.DCubeSearchType.csvExportByViewList:
                    bool isCloudMode = global::com.pelvevel.biz.common.AnalyticsEngineImpl.IsCloudMode(cloudId);
                    // Example: with two or more views in cloud mode and a leader node named "n1",
                    // the core is "cvemptyshard_n1" and the handler "/cvshardsquery". Outside
                    // cloud mode the core is "cvemptyshard" with "/cvbaseshards". A single view
                    // uses its own actualCoreName with "/cvshardsquery".
                    if (searchViewInfo.searchViewList.Count > 1)
                    {
                        // view list case: for set, use cvbaseshards; for ex cvshardsquery 
                        handlerName = isCloudMode ? "/cvshardsquery" : "/cvbaseshards";
                        coreName = isCloudMode ? "cvemptyshard_" + global::com.pelvevel.biz.common.AnalyticsEngineImpl.GetLeaderNode(cloudId).internalCloudName : "cvemptyshard";
                    }
                    else
                    {
                        handlerName = "/cvshardsquery";
                        coreName = searchViewInfo.searchViewList.First().datasourceInfo.actualCoreName;
                    }
                    break;
                // Other search types leave coreName and handlerName untouched, so the job is
                // posted with the caller's values, which are empty strings in exportCSVData.
                default:
                    break;
            }
        }

    }
}
