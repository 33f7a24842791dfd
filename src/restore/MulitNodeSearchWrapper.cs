/*
 * Splits one content-index search across the index servers of a cloud and hands out pages from
 * those servers in turn. The constructor deserializes the request and decides whether the
 * multi-node flow applies, resolving the server list and encoding a request that targets all of
 * them. Initialize then reads the overall hit count and each server's own count, keeps only
 * servers with hits as numbered nodes, and succeeds when the counts agree. After that, concurrent
 * callers of GetSearchItems each receive the next page offset from a round-robin over unfinished
 * nodes and run the search against that node alone. Errors from every step collect in one locked
 * list that callers read through isErrorListExists and GetErrorList.
 */
using com.pelvevel.biz.common;
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;
using DM2WebLib.DM2Cache;
using DM2WebLib.CustomGen;
using XmlManagedMsg;
using System;
using System.Collections.Generic;
using System.Threading;
using static com.pelvevel.biz.common.utils;
using static com.pelvevel.biz.dataService.CIServerImpl;
using static com.pelvevel.biz.legacy.GlobalInitializer;
using CIServer = DM2ContentIndexingMsg.CIServer;
using CVSearchReq = DM2ContentIndexingMsg.CVSearchReq;
using CVSearchResp = DM2ContentIndexingDataContract.CVSearchResp;

namespace com.pelvevel.biz.restore
{
    public class MulitNodeSearchWrapper
    {

        /// <summary>
        /// Set only by ValidateMulitNodeQueryOption; Initialize does nothing unless it is true.
        /// </summary>
        private bool isMultiNodeChangeApplicable;
        /// <summary>
        /// True once Initialize has seen matching total and per-node hit counts, or a mismatch with
        /// the ignore setting turned on.
        /// </summary>
        private bool isInitialized;
        /// <summary>
        /// Set by GetOffset when no node has an offset left; nothing resets it.
        /// </summary>
        private bool searchCompleted;
        /// <summary>
        /// XML for the request that targets every server in ciserverList; stays empty when the
        /// multi-node flow does not apply.
        /// </summary>
        private string searchRequest = string.Empty;
        /// <summary>
        /// Page size from Initialize, used both as each node's offset step and as the limit of
        /// every page query.
        /// </summary>
        private int limit;
        private List<DM2ContentIndexingDataContract.Error> errList = new List<DM2ContentIndexingDataContract.Error>();
        /// <summary>
        /// Keyed by the dense node numbers 0, 1, 2... that Initialize assigns only to servers that
        /// reported hits.
        /// </summary>
        private Dictionary<int, SearchInfoObject> nodeIndexSearchObjMap = new Dictionary<int, SearchInfoObject>();
        private CVSearchReq inputCVSearchReq;
        /// <summary>
        /// Running count of offsets handed out; taken modulo the live node count to pick the next
        /// node round-robin.
        /// </summary>
        private int gblIncrNumber;
        /// <summary>
        /// Keys of nodes still being paged; GetOffset removes a node once it finishes, so positions
        /// shift and the modulo shrinks.
        /// </summary>
        private List<int> nodeIndexList = new List<int>();
        /// <summary>
        /// Serializes GetOffset so the counter, the node list and removals change for one caller at
        /// a time.
        /// </summary>
        private object lckObj = new object();
        private long totalHits;
        private List<CIServer> ciserverList;
        /// <summary>
        /// Guards errList: readers take the read lock and AddErrorList takes the write lock.
        /// </summary>
        private readonly ReaderWriterLockSlim lockObjForErrorList = new ReaderWriterLockSlim();

        public bool IsMultiNodeChangeApplicable
        {
            get { return isMultiNodeChangeApplicable; }
        }

        public bool SearchCompleted
        {
            get { return searchCompleted; }
        }

        public long TotalHits
        {
            get { return totalHits; }
        }

        /// <summary>
        /// A blank request leaves inputCVSearchReq null and the multi-node flag false, so
        /// Initialize later returns false without searching.
        /// </summary>
        public MulitNodeSearchWrapper(string searchReq)
        {
            if (!string.IsNullOrWhiteSpace(searchReq))
            {
                inputCVSearchReq = deserializeSearchRequest(searchReq);
                ValidateMulitNodeQueryOption();
            }
        }

