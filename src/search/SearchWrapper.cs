using CVDM2WebLibStandard;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using CR.RevisedDM2WebLibCore;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.common;
using com.pelvevel.biz.dataService;
using DM2ContentIndexingMsg;
using Pelvevel.InfoRetrieval;
using System.Linq;
using System.Collections.Concurrent;

namespace com.pelvevel.biz.search
{
    using Constants = global::com.pelvevel.biz.common.Constants;
    public class SearchWrapper
    {
        private CVSearchResp searchResponse;
        private IRSearchContainer searchContainer;
        private string rawQuery = string.Empty;
        private int cloudId;
        private long totalHits;
        private bool discardTeaserVector = true;

        public SearchWrapper()
        {
            InitCriteria();
        }

        #region private methods

        private void InitCriteria()
        {
            searchContainer = new IRSearchContainer();
            searchContainer.Criteria = new IRSearchCriteria();
            // Each instance gets a new criteria identifier. Fields such as errList, totalHits and
            // rawQuery live on the instance, so a second call on the same object sees the earlier
            // call's state.
            searchContainer.Criteria.Identifier = Guid.NewGuid().ToString();
            searchContainer.ProcessingInfo = new QueryProcessingInfo();
            searchContainer.EnableCommonProcessingInfo = true;
            searchResponse = new CVSearchResp();
            searchResponse.errList = new List<Error>();
        }

        private void ProcessingInfo(long pageSize, long fromOffset)
        {
            // Negative inputs wrap on these unsigned casts. For example, a pageSize of -1 becomes
            // a PageSize of 4294967295.
            searchContainer.ProcessingInfo.PageSize = (uint)pageSize;
            searchContainer.ProcessingInfo.ResultOffset = (ulong)fromOffset;
        }

        private void InitSearchEngine()
        {
            string mName = "SearchWrapper:InitSearchEngine";
            try
            {
                HostInfo hostInfo = new HostInfo();
                IRContextInfo contextInfo = new IRContextInfo(IRContextInfo.SearchType.XMLFql);
                CIServer ciServer = null;

                // A positive cloudId selects that cloud's server, and zero or a negative value
                // falls back to the default server.
                if (cloudId > 0)
                {
                    ciServer = CIServerImpl.getCIServerByCloudId(cloudId);
                }
                else
                {
                    ciServer = CIServerImpl.getDefaultCIServer();
                }

                if (ciServer != null)
                {
                    // An empty version string throws here. The catch below turns that into error
                    // 3002, and no context is added.
                    string searchProviderVersion = ciServer.version.Substring(0, 1);
                    string hostType = Enum.GetName(typeof(SearchProvider), SearchProvider.FAST);

                    hostInfo.Name = ciServer.clientName;
                    contextInfo.HostType = hostType + searchProviderVersion;
                    // The final HostType comes from this check alone. A version starting with "4"
                    // gives FAST4, and every other version gives FAST5.
                    if (ciServer.version.IndexOf("4") == 0)
                        contextInfo.HostType = "FAST4";
                    else
                        contextInfo.HostType = "FAST5";
                    hostInfo.ID = ciServer.clientId.ToString();
                    hostInfo.Port = (uint)ciServer.basePort;
                    hostInfo.Host = ciServer.hostName;
                    hostInfo.URL = ciServer.cIServerURL;

                    contextInfo.RawQuery = rawQuery;
                    contextInfo.AddQueryHost(hostInfo);
                    contextInfo.IRSearchType = IRContextInfo.SearchType.XMLFql;

                    searchContainer.AddSearchContext(contextInfo);
                }
                else
                {
                    // A missing server is reported as error 3002, the same code used for
                    // exceptions during setup.
                    searchResponse.errList.Add(global::com.pelvevel.biz.common.utils.AddMsgError(3002, "CIServer info is null", mName));
                }
            }
            catch (Exception exp)
            {
                searchResponse.errList.Add(global::com.pelvevel.biz.common.utils.AddMsgError(3002, exp.Message, mName));

                GlobalInitializer.getLogger().logException(mName, exp);
            }
        }

