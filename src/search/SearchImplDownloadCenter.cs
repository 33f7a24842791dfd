/*
 * Search service for the download center catalogue, built on SearchImpl by overriding its
 * preparation hooks. The hooks resolve the user, skip query and discovery changes, and always
 * direct the request to the single download center engine. That engine and its host info are
 * looked up once and cached in static fields shared by all instances; DownloadCenterEngine,
 * DownloadCenterHostInfo and ensureCIServer all fill the same field. Search runs prepareForSearch,
 * picks an admin or end-user criteria object from the site mode, and returns the criteria's
 * download center response, mapping exceptions to error codes in its errList. The static
 * transformation helpers rewrite request filters and response packages between the combined
 * Add-ons category and the separate Reports, Workflows and Alerts categories. Another helper
 * removes duplicate packages by name. GetPackageByID builds a one-result PKG_ID query on top of
 * Search.
 */
using System;
using static com.pelvevel.biz.common.utils;
using DM2ContentIndexingMsg;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Pelvevel.InfoRetrieval;
using IRBooleanOperator = DM2ContentIndexingMsg.IRBooleanOperator;
using ContentStoreCVMsgUtils;
using DM2WebDB;
using DM2WebLib;
using com.pelvevel.biz.legacy;
using pelvevel.utils;
using AppMsg;
using SearchParameters = DM2ContentIndexingMsg.SearchParameters;
using UserInfo = DM2ContentIndexingMsg.UserInfo;

namespace com.pelvevel.biz.search
{
    public class SearchImplDownloadCenter : SearchImpl
    {
        private static DM2ContentIndexingMsg.CIServer downloadCenterEngine = null;
        private static ExtendedHostInfo downloadCenterHostInfo = null;

        // The request as XML for the log, as utils.EncodeWrapper writes it.
        private static class EncodeWrapper
        {
            public static string ToXml(object obj) => global::com.pelvevel.biz.common.utils.EncodeWrapper(obj);
        }

        /// <summary>
        /// Looked up lazily; when the lookup returns null nothing is cached, so the next access
        /// asks again.
        /// </summary>
        public static DM2ContentIndexingMsg.CIServer DownloadCenterEngine
        {
            get
            {
                if (downloadCenterEngine == null)
                {
                    downloadCenterEngine = new dmFastServer().getDownloadCenterSearchServer();
                }

                return downloadCenterEngine;
            }
        }
        /// <summary>
        /// Builds the host info once from the engine and caches it, even when the time zone lookup
        /// comes back empty. While no engine is found, this returns null and logs at level 1 on
        /// each access.
        /// </summary>
        public static Pelvevel.InfoRetrieval.ExtendedHostInfo DownloadCenterHostInfo
        {
            get
            {
                if (downloadCenterEngine == null)
                {
                    downloadCenterEngine = new dmFastServer().getDownloadCenterSearchServer();
                }

                if (downloadCenterEngine == null)
                {
                    GlobalInitializer.getLogger().DebugLvl(string.Format("SearchImplDownloadCenter::DownloadCenterHostInfo"), 1, "Unable to find engine object of download center cloud");
                }
                else if (downloadCenterHostInfo == null)
                {
                    downloadCenterHostInfo = new ExtendedHostInfo(WebUtilities.mapEngineInfo(downloadCenterEngine, null));
                    // The time zone is fetched for the engine's client id; DownloadCenterEngine
                    // here returns the field that was just filled above.
                    downloadCenterHostInfo.hostTimeZoneName = new dmClient().getClientTimeZoneName(DownloadCenterEngine.clientId);
                    if (string.IsNullOrWhiteSpace(downloadCenterHostInfo.hostTimeZoneName))
                    {
                        GlobalInitializer.getLogger().DebugLvl(string.Format("SearchImplDownloadCenter::DownloadCenterHostInfo"), 1,
                    "Unable to find time zone name of client machie for download center content indexing server.");
                    }

                }

                return downloadCenterHostInfo;
            }
        }

