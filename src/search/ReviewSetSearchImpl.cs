/*
 * Runs searches against per-review-set search cores and builds the requests those searches need.
 * Data-contract requests are converted to message form and forced into dashboard mode. Each
 * message request then has archive-type and client filter groups appended, and must pass a
 * validity check requiring a non-empty container or review-set filter. The container ID is
 * resolved from that filter, and the search is refused if the container is pending migration or
 * has no servers. A lock-guarded static cache maps container IDs to their cloud servers and a "My
 * ReviewSet" flag. That cache backs server lookup, request builders and core-name resolution for
 * other callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CvEntitiesMsg;
using DM2WebDB;
using DM2WebLib.Utils;
using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2WebLib.DB.DataSource;
using com.pelvevel.biz.common;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.search.CustomMapper;
using com.pelvevel.biz.security;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Search implementation for review-set cores: the instance members run and validate searches,
    /// and the static members build requests and resolve which servers and core a container uses.
    /// </summary>
    public class ReviewSetSearchImpl : SearchImpl
    {
        #region Public Fields

        /// <summary>
        /// Reviewset name prefix
        /// </summary>
        public const string REVIEWSET_NAME_PREFIX = "rscore";

        #endregion

        #region Protected Functions

        /// <summary>
        /// Succeeds only when the user information in the request can be expanded and a login
        /// request can then be built from it; the login type produced by the second step is not
        /// used. DoSearch calls this but ignores its result.
        /// </summary>
        protected override bool prepareForSearch(CVSearchReq req)
        {
            // Stops before building the login request when expansion fails, so buildLoginRequest
            // only ever sees expanded user information.
            if (!ExpandUserInfo(req.userInformation))
                return false;

            DM2WebLib.Utils.SearchLoginType loginType;

            return buildLoginRequest(req, out loginType) != null;
        }

        /// <summary>
        /// Get the search criteria
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        protected override BaseSearchCriteria GetSearchCriteria(SiteMode mode)
        {
            // The site mode is ignored: every mode gets a Solr review-set criteria object.
            return new SolrReviewsetSearchCriteria();
        }


        #endregion

        #region Methods

        /// <summary>
        /// This function does the actual search. It returns a valid response
        /// PRECONDITION: msgSearchReq is not null
        /// </summary>
        /// <param name="msgSearchReq">Request message</param>
        /// <returns>CVSearchResp</returns>
        protected virtual DM2ContentIndexingDataContract.CVSearchResp DoSearch(CVSearchReq msgSearchReq)
        {
            // The opname tags the timing log and any conversion error so they can be traced to
            // this method.
            string opname = "ReviewSetSearchImpl:DoSearch";

            DM2ContentIndexingDataContract.CVSearchResp resp = new DM2ContentIndexingDataContract.CVSearchResp();
            List<DM2ContentIndexingDataContract.Error> lErrorList = new List<DM2ContentIndexingDataContract.Error>();

            // Execute the query and convert the results to CVSearchResp format

            CVSearchResp res = this.Search(msgSearchReq);

            // The timer wraps only the type conversion, so its logged duration excludes the search
            // itself.
            object o = null;
            using (new global::com.pelvevel.biz.common.TimerLog(GlobalInitializer.getLogger(), opname, 2, "Conversion of search response to data contract namespace", true))
            {
                o = GenericConverter.Convert(res, typeof(CVSearchResp), typeof(DM2ContentIndexingDataContract.CVSearchResp));
            }

            // A null or wrongly typed conversion result yields an empty data-contract response
            // carrying a single 9212 error instead of throwing.
            if (o == null || !(o is DM2ContentIndexingDataContract.CVSearchResp))
            {
                lErrorList.Add(global::com.pelvevel.biz.common.utils.AddError(9212, "Error while converting the Response object to dataContract object", opname));
                resp.errList = lErrorList;
                return resp;
            }

            resp = o as DM2ContentIndexingDataContract.CVSearchResp;
            return resp;
        }

        /// <summary>
        /// The goal of this function is to fetch the results for restore. The difference between a normal fetch and restore usecase
        /// is that in case of restore we are also making sure that the transaction is not marked as failed and delete is not in progress for the document.
        /// </summary>
        /// <param name="msgSearchReq">Data contract of search request.</param>
        /// <returns>Search response</returns>
        public virtual DM2ContentIndexingDataContract.CVSearchResp FetchItemsForRestore(CVSearchReq msgSearchReq)
        {
            // Restore fetches run the same search path as ordinary fetches; only the post-check
            // below differs.
            var resp = DoSearch(msgSearchReq);

            // Acts on the converted response after the search, so the restore rules apply to the
            // items already fetched.
            IndexUtil.EnsureRestorability(resp);

            return resp;
        }

        /// <summary>
        /// This is the data contract interface for search. This function wraps the request and response in DataContract format.
        /// </summary>
        /// <param name="searchReq">Data contract of search request.</param>
        /// <returns>Search response</returns>
        public override DM2ContentIndexingDataContract.CVSearchResp Search(DM2ContentIndexingDataContract.CVSearchReq searchReq)
        {
            // Converts the request to message form, runs it, and converts the result back,
            // reporting each failure as an error in the response instead of throwing.
            string opname = "ReviewSetSearchImpl:Search(DC)";

            DM2ContentIndexingDataContract.CVSearchResp resp = new DM2ContentIndexingDataContract.CVSearchResp();
            List<DM2ContentIndexingDataContract.Error> lErrorList = new List<DM2ContentIndexingDataContract.Error>();

            // A null request is rejected with error 1001 before any conversion work.
            if (searchReq == null)
            {
                lErrorList.Add(global::com.pelvevel.biz.common.utils.AddError(1001, "Search Request is null", opname));
                resp.errList = lErrorList;
                return resp;
            }

            object o = GenericConverter.Convert(searchReq, typeof(DM2ContentIndexingDataContract.CVSearchReq), typeof(DM2ContentIndexingMsg.CVSearchReq));

            if (o == null || !(o is DM2ContentIndexingMsg.CVSearchReq))
            {
                lErrorList.Add(global::com.pelvevel.biz.common.utils.AddError(9212, "Error while converting the request object to Msg object", opname));
                resp.errList = lErrorList;
                return resp;
            }

            DM2ContentIndexingMsg.CVSearchReq msgSearchReq = o as DM2ContentIndexingMsg.CVSearchReq;
            // Every data-contract search is forced into dashboard mode, whatever mode the caller
            // set.
            msgSearchReq.mode = SiteMode.DASHBOARD;
            return DoSearch(msgSearchReq);
        }

        /// <summary>
        /// The returnQuery argument is not forwarded: true is always passed, so the query text is
        /// always produced. Whether the search also runs is left to executeSearch.
        /// </summary>
        public override void Search(DM2ContentIndexingMsg.CVSearchReq req, Boolean returnQuery, bool executeSearch,ref String query, ref CVSearchResp searchResp, bool cacheQueryBuilder = false, string queryBuilderCacheKey = "")
        {
            searchResp =  DoSearch(req, true, executeSearch, ref query, cacheQueryBuilder, queryBuilderCacheKey);
        }

        public override CVSearchResp Search(CVSearchReq req)
        {
            // With returnQuery false the criteria run their default search and the query string
            // stays empty.
            string query = String.Empty;
            return DoSearch(req, false, false,ref query);
        }

        /// <summary>
        /// Search order: filter expansion, validity check, security check, login preparation,
        /// server resolution, and only then query building. A failed check returns a response
        /// holding just the error. A failed server check returns the errors EnsureCIServer added,
        /// with no searchRequest set.
        /// </summary>
        protected CVSearchResp DoSearch(CVSearchReq req, Boolean returnQuery, bool executeSearch, ref string query, bool cacheQueryBuilder = false, string queryBuilderCacheKey = "")
        {
            // dump the search request for debug purposes
            if (VERBOSE)
            {
                GlobalInitializer.getLogger().DebugLvl("ReviewSetSearchImpl:Search", 5, "Search Request received : [{0}]", global::com.pelvevel.biz.common.utils.EncodeWrapper(req));
            }

            // Runs before validation because it must cope with null or incomplete requests; it
            // appends filter groups, so validation sees the expanded request.
            PreProcessSearchRequest(req);
            var response = new CVSearchResp();

            string error;
            // Error code 10061 marks a structurally invalid request, for example one with no
            // non-empty container filter.
            if (!CheckBasicValidity(req, out error))
            {
                GlobalInitializer.getLogger().DebugLvl("ReviewSetSearchImpl:Search", 1, error);
                AddSearchResponseError(error, 10061, response);
                return response;
            }

            if (!CheckSecurity(req, out error))
            {
                GlobalInitializer.getLogger().DebugLvl("ReviewSetSearchImpl:Search", 1, error);
                AddSearchResponseError(error, 3012, response);
                return response;
            }

            // The boolean result is not checked; the search continues even if login preparation
            // fails.
            prepareForSearch(req);

            // Also fills req.listOfCIServer when it is empty, so the criteria built below receive
            // the servers of the resolved container.
            if (EnsureCIServer(req, response))
            {
                // The criteria object is stored in an instance field and replaced on each search,
                // so it holds state from the latest call only.
                baseSearchCriteria = new SolrReviewsetSearchCriteria();
                baseSearchCriteria.init(req);
                if (returnQuery)
                {
                    query = baseSearchCriteria.InitiateSearch(executeSearch, cacheQueryBuilder, queryBuilderCacheKey);
                }
                else
                    baseSearchCriteria.InitiateSearch();
                // The criteria's response replaces the local one, so it is the criteria's response
                // that is returned.
                response = baseSearchCriteria.SearchResponse;
                response.searchRequest = req;
            }

            // dump the search response for debug purposes

            if (VERBOSE)
            {
                GlobalInitializer.getLogger().DebugLvl("ReviewSetSearchImpl:Search", 5, "Search Response sent : [{0}]", global::com.pelvevel.biz.common.utils.EncodeWrapper(response));
            }

            return response;
        }

        /// <summary>
        /// Appends extra AND-joined groups to commonFilter based on the first galaxy filter and
        /// forces the first common group's operator to AND. Each call appends new groups, so
        /// processing one request twice adds duplicate groups.
        /// </summary>
        public static void PreProcessSearchRequest(CVSearchReq request)
        {
            // Requests without a galaxy filter or a common filter are left unchanged.
            if (request == null || request.advSearchGrp == null || request.advSearchGrp.galaxyFilter == null || request.advSearchGrp.galaxyFilter.Count == 0 ||
                request.advSearchGrp.commonFilter == null || request.advSearchGrp.commonFilter.Count == 0)
                return;

            // Mail archives are narrowed to the email application types, matching any one of them
            // through the OR operator inside the APPTYPE field.
            if (request.advSearchGrp.galaxyFilter[0].applicationType == CVSearchType.MAILARCHIVE)
            {
                request.advSearchGrp.commonFilter[0].interGroupOP = IRBooleanOperator.OP_AND;
                CVSearchGroup cvSearchGroup = new CVSearchGroup()
                {
                    interGroupOP = IRBooleanOperator.OP_AND,
                    filter = new CVSearchFilter()
                };
                cvSearchGroup.filter.filters = new List<FieldValue>();
                Value valueEmailApp = new Value();
                valueEmailApp.values = Utilities.EmailAppTypesList.Select(e => e.ToString()).ToList();
                cvSearchGroup.filter.filters.Add(new FieldValue { field = "APPTYPE", fieldValues = valueEmailApp, intraFieldOp = IRBooleanOperator.OP_OR });

                request.advSearchGrp.commonFilter.Add(cvSearchGroup);
            }
            else if (request.advSearchGrp.galaxyFilter[0].applicationType == CVSearchType.FSARCHIVE)
            {
                request.advSearchGrp.commonFilter[0].interGroupOP = IRBooleanOperator.OP_AND;
                CVSearchGroup cvSearchGroup = new CVSearchGroup()
                {
                    interGroupOP = IRBooleanOperator.OP_AND,
                    filter = new CVSearchFilter()
                };
                cvSearchGroup.filter.filters = new List<FieldValue>();
                Value valueFileApp = new Value();
                valueFileApp.values = (Utilities.FileAppTypesList.Select(e => e.ToString()).ToList());
                cvSearchGroup.filter.filters.Add(new FieldValue { field = "APPTYPE", fieldValues = valueFileApp, intraFieldOp = IRBooleanOperator.OP_OR });

                request.advSearchGrp.commonFilter.Add(cvSearchGroup);
            }

            // Independent of the archive branches, so a mail archive limited to clients gains both
            // an APPTYPE group and a CLIENTID group.
            if (request.advSearchGrp.galaxyFilter[0].clients != null && request.advSearchGrp.galaxyFilter[0].clients.Count>0)
            {
                request.advSearchGrp.commonFilter[0].interGroupOP = IRBooleanOperator.OP_AND;
                CVSearchGroup cvSearchGroup = new CVSearchGroup()
                {
                    interGroupOP = IRBooleanOperator.OP_AND,
                    filter = new CVSearchFilter()
                };
                cvSearchGroup.filter.filters = new List<FieldValue>();
                Value value = new Value();
                // Client IDs of zero or less are dropped; if every client is dropped, the CLIENTID
                // group is still added with an empty value list.
                value.values = request.advSearchGrp.galaxyFilter[0].clients
                                    .Where(c => c.clientId > 0)
                                    .Select(c => c.clientId.ToString())
                                    .ToList();
                cvSearchGroup.filter.filters.Add(new FieldValue { field = "CLIENTID", fieldValues = value, intraFieldOp = IRBooleanOperator.OP_OR });

                request.advSearchGrp.commonFilter.Add(cvSearchGroup);
            }
        }

        /// <summary>
        /// Requires a first common group with filters, and a container or review-set filter among
        /// them that carries at least one value. The first such filter decides the outcome. For
        /// filters [contid with no values, CONTAINER_ID with "7"], the result is false because
        /// contid comes first.
        /// </summary>
        protected bool CheckBasicValidity(CVSearchReq req, out string error)
        {
            error = null;
            if (req == null)
            {
                error = "Search request is null";
                GlobalInitializer.getLogger().DebugLvl("ReviewSetSearchImpl:CheckBasicValidity", 1, error);
                return false;
            }

            if (req.advSearchGrp == null)
            {
                error = "Search request does not contain advSearchGrp";
                GlobalInitializer.getLogger().DebugLvl("ReviewSetSearchImpl:CheckBasicValidity", 1, error);
                return false;
            }

            if (req.advSearchGrp.commonFilter == null || req.advSearchGrp.commonFilter.Count == 0)
            {
                error = "Search request does not contain common-filter";
                GlobalInitializer.getLogger().DebugLvl("ReviewSetSearchImpl:CheckBasicValidity", 1, error);
                return false;
            }

            if (req.advSearchGrp.commonFilter[0].filter == null || req.advSearchGrp.commonFilter[0].filter.filters == null ||
                req.advSearchGrp.commonFilter[0].filter.filters.Count == 0)
            {
                error = "Search request does not contain filters defined in common-filter";
                GlobalInitializer.getLogger().DebugLvl("ReviewSetSearchImpl:CheckBasicValidity", 1, error);
                return false;
            }

            CVSearchGroup commonGroup = req.advSearchGrp.commonFilter[0];

            if (commonGroup.filter == null || commonGroup.filter.filters == null || commonGroup.filter.filters.Count == 0)
            {
                error = "Search request common-filter does not contain groups";
                GlobalInitializer.getLogger().DebugLvl("ReviewSetSearchImpl:CheckBasicValidity", 1, error);
                return false;
            }

            bool bContFilterPresent = false;

            // Filters on other fields are skipped, so their order does not matter; only matching
            // container or review-set filters count.
            foreach (FieldValue f in commonGroup.filter.filters)
            {
                if ((f.field != "contid") &&
                    (f.field != "CONTAINER_ID") &&
                    (f.field != FilterConstants.ReviewsetID.ToString()))
                {
                    continue;
                }

                if (f.fieldValues != null && f.fieldValues.values != null && f.fieldValues.values.Count > 0)
                {
                    bContFilterPresent = true;
                    // Returns as soon as a matching filter has values, without checking any later
                    // filters.
                    return true;
                }

                error = "Search request does not contain review-set-ID";
                GlobalInitializer.getLogger().DebugLvl("ReviewSetSearchImpl:CheckBasicValidity", 1, error);
                return false;
            }

            // Reached only when no filter names the container or review set, which yields false
            // with error still null.
            return bContFilterPresent;
        }

        /// <summary>
        /// Accepts every request and leaves error null, so DoSearch's 3012 branch is not reached
        /// with this implementation.
        /// </summary>
        protected bool CheckSecurity(CVSearchReq req, out string error)
        {
            error = null;
            return true;
        }

        /// <summary>
        /// The errors written into the temporary response are discarded, so callers of this
        /// override see only the boolean result; clientIdList is ignored.
        /// </summary>
        protected override bool ensureCIServer(CVSearchReq req, List<int> clientIdList = null)
        {
            return EnsureCIServer(req, new CVSearchResp());
        }

        /// <summary>
        /// Resolves the container ID from the request, rejects containers pending migration (4517),
        /// and fills the request's server list when it is empty. The search is also rejected (4518)
        /// if no servers are found. Errors go into resp, and the return value is false on either
        /// rejection.
        /// </summary>
        protected bool EnsureCIServer(CVSearchReq req, CVSearchResp resp)
        {
            // Call common code to set list of servers
            int rsid = GetReviewsetId(req);

            string error = null;
            bool retVal = true;

            // If reviewset is pending migration, dont allow to search
            if (new dmContainer().isMigrationPending(rsid))
            {
                error = String.Format("Review Set with ID [{0}] is pending migration.", rsid);
                AddSearchResponseError(error, 4517, resp);
                GlobalInitializer.getLogger().DebugLvl("ReviewSetSearchImpl:EnsureCIServer", 1, error);
                retVal = false;
            }
            else
            {
                // A server list already present in the request is kept, so callers can target
                // specific servers and skip the cache lookup.
                if (req.listOfCIServer == null || req.listOfCIServer.Count == 0)
                {
                    req.listOfCIServer = GetServersForContainer(rsid);
                }

                if (req.listOfCIServer == null || req.listOfCIServer.Count == 0)
                {
                    error = String.Format("No analytics engine found with review set role enabled for container with id [{0}]", rsid);
                    AddSearchResponseError(error, 4518, resp);
                    GlobalInitializer.getLogger().DebugLvl("ReviewSetSearchImpl:EnsureCIServer", 1, error);
                    retVal = false;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Converts the request to message form first; if conversion does not yield a message
        /// request, the overload below receives null and returns 0.
        /// </summary>
        public static int GetReviewsetId(DM2ContentIndexingDataContract.CVSearchReq req)
        {
            return GetReviewsetId(
                GenericConverter.Convert(req,
                                         typeof(DM2ContentIndexingDataContract.CVSearchReq),
                                         typeof(DM2ContentIndexingMsg.CVSearchReq)) as
                                                                                    DM2ContentIndexingMsg.CVSearchReq);
        }

        /// <summary>
        /// Returns 0 when no container can be resolved. A CONTAINER_ID or contid filter takes
        /// priority over CONTAINER_GUID. A found GUID filter is removed, and when it has a value, a
        /// CONTAINER_ID filter holding the resolved ID is appended. So a request with
        /// CONTAINER_GUID "g" ends up with CONTAINER_ID set to the ID the database returns for "g".
        /// </summary>
        public static int GetReviewsetId(DM2ContentIndexingMsg.CVSearchReq req)
        {
            int containerId = 0;

            try
            {
                //internal validations...

                if (req == null)
                    return 0;

                if (req.advSearchGrp == null)
                    return 0;

                if (req.advSearchGrp.commonFilter == null)
                    return 0;

                if (req.advSearchGrp.commonFilter.Count == 0)
                    return 0;

                if (req.advSearchGrp.commonFilter[0] == null)
                    return 0;

                if (req.advSearchGrp.commonFilter[0].filter == null)
                    return 0;

                if (req.advSearchGrp.commonFilter[0].filter.filters == null)
                    return 0;

                if (req.advSearchGrp.commonFilter[0].filter.filters.Count == 0)
                    return 0;

                // A null first filter ends the lookup even if later filters hold the container ID.
                if (req.advSearchGrp.commonFilter[0].filter.filters[0] == null)
                    return 0;

                FieldValue f = req.advSearchGrp.commonFilter[0].filter.filters.Where(f=>f.field.Equals("CONTAINER_ID") || f.field.Equals("contid")).FirstOrDefault();

                bool containerGuidFound = false;

                if (f == null)
                {
                    f = req.advSearchGrp.commonFilter[0].filter.filters.Where(f=>f.field.Equals("CONTAINER_GUID")).FirstOrDefault();
                    containerGuidFound = f != null;
                    // The GUID filter is removed even if it has no values, in which case no
                    // CONTAINER_ID filter replaces it.
                    if(containerGuidFound)
                        req.advSearchGrp.commonFilter[0].filter.filters.Remove(f);
                }

                if (f != null && f.fieldValues != null && f.fieldValues.values != null && f.fieldValues.values.Count > 0)
                {
                    // Only the first value is used; for contid values ["12","15"] the result is
                    // 12.
                    string containerIdStr = f.fieldValues.values[0];

                    //container guid was in search request..get the id from guid...

                    if (containerGuidFound)
                    {
                        containerId =  new dmContainer().GetContainerId(containerIdStr);

                        FieldValue fContId = new FieldValue()
                                             {
                                                 field = "CONTAINER_ID"
                                             };

                        fContId.fieldValues = new Value();
                        fContId.fieldValues.values = new List<string>();
                        fContId.fieldValues.values.Add(containerId.ToString());
                        req.advSearchGrp.commonFilter[0].filter.filters.Add(fContId);
                    }
                    else if (!int.TryParse(containerIdStr, out containerId))
                    {
                        containerId = 0;
                    }
                }
            }
            finally
            {
                // The finally block logs every outcome of zero or less, including the early
                // returns for incomplete requests.
                if (containerId <= 0)
                {
                    GlobalInitializer.getLogger().DebugLvl("ReviewSetSearchImpl::GetReviewsetId", 1, "Review set id not found in input search request.");
                }
            }

            return containerId;
        }

        /// <summary>
        /// Get the empty search request
        /// </summary>
        /// <param name="containerId"></param>
        /// <returns></returns>
        public static CVSearchReq GetEmptySearchReq(int containerId)
        {
            CVSearchReq searchReqMsg = new CVSearchReq();

            //reviewsetid to get
            int rsid = containerId;

            FieldValue fReviewsetId = new FieldValue()
                                      {
                                          field = "CONTAINER_ID"
                                      };

            fReviewsetId.fieldValues = new Value();
            fReviewsetId.fieldValues.values = new List<string>();
            fReviewsetId.fieldValues.values.Add(rsid.ToString());


            //frame the search filter
            CVSearchGroup searchgrp = new CVSearchGroup()
                                      {
                                          interGroupOP = IRBooleanOperator.OP_AND,
                                          filter = new CVSearchFilter()
                                      };

            searchgrp.filter = new CVSearchFilter();
            searchgrp.filter.filters = new List<FieldValue>();
            //reviewsetId should be the first filter in the search request.
            searchgrp.filter.filters.Add(fReviewsetId);

            searchReqMsg.advSearchGrp = new CvAdvancedSearchGroup();
            searchReqMsg.advSearchGrp.commonFilter = new List<CVSearchGroup>();
            searchReqMsg.advSearchGrp.commonFilter.Add(searchgrp);

            //get the review set list of cis
            searchReqMsg.listOfCIServer = GetServersForContainer(containerId);

            return searchReqMsg;
        }

        /// <summary>
        /// Get the search request based on doc id and container id, without any clientid condition
        /// </summary>
        /// <param name="documentIds"></param>
        /// <param name="containerId"></param>
        /// <returns></returns>
        public static CVSearchReq GetSearchRequest(IList<string> documentIds, int containerId, bool searchDocIdsOnTurboGuidFieldAlso = false)
        {
            if (documentIds == null || documentIds.Count() == 0)
                return null;

            CVSearchReq searchReqMsg = new CVSearchReq();

            FieldValue fDocId = new FieldValue()
                                {
                                    field = "CONTENTID"
                                };

            fDocId.fieldValues = new Value();
            fDocId.fieldValues.values = new List<string>();
            if(searchDocIdsOnTurboGuidFieldAlso)
            {
                // The group type lets the criteria match the IDs against the turbo GUID field as
                // well as CONTENTID.
                fDocId.groupType = SolrReviewsetSearchCriteria.ContentIDOrTurboGuidGroupType;
            }


            // IDs are copied as given; duplicates are kept and are also counted in the page size.
            foreach(string docId in documentIds)
            {
                fDocId.fieldValues.values.Add(docId);
            }

            FieldValue fReviewsetId = new FieldValue()
                                      {
                                          field = "CONTAINER_ID"
                                      };

            fReviewsetId.fieldValues = new Value();
            fReviewsetId.fieldValues.values = new List<string>();
            fReviewsetId.fieldValues.values.Add(containerId.ToString());

            //frame the search filter
            CVSearchGroup searchgrp = new CVSearchGroup()
                                      {
                                          interGroupOP = IRBooleanOperator.OP_AND,
                                          filter = new CVSearchFilter()
                                      };

            searchgrp.filter = new CVSearchFilter();
            searchgrp.filter.filters = new List<FieldValue>();
            searchgrp.filter.filters.Add(fReviewsetId);
            searchgrp.filter.filters.Add(fDocId);
            searchgrp.filter.interFilterOP = IRBooleanOperator.OP_AND;

            searchReqMsg.advSearchGrp = new CvAdvancedSearchGroup();
            searchReqMsg.advSearchGrp.commonFilter = new List<CVSearchGroup>();
            searchReqMsg.advSearchGrp.commonFilter.Add(searchgrp);

            searchReqMsg.searchProcessingInfo = new SearchProcessingInfo()
                                                {
                                                    pageSize = (uint)documentIds.Count(),
                                                    resultOffset = 0
                                                };


            // User identity comes from the logged-in user first and falls back to the container
            // owner from the database.
            UserEntity userEntity = null;

            LogInInfo.GetLoggedInUserInfo(out userEntity);

            if (userEntity != null && !string.IsNullOrEmpty(userEntity.userGUID))
            {
                searchReqMsg.userInformation = new UserInfo() {userGuid = userEntity.userGUID};
            }
            else
            {
                var container = new dmContainer().GetCloudInfo(containerId);
                if (container != null && container.ownerInfo != null && !string.IsNullOrEmpty(container.ownerInfo.userGuid))
                {
                    searchReqMsg.userInformation = new UserInfo() {userGuid = container.ownerInfo.userGuid};
                }
            }

            // A missing user is only logged as an error; the request is still returned without
            // user information.
            if (searchReqMsg.userInformation == null || string.IsNullOrEmpty(searchReqMsg.userInformation.userGuid))
            {
                GlobalInitializer.getLogger().Error("Container::GetSearchRequest", "Unable to populate user info in search request to fetch items from review set core.");
            }

            GlobalInitializer.getLogger().DebugLvl("Container::GetSearchRequest", 5, "Created SearchRequest for {0} content ids for container {1}", fDocId.fieldValues.values.Count, containerId);

            return searchReqMsg;
        }

        /// <summary>
        /// Servers with the review-set role across all clouds, without filtering by cloud ID.
        /// </summary>
        public static List<CIServer> AllServers
        {
            get
            {
                return AnalyticsEngineImpl.GetServers("Review Set");
            }
        }

        /// <summary>
        /// Public form of the cloud-filtered lookup; GetServers below makes the same call for this
        /// class and subclasses.
        /// </summary>
        public static List<CIServer> GetServersForCloud(int cloudId)
        {
            return AnalyticsEngineImpl.GetServers("Review Set", cloudId);
        }

        protected static List<CIServer> GetServers(int cloudId)
        {
            return AnalyticsEngineImpl.GetServers("Review Set", cloudId);
        }

        /// <summary>
        /// Cached per-container data: its ID, whether it is the user's "My ReviewSet" container,
        /// and the servers of its cloud.
        /// </summary>
        protected class ContainerInfo
        {
            private int m_containerId;
            private bool m_isMyReviewset;
            private List<CIServer> m_servers;

            public ContainerInfo(int containerId, bool isMyReviewset, List<CIServer> servers)
            {
                this.m_containerId = containerId;
                this.m_isMyReviewset = isMyReviewset;
                this.m_servers = servers;
            }

            public int ContainerId => this.m_containerId;
            public bool IsMyReviewset => this.m_isMyReviewset;

            /// <summary>
            /// The hash is the container ID itself.
            /// </summary>
            public override int GetHashCode()
            {
                return m_containerId;
            }

            public List<CIServer> IndexingServers => this.m_servers;
        }

        /// <summary>
        /// Every read and write of the container cache below takes this lock.
        /// </summary>
        private static volatile object g_reviewSetServerLock = new object();

        /// <summary>
        /// Container-to-info cache; containers without a cloud ID are not stored, so their lookup
        /// is repeated on every call.
        /// </summary>
        protected static volatile Dictionary<int, ContainerInfo> g_reviewsetToServer = new Dictionary<int, ContainerInfo>();

        /// <summary>
        /// Returns the cached servers for the container, or null when its cloud information cannot
        /// be found. If the first server belongs to the cloud of ReviewSetIndexStore, that
        /// service's status is checked and it is started before the list is returned.
        /// </summary>
        public static List<CIServer> GetServersForContainer(int containerId)
        {
            GlobalInitializer.getLogger().DebugLvl("ReviewSetSearchImpl::GetServersForContainer", 2, "Retrieving rsolr cloud-info for containerid: [{0}]", containerId);
            ContainerInfo info = GetContainerInfo(containerId);
            if (info == null)
            {
                GlobalInitializer.getLogger().DebugLvl("ReviewSetSearchImpl::GetServersForContainer", 1, "Could not get any cloud-info for containerid: [{0}]", containerId);
            }

            var servers = info?.IndexingServers;
            bool isEmptyServerList = servers == null || servers.Count == 0;
            // An empty result is logged at level 1 so it shows at lower verbosity than a normal
            // lookup at level 3.
            int debugLevel = isEmptyServerList ? 1 : 3;

            GlobalInitializer.getLogger().DebugLvl("ReviewSetSearchImpl::GetServersForContainer", debugLevel, "Got [{0}] servers for containerId: [{1}] with cloudid: [{2}]", servers == null ? 0 : servers.Count, containerId, isEmptyServerList ? 0 : servers[0].cloudID);
            if (servers != null && servers.Count > 0 && servers[0].cloudID == ReviewSetIndexStore.CloudId)
            {
                ReviewSetIndexStore.CheckStatusAndStartService();
            }
            return servers;
        }

        /// <summary>
        /// Double-checked cache lookup: a quick locked check, then a second check under the lock
        /// before loading, so two threads missing together load a container only once. A container
        /// with no cloud ID gets one from checkAndEnsureCloudForReviewSet when that succeeds. Null
        /// is returned, uncached, when no cloud can be established.
        /// </summary>
        protected static ContainerInfo GetContainerInfo(int containerId)
        {
            ContainerInfo info = null;

            bool cached;
            lock (g_reviewSetServerLock)
                cached = g_reviewsetToServer.ContainsKey(containerId);

            if (!cached)
            {
                lock (g_reviewSetServerLock)
                {
                    if (!g_reviewsetToServer.ContainsKey(containerId))
                    {
                        // The database read happens while the lock is held, so other cache lookups
                        // wait for it.
                        var dbCloudInfo = new dmContainer().GetCloudInfo(containerId);

                        bool cloudIdExists = false;
                        if (dbCloudInfo != null)
                        {
                            cloudIdExists = dbCloudInfo.cloudId > 0;
                            if (!cloudIdExists)
                            {
                                DM2ContentIndexingDataContract.Container plbContainer = new DM2ContentIndexingDataContract.Container
                                                            {
                                                                containerId = containerId,
                                                                containerGuid = dbCloudInfo.containerGuid
                                                            };
                                if (global::com.pelvevel.biz.common.utils.checkAndEnsureCloudForReviewSet(plbContainer))
                                {
                                    // Copies the cloud ID assigned through the container object
                                    // back into the database record so the server lookup below
                                    // uses it.
                                    dbCloudInfo.cloudId = plbContainer.cloudId;
                                    cloudIdExists = true;
                                }
                            }

                            if (cloudIdExists)
                            {
                                // The "My ReviewSet" flag is decided by an exact match on the
                                // container's name.
                                ContainerInfo containerInfo = info = new ContainerInfo(containerId, dbCloudInfo.containerName == "My ReviewSet", GetServers(dbCloudInfo.cloudId));
                                g_reviewsetToServer[containerId] = containerInfo;
                                return containerInfo;
                            }
                        }
                    }
                    else
                        info = g_reviewsetToServer[containerId];
                }
            }
            else
                lock (g_reviewSetServerLock)
                    info = g_reviewsetToServer[containerId];

            return info;
        }

        /// <summary>
        /// Check if container is my reviewset.
        /// </summary>
        /// <param name="containerId"></param>
        /// <returns></returns>
        public static bool CheckContainerMyReviewset(int containerId)
        {
            // Unknown containers, or those without a cloud, count as not "My ReviewSet".
            ContainerInfo info = GetContainerInfo(containerId);
            if (info != null)
                return info.IsMyReviewset;
            return false;
        }



        /// <summary>
        /// Gets the reviewset name for the container.
        /// </summary>
        /// <param name="containerId"></param>
        /// <returns></returns>
        public static String GetCoreName(int containerId)
        {
            // "My ReviewSet" containers share the core "myreviewsets"; any other container 42 maps
            // to "rscore42".
            return CheckContainerMyReviewset(containerId) ? "myreviewsets" : String.Format("{0}{1}", REVIEWSET_NAME_PREFIX, containerId);
        }
        #endregion
    }

}