        private void InitiateSearch()
        {
            try
            {
                // The recorder is initialised on every search, before the results managers are
                // requested.
                CVInfoRetrievalModule.Recorder.Initialize(DM2WebLib.dmConf.getFocus(), "InfoRetriever", true);

                // The results managers depend on the contexts registered by InitSearchEngine.
                List<ISearchResultsManager> resultsManager = SearchResultsFactory.GetInstance(DM2WebLib.dmConf.getFocus()).GetSearchResultsManager(searchContainer);

                GlobalInitializer.getLogger().DebugLvl("SearchWrapper:InitiateSearch", 5, "The Search Criteria :{0}", SearchUtils.Serialize<IRSearchCriteria>(searchContainer.Criteria));

                if (resultsManager != null && resultsManager.Count > 0)
                {
                    // Only the first results manager and the first registered context are used.
                    // Any others are ignored.
                    ISearchResultsManager srcManager = resultsManager[0];
                    IRContextInfo contextInfo = searchContainer.ContextSet[0];
                    if (srcManager != null)
                    {
                        GlobalInitializer.getLogger().DebugLvl("SearchWrapper:InitiateSearch", 2, "Initiating Search with the Search Source[{0}] ", srcManager.Name);

                        if (srcManager.InitializeSearchResultsManager(contextInfo))
                        {
                            GlobalInitializer.getLogger().DebugLvl("SearchWrapper:InitiateSearch", 5, "Executing Search ..");
                            IRResultCollection results = srcManager.ExecuteSearch(searchContainer.Criteria);

                            // A null result is reported as an error only when the manager sets a
                            // nonzero LastErrorCode. With code 0 it falls through, is only logged,
                            // and leaves totalHits and searchResult unchanged.
                            if (results == null || results.IndividualResponse == null)
                            {
                                if (srcManager.LastErrorCode != 0)
                                {
                                    searchResponse.errList.Add(global::com.pelvevel.biz.common.utils.AddMsgError(srcManager.LastErrorCode, srcManager.LastErrorMessage, "SearchWrapper:InitiateSearch"));
                                    GlobalInitializer.getLogger().DebugLvl("SearchWrapper:InitiateSearch", 1, "Failed to execute search. ");
                                    return;
                                }
                            }

                            if (results != null && results.IndividualResponse != null)
                            {
                                searchResponse.proccessingInfo = results.IndividualResponse.proccessingInfo;
                                totalHits = results.IndividualResponse.proccessingInfo.totalHits;

                                GlobalInitializer.getLogger().DebugLvl("SearchWrapper:InitiateSearch", 4, "Total Hits : [{0}]", totalHits);

                                if (results.IndividualResponse.resultItems != null && results.IndividualResponse.resultItems.resultItem != null)
                                {
                                    // Items are changed in place, and the same collection object
                                    // is returned.
                                    searchResponse.searchResult = RemoveDynTeaser(results.IndividualResponse.resultItems);
                                }
                            }
                            else
                            {
                                GlobalInitializer.getLogger().DebugLvl("SearchWrapper:InitiateSearch", 2, "ResultCollection is null or individual response is null");
                            }
                        }
                        else
                        {
                            searchResponse.errList.Add(global::com.pelvevel.biz.common.utils.AddMsgError(3003, "Failed to intialize SearchResultsManager.. ", "SearchWrapper:InitiateSearch"));
                        }
                    }
                    else
                    {
                        searchResponse.errList.Add(global::com.pelvevel.biz.common.utils.AddMsgError(3003, "SearchManager is null.. ", "SearchWrapper:InitiateSearch"));
                    }
                }
                else
                {
                    searchResponse.errList.Add(global::com.pelvevel.biz.common.utils.AddMsgError(3003, "List<ISearchResultsManager> is null or count is 0", "SearchWrapper:InitiateSearch"));
                }
            }
            catch (Exception exp)
            {
                // Exceptions during search are reported as 3002, while the 3003 codes mark manager
                // setup failures.
                searchResponse.errList.Add(global::com.pelvevel.biz.common.utils.AddMsgError(3002, exp.Message, "SearchWrapper:InitiateSearch"));
                GlobalInitializer.getLogger().logException("SearchWrapper:InitiateSearch", exp);
            }
        }


        #endregion

        #region public methods