        /// <summary>
        /// The steps run in a fixed order: null check, prepareForSearch, choosing the criteria by
        /// mode, init, then InitiateSearch. The result is the criteria's DownloadCenterResponse; on
        /// any failure it is the local response with one error added.
        /// </summary>
        public CVDownloadCenterResp Search(CVSearchReq req)
        {
            CVDownloadCenterResp searchResp = new CVDownloadCenterResp();
            try
            {
                // Checked before the level-10 log because that log serialises the request.
                if (null == req)
                {
                    // request object null wont even allow to log the request.
                    this.AddSearchResponseError("Search request supplied is NULL.", 3009, searchResp);
                    return searchResp;
                }

                if (GlobalInitializer.getLogger().IsLOG_10)
                {
                    GlobalInitializer.getLogger().DebugLvl("SearchImplDownloadCenter:SearchDownloadCentre", 10, "Download Center Search Request before processing : [{0}]", EncodeWrapper.ToXml(req));
                }

                if (!this.prepareForSearch(req))
                {
                    this.AddSearchResponseError("Search preparation failed.", 3008, searchResp);
                    return searchResp;
                }

                if (VERBOSE)
                {
                    GlobalInitializer.getLogger().DebugLvl("SearchImplDownloadCenter:SearchDownloadCentre", 5, "Download Center Search Request after processing : [{0}]", EncodeWrapper.ToXml(req));
                }
                // GetSearchCriteria returns null for modes other than ADMIN, METRICS and ENDUSER;
                // the init call then throws, and the general catch reports the error as 3001.
                this.baseSearchCriteria = GetSearchCriteria(req.mode);

                GlobalInitializer.getLogger().DebugLvl("SearchImplDownloadCenter:SearchDownloadCentre", 2, "Initializing Base Search Criteria..");
                this.baseSearchCriteria.init(req);

                // Errors left by init are only reflected in logging here; InitiateSearch still
                // runs whether or not errList has entries.
                if (this.baseSearchCriteria.SearchResponse.errList == null || this.baseSearchCriteria.SearchResponse.errList.Count == 0)
                {
                    GlobalInitializer.getLogger().DebugLvl("SearchImplDownloadCenter:SearchDownloadCentre", 5, "Initializing Base Search Criteria completed..");
                }

                this.baseSearchCriteria.InitiateSearch();

                searchResp = this.baseSearchCriteria.DownloadCenterResponse;
            }
            catch (SolrServerInitializationFailedException e)
            {
                // Server initialisation and server errors report the failed host names joined by
                // commas under 3011; a timeout reports 3014 and an unsupported operation 3012 with
                // an empty message.
                AddSearchResponseError(string.Join(",", e.GetFailedSolrHostnames()), 3011, searchResp);
            }
            catch (SearchServerTimeoutException stex)
            {
                AddSearchResponseError("Search Engine timed out", 3014, searchResp);
            }
            catch (SearchServerException e)
            {
                AddSearchResponseError(string.Join(",", e.GetFailedSolrHostnames()), 3011, searchResp);
            }
            catch (NotSupportedException)
            {
                AddSearchResponseError(string.Empty, 3012, searchResp);
            }
            catch (CustomException ce)
            {
                // A CustomException keeps its own code and message.
                this.AddSearchResponseError(ce.Message, ce.ErrorCode, searchResp);
            }
            catch (System.Exception ex)
            {
                GlobalInitializer.getLogger().logException("SearchImplDownloadCenter:SearchDownloadCentre", ex);

                // Any other exception is logged, its message passed through ExtractSolrException
                // and HTML-decoded, then reported as 3001.
                String errMsg = ExtractSolrException(ex.Message);

                this.AddSearchResponseError(HttpUtility.HtmlDecode(errMsg), 3001, searchResp);
            }

            return searchResp;
        }

