/*
 * Handles central-index maintenance, collect transactions, CI server lookup and Solr-backed search
 * for the partial SearchImpl class. A collect request is validated, given a transaction ID and
 * handed to IndexBatchProcessor. Later calls rebuild an EdgeProcessor from the client ID,
 * subclient ID and transaction ID to poll its status or remove its folder, and
 * ProcessPendingCollects sweeps the processing folders and marks eligible pending batches as
 * failed. Search and GetEligbleJobIds resolve CI servers by cloud ID and query through the
 * DM_COMMON search criteria, with CreateSearchCriteria adding filters to the request. Most
 * failures are caught and returned as error codes: 3001 generic, 3014 timeout or busy, 3011 Solr
 * host failure and 3021 for an existing file path.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using DM2WebLib;
using Pelvevel.InfoRetrieval;
using IRBooleanOperator = DM2ContentIndexingMsg.IRBooleanOperator;
using com.pelvevel.biz.common;
using com.pelvevel.biz.legacy;
using DM2WebDB;
using com.pelvevel.biz.dataService;
using com.pelvevel.biz.dmWebUtils;
using static com.pelvevel.biz.common.utils;
using DM2ContentIndexingMsg;
using System.Security.Cryptography;
using System.Reflection;

namespace com.pelvevel.biz.search
{
    public partial class SearchImpl
    {
        /// <summary>
        /// Prunes deleted items from the subclient's central index inside a diagnostic scope built
        /// with a mutex name prefix and a 1800000 ms (30 minute) value. A TimeoutException raised
        /// inside the scope becomes error 3014. An exception thrown while the scope itself is being
        /// created reaches the outer catch and becomes 3001.
        /// </summary>
        public AppMsg.GenericResp PruneDeletedItems(AppMsg.CVCentralIndexItemReq eraseReq)
        {
            AppMsg.GenericResp res = new AppMsg.GenericResp();
            string methodName = typeof(SearchImpl).Name + ":" + "PruneDeletedItems";
            try
            {
                // The catch blocks below assign a new GenericResp to res, so after an error the
                // object given to this scope is not the one returned.
                using (MethodDiagFactory.CreateMethodDiag(methodName, EdgeOperationType.PruneDeleted, eraseReq.appId.subclientId, eraseReq, res, "Mutex_Central_Index_", 1800000))
                {
                    try
                    {
                        // With no indexing options supplied, the prune defaults to the long-term
                        // core, all versions, and increaseTicks set.
                        if (eraseReq.indexingOptions == null)
                        {
                            eraseReq.indexingOptions = new AppMsg.IndexingOptions() { coreType = AppMsg.IndexCoreType.INDEXCORE_LONGTERM, increaseTicks = true, versionFlag = AppMsg.VersionFlags._ALL };
                        }
                        // Builds criteria bound to this subclient and to the index server
                        // GetIndexServer picks for the request.
                        CentralIndexSearchCriteria searchCriterion = CentralIndexSearchCriteria.Create(
                            eraseReq.appId.subclientId,
                            GetIndexServer(eraseReq),
                            0,
                            false);


                        // On success res keeps its default contents, with no error code set by
                        // this method.
                        searchCriterion.PruneDeletedItems(eraseReq);
                    }
                    catch (TimeoutException)
                    {
                        GlobalInitializer.getLogger().Error(methodName, "Mutex timeout for subclient:{0}", eraseReq.appId.subclientId);

                        res = new AppMsg.GenericResp();
                        res.errorCode = 3014;
                        res.errorMessage = "Another operation is in process for this subclient";
                    }
                    catch (Exception ex)
                    {
                        res = new AppMsg.GenericResp();
                        res.errorMessage = ex.Message;
                        res.errorCode = 3001;
                        GlobalInitializer.getLogger().logException(methodName, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                res = new AppMsg.GenericResp();
                res.errorMessage = ex.Message;
                res.errorCode = 3001;
                GlobalInitializer.getLogger().logException(methodName, ex);
            }
            return res;
        }

        /// <summary>
        /// Registers a collect file for background indexing and returns at once with the
        /// transaction ID and the status the processor reports right after AddRequest. Callers then
        /// poll with PollCollectStatus using that ID. Every failure is reported in
        /// registerRes.error with PROC_FAILURE rather than thrown.
        /// </summary>
        public AppMsg.CVCentralIndexItemResp ProcessCollect(AppMsg.CVCentralIndexItemReq collectReq)
        {
            string methodName = this.GetType().Name + ":" + System.Reflection.MethodBase.GetCurrentMethod().Name;

            AppMsg.CVCentralIndexItemResp registerRes = new AppMsg.CVCentralIndexItemResp();
            try
            {
                // A subclient ID of 0 is treated the same as a missing one.
                if (collectReq == null || collectReq.appId == null || collectReq.appId.subclientId == 0)
                {
                    throw new Exception("Invalid subclient ID");
                }

                // The collect file must exist when the request arrives; a null, empty or absent
                // path fails with 3001.
                if (string.IsNullOrEmpty(collectReq.collectPath) || !File.Exists(collectReq.collectPath))
                {
                    throw new Exception(string.Format("Collect file does not exist:{0}", collectReq.collectPath));
                }

                // Checking the level first avoids serializing the whole request with EncodeWrapper
                // when debug output below level 2 would discard it.
                if (GlobalInitializer.getLogger().GetLogLevel() >= (int)Constants.LogLevel.LOGLEVEL_2)
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, (int)Constants.LogLevel.LOGLEVEL_2, "Collect Request  : [{0}]", EncodeWrapper(collectReq));
                }

                // A caller that sends no transaction ID gets a new GUID. The returned
                // transactionID is therefore the only way to poll or delete this collect later.
                if (string.IsNullOrEmpty(collectReq.transactionID))
                {
                    collectReq.transactionID = Guid.NewGuid().ToString();
                }

                EdgeProcessor processor = IndexBatchProcessor.AddRequest(collectReq);
                registerRes.transactionID = processor.TransactionID;
                registerRes.progressStatus = processor.Status;
            }
            catch (Pelvevel.InfoRetrieval.ExistingFilePathException ex)
            {
                GlobalInitializer.getLogger().logException(methodName, ex);
                registerRes.progressStatus = new AppMsg.ProgressStatus();
                registerRes.progressStatus.status = AppMsg.ProcessingStatus.PROC_FAILURE;
                registerRes.error = new AppMsg.GenericResp();
                registerRes.error.errorMessage = ex.Message;
                registerRes.error.errorCode = 3021;
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(methodName, ex);
                registerRes.progressStatus = new AppMsg.ProgressStatus();
                registerRes.progressStatus.status = AppMsg.ProcessingStatus.PROC_FAILURE;
                registerRes.error = new AppMsg.GenericResp();
                registerRes.error.errorMessage = ex.Message;
                registerRes.error.errorCode = 3001;
            }

            // The response is logged on both success and failure paths.
            if (GlobalInitializer.getLogger().GetLogLevel() >= (int)Constants.LogLevel.LOGLEVEL_2)
            {
                GlobalInitializer.getLogger().DebugLvl(methodName, (int)Constants.LogLevel.LOGLEVEL_2, "Collect Response  : [{0}]", EncodeWrapper(registerRes));
            }

            return registerRes;
        }

        /// <summary>
        /// Deletes a finished collect transaction by removing each top-level file through the
        /// processor and then deleting the transaction folder recursively. A missing folder makes
        /// Directory.GetFiles throw, which is reported as 3001.
        /// </summary>
        public AppMsg.CVCentralIndexItemResp DeleteCollectResponse(AppMsg.CVCentralIndexItemReq req)
        {
            string methodName = this.GetType().Name + ":" + System.Reflection.MethodBase.GetCurrentMethod().Name;

            AppMsg.CVCentralIndexItemResp res = new AppMsg.CVCentralIndexItemResp();
            try
            {
                if (req == null || req.appId == null || req.appId.subclientId == 0)
                {
                    throw new Exception("Invalid subclient ID");
                }

                // Unlike polling, deletion refuses an empty transaction ID, since that would point
                // the processor at no single transaction folder.
                if (string.IsNullOrEmpty(req.transactionID))
                {
                    throw new Exception(string.Format("Invalid transaction ID:{0}", req.transactionID));
                }

                if (GlobalInitializer.getLogger().GetLogLevel() >= (int)Constants.LogLevel.LOGLEVEL_2)
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, (int)Constants.LogLevel.LOGLEVEL_2, "Delete Request  : [{0}]", EncodeWrapper(req));
                }

                EdgeProcessor processor = EdgeProcessor.Create(req.tranClientId, req.appId.subclientId, req.transactionID);

                // GetFiles lists only files directly in the folder; anything in subfolders is
                // removed by the recursive Directory.Delete below.
                string[] files = Directory.GetFiles(processor.TransactionPath);

                foreach (string file in files)
                {
                    // Each file is deleted through the processor first; the whole tree is then
                    // removed in one call.
                    processor.Delete(file, true);
                }

                Directory.Delete(processor.TransactionPath, true);
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(methodName, ex);

                res.error = new AppMsg.GenericResp();
                res.error.errorMessage = ex.Message;
                res.error.errorCode = 3001;
            }

            if (GlobalInitializer.getLogger().GetLogLevel() >= (int)Constants.LogLevel.LOGLEVEL_2)
            {
                GlobalInitializer.getLogger().DebugLvl(methodName, (int)Constants.LogLevel.LOGLEVEL_2, "Delete Response  : [{0}]", EncodeWrapper(res));
            }

            return res;
        }

        /// <summary>
        /// Reports a transaction's status, ID and output file path (as modifiedCollectPath) by
        /// rebuilding an EdgeProcessor from the request. The transaction ID is not checked here and
        /// is passed to Create as given.
        /// </summary>
        public AppMsg.CVCentralIndexItemResp PollCollectStatus(AppMsg.CVCentralIndexItemReq req)
        {
            string methodName = this.GetType().Name + ":" + System.Reflection.MethodBase.GetCurrentMethod().Name;

            AppMsg.CVCentralIndexItemResp res = new AppMsg.CVCentralIndexItemResp();
            try
            {
                if (req == null || req.appId == null || req.appId.subclientId == 0)
                {
                    throw new Exception("Invalid subclient ID");
                }

                if (GlobalInitializer.getLogger().GetLogLevel() >= (int)Constants.LogLevel.LOGLEVEL_2)
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, (int)Constants.LogLevel.LOGLEVEL_2, "Poll Request  : [{0}]", EncodeWrapper(req));
                }

                EdgeProcessor processor = EdgeProcessor.Create(req.tranClientId, req.appId.subclientId, req.transactionID);

                res.progressStatus = processor.Status;
                res.transactionID = processor.TransactionID;
                res.modifiedCollectPath = processor.OutputFilePath;
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(methodName, ex);

                res.error = new AppMsg.GenericResp();
                res.error.errorMessage = ex.Message;
                res.error.errorCode = 3001;
            }

            if (GlobalInitializer.getLogger().GetLogLevel() >= (int)Constants.LogLevel.LOGLEVEL_2)
            {
                GlobalInitializer.getLogger().DebugLvl(methodName, (int)Constants.LogLevel.LOGLEVEL_2, "Poll Response  : [{0}]", EncodeWrapper(res));
            }

            return res;
        }

        /// <summary>
        /// Walks the processing root under the restore folder, laid out as client ID, then
        /// subclient ID, then transaction ID folders. Each transaction whose processor allows
        /// pending batch processing has its status rewritten as PROC_FAILURE. Any exception ends
        /// the whole sweep, so folders after the failing one are not visited.
        /// </summary>
        public static void ProcessPendingCollects()
        {
            string methodName = typeof(SearchImpl).Name + ":" + System.Reflection.MethodBase.GetCurrentMethod().Name;

            try
            {
                string ciProc = EdgeProcessor.GetProcessingRoot(dmConf.getRestoreFolderPath());

                if (Directory.Exists(ciProc))
                {
                    foreach (var clientFolder in Directory.GetDirectories(ciProc))
                    {
                        int clientID = 0;
                        // TryParse leaves 0 when the name is not a number, so a folder named "12"
                        // gives 12 while "tmp" gives 0 and is skipped by the check below.
                        Int32.TryParse(Path.GetFileName(clientFolder), out clientID);

                        if (clientID > 0)
                        {
                            foreach (var subclientFolder in Directory.GetDirectories(clientFolder))
                            {
                                int subclientID = 0;
                                Int32.TryParse(Path.GetFileName(subclientFolder), out subclientID);

                                if (subclientID > 0)
                                {
                                    foreach (var transFolder in Directory.GetDirectories(subclientFolder))
                                    {
                                        string transID = Path.GetFileName(transFolder);

                                        if (!string.IsNullOrEmpty(transID))
                                        {
                                            EdgeProcessor processor = EdgeProcessor.Create(subclientID, clientID, transID);

                                            if (processor.AllowProcessingPendingBatch)
                                            {
                                                AppMsg.ProgressStatus sts = processor.Status;
                                                //Set to failed so that it can be retried
                                                sts.status = AppMsg.ProcessingStatus.PROC_FAILURE;
                                                // The status is written back to the transaction so
                                                // later status reads see the failure.
                                                processor.WriteStatus(sts);

                                                GlobalInitializer.getLogger().DebugLvl(methodName, (int)Constants.LogLevel.LOGLEVEL_1, "Marking pending collect as failed for transaction - {0} ", transFolder);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(methodName, e);
                return;
            }
        }

        /// <summary>
        /// Resolves the CI servers for a subclient on its long-term core, deriving the role from
        /// the subclient ID.
        /// </summary>
        public static List<CIServer> GetCIServer(int subclientid, int cloudId, CIServers ciServers = null, int? includeSearchEngine = null)
        {
            string roleName = SearchUtils.GetRoleName(subclientid);
            return GetCIServer(subclientid, cloudId, roleName, AppMsg.IndexCoreType.INDEXCORE_LONGTERM, ciServers, includeSearchEngine);
        }

        public static List<CIServer> getCIServerForFSClientId(int clientId, bool includeNonAdminNode = false)
        {
            return CIServerImpl.getCIServerForFSClientId(clientId, includeNonAdminNode);
        }

        public static CIServer getCIServerByCloudId(int cloudId)
        {
            return CIServerImpl.getCIServerByCloudId(cloudId);
        }

        public static List<CIServer> getAllCIServers()
        {
            return CIServerImpl.getAllCIServers();
        }

        /// <summary>
        /// Looks up the engines for the role and core prefix through dmFastServer. An empty or null
        /// result throws instead of returning an empty list. Each returned server's engineID is
        /// overwritten with the subclient ID as a string, so subclient 57 gives "57".
        /// </summary>
        public static List<CIServer> GetCIServer(int subclientid, int cloudId, string role, AppMsg.IndexCoreType coreType, CIServers ciServers = null, int? includeSearchEngine = null)
        {
            string prefix = SearchUtils.GetCorePrefix(role, coreType);


            dmFastServer clientImpl = new dmFastServer();

            List<CIServer> ciServerList = clientImpl.getEngineInfoByRole(subclientid, role, prefix, cloudId, ciServers, includeSearchEngine);
            if (ciServerList == null || ciServerList.Count == 0)
            {
                throw new Exception(string.Format("Could not find CI server association for this subclient:{0}", subclientid));
            }

            foreach (CIServer ci in ciServerList)
            {
                ci.engineID = subclientid.ToString();
            }
            return ciServerList;
        }


        /// <summary>
        /// Adds every cumulative path prefix of item to uniqueItems, splitting on each character of
        /// the path separator. With separator "/" and item "/a/b", the pieces are "", "a", "b". The
        /// empty piece is skipped but still adds "/" to temp, so "/a" and "/a/b" are added.
        /// Duplicates are absorbed by the HashSet.
        /// </summary>
        private void ExtractParentFolders(string item, ref HashSet<string> uniqueItems, DM2WebLib.Utils.PathImpl pathImpl)
        {
            string temp = string.Empty;
            foreach (string fld in item.Split(pathImpl.PathSeparator.ToCharArray()))
            {
                temp += fld;
                if (!IsNullOrWhitespaceA(fld) && fld != "/" && fld != "\\")
                {
                    uniqueItems.Add(temp);
                }
                // The separator is appended after every piece, skipped or not, so later prefixes
                // keep the original separators.
                temp += pathImpl.PathSeparator;
            }
        }

        /// <summary>
        /// Treats only null, empty or exactly one space as blank; two spaces or a tab count as
        /// content.
        /// </summary>
        private bool IsNullOrWhitespaceA(string s)
        {
            return string.IsNullOrEmpty(s) || s == " ";
        }

        /// <summary>
        /// Builds a throwaway search request for the user, subclient and application type and
        /// returns the Solr security clause the search criteria would apply. ensureGalaxySecurity
        /// decides whether a clause is needed; when it returns false, an empty string is returned.
        /// Only Solr is supported: NotSupportedException is not caught here and reaches the caller.
        /// </summary>
        public string GetSecuredSearchQuery(int siteMode, string username, int appType, int subClientId)
        {
            string securityQuery = string.Empty;
            CVSearchReq req = new CVSearchReq();
            req.mode = (DM2ContentIndexingMsg.SiteMode)siteMode;
            req.userInformation = new DM2ContentIndexingMsg.UserInfo();
            req.userInformation.userName = username;
            // Replaces the user info just built with the one returned by _Login for this user
            // name.
            req.userInformation = _Login.GetUserInfoObject(req.userInformation.userName, req.userInformation.userGuid);
            req.advSearchGrp = new DM2ContentIndexingMsg.CvAdvancedSearchGroup();
            req.advSearchGrp.galaxyFilter = new List<DM2ContentIndexingMsg.CVGalaxySecurityGroup>();
            req.advSearchGrp.galaxyFilter.Add(new CVGalaxySecurityGroup());
            // A subclient ID of 0 or less leaves appIdList unset, so no subclient restriction is
            // added.
            if (subClientId > 0)
            {
                req.advSearchGrp.galaxyFilter[0].appIdList = new List<int>() { subClientId };
            }
            // Starts as APP_ALL and narrows to APP_FS or APP_EMAIL only when the application type
            // matches one of those families.
            req.advSearchGrp.galaxyFilter[0].applicationType = CVSearchType.APP_ALL;
            if (Utilities.isFileSystemTypeIDA(appType))
            {
                req.advSearchGrp.galaxyFilter[0].applicationType = CVSearchType.APP_FS;
            }
            else if (Utilities.isEmailTypeIDA(appType))
            {
                req.advSearchGrp.galaxyFilter[0].applicationType = CVSearchType.APP_EMAIL;
            }

            List<int> clientsList;
            if (ensureGalaxySecurity(req, out clientsList))
            {
                if (req.userInformation != null)
                {
                    // For Domino domain users the same user info is also set as
                    // dominoUserInformation.
                    if (req.userInformation.domain.serviceType == (int)CVEntityType.ENTITY_TYPE_DOMINO)
                    {
                        req.dominoUserInformation = req.userInformation;
                    }

                    if (this.ciServerType != SearchProvider.SOLR)
                    {
                        throw new NotSupportedException();
                    }

                    req.searchProcessingInfo = new SearchProcessingInfo();
                    SolrBaseSearchCriteria searchCriterion = (SolrBaseSearchCriteria)GetSearchCriteria(req.mode);
                    if (searchCriterion != null)
                    {
                        securityQuery = searchCriterion.GetSearchSecurityQuery(req);
                    }
                    else
                    {
                        // No criteria exists for this site mode, so the mode is reported as
                        // invalid.
                        throw new Pelvevel.InfoRetrieval.InvalidSiteModeException("Invalid site mode : " + siteMode.ToString());
                    }
                }
                else
                {
                    throw new Pelvevel.InfoRetrieval.InvalidUserException("Invalid username provided : " + username);
                }
            }
            // Logs the resulting clause at level 1, including the empty-string case.
            GlobalInitializer.getLogger().DebugLvl("SearchImpl::GetSecuredSearchQuery", 1, "SiteMode:[{0}], username:[{1}], appType:[{2}], apid:[{3}], securityQuery:[{4}]",
                siteMode, username, appType, subClientId, securityQuery);
            return securityQuery;
        }

        /// <summary>
        /// Returns true only when targetDict carries SUPPORT_SOLR_ONLY with an "on" or "true" value
        /// and the current server type is not Solr.
        /// </summary>
        bool supportSolrOnlyCheckFailed(CVSearchReq req)
        {
            SearchParameters param = targetDict != null && targetDict.ContainsKey("SUPPORT_SOLR_ONLY") ? targetDict["SUPPORT_SOLR_ONLY"] : null;
            return (param != null && ConvertBooleanParamValueToBool(param.value) && this.ciServerType != SearchProvider.SOLR);
        }

        /// <summary>
        /// Compares case-insensitively: "ON" or "True" give true, any other text gives false. A
        /// null value throws, because ToLower is called on it.
        /// </summary>
        bool ConvertBooleanParamValueToBool(string value)
        {
            bool ret = false;
            string temp = value.ToLower();
            if (temp == "on" || temp == "true")
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Runs a DM_COMMON search over the CI servers of a cloud, filtered by job IDs, CI state
        /// and optionally data type, with highlighting, spellcheck and navigation turned off.
        /// Errors are written into the response's errList, except NotSupportedException, which is
        /// rethrown.
        /// </summary>
        public CVSearchResp Search(GetCIResultReq searchReq)
        {
            CVSearchResp resp = new CVSearchResp();
            try
            {
                CVSearchReq req = new CVSearchReq();

                List<CIServer> ciServerList = CIServerImpl.getCIServersByCloudId(searchReq.cloudId);
                if (ciServerList == null || ciServerList.Count == 0)
                {
                    throw new Exception(string.Format("Could not find CI server for cloud id:{0}", searchReq.cloudId));
                }

                req.listOfCIServer = ciServerList;
                // The server-type check below reads this.ciServerType after ensureCIServer has run
                // with the server list.
                ensureCIServer(req);

                if (this.ciServerType != SearchProvider.SOLR)
                {
                    throw new NotSupportedException();
                }

                req.advSearchGrp = new CvAdvancedSearchGroup();
                req.advSearchGrp.modeOfQuerying = SearchMode.DM2;
                req.searchProcessingInfo = new SearchProcessingInfo();
                req.searchProcessingInfo.pageSize = (uint)searchReq.pagesize;
                req.searchProcessingInfo.resultOffset = searchReq.offset;
                req.searchProcessingInfo.queryParams = new List<SearchParameters>();
                SearchParameters parameters = new SearchParameters();
                parameters.param = "ENABLE_HIGHLIGHTING";
                parameters.value = "off";
                req.searchProcessingInfo.queryParams.Add(parameters);

                parameters = new SearchParameters();
                parameters.param = "ENABLE_SPELLCHECKING";
                parameters.value = "off";
                req.searchProcessingInfo.queryParams.Add(parameters);

                parameters = new SearchParameters();
                parameters.param = "ENABLE_NAVIGATION";
                parameters.value = "off";
                req.searchProcessingInfo.queryParams.Add(parameters);

                List<string> values = new List<string>();
                // Each job ID becomes one string value. The values are OR'ed within the CIJOBID
                // field, and the group is AND'ed with the others.
                foreach (ccnJob job in searchReq.jobIdList)
                {
                    values.Add(job.jobId.ToString());
                }
                CreateSearchCriteria(FilterType.CommonFilter, "CIJOBID", values, ref req, IRBooleanOperator.AND, IRBooleanOperator.OR);

                // Both branches add a CISTATE filter. For CI_RESULT_ALL the list is the success,
                // failed and skipped states read by SearchUtils.GetCIState.
                if (searchReq.eCIResultType != CIResultType.CI_RESULT_ALL)
                {
                    List<string> ciState = SearchUtils.GetCIState(searchReq.eCIResultType, SiteMode.DM_COMMON);

                    CreateSearchCriteria(FilterType.CommonFilter, "CISTATE", ciState, ref req, IRBooleanOperator.AND, IRBooleanOperator.OR);
                }
                else
                {
                    List<string> ciState = SearchUtils.GetCIState(CIResultType.CI_RESULT_ALL, SiteMode.DM_COMMON);
                    CreateSearchCriteria(FilterType.CommonFilter, "CISTATE", ciState, ref req, IRBooleanOperator.AND, IRBooleanOperator.OR);
                }

                // Any data type other than CI_TYPE_ALL yields the same DATA_TYPE filter, listing
                // both the FS and the email type codes.
                if (searchReq.dataType != CIDataType.CI_TYPE_ALL)
                {
                    List<string> temp = new List<string>();
                    string tkn = string.Empty;
                    tkn = Convert.ToString((int)CIDataType.CI_TYPE_FS);
                    temp.Add(tkn);
                    tkn = Convert.ToString((int)CIDataType.CI_TYPE_EMAIL);
                    temp.Add(tkn);
                    CreateSearchCriteria(FilterType.CommonFilter, "DATA_TYPE", temp, ref req, IRBooleanOperator.AND, IRBooleanOperator.OR);

                }

                // init loads the assembled request before InitiateSearch runs it, and the response
                // then replaces resp.
                BaseSearchCriteria searchCriterion = GetSearchCriteria(SiteMode.DM_COMMON);
                searchCriterion.init(req);
                searchCriterion.InitiateSearch();
                resp = searchCriterion.SearchResponse;

            }
            catch (SolrServerInitializationFailedException ex)
            {
                // Here resp is still the empty response created at the top, so the error holds the
                // failed Solr host names joined by commas.
                AddSearchResponseError(string.Join(",", ex.GetFailedSolrHostnames()),
                    3011, resp);
            }
            catch (NotSupportedException)
            {
                throw;
            }
            catch (CustomException ex)
            {
                AddSearchResponseError(ex.Message, ex.ErrorCode, resp);
            }
            catch (SearchServerTimeoutException)
            {
                AddSearchResponseError("Search Engine timed out", 3014,
                    resp);
            }
            catch (SearchServerException ex)
            {
                AddSearchResponseError(string.Join(",", ex.GetFailedSolrHostnames()),
                   3011, resp);
            }
            catch (Exception ex)
            {
                // Unexpected errors are logged and returned as 3001 with the stack trace in
                // errLogMessage. The null checks create a response or list if needed.
                GlobalInitializer.getLogger().logException(typeof(SearchImpl).Name + ":" + System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                DM2ContentIndexingMsg.Error error = new DM2ContentIndexingMsg.Error();
                error.errLogMessage = ex.StackTrace;
                error.errorCode = 3001;

                if (resp == null)
                {
                    resp = new CVSearchResp();
                }
                if (resp.errList == null)
                {
                    resp.errList = new List<Error>();
                }
                resp.errList.Add(error);
            }

            return resp;
        }

        /// <summary>
        /// Returns the sorted job IDs whose document count in Solr equals the expected count in
        /// jobIdMap. For example, map {10:5, 11:3} with Solr counts {10:5, 11:2} gives [10]. A job
        /// absent from the counts, or an empty count result, drops that job. Any failure other than
        /// NotSupportedException clears the list, so callers get an empty list.
        /// </summary>
        public List<long> GetEligbleJobIds(Dictionary<long, long> jobIdMap, int cloudId, int commcellID)
        {
            string methodName = typeof(SolrBaseSearchCriteria).Name + ":" + "SearchForJobID";
            List<long> jobList = null;

            try
            {
                Dictionary<long, long> solrcounts = new Dictionary<long, long>();

                jobList = jobIdMap.Keys.ToList().DeepClone();
                jobList.Sort();

                List<CIServer> ciServerList = CIServerImpl.getCIServersByCloudId(cloudId);
                if (ciServerList == null || ciServerList.Count == 0)
                {
                    throw new Exception(string.Format("Could not find CI server for cloud id:{0}", cloudId));
                }

                // Only the first server's type is checked, and it is stored in this.ciServerType,
                // which later calls on this instance also read.
                if (ciServerList[0].type != SearchProvider.SOLR)
                {
                    throw new NotSupportedException();
                }

                this.ciServerType = ciServerList[0].type;
                // Counts are fetched for the whole sorted list in one call; the loop below then
                // filters jobList against them.
                solrcounts = GetSearchCriteria(SiteMode.DM_COMMON).GetJobIDCountsForFileMarkers(ciServerList, jobList, commcellID);

                foreach (long jobID in jobIdMap.Keys)
                {
                    if (solrcounts == null || solrcounts.Count == 0 || !solrcounts.ContainsKey(jobID) || jobIdMap[jobID] != solrcounts[jobID])
                    {
                        jobList.Remove(jobID);
                    }
                }
            }
            catch (NotSupportedException)
            {
                throw;
            }
            catch (Exception ex)
            {
                jobList.Clear();
                GlobalInitializer.getLogger().DebugLvl(methodName, (int)Constants.LogLevel.LOGLEVEL_1, "Failed to get the job list");
                GlobalInitializer.getLogger().logException(methodName, ex);
            }

            return jobList;
        }

        /// <summary>
        /// Builds the list of CI state values for a result type from global parameters; a parameter
        /// may hold several comma-separated values. For CI_RESULT_ALL, success, failed and skipped
        /// are joined in that order, so "a,b" and "c" give [a, b, c]. Missing parameters, an
        /// unhandled result type or any exception yield an empty list.
        /// </summary>
        public static List<string> GetCIState(CIResultType eCIResultType, SiteMode mode)
        {
            List<string> ciStateList = new List<string>();

            try
            {
                string ciState = string.Empty;
                dmGlobalParam paramsTable = new dmGlobalParam();
                object state = null;
                switch (eCIResultType)
                {
                    case CIResultType.CI_RESULT_ALL:
                        {
                            state = paramsTable.GetGlobalParam(Constants.CI_STATE_SUCCESS);
                            if (state != null && !string.IsNullOrEmpty(state.ToString()))
                            {
                                ciState = state as string;
                            }

                            state = paramsTable.GetGlobalParam(Constants.CI_STATE_FAILED);
                            if (state != null && !string.IsNullOrEmpty(state.ToString()))
                            {
                                if (string.IsNullOrEmpty(ciState))
                                {
                                    ciState = state as string;
                                }
                                else
                                {
                                    // Values are joined with commas and split again at the end,
                                    // with empty entries removed, so stray commas do not produce
                                    // blank states.
                                    ciState = string.Format("{0},{1}", ciState, state.ToString());
                                }
                            }

                            state = paramsTable.GetGlobalParam(Constants.CI_STATE_SKIPPED);
                            if (state != null && !string.IsNullOrEmpty(state.ToString()))
                            {
                                if (string.IsNullOrEmpty(ciState))
                                {
                                    ciState = state as string;
                                }
                                else
                                {
                                    ciState = string.Format("{0},{1}", ciState, state.ToString());
                                }
                            }
                        }
                        break;

                    case CIResultType.CI_RESULT_SUCCESS:
                        state = paramsTable.GetGlobalParam(Constants.CI_STATE_SUCCESS);
                        if (state != null && !string.IsNullOrEmpty(state.ToString()))
                        {
                            ciState = state as string;
                        }

                        // In DM_COMMON mode CI_STATE_DELETED is appended even when no success
                        // state is configured, so the list is never empty in that case.
                        if (mode == SiteMode.DM_COMMON)
                        {
                            //for internal server, we need to fetch the items which are marked as deleted as well
                            //to update the counter
                            if (string.IsNullOrEmpty(ciState))
                            {
                                ciState = Constants.CI_STATE_DELETED;
                            }
                            else
                            {
                                ciState = string.Format("{0},{1}", ciState, Constants.CI_STATE_DELETED);
                            }
                        }
                        break;

                    case CIResultType.CI_RESULT_FAILURE:
                        state = paramsTable.GetGlobalParam(Constants.CI_STATE_FAILED);
                        if (state != null && !string.IsNullOrEmpty(state.ToString()))
                        {
                            ciState = state as string;
                        }
                        break;

                    case CIResultType.CI_RESULT_SKIP:
                        state = paramsTable.GetGlobalParam(Constants.CI_STATE_SKIPPED);
                        if (state != null && !string.IsNullOrEmpty(state.ToString()))
                        {
                            ciState = state as string;
                        }
                        break;
                }

                // The level-4 log shows the joined string; the empty case is logged at level 2.
                if (!string.IsNullOrEmpty(ciState))
                {
                    GlobalInitializer.getLogger().DebugLvl(typeof(SearchImpl).Name + ":" + System.Reflection.MethodBase.GetCurrentMethod().Name, (int)Constants.LogLevel.LOGLEVEL_4, "ciState  : [{0}]", ciState);
                    ciStateList = ciState.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).ToList();
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl(typeof(SearchImpl).Name + ":" + System.Reflection.MethodBase.GetCurrentMethod().Name, (int)Constants.LogLevel.LOGLEVEL_2, "ciState is null/empty ");
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(typeof(SearchImpl).Name + ":" + System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }

            return ciStateList;
        }

        /// <summary>
        /// Adds a filter on fieldName with the given values and intra-field operator, and returns
        /// it, or null when skipped. When alwaysCreateNewGroup is true, the filter goes into a new
        /// group appended to the list chosen by filterType. Otherwise it goes into the existing
        /// group that SearchRequestConverter finds by group name. req is passed by ref so a null
        /// request can be replaced by a new one the caller sees.
        /// </summary>
        protected FieldValue CreateSearchCriteria(FilterType filterType, string fieldName,
            List<string> values,
            ref CVSearchReq req, IRBooleanOperator interGroupOperator, IRBooleanOperator intraFieldOperator,
            bool alwaysCreateNewGroup = true, bool alwaysCreateNewFilter = false, IRBooleanOperator interFieldOperator = IRBooleanOperator.OR)
        {

            FieldValue field = null;

            // Unless alwaysCreateNewFilter is set, a field already present in the request is left
            // as is and only logged, which prevents duplicate filters on one field.
            if (alwaysCreateNewFilter || !SearchUtils.IsFilterPresentInRequest(req, fieldName))
            {
                if (req == null)
                {
                    req = new CVSearchReq();
                }
                if (req.advSearchGrp == null)
                {
                    req.advSearchGrp = new CvAdvancedSearchGroup();
                }
                CVSearchGroup group = null;
                bool addGroupToRequest = true;
                if (alwaysCreateNewGroup)
                {
                    group = new CVSearchGroup();
                    // This OR is overwritten by interGroupOperator below; the filter list's join
                    // operator comes from interFieldOperator.
                    group.interGroupOP = IRBooleanOperator.OR;
                    group.filter = new CVSearchFilter();
                    group.filter.filters = new List<FieldValue>();
                    group.filter.interFilterOP = interFieldOperator;
                }
                else
                {
                    // A group found through the converter is already part of the request, so it is
                    // not appended again.
                    addGroupToRequest = false;
                    SearchRequestConverter converter = new SearchRequestConverter(req);
                    GroupName sgroupName = default(GroupName);
                    switch (filterType)
                    {
                        case FilterType.CommonFilter:
                            sgroupName = GroupName.FILTER_COMMON;
                            break;

                        case FilterType.EMailFilter:
                            sgroupName = GroupName.FILTER_EMAIL;
                            break;

                        case FilterType.FileFilter:
                            sgroupName = GroupName.FILTER_FILE;
                            break;
                    }
                    group = converter.getGroup(sgroupName);
                }

                // The group's operator is set on reused groups too, so adding a field to an
                // existing group also changes how that group joins the others.
                group.interGroupOP = interGroupOperator;
                field = new FieldValue();
                field.field = fieldName;
                field.fieldValues = new Value();
                field.fieldValues.values = values;
                field.intraFieldOp = intraFieldOperator;
                group.filter.filters.Add(field);

                // Creates the target list on first use; when a group was reused, the list is
                // created if missing but nothing is appended.
                switch (filterType)
                {
                    case FilterType.EMailFilter:
                        if (req.advSearchGrp.emailFilter == null)
                        {
                            req.advSearchGrp.emailFilter = new List<CVSearchGroup>();
                        }

                        if (addGroupToRequest)
                            req.advSearchGrp.emailFilter.Add(group);
                        break;

                    case FilterType.FileFilter:
                        if (req.advSearchGrp.fileFilter == null)
                        {
                            req.advSearchGrp.fileFilter = new List<CVSearchGroup>();
                        }
                        if (addGroupToRequest)
                            req.advSearchGrp.fileFilter.Add(group);
                        break;

                    case FilterType.CommonFilter:
                        if (req.advSearchGrp.commonFilter == null)
                        {
                            req.advSearchGrp.commonFilter = new List<CVSearchGroup>();
                        }
                        if (addGroupToRequest)
                            req.advSearchGrp.commonFilter.Add(group);
                        break;
                }
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl("SearchImpl::CreateSearchCriteria", (int)Constants.LogLevel.LOGLEVEL_2, "Skipping filter:[{0}] filterType:[{1}] values:[{2}] because it is already present in the search request", fieldName, filterType, string.Join(",", values.ToArray()));
            }

            return field;
        }
    }
}