        public GetDocCountResp GetDocumentCount(GetDocCountReq countReq)
        {
            string mName = "SearchWrapper:GetDocumentCount";
            GlobalInitializer.getLogger().DebugLvl(mName, 3, "Request received ");
            GetDocCountResp response = new GetDocCountResp();
            response.errList = new List<Error>();

            try
            {
                if (countReq != null)
                {
                    cloudId = countReq.cloudid;

                    InitSearchEngine();

                    // Any error already recorded, including one from InitSearchEngine, skips the
                    // search entirely, so totalHits stays at whatever this instance last held.
                    if (searchResponse == null || searchResponse.errList == null || searchResponse.errList.Count == 0)
                    {
                        InitiateSearch();
                        response.totalHits = totalHits;
                    }
                    else
                        GlobalInitializer.getLogger().DebugLvl(mName, 2, "Some error occurred in during InitSearchEngine.");

                    // The response is encoded only at log level 5 or above, so the encoding cost
                    // is not paid otherwise.
                    if (searchResponse != null && GlobalInitializer.getLogger().GetLogLevel() >= 5)
                        GlobalInitializer.getLogger().DebugLvl(mName, 5, "Search Response: [{0}]", global::com.pelvevel.biz.common.utils.EncodeWrapper(searchResponse));
                }
                else
                {
                    searchResponse.errList.Add(global::com.pelvevel.biz.common.utils.AddMsgError(1001, "Invlid inputs..", mName));
                }
            }
            catch (Exception exp)
            {
                searchResponse.errList.Add(global::com.pelvevel.biz.common.utils.AddMsgError(1003, string.Format("Exception : {0}", exp.Message), mName));
                GlobalInitializer.getLogger().logException(mName, exp);
            }

            // Any recorded error wins over a count. The caller then gets the accumulated error
            // list and totalHits forced to 0, even if a search ran and set a value.
            if (searchResponse != null && searchResponse.errList != null && searchResponse.errList.Count > 0)
            {
                response.errList = searchResponse.errList;
                response.totalHits = 0;
            }

            GlobalInitializer.getLogger().DebugLvl(mName, 3, "Response Sent ");
            return response;
        }

        public CVSearchResp GetCIResults(GetCIResultReq ciResultReq)
        {
            string mName = "SearchWrapper:GetCIResults";
            GlobalInitializer.getLogger().DebugLvl(mName, 3, "Request received ");
            try
            {
                if (validateInput(ciResultReq))
                {
                    bool useRAW = true;
                    // Only a NotSupportedException from SearchImpl switches to the raw FQL path.
                    // Any other exception reaches the outer catch and is reported as error 1003
                    // without a fallback.
                    try
                    {
                        SearchImpl searchImpl = new SearchImpl();
                        searchResponse = searchImpl.Search(ciResultReq);
                        useRAW = false;
                    }
                    catch (NotSupportedException)
                    {
                        GlobalInitializer.getLogger().DebugLvl(mName, 2, "This is not a SOLR server, so try to invoke the FAST interface");
                    }

                    if (useRAW)
                    { 
                    // Paging and the raw query must be set before InitSearchEngine, because
                    // InitSearchEngine copies rawQuery into the context it registers. If
                    // BuildRawFQL fails, its 3007 error in errList stops InitiateSearch below.
                    ProcessingInfo(ciResultReq.pagesize, ciResultReq.offset);
                    BuildRawFQL(ciResultReq.jobIdList, ciResultReq.eCIResultType);
                    cloudId = ciResultReq.cloudId;

                    InitSearchEngine();

                    if (searchResponse == null || searchResponse.errList == null || searchResponse.errList.Count == 0)
                    {
                        InitiateSearch();
                    }
                    else
                        GlobalInitializer.getLogger().DebugLvl(mName, 2, "Some error occurred in during InitSearchEngine.");
                    }
                }
                else
                {
                    searchResponse.errList.Add(global::com.pelvevel.biz.common.utils.AddMsgError(1001, "Invlid inputs..", mName));
                }
            }
            catch (Exception exp)
            {
                searchResponse.errList.Add(global::com.pelvevel.biz.common.utils.AddMsgError(1003, string.Format("Exception : {0}", exp.Message), mName));
                GlobalInitializer.getLogger().logException(mName, exp);
            }

            GlobalInitializer.getLogger().DebugLvl(mName, 3, "Response Sent with total count : [{0}]", totalHits);
            return searchResponse;
        }



        #endregion 

        #region FQL