        /// <summary>
        /// Replaces the request's user information with the object looked up by the supplied user
        /// name and guid. A lookup exception is logged and turns the result to false. The client id
        /// list is set to null on every path.
        /// </summary>
        protected override bool ensureGalaxySecurity(CVSearchReq req, out List<int> clientIDList)
        {
            bool ret = true;
            clientIDList = null;

            try
            {
                req.userInformation = _Login.GetUserInfoObject(req.userInformation.userName,
                                        req.userInformation.userGuid);
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("SearchImplDownloadCenter::ensureGalaxySecurity", e);
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Disallows innapropriate parameters.
        /// Also applies a few behind the scene request parameters relevant to this search engine instance type.
        /// currently, do not apply any specific changes.
        /// </summary>
        /// <param name="req">The search reuqest</param>
        /// <returns>Returns true always.</returns>
        protected override bool processQueryParameters(CVSearchReq req)
        {
            return true;
        }

        /// <summary>
        /// Always succeeds without touching the request.
        /// </summary>
        protected override bool ensureDomainsForDiscovery(CVSearchReq req)
        {
            // Nothing to do about DC
            return true;
        }

        /// <summary>
        /// ADMIN and METRICS share the admin criteria, ENDUSER gets the end-user criteria, and any
        /// other mode yields null.
        /// </summary>
        protected override BaseSearchCriteria GetSearchCriteria(SiteMode mode)
        {

            BaseSearchCriteria criteria = null;

            if (mode == SiteMode.METRICS || mode == SiteMode.ADMIN)
            {
                criteria = new SolrDCAdminSearchCriteria();
            }
            else if (mode == SiteMode.ENDUSER)
            {
                criteria = new SolrDCEndUserSearchCriteria();
            }

            return criteria;
        }


        /// <summary>
        /// Appends one Error with the message and code, creating errList when it is null, so
        /// repeated calls accumulate errors in order.
        /// </summary>
        protected void AddSearchResponseError(String msg, int errCode, CVDownloadCenterResp searchResp)
        {
            Error err = new Error();
            err.errLogMessage = msg;
            err.errorCode = errCode;

            if (searchResp == null)
            {
                searchResp = new CVDownloadCenterResp();
            }

            if (searchResp.errList == null)
            {
                searchResp.errList = new List<Error>();
            }

            searchResp.errList.Add(err);
        }


        /// <summary>
        /// Replaces any servers already on the request with the single download center engine and
        /// returns true. Returns false, leaving the list untouched, when no engine can be found;
        /// the lookup is retried on each call until one is found.
        /// </summary>
        protected override bool ensureCIServer(CVSearchReq req, List<int> clientIdList = null)
        {
            bool ret = false;

            // Get DC engine once.
            if (downloadCenterEngine == null)
            {
                downloadCenterEngine = new dmFastServer().getDownloadCenterSearchServer();
            }

            // If DC engine exists then apply it on request.
            if (downloadCenterEngine != null)
            {
                req.listOfCIServer = new List<CIServer>();
                req.listOfCIServer.Add(downloadCenterEngine);
                GlobalInitializer.getLogger().DebugLvl("SearchImplDownloadCenter::ensureCIServer", 4, "Using Download center engine: [{0}]", downloadCenterEngine.cIServerURL);
                ret = true;
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl("SearchImplDownloadCenter::ensureCIServer", 1, "Download center engine not found");
            }

            return ret;
        }


        protected override CVSearchReq CreateSearchRequest(string userName, int siteMode, List<string> languages, bool freshReq=false, string delegateName = "",
            System.Collections.Generic.Dictionary<string, string> queryParams = null, int? subclient = default(int?), int? cloudId = default(int?))
        {
            // Builds the base request, then appends ENABLE_DOWNLOADCENTER with the string form of
            // true to its query parameters, creating the processing info and parameter list first
            // if the base left them null.
            CVSearchReq searchReq = base.CreateSearchRequest(userName, siteMode, languages, false,"", null, subclient, cloudId);

            if (searchReq.searchProcessingInfo == null)
            {
                searchReq.searchProcessingInfo = new SearchProcessingInfo();
            }

            if (searchReq.searchProcessingInfo.queryParams == null)
            {
                searchReq.searchProcessingInfo.queryParams = new List<SearchParameters>();
            }

            var dcParam = new SearchParameters();
            dcParam.param = "ENABLE_DOWNLOADCENTER";
            dcParam.value = true.ToString();

            searchReq.searchProcessingInfo.queryParams.Add(dcParam);

            return searchReq;
        }

        /// <summary>
        /// This method assumes it is being invoked by API which does NOT and CANNOT support any CommCell levels specific interation.
        /// Eg: depending on the commcell level preference we should apply release "up to" removal filters.
        /// Hence, limited to a scenario where caller knows the intent to query reporst entity specifically.
        /// </summary>
        /// <param name="searchReq">The request to apply the filter invaraint on.</param>
        public static void ApplyPre11SearchRequestInvariant(CVSearchReq searchReq)
        {
            // Adds two range filters to the Report group of the request. With range semantics and
            // "*" as an open end, MIN_RELEASE_AND_SP must lie in * to 15.99 and MAX_RELEASE_AND_SP
            // in 15.99 to *, so a report passes only when its span covers 15.99. Filters already
            // in the group are kept, and a second call adds the pair again.
            CVSearchGroup reportsGroup = new SearchRequestConverter(searchReq).getGroup(DM2ContentIndexingMsg.GroupName.Report);

            FieldValue minReleaseAndSpFilter = new FieldValue();
            minReleaseAndSpFilter.field = "MIN_RELEASE_AND_SP";
            minReleaseAndSpFilter.fieldValues = new Value();
            minReleaseAndSpFilter.fieldValues.values = new List<string>(new string[] { "*", "15.99" });
            minReleaseAndSpFilter.intraFieldOp = IRBooleanOperator.OR;
            minReleaseAndSpFilter.fieldValues.isRange = true;

            reportsGroup.filter.filters.Add(minReleaseAndSpFilter);

            FieldValue maxReleaseAndSpFilter = new FieldValue();
            maxReleaseAndSpFilter.field = "MAX_RELEASE_AND_SP";
            maxReleaseAndSpFilter.fieldValues = new Value();
            maxReleaseAndSpFilter.fieldValues.values = new List<string>(new string[] { "15.99", "*" });
            maxReleaseAndSpFilter.intraFieldOp = IRBooleanOperator.OR;
            maxReleaseAndSpFilter.fieldValues.isRange = true;

            reportsGroup.filter.filters.Add(maxReleaseAndSpFilter);

            GlobalInitializer.getLogger().DebugLvl("SearchImplDownloadCenter::ApplyPre11SearchRequestInvariant", 3, "Populated pre-11 implicit filter for reports successfully.");
        }

        /// <summary>
        /// Method to Transform the search request so that it can be used to query the DC9 metadata.
        /// Need to remove this method once the solr metadata is fully migrated to CV11 categories
        /// </summary>
        /// <param name="searchReq"></param>
        /// <param name="transformVal"></param>
        public static void ApplyRequestTransformation(CVSearchReq searchReq, int transformVal)
        {

            // Transform when transformVal == 0 else do not apply transformation
            if (transformVal == 0)
            {
                // Only the first CATEGORY filter is examined, and only when its first value is
                // exactly "Add-ons". The first SUBCATEGORY or SUBCATEGORY_NAME filter with values
                // then decides the mapping, and the search stops there whether or not it matched.
                // For example, CATEGORY "Add-ons" with SUBCATEGORY "\"Custom Reports\"" becomes
                // CATEGORY "Reports" and the subcategory filter is removed.
                string qCategory = null;
                CVSearchGroup reportsGroup = new SearchRequestConverter(searchReq).getGroup(DM2ContentIndexingMsg.GroupName.Report);
                int index = -1;
                foreach (FieldValue fValue in reportsGroup.filter.filters)
                {
                    if ("CATEGORY".Equals(fValue.field))
                    {
                        if (fValue.fieldValues == null || fValue.fieldValues.values == null ||
                            fValue.fieldValues.values.Count <= 0 || !"Add-ons".Equals(fValue.fieldValues.values[0]))
                        {
                            break;
                        }

                        GlobalInitializer.getLogger().DebugLvl(
                            "SearchImplDownloadCenter::ApplyRequestTransformation", 3
                            , "Category is Add-Ons");

                        for (int i = 0; i < reportsGroup.filter.filters.Count; i++)
                        {
                            FieldValue subCatFValue = reportsGroup.filter.filters[i];

                            if (("SUBCATEGORY".Equals(subCatFValue.field)
                                || "SUBCATEGORY_NAME".Equals(subCatFValue.field))
                                && subCatFValue.fieldValues != null && subCatFValue.fieldValues.values != null
                                && subCatFValue.fieldValues.values.Count > 0)
                            {
                                qCategory = subCatFValue.fieldValues.values[0];

                                if (qCategory == null)
                                {
                                    break;
                                }
                                // Surrounding double quotes are stripped before comparing, so a
                                // quoted value such as "\"Workflows\"" still matches.
                                qCategory = qCategory.TrimStart('"').TrimEnd('"');
                                if ("Custom Reports".Equals(qCategory))
                                {
                                    GlobalInitializer.getLogger().DebugLvl(
                                        "SearchImplDownloadCenter::ApplyRequestTransformation", 3,
                                        "Subcategory is Custom Reports");
                                    // Custom Reports maps to Reports, Workflows to Workflows and
                                    // Custom Rules to Alerts; in each case the matching
                                    // subcategory's position is recorded for removal.
                                    fValue.fieldValues.values[0] = "Reports";
                                    index = i;
                                    break;
                                }

                                if ("Workflows".Equals(qCategory))
                                {
                                    GlobalInitializer.getLogger().DebugLvl(
                                        "SearchImplDownloadCenter::ApplyRequestTransformation", 3,
                                        "Subcategory is Workflows");
                                    fValue.fieldValues.values[0] = "Workflows";
                                    index = i;
                                    break;
                                }
                                if ("Custom Rules".Equals(qCategory))
                                {
                                    GlobalInitializer.getLogger().DebugLvl(
                                        "SearchImplDownloadCenter::ApplyRequestTransformation", 3,
                                        "Subcategory is Custom Rules");
                                    fValue.fieldValues.values[0] = "Alerts";
                                    index = i;
                                }
                                // A subcategory with any other value leaves index at -1, so the
                                // request is left unchanged.
                                break;
                            }
                        }

                        break;
                    }
                }

                // Removal happens after the foreach over the same list has ended, since removing
                // during that enumeration would throw.
                if (index >= 0)
                {
                    reportsGroup.filter.filters.RemoveAt(index);
                }

                GlobalInitializer.getLogger().DebugLvl("SearchImplDownloadCenter::ApplyRequestTransformation", 3, "Transformed request category and sub-category successfully.");
            }

        }

        /// <summary>
        /// This method will remove the duplicate packages 
        /// Need to remove this method once the solr metadata is fully migrated to CV11
        /// </summary>
        /// <param name="searchResponse"></param>
        /// <param name="transformVal"></param>
        /// <param name="allowDuplicatePackages"></param>
        public static void ApplyResponseTransformation(CVDownloadCenterResp searchResponse, int transformVal, bool allowDuplicatePackages)
        {
            // Does nothing when the response, result or package list is null or empty. Otherwise
            // it may remove duplicates and then may relabel categories, in that order.
            if (searchResponse != null && searchResponse.searchResult != null && searchResponse.searchResult.packages != null && searchResponse.searchResult.packages.Count > 0)
            {
                if (!allowDuplicatePackages)
                {
                    // Keeps the first package for each name and drops later ones, so names A, B, A
                    // give A, B. All packages with a null name count as one name.
                    HashSet<string> packageNames = new HashSet<string>();
                    List<DCPackage> dedupList = new List<DCPackage>();
                    foreach (DCPackage pckg in searchResponse.searchResult.packages)
                    {
                        if (!packageNames.Contains(pckg.name))
                        {
                            packageNames.Add(pckg.name);
                            dedupList.Add(pckg);
                        }
                    }
                    searchResponse.searchResult.packages = dedupList;
                    GlobalInitializer.getLogger().DebugLvl("SearchImplDownloadCenter::ApplyResponseTransformation", 3, "Transformed response by removing duplicate packages successfully.");

                }

                // Reverses the request mapping. Reports becomes Add-ons with subcategory Custom
                // Reports, Workflows becomes Add-ons with Workflows, and Alerts becomes Add-ons
                // with Custom Rules. A subcategory is created when the package has none, and
                // packages in other categories are left as they are.
                if (transformVal == 0)
                {
                    foreach (DCPackage pckg in searchResponse.searchResult.packages)
                    {
                        if (pckg != null)
                        {
                            if ((pckg.category != null) && (pckg.category.name != null) && (pckg.category.name.Equals("Reports")))
                            {
                                pckg.category.name = "Add-ons";
                                if (pckg.subCategory == null)
                                {
                                    pckg.subCategory = new DCSubCategory();
                                }
                                pckg.subCategory.name = "Custom Reports";
                            }
                            else if ((pckg.category != null) && (pckg.category.name != null) && (pckg.category.name.Equals("Workflows")))
                            {
                                pckg.category.name = "Add-ons";
                                if (pckg.subCategory == null)
                                {
                                    pckg.subCategory = new DCSubCategory();
                                }
                                pckg.subCategory.name = "Workflows";
                            }
                            else if ((pckg.category != null) && (pckg.category.name != null) && (pckg.category.name.Equals("Alerts")))
                            {
                                pckg.category.name = "Add-ons";
                                if (pckg.subCategory == null)
                                {
                                    pckg.subCategory = new DCSubCategory();
                                }
                                pckg.subCategory.name = "Custom Rules";
                            }
                        }
                    }

                    GlobalInitializer.getLogger().DebugLvl("SearchImplDownloadCenter::ApplyResponseTransformation", 3, "Transformed response category and sub-category successfully.");
                }
            }

        }

        /// <summary>
        /// Runs a normal end-user Search limited to one result and filtered on PKG_ID. It returns
        /// the first package, or null when the response has no packages, including when Search
        /// reported an error.
        /// </summary>
        public DCPackage GetPackageByID(int packageId, string userGuid)
        {
            CVSearchReq req = new CVSearchReq();
            req.mode = SiteMode.ENDUSER;
            req.userInformation = new UserInfo();
            req.userInformation.userGuid = userGuid;

            req.searchProcessingInfo = new SearchProcessingInfo();
            req.searchProcessingInfo.pageSize = 1;
            req.searchProcessingInfo.resultOffset = 0;
            List<SearchParameters> params1 = new List<SearchParameters>();
            // Besides enabling the download center, these parameters ask to skip the early preview
            // time validity check and to populate security fields, each with the lowercase value
            // "true".
            params1.Add(new SearchParameters() { param = "ENABLE_DOWNLOADCENTER", value = bool.TrueString.ToLower() });
            params1.Add(new SearchParameters() { param = "SKIP_EARLY_PREVIEW_TIME_VALIDITY_CHECK", value = bool.TrueString.ToLower() });
            params1.Add(new SearchParameters() { param = "POPULATE_SECURITY_FIELDS", value = bool.TrueString.ToLower() });
            req.searchProcessingInfo.queryParams = params1;

            req.includeDefaultFacets = false;
            req.includeDefaultFacetsFieldSpecified = false;

            req.advSearchGrp = new CvAdvancedSearchGroup();
            req.advSearchGrp.commonFilter = new List<CVSearchGroup>();
            CVSearchGroup grp = new CVSearchGroup();
            grp.filter = new CVSearchFilter();
            grp.filter.interFilterOP = IRBooleanOperator.NONE;
            grp.filter.filters = new List<FieldValue>();

            FieldValue aField = new FieldValue();
            aField.field = "PKG_ID";
            aField.fieldValues = new Value();
            List<string> val = new List<string>();
            // The id is wrapped in double quotes, so 42 is sent as "\"42\"" and matched as a
            // single quoted term.
            val.Add("\"" + packageId.ToString() + "\"");
            aField.fieldValues.values = val;

            grp.filter.filters.Add(aField);
            req.advSearchGrp.commonFilter.Add(grp);
            CVDownloadCenterResp resp = Search(req);
            if (resp != null)
            {
                if (resp.searchResult != null)
                {
                    if ((resp.searchResult.packages != null) && (resp.searchResult.packages.Count > 0))
                    {
                        DCPackage package = resp.searchResult.packages[0];
                        GlobalInitializer.getLogger().DebugLvl(string.Format("SearchImplDownloadCenter:GetPackageByID"), 4, "Package [{0}] found for this user", packageId);
                        return package;
                    }
                }
            }
            GlobalInitializer.getLogger().DebugLvl(string.Format("SearchImplDownloadCenter:GetPackageByID"), 1, "Package [{0}] not found for this user", packageId);
            return null;
        }

    }
}