        /// <summary>
        /// Returns false in several cases: the flow does not apply, any error occurs, the overall
        /// search has no hits, or the per-node counts do not sum to the total while the ignore
        /// setting is off.
        /// </summary>
        public bool Initialize(int limit)
        {
            string strMethodName = "MulitNodeSearchWrapper:Initialize";
            try
            {
                if (isMultiNodeChangeApplicable)
                {
                    this.limit = limit;
                    getLogger().DebugLvl(strMethodName, 2, " Trying to initialize the multinode wrapper class");

                    // Limit 1 at offset 0 only fetches the overall hit count across all servers
                    // into totalHits.
                    GetSearchResp(searchRequest, 1, 0, "", ref totalHits);

                    if (!isErrorListExists())
                    {
                        if (totalHits > 0)
                        {
                            long cumulativeHits = 0;
                            int nodeIndex = 0;
                            int countLimit = ciserverList.Count;
                            // Each server is searched alone with limit 1 to learn its share.
                            // Numbering skips empty servers, so with counts 100, 0 and 150 the
                            // first server gets node 0 and the third gets node 1, and
                            // cumulativeHits ends at 250.
                            for (int i = 0; i < countLimit; i++)
                            {

                                CIServer ci = ciserverList[i];
                                string tmpSearchReq = string.Empty;
                                if (string.IsNullOrWhiteSpace(ci.cIServerURL))
                                {
                                    ci.cIServerURL = $"http://{ci.hostName}:{ci.basePort}";
                                }
                                getLogger().DebugLvl(strMethodName, 1, "URL populated in search reqest [{0}]]", ci.cIServerURL);
                                //For multinode scenario, the other cisevers will join the same cloud and will be displayed
                                //as CI servers, hence we are forcefull marking it as unity.
                                ci.isUnity = true;
                                // A fresh one-server list on each pass makes the encoded request
                                // target only this server. After the loop the shared request is
                                // left pointing at the last server, while ciserverList itself
                                // keeps the full list.
                                this.inputCVSearchReq.listOfCIServer = new List<CIServer>();
                                this.inputCVSearchReq.listOfCIServer.Add(ci);
                                tmpSearchReq = XMLEncoder.encode(this.inputCVSearchReq);
                                getLogger().DebugLvl(strMethodName, 4, "Search request [{0}]", tmpSearchReq);
                                long tmpTotalHit = 0;
                                GetSearchResp(tmpSearchReq, 1, 0, "", ref tmpTotalHit);
                                // On an error the remaining servers are skipped, and the error
                                // check after the loop keeps isInitialized false.
                                if (isErrorListExists())
                                {
                                    getLogger().DebugLvl(strMethodName, 2, "Error exists, breaking current loop");
                                    break;
                                }
                                if (tmpTotalHit > 0)
                                {
                                    cumulativeHits += tmpTotalHit;
                                    // The node keeps its own one-server request and hit count so
                                    // that paging can run against it alone.
                                    SearchInfoObject sino = new SearchInfoObject(tmpSearchReq, nodeIndex, limit, tmpTotalHit, ci);
                                    this.nodeIndexSearchObjMap.Add(nodeIndex, sino);
                                    nodeIndexList.Add(nodeIndex);
                                    getLogger().DebugLvl(strMethodName, 1, " Added nodeindex [{0}] with totalhits [{1}] for server [{2}]", nodeIndex, tmpTotalHit, ci.hostName);
                                    nodeIndex++;
                                }
                                else
                                {
                                    getLogger().DebugLvl(strMethodName, 1, " No hits found for the for server [{0}], and will not be added to map", ci.hostName);
                                }
                            }

                            if (!isErrorListExists())
                            {
                                // A mismatch means the node pages would not cover exactly the
                                // overall results; without the setting isInitialized stays false.
                                if (totalHits != cumulativeHits)
                                {
                                    getLogger().DebugLvl(strMethodName, 1, " ERROR: Mismatch found between the totalhits obtained and cumulative hits from each nodes. \r\n                                                Total hits [{0}]\r\n                                                Cummulative hits [{1}]", totalHits, cumulativeHits);
                                    if (DM2WebDB.dmSetting.GetSettingBoolValue("IGNORE_MISMATCH_BETWEEN_TOTAL_AND_CUMMULATIVE_MULTINODE", false))
                                    {
                                        getLogger().DebugLvl(strMethodName, 1, "DMSetting key [IGNORE_MISMATCH_BETWEEN_TOTAL_AND_CUMMULATIVE_MULTINODE] is provided. So returning success..");
                                        isInitialized = true;
                                    }
                                }
                                else
                                {
                                    getLogger().DebugLvl(strMethodName, 1, " Totalcount and cumulative hits from all nodes matches. So marking initialize to success");
                                    isInitialized = true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    getLogger().DebugLvl(strMethodName, 1, "Current context is not applicable for the multinode flow.");
                }
            }
            catch (Exception ex)
            {
                // The exception is stored as error 1003 as well as logged, so callers see it
                // through isErrorListExists.
                AddErrorList(AddError(1003, ex.Message, strMethodName), null);
                getLogger().logException(strMethodName, ex);
            }

            return isInitialized;

        }

        /// <summary>
        /// Can be called from several threads. Each call claims a distinct node and offset through
        /// GetOffset, then runs the page query outside that lock. Returns an empty response when
        /// nothing is left or on failure, so callers should check SearchCompleted and the error
        /// list.
        /// </summary>
        public CVSearchResp GetSearchItems(string queryId)
        {
            string strMethodName = "MulitNodeSearchWrapper:GetSearchItems()";
            CVSearchResp searchResp = new CVSearchResp();
            try
            {
                //Get Offset
                //Get the search resp by calling function
                Offset offsetObj = GetOffset();
                if (offsetObj.isValid)
                {
                    // offsetObj.nodeIndex holds the map key, not a position in nodeIndexList, so
                    // it stays valid after nodes are removed.
                    SearchInfoObject sInfoObj = nodeIndexSearchObjMap[offsetObj.nodeIndex];
                    long hit = 0;
                    // The hit count is discarded here; paging relies on the counts stored during
                    // Initialize.
                    searchResp = GetSearchResp(sInfoObj.SearchRequest, (uint) limit, (uint) offsetObj.offset, queryId, ref hit);
                }
                else
                {
                    getLogger().DebugLvl(strMethodName, 3, "[{0}].{1}", Thread.CurrentThread.Name ?? "Main Thread"
                        , searchCompleted ? "all items already been searched" : "There is no valid offset been returned");
                }
            }
            catch (Exception ex)
            {
                getLogger().logException(strMethodName, ex);
                AddErrorList(AddError(1003, ex.Message, strMethodName), null);
            }
            return searchResp;
        }

        /// <summary>
        /// True when any step has stored an error, whether from a response, a null response or an
        /// exception.
        /// </summary>
        public bool isErrorListExists()
        {
            bool blResult = false;
            using (ReadWriterLockMgr rwm = new ReadWriterLockMgr(lockObjForErrorList))
            {
                rwm.ReadLock();
                if (errList != null && errList.Count > 0)
                {
                    blResult = true;
                }
            }
            return blResult;
        }

        /// <summary>
        /// Returns a copy taken under the read lock, so callers may iterate it while other threads
        /// keep adding errors.
        /// </summary>
        public List<DM2ContentIndexingDataContract.Error> GetErrorList()
        {
            List<DM2ContentIndexingDataContract.Error> errListTemp = null;
            using (ReadWriterLockMgr rwm = new ReadWriterLockMgr(lockObjForErrorList))
            {
                rwm.ReadLock();
                 errListTemp = new List<DM2ContentIndexingDataContract.Error>(this.errList);
            }
            return errListTemp;
        }
        #region privateProc

        /// <summary>
        /// Requires a deserialized request with a user GUID; otherwise the flag stays false. Picks
        /// servers from the request or from the user's defaults, then enables the flow only when
        /// the first server is index content and there are enough servers. Exceptions are only
        /// logged, not stored in the error list.
        /// </summary>
        private bool ValidateMulitNodeQueryOption()
        {
            string strMethodName = "ValidateMulitNodeQueryOption()";
            try
            {
                if (inputCVSearchReq != null
                    && inputCVSearchReq.userInformation != null
                    && !string.IsNullOrEmpty(inputCVSearchReq.userInformation.userGuid))
                {
                    // This aliases the request's own list, so the Clear and AddRange below also
                    // rewrite the request's server list.
                    this.ciserverList = inputCVSearchReq.listOfCIServer;
                    if (this.ciserverList == null || this.ciserverList.Count==0)
                    {
                        getLogger().DebugLvl(strMethodName, 3, "Default CI server will be populated based on preference if available");
                        // Used when the request names no server. The list comes from the user
                        // GUID, the request mode and the compliance search mode.
                        this.ciserverList = getDefaultCIServers(inputCVSearchReq.userInformation.userGuid
                                                                        , inputCVSearchReq.mode
                                                                        , CustomExtensionCommon.GetComplianceSearchMode(inputCVSearchReq));
                    }
                    else
                    {
                        //Get the provided CIServer detail
                        var ciserver = inputCVSearchReq.listOfCIServer[0];
                        // Only the first listed server is used to find the cloud; the list is then
                        // replaced by every server in that cloud. If that server cannot be
                        // resolved, the provided list is kept as is.
                        ciserver = getCIServer(ciserver);
                        if (ciserver != null)
                        {

                            var l_ciservers = getCIServersByCloudId(ciserver.cloudID);

                            if (l_ciservers.Count <= 1)
                            {
                                getLogger().DebugLvl(strMethodName, 3, $"{ciserver.hostName} is a single node server of type:{ciserver.type}");
                            }
                            else
                            {
                                getLogger().DebugLvl(strMethodName, 3, $"{ciserver.hostName} is a multi node server of type:{ciserver.type}");
                            }

                            ciserverList.Clear();
                            ciserverList.AddRange(l_ciservers);
                            

                        }
                    }

                    // With this setting on, a single server is enough, because the check below
                    // becomes Count > 0 instead of Count > 1. Only the first server's type is
                    // checked.
                    var multiNodeFlowFroMChange = DM2WebDB.dmSetting.GetSettingBoolValue("ALLOW_SINGLENODE_AS_NEW_MULTINODE_FLOW", false);

                    if (ciserverList != null 
                        && ciserverList.Count > (multiNodeFlowFroMChange?0:1) 
                        && ciserverList[0].type == SearchProvider.INDEX_CONTENT)
                    {
                        isMultiNodeChangeApplicable = true;
                        getLogger().DebugLvl(strMethodName, 1, "[{0}] a {2} node setup with cloudId [{1}]"
                                                                , ciserverList[0].hostName
                                                                , ciserverList[0].cloudID
                                                                , ciserverList.Count == 1 ? "Single" : "Multi"
                                                        );
                        //This is to make sure all query is pushed with the CIServercollection (you never know with client passing some other server)
                        inputCVSearchReq.listOfCIServer = ciserverList;
                        // Initialize uses this all-server request to read the overall hit count.
                        searchRequest = XMLEncoder.encode(inputCVSearchReq);
                    }
                }
                else
                {
                    getLogger().DebugLvl(strMethodName, 1, "Invalid Input, cannot identify multinode code can execute. Will fall back to existing code flow ");
                }
            }
            catch (Exception ex)
            {
                getLogger().logException(strMethodName, ex);
            }

            return isMultiNodeChangeApplicable;
        }

        /// <summary>
        /// Runs one search and funnels any response errors into errList. totalHit is written only
        /// for an error-free response, and is 0 when processing info is missing. A null response
        /// adds error 1002 and is still returned as null. Exceptions from the search call propagate
        /// to the caller's catch.
        /// </summary>
        private CVSearchResp GetSearchResp(string request, uint limit, uint offset, string queryId, ref long totalHit)
        {
            string strMethodName = "MulitNodeSearchWrapper:GetSearchResp()";
            //Making call to see which serverNode
            CVSearchResp outputCVSearchResp = common.utils.DoSearchWithQuery(request, limit, offset, queryId);
            if (outputCVSearchResp != null)
            {
                if (outputCVSearchResp.errList != null && outputCVSearchResp.errList.Count > 0)
                {
                    this.AddErrorList(null, outputCVSearchResp.errList);
                    getLogger().DebugLvl(strMethodName, 1, "Error while returning get items");
                }
                else
                {
                    totalHit = (outputCVSearchResp.proccessingInfo != null) ? outputCVSearchResp.proccessingInfo.totalHits : 0;
                    getLogger().DebugLvl(strMethodName, 2, " Total number fo search hits in multinode query [{0}]", totalHits);
                }
            }
            else
            {
                AddErrorList(AddError(1002, "response object is null", strMethodName), null);
            }
            return outputCVSearchResp;
        }


        /// <summary>
        /// Adds the single error when one is given, otherwise the whole collection; when both are
        /// passed the collection is ignored. Recreates the list if it is null.
        /// </summary>
        private void AddErrorList(DM2ContentIndexingDataContract.Error err, IEnumerable<DM2ContentIndexingDataContract.Error> errCollection)
        {
            using (ReadWriterLockMgr rwm = new ReadWriterLockMgr(lockObjForErrorList))
            {
                rwm.WriteLock();
                if (this.errList == null)
                {
                    this.errList = new List<DM2ContentIndexingDataContract.Error>();
                }
                if (err != null)
                {
                    this.errList.Add(err);
                }
                else if (errCollection != null)
                {
                    errList.AddRange(errCollection);
                }
            }
        }

        /// <summary>
        /// Walks the live nodes round-robin from the counter. A finished node is removed and the
        /// same counter is tried again against the shorter list; the counter advances only when an
        /// offset is handed out. Once the list empties, the result is invalid and searchCompleted
        /// is set.
        /// </summary>
        private Offset GetOffset()
        {
            Offset offsetObj = new Offset();
            lock (lckObj)
            {
                string strMethodName = "MulitNodeSearchWrapper:GetOffset";
                int nodeIndex = -1;

                // With nodes [0,1], counters 0, 1 and 2 pick positions 0, 1 and 0. If node 0 is
                // finished when the counter is 4, it is removed, the list becomes [1], and 4 % 1
                // picks node 1.
                while ((nodeIndex = GetCircularIndex(gblIncrNumber)) > -1)
                {
                    int key = nodeIndexList[nodeIndex];
                    SearchInfoObject sInfoObj = nodeIndexSearchObjMap[key];
                    if (sInfoObj.IsSearchCompleted)
                    {
                        getLogger().DebugLvl(strMethodName, 1, " CIServer node [{0}] completed processing ", sInfoObj.CiServer.hostName);
                        nodeIndexList.RemoveAt(nodeIndex);
                        continue;
                    }
                    long idxOffset = sInfoObj.GetNextOffset();
                    // GetNextOffset returns -1 only when the node's completed flag was already set
                    // or gets set in that call. The next pass hits the same position, removes that
                    // node, and moves on.
                    if (idxOffset != -1)
                    {
                        offsetObj.isValid = true;
                        offsetObj.nodeIndex = key;
                        offsetObj.offset = idxOffset;
                        getLogger().DebugLvl(strMethodName, 3, " Returning offset [{0}], nodeIndex [{1}] with globalCounter [{2}] to thread[{3}]]", offsetObj.offset, offsetObj.nodeIndex, gblIncrNumber, Thread.CurrentThread.Name ?? "Anonymous");
                        gblIncrNumber++;
                        break;
                    }
                    else
                    {
                        getLogger().DebugLvl(strMethodName, 3, " Offset returned as -1 for nodeIndex [{0}] with globalCounter [{1}] ({2})", key, gblIncrNumber, Thread.CurrentThread.Name ?? "Anonymous");
                    }
                }

                if (!offsetObj.isValid)
                {
                    // Set under the lock so every later caller also sees completion. This also
                    // covers Initialize having registered no node at all.
                    this.searchCompleted = true;
                    getLogger().DebugLvl(strMethodName, 1, " Search completed.[{0}]", Thread.CurrentThread.Name ?? "Anonymous");
                }
            }

            return offsetObj;
        }

        /// <summary>
        /// Returns -1 for an empty or null list, which ends the loop in GetOffset.
        /// </summary>
        private int GetCircularIndex(int incrNum)
        {
            int idx = -1;
            if (nodeIndexList != null && nodeIndexList.Count > 0)
            {
                idx = incrNum % nodeIndexList.Count;
            }
            return idx;
        }

        /// <summary>
        /// Builds the one-server request the same way as the loop in Initialize: it fills a missing
        /// URL, forces isUnity and repoints the shared request at that server. Returns an empty
        /// string if anything throws.
        /// </summary>
        private string GetSearchReq(CIServer ci)
        {
            string strMethodName = "MulitNodeSearchWrapper:GetSearchReq";
            string tmpSearchReq = string.Empty;
            try
            {
                if (string.IsNullOrWhiteSpace(ci.cIServerURL))
                {
                    ci.cIServerURL = $"http://{ ci.hostName}:{ ci.basePort}";
                }
                getLogger().DebugLvl(strMethodName, 1, "URL populated in search reqest [{0}]]", ci.cIServerURL);
                //For multinode scenario, the other cisevers will join the same cloud and will be displayed
                //as CI servers, hence we are forcefull marking it as unity.
                ci.isUnity = true;
                List<CIServer> l = new List<CIServer>();
                l.Add(ci);
                this.inputCVSearchReq.listOfCIServer = l;
                tmpSearchReq = XMLEncoder.encode(this.inputCVSearchReq);
                getLogger().DebugLvl(strMethodName, 4, "Search request [{0}]", tmpSearchReq);
            }
            catch (Exception ex)
            {
                getLogger().logException(strMethodName, ex);
            }




            return tmpSearchReq;
        }
        #endregion

        #region PrivateClass

        /// <summary>
        /// Per-node paging state: the node's one-server request and hit count, plus an offset
        /// cursor guarded by its own lock.
        /// </summary>
        private class SearchInfoObject
        {
            private string searchRequest;
            private long currentOffset;
            private int nodeIndex;
            private int limit;
            private long totalHits;
            bool isSearchCompleted;
            private CIServer ciServer;
            private object lckObj;
            public bool IsSearchCompleted { get { return isSearchCompleted; } }

            public SearchInfoObject(string isearchReq, int inodeIndex, int ilimit, long itotalHits, CIServer iciServer)
            {
                this.searchRequest = isearchReq;
                this.limit = ilimit;
                this.nodeIndex = inodeIndex;
                this.totalHits = itotalHits;
                this.currentOffset = 0;
                isSearchCompleted = false;
                this.ciServer = iciServer;
                this.lckObj = new object();
            }

            public string SearchRequest
            {
                get { return this.searchRequest; }
            }

            public int NodeIndex
            {
                get { return this.nodeIndex; }
            }

            public long TotalHits
            {
                get { return this.totalHits; }
            }

            public CIServer CiServer { get { return this.ciServer; } }

            public long CurrentOffset
            {
                get { return this.currentOffset; }
            }

            /// <summary>
            /// Returns the current cursor and advances it by limit. Completion is flagged as soon
            /// as the cursor reaches the hit count, so the call that hands out the last page also
            /// sets the flag. With limit 100 and 250 hits it returns 0, 100 and 200, then -1.
            /// </summary>
            public long GetNextOffset()
            {
                long currOffset = -1;
                string strMethodName = "SearchInfoObject:GetNextOffset()";
                string tmpThrdName = Thread.CurrentThread.Name ?? "MainThread";
                lock (lckObj)
                {
                    if (isSearchCompleted)
                    {
                        getLogger().DebugLvl(strMethodName, 1, " Search complete flag is set. CurentOffset [{0}], totalCount [{1}]", currentOffset, totalHits);
                        currOffset = -1;
                    }
                    else
                    {
                        if (currentOffset < totalHits)
                        {
                            currOffset = currentOffset;
                            currentOffset = currentOffset + limit;
                        }
                        if (currentOffset >= totalHits)
                        {
                            getLogger().DebugLvl(strMethodName, 1, " Current Offset have reached total count, consecutive call will be returned with -1 as offset. CurentOffset [{0}], totalCount [{1}]", currentOffset, totalHits);
                            isSearchCompleted = true;

                        }
                    }
                }

                getLogger().DebugLvl(strMethodName, 3, " Returning Offset [{0}] to thread [{1}]", currOffset, string.IsNullOrEmpty(tmpThrdName) ? "anonymous" : tmpThrdName);
                return currOffset;
            }

        }

        /// <summary>
        /// Returned by value; a default instance has isValid false, which GetSearchItems treats as
        /// nothing left to fetch.
        /// </summary>
        private struct Offset
        {
            public long offset;
            public int nodeIndex;
            public bool isValid;
        }
        #endregion
    }
}