        private bool validateInput(GetCIResultReq ciResultReq)
        {
            GlobalInitializer.getLogger().DebugLvl("SearchWrapper:validateInput", 3, "Request received");
            bool val = true;

            if (ciResultReq != null)
            {
                // An empty job list would produce no job filter, so it fails validation here.
                if (ciResultReq.jobIdList == null || ciResultReq.jobIdList.Count <= 0)
                {
                    GlobalInitializer.getLogger().DebugLvl("SearchWrapper:validateInput", 2, "JobIdList is null or count is 0");
                    val = false;
                }

                // Only the four listed result types are accepted, and any other value fails
                // validation.
                if (ciResultReq.eCIResultType != CIResultType.CIStateAll && ciResultReq.eCIResultType != CIResultType.CIStateFailed
                    && ciResultReq.eCIResultType != CIResultType.CIStateSuccess && ciResultReq.eCIResultType != CIResultType.CIStateSkipped)
                {
                    GlobalInitializer.getLogger().DebugLvl("SearchWrapper:validateInput", 2, "Invalid ciResultType value ");
                    val = false;
                }
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl("SearchWrapper:validateInput", 2, "ciResultReq is null ");
                val = false;
            }
            GlobalInitializer.getLogger().DebugLvl("SearchWrapper:validateInput", 3, "Response Sent with val : [{0}]", val);

            return val;
        }

        private void BuildRawFQL(List<ccnJob> jobIdList, CIResultType ciResultType)
        {
            string ccnJob = string.Empty;
            string ciState = string.Empty;

            ccnJob = BuildccnJob(jobIdList);
            ciState = BuildCIState(ciResultType);

            if (!string.IsNullOrEmpty(ccnJob) && !string.IsNullOrEmpty(ciState))
            {
                // Jobs and states must both match. For example, one job gives
                // (filter(AND((filter(ANY(AND(cijid:(12))))),cistate:ANY(1,2)))).
                rawQuery = string.Format("(filter(AND({0},{1})))", ccnJob, ciState);

                GlobalInitializer.getLogger().DebugLvl("SearchWrapper:BuildRawFQL", 4, "RawQuery : [{0}]", rawQuery);
            }
            else
            {
                searchResponse.errList.Add(global::com.pelvevel.biz.common.utils.AddMsgError(3007, "Raw Query cant be built. Either ccnJob or ciState cant be created..", "SearchWrapper:BuildRawFQL"));
            }
        }

        private string BuildccnJob(List<ccnJob> jobIdList)
        {
            string ccnJob = string.Empty;
            List<string> ccnJobStrArray = new List<string>();
            foreach (ccnJob job in jobIdList)
            {
                if (job.ccn > 0)
                {
                    // A job with a positive ccn is matched on both fields, for example jobId 12
                    // and ccn 3 give AND(cijid:(12),ccn:(3)). A ccn of zero or less matches the
                    // job id only, as AND(cijid:(12)).
                    ccnJobStrArray.Add(string.Format("AND(cijid:({0}),ccn:({1}))", job.jobId, job.ccn));
                }
                else
                {
                    ccnJobStrArray.Add(string.Format("AND(cijid:({0}))", job.jobId));
                }
            }

            if (ccnJobStrArray.Count > 0)
            {
                ccnJob = global::com.pelvevel.biz.common.utils.GetStringFromList(ccnJobStrArray, Constants.COMMA_SEPARATOR);
                // The per-job clauses are ORed through ANY. An empty job list leaves the result as
                // an empty string, which makes BuildRawFQL report error 3007.
                ccnJob = string.Format("(filter(ANY({0})))", ccnJob);
            }

            GlobalInitializer.getLogger().DebugLvl("SearchWrapper:BuildccnJob", 4, "CCNState : [{0}]", ccnJob);

            return ccnJob;
        }
        private string BuildCIState(CIResultType eCIResultType)
        {
            string ciState = string.Empty;
            ciState = GetCIState(eCIResultType);

            // An empty state list yields an empty clause rather than cistate:ANY(), so BuildRawFQL
            // refuses to build a query.
            if (!string.IsNullOrEmpty(ciState))
                ciState = string.Format("cistate:ANY({0})", ciState);
            else
                ciState = string.Empty;

            GlobalInitializer.getLogger().DebugLvl("SearchWrapper:BuildCIState", 4, "CIState : [{0}]", ciState);
            return ciState;
        }

