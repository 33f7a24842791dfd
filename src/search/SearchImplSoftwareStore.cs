/*
 * Runs download center searches for the software store and shapes their results before returning
 * them. SearchCategory passes a request to the inherited Search and trims each platform location
 * down to its file name. SoftwareStoreMultiLevelSearch first runs facet-only searches to find the
 * categories, or the subcategories of one chosen category, that have hits. It then rewrites the
 * request's CATEGORY and SUBCATEGORY_NAME filters once per value and gathers packages with
 * distinct names through GetUniquePackages, which keeps searching with name exclusions to fill
 * each page. GetStoreRevisions looks up the revisions of requested GUIDs that are valid for a
 * release and service pack, and maps the kept package for each name to a store item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.IO;
using System.Xml.Serialization;

using AppMsg;
using GenericResp = AppMsg.GenericResp;
using DM2ContentIndexingMsg;
using DM2WebLib;
using com.pelvevel.biz.legacy;
using databrowseMsg;
using DM2WebDB;
using WebClientLib;
using webHelper;
using WebReportMsg;

using System.Security.Cryptography.X509Certificates;



using WebscUtils;
using UserInfo = DM2ContentIndexingMsg.UserInfo;

namespace com.pelvevel.biz.search
{
    public class SearchImplSoftwareStore : SearchImplDownloadCenter
    {
        /// <summary>
        /// The site mode is ignored; the store always searches with the Solr download center store
        /// criteria.
        /// </summary>
        protected override BaseSearchCriteria GetSearchCriteria(SiteMode mode)
        {
            return new SolrDCStoreSearchCriteria();
        }

        /// <summary>
        /// Runs the inherited search unchanged and then scrubs every returned package. A null
        /// response or a missing package list is returned as is, and exceptions from Search are not
        /// caught here.
        /// </summary>
        public CVDownloadCenterResp SearchCategory(CVSearchReq req)
        {
            CVDownloadCenterResp resp = Search(req);

            if (resp != null
                && resp.searchResult != null
                && resp.searchResult.packages != null)
            {
                foreach (DCPackage package in resp.searchResult.packages)
                {
                    ScrubPackageDetails(package);
                }
            }
            return resp;
        }

        /// <summary>
        /// Builds one response out of several searches: one pass per category, or one pass per
        /// subcategory when the request already filters on CATEGORY. Packages from the passes are
        /// appended in order with no de-duplication across passes. Search exceptions are mapped to
        /// error codes on the response, and a null request gives an empty response.
        /// </summary>
        public CVDownloadCenterResp SoftwareStoreMultiLevelSearch(CVSearchReq searchRequest)
        {
            CVDownloadCenterResp resp = new CVDownloadCenterResp();
            List<DCPackage> uniquePackages = new List<DCPackage>();

            if (searchRequest != null)
            {
                try
                {
                    SearchRequestConverter converter = new SearchRequestConverter(searchRequest);
                    CVSearchGroup cvSearchGroup = converter.getGroup(DM2ContentIndexingMsg.GroupName.clientGroup);
                    // Only the client group's filters are inspected, and a CATEGORY filter there
                    // switches the method into subcategory mode. The filters of this same group
                    // are the only thing changed between the successive GetUniquePackages calls
                    // below.
                    FieldValue categoryFilter = cvSearchGroup.filter.filters.Find(filter => "CATEGORY".Equals(filter.field));

                    List<string> categories = null;
                    List<string> subcategories = null;
                    // Result cap for each pass: 2 packages per category when browsing all
                    // categories, and 4 per subcategory once a category is chosen.
                    uint pageSize = 2;

                    if (categoryFilter != null)
                    {
                        // The first filter value names the category, and its surrounding double
                        // quotes are stripped, so "Reports" becomes Reports. That bare name is
                        // used for the facet lookup and quoted again when the filter is rewritten.
                        string actualCategoryName = categoryFilter.fieldValues.values[0].TrimStart('"').TrimEnd('"');
                        categories = new List<string> { actualCategoryName };
                        pageSize = 4;

                        // Subcategories are gathered only for the chosen category, and categories
                        // then holds just that single name.
                        subcategories = GetPreliminaryFacetResults(searchRequest, actualCategoryName);
                    }
                    else
                    {
                        categories = GetPreliminaryFacetResults(searchRequest);
                    }

                    if (categories != null)
                    {
                        GlobalInitializer.getLogger().DebugLvl("SearchImplSoftwareStore:SoftwareStoreMultiLevelSearch", 2, "solrCategories length: [{0}]", categories.Count);
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl("SearchImplSoftwareStore:SoftwareStoreMultiLevelSearch", 2, "solrCategories is NULL");
                    }
                    if (subcategories != null)
                    {
                        GlobalInitializer.getLogger().DebugLvl("SearchImplSoftwareStore:SoftwareStoreMultiLevelSearch", 2, "solrSubcategories length: [{0}]", subcategories.Count);
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl("SearchImplSoftwareStore:SoftwareStoreMultiLevelSearch", 2, "solrSubcategories is NULL");
                    }

                    // When no category has hits, nothing below runs, and the response has no
                    // searchResult and no error.
                    if (categories != null && categories.Count > 0)
                    {
                        GlobalInitializer.getLogger().DebugLvl("SearchImplSoftwareStore:SoftwareStoreMultiLevelSearch", 3, "Retrieved [{0}] categories", categories.Count);

                        // Every pass starts at offset 0 and asks for pageSize results.
                        // GetUniquePackages also treats pageSize as its cap on packages per pass.
                        searchRequest.searchProcessingInfo.pageSize = pageSize;
                        searchRequest.searchProcessingInfo.resultOffset = 0;

                        foreach (string category in categories)
                        {
                            bool flag = false;

                            // The first CATEGORY filter found is overwritten with the current
                            // category in quotes. If none exists, one is appended, so later passes
                            // find and reuse it instead of adding another.
                            foreach (FieldValue filter in cvSearchGroup.filter.filters)
                            {
                                if ("CATEGORY".Equals(filter.field))
                                {
                                    filter.fieldValues = new Value();
                                    filter.fieldValues.values = new List<string>(new string[] { "\"" + category + "\"" });
                                    flag = true;
                                    break;
                                }
                            }

                            if (!flag)
                            {
                                FieldValue filter = new FieldValue();
                                filter.field = "CATEGORY";
                                filter.fieldValues = new Value();
                                filter.fieldValues.values = new List<string>(new string[] { "\"" + category + "\"" });
                                cvSearchGroup.filter.filters.Add(filter);
                            }

                            // With subcategories, the SUBCATEGORY_NAME filter is set the same way
                            // and one search pass runs per subcategory under the current category.
                            // Without them, one pass runs per category.
                            if (subcategories != null && subcategories.Count > 0)
                            {
                                foreach (string subcategory in subcategories)
                                {
                                    flag = false;

                                    foreach (FieldValue filter in cvSearchGroup.filter.filters)
                                    {
                                        if ("SUBCATEGORY_NAME".Equals(filter.field))
                                        {
                                            filter.fieldValues = new Value();
                                            filter.fieldValues.values = new List<string>(new string[] { "\"" + subcategory + "\"" });
                                            flag = true;
                                            break;
                                        }
                                    }

                                    if (!flag)
                                    {
                                        FieldValue filter = new FieldValue();
                                        filter.field = "SUBCATEGORY_NAME";
                                        filter.fieldValues = new Value();
                                        filter.fieldValues.values = new List<string>(new string[] { "\"" + subcategory + "\"" });
                                        cvSearchGroup.filter.filters.Add(filter);
                                    }

                                    // The packages from each pass are simply concatenated, so the
                                    // response lists them pass by pass.
                                    uniquePackages.AddRange(GetUniquePackages(searchRequest));
                                }
                            }
                            else
                            {
                                uniquePackages.AddRange(GetUniquePackages(searchRequest));
                            }
                        }

                        // searchResult is set whenever at least one category was found, even if
                        // every pass came back empty.
                        resp.searchResult = new GDownloadCenterResultItems();
                        resp.searchResult.packages = uniquePackages;
                        GlobalInitializer.getLogger().DebugLvl("SearchImplSoftwareStore:SoftwareStoreMultiLevelSearch", 3, "Total packages [{0}]", resp.searchResult.packages.Count);
                    }
                }
                catch (Pelvevel.InfoRetrieval.SolrServerInitializationFailedException ex)
                {
                    // Server initialization failures and server errors both report the failing
                    // Solr host names, joined by commas, under code 3011. A timeout reports 3014
                    // and an unsupported operation 3012.
                    AddSearchResponseError(string.Join(",", ex.GetFailedSolrHostnames()), 3011, resp);
                }
                catch (Pelvevel.InfoRetrieval.SearchServerTimeoutException)
                {
                    AddSearchResponseError("Search Engine timed out", 3014, resp);
                }
                catch (Pelvevel.InfoRetrieval.SearchServerException ex)
                {
                    AddSearchResponseError(string.Join(",", ex.GetFailedSolrHostnames()), 3011, resp);
                }
                catch (NotSupportedException)
                {
                    AddSearchResponseError(String.Empty, 3012, resp);
                }
                catch (Exception ex)
                {
                    GlobalInitializer.getLogger().logException("SearchImplSoftwareStore:SoftwareStoreMultiLevelSearch", ex);
                    // Any other failure is logged, and its message is passed through
                    // ExtractSolrException and HTML-decoded before it is reported under code 3001.
                    string exceptionMsg = this.ExtractSolrException(ex.Message);
                    AddSearchResponseError(HttpUtility.HtmlDecode(exceptionMsg), 3001, resp);
                }
            }
            return resp;
        }

        /// <summary>
        /// Replaces each platform location with only its file name through Path.GetFileName, so
        /// dir/sub/pkg.zip becomes pkg.zip. Null packages and null platform lists are left alone.
        /// </summary>
        protected void ScrubPackageDetails(DCPackage dcPackage)
        {
            if (dcPackage != null && dcPackage.platforms != null)
            {
                foreach (DCPlatform platform in dcPackage.platforms)
                {
                    platform.location = Path.GetFileName(platform.location);
                }
            }
        }



        /// <summary>
        /// Runs a facet-only search and returns the facet values that have at least one hit. These
        /// are category names when categoryName is null and subcategory names within that category
        /// otherwise. The result is never null, and a response without facets gives an empty list.
        /// </summary>
        private List<string> GetPreliminaryFacetResults(CVSearchReq actualReq, string categoryName = null)
        {
            CVSearchReq request = null;

            if (categoryName == null)
            {
                request = GetSearchRequestForCategoryFacets(actualReq);
            }
            else
            {
                request = GetSearchRequestForSubCategoryFacets(actualReq, categoryName);
            }

            // Both facet requests ask for a page size of 0, and only the facet section of this
            // response is read.
            CVDownloadCenterResp response = Search(request);

            List<string> results = new List<string>();

            if (response != null && response.facetResults != null && response.facetResults.facetResult != null)
            {
                foreach (FacetInfo facetInfo in response.facetResults.facetResult)
                {
                    if (categoryName == null)
                    {
                        if ("CATEGORY_NAME".Equals(facetInfo.name))
                        {
                            foreach (StringParameter stringParameter in facetInfo.stringParameter)
                            {
                                // Values with a zero count are skipped, so a category or
                                // subcategory without matches never gets a search pass later.
                                if (stringParameter.count > 0)
                                {
                                    GlobalInitializer.getLogger().DebugLvl("SearchImplSoftwareStore:GetPreliminaryFacetResults", 4, "Category [{0}]", stringParameter.name);
                                    results.Add(stringParameter.name);
                                }
                            }
                        }
                    }
                    else
                    {
                        if ("SUBCATEGORY_NAME".Equals(facetInfo.name))
                        {
                            foreach (StringParameter stringParameter in facetInfo.stringParameter)
                            {
                                if (stringParameter.count > 0)
                                {
                                    GlobalInitializer.getLogger().DebugLvl("SearchImplSoftwareStore:GetPreliminaryFacetResults", 4, "Subcategory [{0}]", stringParameter.name);
                                    results.Add(stringParameter.name);
                                }
                            }
                        }
                    }
                }
            }

            GlobalInitializer.getLogger().DebugLvl("SearchImplSoftwareStore:GetPreliminaryFacetResults", 3, "[{0}] Facets found", results.Count);
            return results;
        }

        /// <summary>
        /// Builds the category facet request. It reuses the caller's advanced search group so the
        /// caller's filters still apply, groups results by CATEGORY_NAME with a limit of 50, and
        /// flattens grouped results.
        /// </summary>
        private CVSearchReq GetSearchRequestForCategoryFacets(CVSearchReq actualReq)
        {
            CVSearchReq request = new CVSearchReq();
            request.advSearchGrp = actualReq.advSearchGrp;
            // The mode is forced to public whatever the caller asked for, and the same holds for
            // the subcategory request below.
            request.mode = SiteMode.@public;
            request.userInformation = actualReq.userInformation;
            request.searchProcessingInfo = new SearchProcessingInfo();
            request.searchProcessingInfo.pageSize = 0;
            request.searchProcessingInfo.resultOffset = 0;

            List<SearchParameters> queryParams = new List<SearchParameters>();
            queryParams.Add(new SearchParameters() { param = "GROUP_RESULTS_BY", value = "CATEGORY_NAME" });
            queryParams.Add(new SearchParameters() { param = "GROUP_LIMIT", value = Convert.ToString(50) });
            queryParams.Add(new SearchParameters() { param = "GROUP_FACETS", value = bool.FalseString.ToLower() });
            queryParams.Add(new SearchParameters() { param = "GROUP_FLAT_RESULTS", value = bool.TrueString.ToLower() });
            queryParams.Add(new SearchParameters() { param = "ENABLE_DOWNLOADCENTER", value = bool.TrueString.ToLower() });
            queryParams.Add(new SearchParameters() { param = "POPULATE_SECURITY_FIELDS", value = bool.TrueString.ToLower() });
            queryParams.Add(new SearchParameters() { param = "SKIP_EARLY_PREVIEW_TIME_VALIDITY_CHECK", value = bool.TrueString.ToLower() });
            request.searchProcessingInfo.queryParams = queryParams;

            return request;
        }

        /// <summary>
        /// Unlike the category request, this one does not carry the caller's filters. It builds a
        /// fresh group whose only filter is CATEGORY_NAME equal to the quoted name, requests only
        /// the SUBCATEGORY_NAME facet, and turns default facets off.
        /// </summary>
        private CVSearchReq GetSearchRequestForSubCategoryFacets(CVSearchReq actualReq, string categoryName)
        {
            CVSearchReq request = new CVSearchReq();
            request.mode = SiteMode.@public;
            request.userInformation = actualReq.userInformation;
            request.searchProcessingInfo = new SearchProcessingInfo();
            request.searchProcessingInfo.pageSize = 0;
            request.searchProcessingInfo.resultOffset = 0;

            List<SearchParameters> queryParams = new List<SearchParameters>();
            queryParams.Add(new SearchParameters() { param = "ENABLE_DOWNLOADCENTER", value = bool.TrueString.ToLower() });
            queryParams.Add(new SearchParameters() { param = "SKIP_EARLY_PREVIEW_TIME_VALIDITY_CHECK", value = bool.TrueString.ToLower() });
            request.searchProcessingInfo.queryParams = queryParams;

            request.facetRequests = new FacetRequests();
            List<FacetInfo> facetRequests = new List<FacetInfo>();
            FacetInfo subCategoryFacetInfo = new FacetInfo() { name = "SUBCATEGORY_NAME" };
            facetRequests.Add(subCategoryFacetInfo);
            request.facetRequests.facetRequest = facetRequests;
            request.includeDefaultFacets = false;
            request.includeDefaultFacetsFieldSpecified = false;

            request.advSearchGrp = new CvAdvancedSearchGroup();
            request.advSearchGrp.commonFilter = new List<CVSearchGroup>();

            CVSearchGroup filterGroup = new CVSearchGroup();
            filterGroup.filter = new CVSearchFilter();
            filterGroup.filter.interFilterOP = IRBooleanOperator.AND;
            filterGroup.filter.filters = new List<FieldValue>();

            FieldValue filterValue = new FieldValue();
            filterValue.field = "CATEGORY_NAME";
            filterValue.fieldValues = new Value();
            List<string> categories = new List<string>();
            categories.Add("\"" + categoryName + "\"");
            filterValue.fieldValues.values = categories;

            filterGroup.filter.filters.Add(filterValue);
            request.advSearchGrp.commonFilter.Add(filterGroup);

            return request;
        }

        /// <summary>
        /// Returns store items for the requested GUIDs that are valid at the given version. A
        /// request without a version or without items gets an empty item list, is only logged, and
        /// has no error code set.
        /// </summary>
        public StoreItemResp GetStoreRevisions(StoreItemReq reqObj)
        {
            StoreItemResp resp = new StoreItemResp();
            resp.msg = new GenericResp();
            resp.items = new List<StoreItem>();

            if (reqObj != null && reqObj.version != null && reqObj.items != null)
            {
                GlobalInitializer.getLogger().DebugLvl("SearchImplSoftwareStore:GetStoreRevisions", 4, "Received valid request and getting revisions for the input GUIDs");

                try
                {
                    dmGlobalParam dmGlobalParam = new dmGlobalParam();
                    // The search runs as the user named by the SWStoreInternalSystemUser global
                    // parameter, not as whoever made the request.
                    string guid = dmSecurity.getUserGuid((string)dmGlobalParam.GetGlobalParam("SWStoreInternalSystemUser"));

                    int releaseID = reqObj.version.releaseID;
                    int servicePack = reqObj.version.servicePack;

                    // The version becomes one number, release plus service pack divided by 100, so
                    // release 11 with SP 20 gives 11.2. GetFilteredPackages uses the same scale to
                    // order minimum versions.
                    double commcellVersion = (double)releaseID + (double)((double)servicePack / 100);

                    // Each GUID is wrapped in double quotes before it goes into the GUID filter.
                    List<string> guids = reqObj.items.Select(t => "\"" + t.id + "\"").ToList<string>();

                    CVSearchReq request = new CVSearchReq()
                    {
                        mode = SiteMode.@public,
                        userInformation = new UserInfo()
                        {
                            userGuid = guid
                        },
                        includeDefaultFacets = false,
                        includeDefaultFacetsFieldSpecified = false,
                        advSearchGrp = new CvAdvancedSearchGroup()
                        {
                            commonFilter = new List<CVSearchGroup>()
                            {
                                new CVSearchGroup()
                                {
                                    // Three filters joined by AND: the GUID list,
                                    // MIN_RELEASE_AND_SP from * to the version, and
                                    // MAX_RELEASE_AND_SP from the version to *. Together these
                                    // keep packages whose version bounds enclose the requested
                                    // version.
                                    filter = new CVSearchFilter()
                                    {
                                        interFilterOP = IRBooleanOperator.AND,
                                        filters = new List<FieldValue>()
                                        {
                                            BuildFieldFilterWithRange("REPORT_GUID", guids)
                                            ,
                                            BuildFieldFilterWithRange("MIN_RELEASE_AND_SP", new List<string> { "*", commcellVersion.ToString() })
                                            ,
                                            BuildFieldFilterWithRange("MAX_RELEASE_AND_SP", new List<string> { commcellVersion.ToString(), "*" })
                                        }
                                    }
                                }
                            }
                        },
                        searchProcessingInfo = new SearchProcessingInfo()
                        {
                            pageSize = (uint)reqObj.items.Count,
                            resultOffset = 0,
                            queryParams = new List<SearchParameters>()
                            {
                                new SearchParameters()
                                {
                                    // The first page holds as many results as GUIDs were
                                    // requested, sorted by ITEM_RANK ascending; when more
                                    // revisions match, the search below is run again with a page
                                    // that holds them all before the per-name filtering runs.
                                    param = "ENABLE_DOWNLOADCENTER",
                                    value = bool.TrueString.ToLower()
                                },
                                new SearchParameters()
                                {
                                    param = "SKIP_EARLY_PREVIEW_TIME_VALIDITY_CHECK",
                                    value = bool.TrueString.ToLower()
                                },
                                new SearchParameters()
                                {
                                    param = "POPULATE_SECURITY_FIELDS",
                                    value = bool.TrueString.ToLower()
                                },
                                new SearchParameters()
                                {
                                    param = "SORTFIELD",
                                    value = "ITEM_RANK"
                                },
                                new SearchParameters()
                                {
                                    param = "SORT_STYLE",
                                    value = "ASCENDING"
                                }
                            }
                        }
                    };

                    CVDownloadCenterResp response = Search(request);
                    // A GUID can have several revisions valid for the version, so one page per GUID may not hold every match.
                    if (response != null && response.proccessingInfo != null && response.proccessingInfo.totalHits > request.searchProcessingInfo.pageSize)
                    {
                        // For example, 3 GUIDs with 7 total hits: the first search asks for 3
                        // results, then the search runs again with a page size of 7.
                        request.searchProcessingInfo.pageSize = (uint)response.proccessingInfo.totalHits;
                        response = Search(request);
                    }

                    if (response != null && response.searchResult != null && response.searchResult.packages != null)
                    {
                        List<DCPackage> dcPackages = response.searchResult.packages;
                        GlobalInitializer.getLogger().DebugLvl("SearchImplSoftwareStore:GetStoreRevisions", 4, "Found revision information for [{0}] packages of [{1}] requested GUIDs", dcPackages.Count, reqObj.items.Count);

                        // Only one package per name survives, so each package name yields at most
                        // one store item.
                        List<DCPackage> filteredPackages = GetFilteredPackages(dcPackages);

                        GlobalInitializer.getLogger().DebugLvl("SearchImplSoftwareStore:GetStoreRevisions", 4, "Filtered packages [{0}]", filteredPackages.Count);

                        List<StoreItem> storeItems = filteredPackages.Select(BuildStoreItem).ToList<StoreItem>();

                        resp.items = storeItems;
                        resp.msg.errorCode = 0;
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl("SearchImplSoftwareStore:GetStoreRevisions", 3, "No results found for criteria...");
                        // An empty result is not treated as an error: the code stays 0 and the
                        // message explains it.
                        resp.msg.errorCode = 0;
                        resp.msg.errorMessage = "Nothing to update";
                    }
                }
                catch (Exception ex)
                {
                    GlobalInitializer.getLogger().logException("SearchImplSoftwareStore:GetStoreRevisions", (ex));
                    // Any failure, including a package without version data in GetFilteredPackages
                    // or BuildStoreItem, gives code 1 and leaves items as the empty list created
                    // above.
                    resp.msg.errorCode = 1;
                    resp.msg.errorMessage = "Something went wrong";
                }
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl("SearchImplSoftwareStore:GetStoreRevisions", 1, "Invalid Request");
            }


            return resp;
        }

        /// <summary>
        /// Wraps the given list, which is not copied, in a field filter marked as a range.
        /// GetStoreRevisions and GetUniquePackages both build filters through this.
        /// </summary>
        private FieldValue BuildFieldFilterWithRange(string fieldKey, List<string> values)
        {
            return new FieldValue()
            {
                field = fieldKey,
                fieldValues = new Value()
                {
                    isRange = true,
                    values = values
                }
            };
        }

        /// <summary>
        /// Takes the GUID, revision and version bounds from the package's custom script
        /// description, which must be present. platformId comes from the first platform only and
        /// stays unset when there are none.
        /// </summary>
        private StoreItem BuildStoreItem(DCPackage dcp)
        {
            StoreItem storeItem = new StoreItem();
            storeItem.id = dcp.extraPropContainer.customScriptDescription.guid;
            storeItem.revision = dcp.extraPropContainer.customScriptDescription.revision;
            storeItem.packageId = dcp.packageId;
            storeItem.name = dcp.name;

            if (dcp.platforms != null && dcp.platforms.Count > 0)
            {
                storeItem.platformId = dcp.platforms[0].id;
            }
            storeItem.minCommCellVersion = dcp.extraPropContainer.customScriptDescription.minCommCellVersion;
            storeItem.maxCommCellVersion = dcp.extraPropContainer.customScriptDescription.maxCommCellVersion;

            return storeItem;
        }

        /// <summary>
        /// Runs the request and collects packages with distinct names, aiming to fill pageSize. It
        /// searches again while filtering dropped duplicate names, until no duplicates remain, the
        /// cap is reached or a search returns nothing. Errors are logged, and whatever was
        /// collected so far is returned instead.
        /// </summary>
        private List<DCPackage> GetUniquePackages(CVSearchReq searchRequest)
        {
            List<DCPackage> uniquePackages = new List<DCPackage>();

            try
            {
                SearchRequestConverter converter = new SearchRequestConverter(searchRequest);
                CVSearchGroup cvSearchGroup = converter.getGroup(DM2ContentIndexingMsg.GroupName.clientGroup);
                CVDownloadCenterResp resp = Search(searchRequest);

                if (resp != null && resp.searchResult != null
                    && resp.searchResult.packages != null && resp.searchResult.packages.Count > 0)
                {
                    List<DCPackage> dcPackages = resp.searchResult.packages;
                    List<DCPackage> currentSetOfPackages = GetFilteredPackages(dcPackages);

                    foreach (DCPackage currentPackage in currentSetOfPackages)
                    {
                        ScrubPackageDetails(currentPackage);
                        uniquePackages.Add(currentPackage);
                    }

                    //continue getting more packages if they exist
                    while (currentSetOfPackages.Count() < dcPackages.Count && uniquePackages.Count < searchRequest.searchProcessingInfo.pageSize)
                    {
                        // For example, with pageSize 4, a page of 4 packages where two share a
                        // name filters down to 3. Since 3 < 4 on both counts, the search repeats
                        // with those 3 names excluded.
                        GlobalInitializer.getLogger().DebugLvl("SearchImplSoftwareStore:GetUniquePackages", 4, "Actual package count : [{0}]", dcPackages.Count());
                        GlobalInitializer.getLogger().DebugLvl("SearchImplSoftwareStore:GetUniquePackages", 4, "Filtered package count : [{0}]", currentSetOfPackages.Count());

                        // Only this round's kept names are added here, but the NOT filters from
                        // earlier rounds stay in the group's filter list, so every name kept so
                        // far remains excluded.
                        List<string> packageNamesToExclude = currentSetOfPackages.Select(pkg => "\"" + pkg.name + "\"").ToList<string>();
                        string packageNames = string.Join<string>(", ", packageNamesToExclude);
                        GlobalInitializer.getLogger().DebugLvl("SearchImplSoftwareStore:GetUniquePackages", 4, "Sending additional request for packages excluding package names: [{0}]", packageNames);

                        FieldValue categoryFilter = BuildFieldFilterWithRange("PKG_NAME", packageNamesToExclude);
                        // Setting NOT on the field turns the name list into an exclusion instead
                        // of a match.
                        categoryFilter.intraFieldOp = IRBooleanOperator.NOT;
                        cvSearchGroup.filter.filters.Add(categoryFilter);

                        resp = Search(searchRequest);

                        if (resp != null && resp.searchResult != null
                            && resp.searchResult.packages != null && resp.searchResult.packages.Count > 0)
                        {
                            dcPackages = resp.searchResult.packages;
                            currentSetOfPackages = GetFilteredPackages(dcPackages);

                            foreach (DCPackage currentPackage in currentSetOfPackages)
                            {
                                ScrubPackageDetails(currentPackage);

                                // The cap is checked before each add, so later rounds stop exactly
                                // at pageSize.
                                if (uniquePackages.Count >= searchRequest.searchProcessingInfo.pageSize)
                                {
                                    break;
                                }
                                else
                                {
                                    uniquePackages.Add(currentPackage);
                                }
                            }
                        }
                        else
                        {
                            // An empty follow-up search ends the loop and keeps what has already
                            // been collected.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("SearchImplSoftwareStore:GetUniquePackages", ex);
            }

            return uniquePackages;
        }

        /// <summary>
        /// Keeps one package per name: the one whose minimum version, computed as release plus
        /// SP/100, is highest. Ties keep the first in result order. Any missing version data is
        /// logged and the exception is passed on to the caller.
        /// </summary>
        private List<DCPackage> GetFilteredPackages(List<DCPackage> dcPackages)
        {
            if (dcPackages != null)
            {
                try
                {
                    return dcPackages
                    .GroupBy(dc => dc.name)
                    .Select(g => g.OrderByDescending(p => (double)p.extraPropContainer.customScriptDescription.minCommCellVersion.releaseID
                        + ((double)p.extraPropContainer.customScriptDescription.minCommCellVersion.servicePack / 100)).First()).ToList();
                }
                catch (Exception ex)
                {
                    GlobalInitializer.getLogger().logException("SearchImplSoftwareStore:GetFilteredPackages", ex);
                    throw;
                }
            }
            // A null input gives an empty list rather than null, so callers can count the result
            // without a check.
            return new List<DCPackage>();
        }
    }
}
