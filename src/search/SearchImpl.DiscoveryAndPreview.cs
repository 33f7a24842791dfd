/*
 * Prepares content-index search requests by running them through a chain of checks that change the
 * request in place, and builds preview-plus-content responses. GetDiscoveryCriteriaQuery and
 * prepareForSearch join user expansion, galaxy security, index-server lookup, query-parameter
 * cleanup and discovery-domain checks with &&, so the chain stops at the first step that returns
 * false. ensureDomainsForDiscovery can fill in discovery filters from a cached or freshly fetched
 * user and group list, and then attaches the domain map the filters need.
 * processLegalHoldSearchCriteria turns a legal hold number filter into a JOBID filter.
 * GetPreviewAndContent reads preview files and runs a content search in parallel, then merges
 * previews into the JSON docs by CONTENTID. The instance fields solrRole, requestType and
 * targetDict carry state between these steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using DM2WebLib.Utils;
using DM2ContentIndexingMsg;
using System.Data;
using DM2WebLib.Search;
using DM2WebDB;
using System.Threading.Tasks;
using DM2WebCache = DM2WebLib.DM2Cache.CacheImpl;
using static Pelvevel.InfoRetrieval.Constants;
using DM2ContentIndexingDataContract;
using ScriptDrivenAPI;
using com.pelvevel.biz.legacy;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using com.pelvevel.biz.queryanalyzer;
using com.pelvevel.biz.search;
using CloudServerType = AppMsg.CloudServerType;
using CVGalaxySecurityGroup = DM2ContentIndexingMsg.CVGalaxySecurityGroup;
using CVSearchGroup = DM2ContentIndexingMsg.CVSearchGroup;
using CVSearchReq = DM2ContentIndexingMsg.CVSearchReq;
using CVSimpleSearchResp = DM2ContentIndexingMsg.CVSimpleSearchResp;
using CommonDataItem = DM2ContentIndexingMsg.CommonDataItem;
using CvAdvancedSearchGroup = DM2ContentIndexingMsg.CvAdvancedSearchGroup;
using FieldValue = DM2ContentIndexingMsg.FieldValue;
using IRBooleanOperator = DM2ContentIndexingMsg.IRBooleanOperator;
using SearchParameters = DM2ContentIndexingMsg.SearchParameters;
using SearchProcessingInfo = DM2ContentIndexingMsg.SearchProcessingInfo;
using SiteMode = DM2ContentIndexingMsg.SiteMode;
using Value = DM2ContentIndexingMsg.Value;
using SearchType = DM2ContentIndexingMsg.SearchType;

namespace com.pelvevel.biz.search
{
    public partial class SearchImpl
    {
        /// <summary>
        /// Returns the query string built by the central-index criteria object for the request. Any
        /// failed preparation step raises "Search preparation failed", and every exception is
        /// logged and rethrown, so a value is returned only on success.
        /// </summary>
        public string GetDiscoveryCriteriaQuery(CVSearchReq req)
        {
            string retVal = null;

            try
            {

                // The out parameter of ensureGalaxySecurity replaces this list, so its starting
                // contents are not used.
                var appIdList = new List<int>();

                //Moving setting the solr role to AppType as an exception for classic search engine providers. 
                //Hold CONSTANT "InfoRetrieval.SearchEngineRequestHandlerV1" is being used instead of Pelvevel.InfoRetrieval.Constants.CIEngineRole.EdgeRole for backward compatibility
                if (this.ExpandUserInfo(req.userInformation) && this.ensureGalaxySecurity(req, out appIdList) && this.ensureDomainsForDiscovery(req) && (req != null) && ((req.advSearchGrp?.galaxyFilter?.Count > 0) && (req.listOfCIServer?.Count > 0)))
                {
                    // The role is decided from the first app ID of the first galaxy filter only.
                    int appId = req.advSearchGrp.galaxyFilter[0].appIdList[0];
                    // solrRole is an instance field, so the role stays set on this object after
                    // the call returns.
                    solrRole = SearchUtils.GetRoleName(appId);
                    // When the role is the classic V1 handler and the first server is of Search
                    // type, the subclient's app type is looked up so it can be logged next to the
                    // chosen role.
                    if (solrRole == InfoRetrieval.SearchEngineRequestHandlerV1 && (req.listOfCIServer[0].serverType == CloudServerType.Search))
                    {
                        int appType = new dmClient().GetAppTypeForSubClient(appId);
                        solrRole = InfoRetrieval.SearchEngineRequestHandlerV1;
                        GlobalInitializer.getLogger().DebugLvl("SearchImpl:GetDiscoveryCriteriaQuery", 2, $"Subclient [{appId}] server is of type classic searchengine, Deciding the role as [{solrRole}] based on appType [{appType}]");
                        
                    }

                    // The "as" cast gives null when the mode maps to a criteria type that is not
                    // CentralIndexSearchCriteria, and that case is turned into an exception.
                    CentralIndexSearchCriteria criteria = GetSearchCriteria(req.mode) as CentralIndexSearchCriteria;
                    if (criteria == null)
                    {
                        throw new Exception("Criteria class is null. ");
                    }

                    // init receives the prepared request before the query is built, so the query
                    // reflects the filters the preparation steps added.
                    criteria.init(req);
                    retVal = criteria.GetDiscoveryCriteriaQuery();

                }
                else
                {
                    throw new Exception("Search preparation failed");
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("SearchImpl:GetDiscoveryCriteriaQuery", ex);
                // A bare throw keeps the original stack, and callers get the exception instead of
                // a null result.
                throw;
            }

            return retVal;
        }

        /// <summary>
        /// Runs the preparation chain used before a search. The delegate lets the caller decide how
        /// the index server is found, and it receives the app IDs from ensureGalaxySecurity.
        /// Returns true only when all four checks pass. Certain expected exceptions are logged and
        /// rethrown, while any other exception is logged and becomes false.
        /// </summary>
        protected virtual bool prepareForSearch(CVSearchReq req, EnsureSearchServer ensureCIServer)
        {
            bool isOk = false;
            try
            {
                // requestType is stored on the instance; PopulateGalaxySecurity later compares it
                // with SearchReqType.user.
                this.requestType = SearchUtils.GetSearchReqType(req); //this if before expanding user info as user information is zeroed when a report user is sent to apply dashboard
                if (this.ExpandUserInfo(req.userInformation))
                {
                    // Galaxy security must fill appIdList before ensureCIServer uses it. Query
                    // parameters and discovery domains are handled next, and && leaves isOk false
                    // as soon as one step fails.
                    List<int> appIdList = new List<int>();
                    //ensure the requesting user has galaxy appId list to determine where to locate the index
                    if (this.ensureGalaxySecurity(req, out appIdList) && ensureCIServer(req, appIdList) && this.processQueryParameters(req) && this.ensureDomainsForDiscovery(req))
                    {
                        isOk = true;
                    }
                }
            }
            catch (Pelvevel.InfoRetrieval.NoAssociatedClientsException ex)
            {
                // A missing client association is logged as an error and passed on to the caller.
                GlobalInitializer.getLogger().Error("SearchImpl::prepareForSearch()", ex.Message);
                throw ex;
            }
            catch (ExchangeServerNoResultsException)
            {
                // The Exchange and case manager "no results" exceptions are logged at debug level
                // and rethrown, so the caller decides how to show an empty search.
                GlobalInitializer.getLogger().DebugLvl("SearchImpl::prepareForSearch()", 1, "Search preparation abandoned as no exchange index server found to search on. No results for this search.");
                throw;
            }
            catch (CaseManagerNoResultsException)
            {
                GlobalInitializer.getLogger().DebugLvl("SearchImpl::prepareForSearch()", 1, "Search preparation abandoned as no case manager assets found to search on. No results for this search.");
                throw;
            }
            catch (NotSupportedException ex)
            {
                GlobalInitializer.getLogger().DebugLvl("SearchImpl::prepareForSearch()", 1, "NotSupportedException {0}", ex.Message);
                throw;
            }
            catch (DM2WebLib.CustomException ex)
            {
                GlobalInitializer.getLogger().DebugLvl("SearchImpl::prepareForSearch()", 1, "CustomException:{0} - [{1}]", ex.ErrorCode, ex.Message);
                throw;
            }
            catch (AggregateException ex)
            {
                DM2WebLib.CustomGen.CustomExtensionCommon.Log(ex, "SearchImpl::prepareForSearch()");
                throw;
            }
            catch (Exception ex)
            {
                // Every other exception is logged and turned into false, which looks the same to
                // callers as a failed check.
                GlobalInitializer.getLogger().logException("SearchImpl::prepareForSearch()", ex);
                return false;
            }

            return isOk;
        }

        /// <summary>
        /// Finds the first LegalHold group in the common filters and its LEGAL_HOLD field, looks up
        /// the distinct jobs for that legal hold number, and rewrites the field in place as an OR
        /// list of job IDs. For example, legal hold "12" with job rows 101 and 205 becomes field
        /// JOBID with values "101" and "205". Returns true when no legal hold filter is present,
        /// and false when the hold has no jobs or an exception occurs.
        /// </summary>
        protected bool processLegalHoldSearchCriteria(CVSearchReq req)
        {
            FieldValue oFieldValue = null;
            string strJobId = null;
            string strLegalHoldNo = "";
            bool isOk = true;

            try
            {
                if (req != null && req.advSearchGrp != null && req.advSearchGrp.commonFilter != null)
                {
                    foreach (CVSearchGroup grp in req.advSearchGrp.commonFilter)
                    {
                        if (grp.groupIdentifier == GroupName.LegalHold && grp.filter != null
                            && grp.filter.filters != null && grp.filter.filters.Count > 0)
                        {
                            //defensive coding
                            oFieldValue = grp.filter.filters.Find(
                                delegate (FieldValue _Item)
                                {
                                    return (_Item.field != null) &&
                                                _Item.field.Equals("LEGAL_HOLD") &&
                                                _Item.fieldValues != null &&
                                                _Item.fieldValues.values != null &&
                                                _Item.fieldValues.values.Count > 0;
                                }
                            );

                            // A LegalHold group without a usable LEGAL_HOLD field stops the loop;
                            // later groups are not checked and the method returns true.
                            if (oFieldValue == null)
                            {
                                break;
                            }

                            // Only the first value of the field is used as the legal hold number.
                            strLegalHoldNo = oFieldValue.fieldValues.values[0];
                            DataTable dataTable = new dmLegalHoldItemsToBackup().getDistinctJobs(strLegalHoldNo);

                            // With no job rows, strJobId stays null, so the branch below logs the
                            // hold and returns false.
                            if (dataTable == null || dataTable.Rows == null || dataTable.Rows.Count == 0)
                            {
                                break;
                            }

                            // Each JobID cell goes through Convert.ToInt32 and back to a string,
                            // and the results are joined with commas.
                            strJobId = DM2WebLib.Utils.StringUtil.ToCommaSepValue<DataRow>(
                                dataTable.Select(),
                                drow =>
                                {
                                    return Convert.ToInt32(drow["JobID"]).ToString();
                                }
                            );
                            // Only the first matching LegalHold group is processed.
                            break;
                        }
                    }
                }

                // oFieldValue is the object held in the request's own filter list, so the changes
                // below alter req directly.
                if (oFieldValue != null)
                {
                    if (!string.IsNullOrEmpty(strJobId))
                    {
                        oFieldValue.field = "JOBID";
                        oFieldValue.fieldValues.values.Clear();
                        // The comma-joined IDs are split back into one value per job.
                        oFieldValue.fieldValues.values.AddRange(strJobId.Split(",".ToCharArray()));
                        // The value type is worked out again because the field name is now JOBID.
                        oFieldValue.fieldValues.valtype = DM2WebLib.SearchUtils.getValueTypeForField(oFieldValue.field);
                        oFieldValue.intraFieldOp = IRBooleanOperator.IRBOOLEAN_OPERATOR_OR;
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl("SearchImpl::processLegalHoldSearchCriteria()", 2, "Legal Hold # [{0}] has no jobs on this server.", strLegalHoldNo);
                        isOk = false;
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("SearchImpl::processLegalHoldSearchCriteria()", ex);
                isOk = false;
            }

            return isOk;
        }

        /// <summary>
        /// Removes duplicate query parameters by name, keeping the last occurrence. When the first
        /// server uses the V3 provider and a non-English language is requested, an extra
        /// LANGUAGE=English parameter is added. For example, LANGUAGE=fr, ROWS=10 and LANGUAGE=de
        /// become LANGUAGE=de and ROWS=10, plus LANGUAGE=English on V3. Returns true in every case
        /// that does not throw.
        /// </summary>
        protected virtual bool processQueryParameters(DM2ContentIndexingMsg.CVSearchReq req)
        {
            SearchParameters langParam = null;
            var draftQueryParam = new List<SearchParameters>();
            var logger = GlobalInitializer.getLogger();

            if (req.searchProcessingInfo != null && req.searchProcessingInfo.queryParams != null
                                            && req.searchProcessingInfo.queryParams.Count > 0)
            {
                // targetDict is an instance field and is only assigned here when the request
                // carries parameters.
                targetDict = new Dictionary<string, SearchParameters>();
                foreach (SearchParameters param in req.searchProcessingInfo.queryParams)
                {
                    // A parameter name that appears again overwrites the earlier entry. A null
                    // name makes the indexer throw ArgumentNullException, which is not caught here
                    // and ends up in prepareForSearch's general catch as false.
                    targetDict[param.param] = param;
                }

                foreach (string key in targetDict.Keys)
                {
                    draftQueryParam.Add(targetDict[key]);
                    if ("LANGUAGE".Equals(key))
                    {
                        langParam = targetDict[key];
                    }
                }

                // The request now refers to draftQueryParam itself, so the LANGUAGE parameter
                // added further down also reaches the request.
                req.searchProcessingInfo.queryParams = draftQueryParam;
            }

            // Only the first server is described in the log line, or "Unknown" when there is none.
            var ciServer = (req.listOfCIServer != null && req.listOfCIServer.Count > 0) ? req.listOfCIServer[0] : null;
            logger.DebugLvl("SearchImpl::processQueryParameters()", 5, "Requesting Client: [{0}]. CI Server: [{1}].", req.clientType, ciServer == null ? "Unknown" : ciServer.engineName + "(" + ciServer.type.ToString() + ")");

            // langParam is set only when the request had parameters, so without them this block is
            // skipped.
            if (req.listOfCIServer != null && req.listOfCIServer.Count > 0
                && (req.listOfCIServer[0].type == SearchProvider.V3) && langParam != null)
            {
                logger.DebugLvl("SearchImpl::processQueryParameters()", 5, "Requested language: [{0}].", langParam.value);

                if (!ParameterValue.ENGLISH.Equals(langParam.value))
                {
                    var searchParam = new SearchParameters();
                    searchParam.param = "LANGUAGE";
                    searchParam.valtype = langParam.valtype;
                    searchParam.value = ParameterValue.ENGLISH;
                    draftQueryParam.Add(searchParam);
                }

            }

            return true;
        }

        #region discovery domainchecks
        //this function will ensure that domains are set appropiately for discovery
        protected virtual bool ensureDomainsForDiscovery(DM2ContentIndexingMsg.CVSearchReq req)
        {

            try
            {
                if (forcePopulateDiscoveryEntries)
                {
                    if (req.advSearchGrp == null || req.advSearchGrp.discoveryFilter == null || req.advSearchGrp.discoveryFilter.Count == 0)
                    {
                        GetAllUserAndGroupListResp resp = null;
                        // A cached object of the wrong type counts as a miss, and the list is
                        // fetched again through the discovery helper.
                        object obj = DM2WebCache.Get("DISCOVERY_RESPONSE", req.userInformation.userGuid);
                        if (obj == null || !(obj is GetAllUserAndGroupListResp))
                        {
                            GetAllUserAndGroupListReq getAllUserListReq = new GetAllUserAndGroupListReq();
                            {
                                getAllUserListReq.user = new DM2ContentIndexingDataContract.UserInfo();
                                getAllUserListReq.user.userGuid = req.userInformation.userGuid;
                                getAllUserListReq.user.userName = req.userInformation.userName;
                                getAllUserListReq.user.domain = new DM2ContentIndexingDataContract.DomainInfo();

                                // The domain name is copied only when it is present and isCS is
                                // false; otherwise the request carries an empty DomainInfo.
                                if (req.userInformation.domain != null && !string.IsNullOrEmpty(req.userInformation.domain.domainName) && !req.userInformation.domain.isCS)
                                {
                                    getAllUserListReq.user.domain.domainName = req.userInformation.domain.domainName;
                                }
                            }

                            resp = new global::com.pelvevel.biz.com.pelvevel.biz.helper.discovery.UserAndUserGroupDiscovery(getAllUserListReq).getDiscoveryComplianceUsersAndGroups();

                        }
                        else
                        {
                            resp = obj as GetAllUserAndGroupListResp;
                        }

                        if (resp != null && resp.shareUserAndGroupCapabilityList != null)
                        {
                            // Nothing is added unless at least one of the user or external group
                            // lists has entries.
                            if ((resp.shareUserAndGroupCapabilityList.userDetailsAndCapabilities != null && resp.shareUserAndGroupCapabilityList.userDetailsAndCapabilities.Count > 0)
                                || (resp.shareUserAndGroupCapabilityList.externalGroupDetailsAndCapabilities != null && resp.shareUserAndGroupCapabilityList.externalGroupDetailsAndCapabilities.Count > 0))
                            {
                                if (req.advSearchGrp == null)
                                {
                                    req.advSearchGrp = new CvAdvancedSearchGroup();
                                }

                                if (req.advSearchGrp.discoveryFilter == null)
                                {
                                    req.advSearchGrp.discoveryFilter = new List<CVDiscoveryFilter>();
                                }
                                

                                if (resp.shareUserAndGroupCapabilityList.userDetailsAndCapabilities != null && resp.shareUserAndGroupCapabilityList.userDetailsAndCapabilities.Count > 0)
                                {
                                    //exteremely param sensitive step
                                    CVDiscoveryFilter discoveryFilter = new CVDiscoveryFilter();
                                    {
                                        discoveryFilter.filters = new List<FieldValue>();
                                        discoveryFilter.interFilterOP = IRBooleanOperator.IRBOOLEAN_OPERATOR_OR;
                                        discoveryFilter.mode = DiscoveryOptions.Selected;
                                    }
                                    // The filter is added to the request before its field is
                                    // filled. Because the same objects are referenced, the names
                                    // added later still appear in the request.
                                    req.advSearchGrp.discoveryFilter.Add(discoveryFilter);

                                    FieldValue fieldValue = new FieldValue();
                                    {
                                        fieldValue.field = "Domain users";
                                        fieldValue.intraFieldOp = IRBooleanOperator.IRBOOLEAN_OPERATOR_OR;
                                        fieldValue.fieldGuid = "CF3CDDFB-8574-4144-A0A2-10E3380E336B";
                                        fieldValue.fieldValues = new Value();
                                        {
                                            fieldValue.fieldValues.values = new List<string>();
                                            fieldValue.fieldValues.isRange = false;
                                            fieldValue.fieldValues.valtype = new DM2ContentIndexingMsg.ValueType();
                                            {
                                                fieldValue.fieldValues.valtype.valTyp = ValueDataType.VALUE_TYPE_STR;

                                                fieldValue.fieldValues.valtype.modifiers = new List<Modifier>();
                                                fieldValue.fieldValues.valtype.modifiers.Add(new Modifier());
                                                fieldValue.fieldValues.valtype.modifiers[0].valDataType = ValueDataType.VALUE_TYPE_STR;
                                                // The field carries a single string modifier with
                                                // MODE set to ANY, the same as the group filter
                                                // below.
                                                fieldValue.fieldValues.valtype.modifiers[0].value = "ANY";
                                                fieldValue.fieldValues.valtype.modifiers[0].field = "MODE";
                                            }
                                        }

                                        discoveryFilter.filters.Add(fieldValue);
                                    }


                                    foreach (UserDetailsAndCapabilities userDetailAndCapability in resp.shareUserAndGroupCapabilityList.userDetailsAndCapabilities)
                                    {
                                        // Each user name becomes one value, and the OR intra-field
                                        // operator joins them.
                                        fieldValue.fieldValues.values.Add(userDetailAndCapability.userName);
                                    }
                                }

                                if (resp.shareUserAndGroupCapabilityList.externalGroupDetailsAndCapabilities != null && resp.shareUserAndGroupCapabilityList.externalGroupDetailsAndCapabilities.Count > 0)
                                {

                                    // Decides whether the group filter gets the extra sub-option
                                    // further down.
                                    bool expand_groups = dmSetting.GetSettingBoolValue("EXPAND_GROUPS_FOR_DISCOVERY", true);
                                    CVDiscoveryFilter discoveryFilter = new CVDiscoveryFilter();
                                    {
                                        discoveryFilter.filters = new List<FieldValue>();
                                        discoveryFilter.interFilterOP = IRBooleanOperator.IRBOOLEAN_OPERATOR_OR;
                                        discoveryFilter.mode = DiscoveryOptions.Selected;
                                    }
                                    req.advSearchGrp.discoveryFilter.Add(discoveryFilter);

                                    FieldValue fieldValue = new FieldValue();
                                    {
                                        fieldValue.field = "User Groups";
                                        fieldValue.intraFieldOp = IRBooleanOperator.IRBOOLEAN_OPERATOR_OR;
                                        fieldValue.fieldGuid = "27F813D3-BCBC-4291-ADA7-197AA4F901BD";
                                        fieldValue.fieldValues = new Value();
                                        {
                                            fieldValue.fieldValues.values = new List<string>();
                                            fieldValue.fieldValues.isRange = false;
                                            fieldValue.fieldValues.valtype = new DM2ContentIndexingMsg.ValueType();
                                            fieldValue.fieldValues.valtype.valTyp = ValueDataType.VALUE_TYPE_STR;

                                            fieldValue.fieldValues.valtype.modifiers = new List<Modifier>();
                                            fieldValue.fieldValues.valtype.modifiers.Add(new Modifier());
                                            fieldValue.fieldValues.valtype.modifiers[0].valDataType = ValueDataType.VALUE_TYPE_STR;
                                            fieldValue.fieldValues.valtype.modifiers[0].value = "ANY";
                                            fieldValue.fieldValues.valtype.modifiers[0].field = "MODE";
                                            // When expansion is on, a sub-option with id 0 and
                                            // name "true" is attached; otherwise filterSubOptions
                                            // stays unset.
                                            if (expand_groups == true)
                                            {
                                                fieldValue.filterSubOptions = new List<CommonDataItem>();
                                                fieldValue.filterSubOptions.Add(new CommonDataItem() { id = 0, name = "true" });

                                            }
                                        }

                                        discoveryFilter.filters.Add(fieldValue);
                                    }

                                    foreach (ExternalGroupDetailsAndCapabilities externalGroup in resp.shareUserAndGroupCapabilityList.externalGroupDetailsAndCapabilities)
                                    {
                                        // Each external group name becomes one ORed value of the
                                        // User Groups field.
                                        fieldValue.fieldValues.values.Add(externalGroup.groupName);
                                    }
                                }

                                // This is logged only when at least one discovery filter was
                                // added.
                                GlobalInitializer.getLogger().DebugLvl("SearchImpl::ensureDomainsForDiscovery();", 2, " populating all entries in discovery for username [{0}], userguid [{1}]", req.userInformation.userName, req.userInformation.userGuid);
                            }
                        }
                    }

                }


                // check for domain list only as performance degradation is seen when discovery is populated in 
                // request
                if ((req.advSearchGrp != null && req.advSearchGrp.discoveryFilter != null && req.advSearchGrp.discoveryFilter.Count > 0)
                    ||
                    (req.mode == SiteMode.Adv && isJavaDiscoveryValid(req.userInformation)) //new java edge api required for compliance tab
                    )
                {
                    // When the map has entries, its values replace domainInfo. When it is empty,
                    // any domainInfo already in the request is kept and checked below.
                    Dictionary<string, DM2ContentIndexingMsg.DomainInfo> allDomains = global::pelvevel.utils.WebUtilities.GetDomainMap();
                    if (allDomains != null && allDomains.Count > 0)
                    {
                        req.advSearchGrp.domainInfo = allDomains.Values.ToList();
                    }

                    // With no domain information the method returns false, which ends the &&
                    // chains in the callers.
                    if (req.advSearchGrp.domainInfo == null || req.advSearchGrp.domainInfo.Count <= 0)
                    {
                        GlobalInitializer.getLogger().DebugLvl("SearchImpl::ensureDomainsForDiscovery();", 1, "Unable to get domain information that is used for discovery filters.");
                        return false;

                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("SearchImpl::ensureDomainsForDiscovery();", ex);
                return false;
            }


            return true;
        }

        #endregion



        /// <summary>
        /// Builds the login request, which also sets searchLoginType, and returns null when it
        /// cannot be built. It then evaluates galaxy security and overwrites the first galaxy
        /// filter's appIdList with the subclients the user may search. The return value is the list
        /// of product sets not allowed for the user.
        /// </summary>
        private List<int> PopulateGalaxySecurity(DM2ContentIndexingMsg.CVSearchReq req, ref SearchLoginType searchLoginType, bool isRetry = false)
        {
            List<int> productSetsForUser_NotAllowed;
            var reqLogin = buildLoginRequest(req, out searchLoginType);
            if (reqLogin == null)
            {
                GlobalInitializer.getLogger().DebugLvl("SearchImpl::EnsureGalaxySecurity", 1, "Unable to evaluate login request for specified user. Search cannot continue.");
                return null;
            }

            CVGalaxySecurityGroup searchFilter = null;
            if (isRetry)
            {
                // Only a retry passes the request's first galaxy filter on to the security lookup.
                searchFilter = req.advSearchGrp?.galaxyFilter?.FirstOrDefault();
            }
            // Passes whether this is a user request, based on the requestType set in
            // prepareForSearch.
            var myGalaxySecurity = SearchUtils.GetGalaxySecurityObject(reqLogin, requestType == SearchReqType.user, searchFilter, isRetry);
            var validAppIdListForUser = GetSubClientListForUser(req, myGalaxySecurity, out productSetsForUser_NotAllowed);

            req.advSearchGrp.galaxyFilter[0].appIdList = validAppIdListForUser;
            GlobalInitializer.getLogger().DebugLvl("SearchImpl::EnsureGalaxySecurity", 2, "Total sub clients allowed to search on:[{0}]", validAppIdListForUser?.Count);

            return productSetsForUser_NotAllowed;
        }

        /// <summary>
        /// Treats each common filter group as one document, described by its PREVIEW_PATH, CVOWNER,
        /// APPID and CONTENTID fields, and keys the entries by CONTENTID; a repeated ID keeps the
        /// last group. Preview content is read only when path, owner and an app ID above zero are
        /// all present. For example, a group without APPID keeps appId 0 and gets an entry with no
        /// preview data.
        /// </summary>
        private Dictionary<string, CIPreviewInfo> ReadPreviewsFromPreviewPath(CVSearchReq req)
        {

            var previewsInfo = new Dictionary<string, CIPreviewInfo>();


            //iterate and prepare structure of data
            if (req.advSearchGrp?.commonFilter?.Count > 0)
            {
                foreach (var cvg in req.advSearchGrp.commonFilter)
                {
                    if (cvg.filter != null)
                    {

                        string path = null;
                        string owner = null;
                        string docId = null;
                        int appId = 0;
                        foreach (var cvParam in cvg.filter.filters)
                        {
                            switch (cvParam.field)
                            {
                                case "PREVIEW_PATH":
                                    // Each field uses only its first value; other fields in the
                                    // group are ignored.
                                    path = cvParam.fieldValues.values[0];
                                    break;
                                case "CVOWNER":
                                    owner = cvParam.fieldValues.values[0];
                                    break;
                                case "APPID":
                                    // A non-numeric APPID makes int.Parse throw, and the exception
                                    // leaves this method.
                                    appId = int.Parse(cvParam.fieldValues.values[0]);
                                    break;
                                case "CONTENTID":
                                    docId = cvParam.fieldValues.values[0];
                                    break;
                            }
                        }

                        // Thrown exceptions leave this method. Under GetPreviewAndContent they
                        // come back through Task.WaitAll as an AggregateException, which is logged
                        // there, and the result is null.
                        if (string.IsNullOrEmpty(docId))
                        {
                            throw new Exception("Manadatory parameters missing");
                        }

                        previewsInfo[docId] = new CIPreviewInfo()
                        {
                            AppId = appId,
                            CvOwner = owner,
                            PreviewPath = path
                        };

                        

                    }

                }
            }

            if (previewsInfo.Count > 0)
            {

                foreach (var docId in previewsInfo.Keys)
                {
                    var oPreview = previewsInfo[docId];
                    if (!string.IsNullOrEmpty(oPreview.PreviewPath) && oPreview.AppId > 0 && !string.IsNullOrEmpty(oPreview.CvOwner))
                    {
                        GlobalInitializer.getLogger().DebugLvl("SearhcImpl:ReadPreviewsFromPreviewPath", 5, "Reading preview for doc [{0}]", docId);
                        // The preview is fetched from the stored path using the document's app ID
                        // and owner.
                        oPreview.PreviewData = SearchUtils.GetPreviewContent(oPreview.PreviewPath, oPreview.AppId, oPreview.CvOwner);

                    }
                }
            }
            else
            {
                // An empty dictionary is still returned, so the merge finds no previews.
                GlobalInitializer.getLogger().DebugLvl("SearhcImpl:ReadPreviewsFromPreviewPath", 1
                , "Mandatory parameters misisng in request");
            }


            return previewsInfo;
        }


        /// <summary>
        /// Adds RETURN_HIDDEN_FIELDS and COMPRESS_BODY, both set to "true", to the request's query
        /// parameters, runs SearchEx and returns the raw searchResult string. Returns null when
        /// SearchEx gives no response. Each call appends both parameters again.
        /// </summary>
        private string GetContent(DM2ContentIndexingMsg.CVSearchReq req)
        {
            string resp = null;
            //insert the param that returns hidden fields and body in response
            if (req.searchProcessingInfo == null)
            {
                req.searchProcessingInfo = new SearchProcessingInfo();
            }

            if (req.searchProcessingInfo.queryParams == null)
            {
                req.searchProcessingInfo.queryParams = new List<SearchParameters>();
            }

            // true.ToString() gives "True", so ToLower is needed to send "true".
            req.searchProcessingInfo.queryParams.Add(new SearchParameters()
            {
                param = "RETURN_HIDDEN_FIELDS",
                value = true.ToString().ToLower()
            });;
            req.searchProcessingInfo.queryParams.Add(new SearchParameters()
            {
                param = "COMPRESS_BODY",
                value = true.ToString().ToLower()
            });

            CVSimpleSearchResp oSearchResp = this.SearchEx(req);
            if (oSearchResp != null)
            {
                resp = oSearchResp.searchResult;
            }

            return resp;
        }

        /// <summary>
        /// Parses the content response and, for each doc whose CONTENTID has an entry in the
        /// preview dictionary, adds the preview under "summary_html". It then returns the JSON
        /// serialized again. Returns null when the response is empty or has no response.docs array.
        /// It also returns null when any exception occurs, and then the whole response is lost, not
        /// just one doc.
        /// </summary>
        private string MergePreviewContentResponse(Dictionary<string, CIPreviewInfo> allPreviewsFromPath, string contentResp)
        {
            string resp = null;

            try
            {
                //deserialize the response
                if (!string.IsNullOrEmpty(contentResp))
                {
                    var searchResp = JObject.Parse(contentResp);
                    if (searchResp != null)
                    {
                        // If "response" is missing, indexing null for "docs" throws, and the catch
                        // below turns that into a null result.
                        var docs = searchResp["response"]["docs"] as JArray;
                        if (docs != null)
                        {
                            // Each array item is cast to JObject, so an item that is not an object
                            // throws and is caught below.
                            foreach (JObject doc in docs)
                            {
                                if (doc["CONTENTID"] != null)
                                {
                                    string contentID = doc["CONTENTID"].ToString();
                                    if (allPreviewsFromPath.ContainsKey(contentID))
                                    {
                                        //NOTE: 
                                        //This is not used and hardcoded to the MR response contract
                                        //If MR is updated then this will need correction in appropiate key
                                        doc.Add("summary_html", allPreviewsFromPath[contentID].PreviewData);
                                    }
                                    else
                                    {
                                        GlobalInitializer.getLogger().DebugLvl("SearchImpl:MergePreviewContentResponse", 2, "cannot find preview for document {0}", contentID);
                                    }
                                }
                            }

                            resp = searchResp.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("SearchImpl:MergePreviewContentResponse", ex);

            }

            return resp;
        }


        /// <summary>
        /// Makes sure the response fields include BODY and CONTENTID, then reads preview files and
        /// runs the content search at the same time, and merges the two by CONTENTID. Any
        /// exception, including a failure in either task, is logged and null is returned.
        /// </summary>
        public string GetPreviewAndContent(CVSearchReq req)
        {
            string retVal = null;

            try
            {
                if (req.searchProcessingInfo == null)
                {
                    req.searchProcessingInfo = new SearchProcessingInfo();
                }

                if(req.searchProcessingInfo.queryParams == null)
                {
                    req.searchProcessingInfo.queryParams = new List<SearchParameters>();
                }
                // FindIndex gives -1 when no RESPONSE_FIELD_LIST parameter exists, and then the
                // field list is left unchanged.
                var resParam = req.searchProcessingInfo.queryParams.FindIndex(param => param.param == "RESPONSE_FIELD_LIST");
                if (resParam != -1)
                {
                    List<string> resList = req.searchProcessingInfo.queryParams[resParam].value.Split(',').ToList<string>();
                    if (!resList.Contains("BODY"))
                    {
                        resList.Add("BODY");
                    }
                    if (!resList.Contains("CONTENTID"))
                    {
                        resList.Add("CONTENTID");
                    }
                    // For example, "TITLE,SIZE" becomes "TITLE,SIZE,BODY,CONTENTID". CONTENTID is
                    // what MergePreviewContentResponse matches on.
                    req.searchProcessingInfo.queryParams[resParam].value = string.Join(",", resList);
                }
                
                // LongRunning asks the scheduler for dedicated threads, because both tasks block
                // on I/O.
                TaskFactory oTaskFactory = new TaskFactory(TaskCreationOptions.LongRunning, TaskContinuationOptions.None);
                List<Task> oTaskList = new List<Task>();

                string contentResp = null;
                Dictionary<string, CIPreviewInfo> allPreviewsFromPath = null;

                // Both lambdas write to captured locals and share the same req object; the results
                // are read only after WaitAll.
                oTaskList.Add(oTaskFactory.StartNew(() => allPreviewsFromPath = ReadPreviewsFromPreviewPath(req)));
                oTaskList.Add(oTaskFactory.StartNew(() => contentResp = GetContent(req)));

                // WaitAll returns after both tasks end. If either failed, it throws an
                // AggregateException, which the catch below logs before returning null.
                Task.WaitAll(oTaskList.ToArray());

                retVal = MergePreviewContentResponse(allPreviewsFromPath, contentResp);
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("SearchImpl:GetPreviewAndContent", ex);
            }

            return retVal;
        }


    }
}