        public string GetCIState(CIResultType eCIResultType)
        {
            string ciStateList = string.Empty;
            try
            {
                string ciState = string.Empty;
                DM2WebDB.dmGlobalParam dm2GlobalParam = new DM2WebDB.dmGlobalParam();
                Object globalParam = null;

                switch (eCIResultType)
                {
                    case CIResultType.CIStateAll:
                        globalParam = dm2GlobalParam.GetGlobalParam(Constants.CI_STATE_SUCCESS);
                        if (globalParam != null && !string.IsNullOrEmpty(globalParam.ToString()))
                            ciState = globalParam as string;

                        globalParam = dm2GlobalParam.GetGlobalParam(Constants.CI_STATE_FAILED);
                        if (globalParam != null && !string.IsNullOrEmpty(globalParam.ToString()))
                        {
                            if (string.IsNullOrEmpty(ciState))
                                ciState = globalParam as string;
                            else
                                ciState = string.Format("{0},{1}", ciState, globalParam.ToString());
                        }
                        globalParam = dm2GlobalParam.GetGlobalParam(Constants.CI_STATE_SKIPPED);
                        if (globalParam != null && !string.IsNullOrEmpty(globalParam.ToString()))
                        {
                            if (string.IsNullOrEmpty(ciState))
                                ciState = globalParam as string;
                            else
                                ciState = string.Format("{0},{1}", ciState, globalParam.ToString());
                        }
                        break;
                    case CIResultType.CIStateSuccess:
                        globalParam = dm2GlobalParam.GetGlobalParam(Constants.CI_STATE_SUCCESS);
                        if (globalParam != null && !string.IsNullOrEmpty(globalParam.ToString()))
                            ciState = globalParam as string;
                        break;
                    case CIResultType.CIStateFailed:
                        globalParam = dm2GlobalParam.GetGlobalParam(Constants.CI_STATE_FAILED);
                        if (globalParam != null && !string.IsNullOrEmpty(globalParam.ToString()))
                            ciState = globalParam as string;
                        break;
                    case CIResultType.CIStateSkipped:
                        globalParam = dm2GlobalParam.GetGlobalParam(Constants.CI_STATE_SKIPPED);
                        if (globalParam != null && !string.IsNullOrEmpty(globalParam.ToString()))
                            ciState = globalParam as string;
                        break;
                }

                if (!string.IsNullOrEmpty(ciState) && ciState.Length > 0)
                {
                    GlobalInitializer.getLogger().DebugLvl("SearchWrapper:GetCIState", 4, "ciState  : [{0}]", ciState);
                    // Splitting and rejoining removes empty entries left by empty or trailing
                    // parameter values, for example "1,,2," becomes "1,2". Spaces are not trimmed.
                    string[] arr = ciState.Split(new string[]{","},StringSplitOptions.RemoveEmptyEntries );
                    ciStateList = string.Join(",", arr);
                    GlobalInitializer.getLogger().DebugLvl("SearchWrapper:GetCIState", 4, "ciStateList  : [{0}]", ciStateList);
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl("SearchWrapper:GetCIState", 2, "ciState is null/empty ");
                }
            }
            catch (Exception exp)
            {
                // A failed parameter lookup yields an empty list, which leads to error 3007
                // upstream instead of an exception.
                GlobalInitializer.getLogger().logException("SearchWrapper:GetCIState", exp);
                ciStateList = string.Empty;
            }
            return ciStateList;
        }

        private GResultItems RemoveDynTeaser(GResultItems input)
        {
            string mName = "SearchWrapper:RemoveDynTeaser";
            try
            {
                // When discarding is enabled, dynTeaser and docVector are cleared on every item,
                // which keeps them out of the response.
                if (discardTeaserVector)
                {
                    GlobalInitializer.getLogger().DebugLvl(mName, 3, "discard dyn teaser and doc vector ..");
                    if (input != null && input.resultItem != null && input.resultItem.Count > 0)
                    {
                        GlobalInitializer.getLogger().DebugLvl(mName, 3, "total Items : [{0}]", input.resultItem.Count);
                        for (int inputIter = 0; inputIter < input.resultItem.Count; ++inputIter)
                        {
                            if (!string.IsNullOrEmpty(input.resultItem[inputIter].dynTeaser))
                            {
                                input.resultItem[inputIter].dynTeaser = string.Empty;
                            }
                            if (!string.IsNullOrEmpty(input.resultItem[inputIter].docVector))
                            {
                                input.resultItem[inputIter].docVector = string.Empty;
                            }
                        }
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl(mName, 3, "No items to remove dyn teaser and doc vector ..");
                    }
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl(mName, 3, "dyn teaser and doc vector should not be discarded..");
                }
            }
            catch (Exception exp)
            {
                GlobalInitializer.getLogger().logException(mName, exp);
            }

            return input;
        }
        #endregion

    }
}
