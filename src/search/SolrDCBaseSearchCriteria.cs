/*
 * Shared base for download-centre Solr searches. InitiateSearch builds the query in a fixed order:
 * security, search criteria, filters, result fields, then extended parameters. It executes the
 * query as a download-centre search with the request's page size and offset, then runs the
 * processResponse hook and saves the query. Subclasses supply the visibility, early-preview and
 * package-status criteria, and flags parsed in BuildSearchParameters decide which security
 * criteria are combined, so that method must run before the query is built. Custom category and
 * platform display orders come from the database and are passed on as extended parameters.
 */
using System;
using System.Collections.Generic;
using AppMsg;
using DM2WebLib;
using Pelvevel;
using Pelvevel.Utils;
using datasearch.common;
using Pelvevel.InfoRetrieval;
using DM2ContentIndexingMsg;
using com.pelvevel.biz.legacy;
using DM2WebDB.DownloadCenter;
using System.Linq;

namespace com.pelvevel.biz.search
{
    public abstract class SolrDCBaseSearchCriteria : SolrBaseSearchCriteria
    {
        /// <summary>
        /// Set from the SHOW_FULLY_VISIBLE_PKGS_ONLY request parameter. When true,
        /// BuildSecurityCriteria uses only the visibility criteria and ignores the early-preview
        /// flag.
        /// </summary>
        private bool showFullyVisiblePackagesOnly;
        /// <summary>
        /// Set from SHOW_EARLY_PREVIEW_PKGS_ONLY. It only takes effect when
        /// showFullyVisiblePackagesOnly is false.
        /// </summary>
        private bool showEarlyPreviewPackagesOnly;
        /// <summary>
        /// Set from SHOW_DELETED_PKGS_ONLY and read by subclasses when they build the package
        /// status filter.
        /// </summary>
        protected bool showDeletedPackagesOnly;
        protected bool skipEarlyPreviewTimeValidityCheck;
        /// <summary>
        /// Set from POPULATE_SECURITY_FIELDS. A subclass processResponse uses it to decide whether
        /// to annotate returned packages.
        /// </summary>
        protected bool populateSecurityFields;
        protected bool hidePackagesFromFuture;

        /// <summary>
        /// Returns a query string that BuildSecurityCriteria ORs with the early-preview criteria,
        /// or uses alone when only fully visible packages are requested.
        /// </summary>
        protected abstract string BuildDownloadCentreVisibilityCriteria();

        protected abstract string BuildDownloadCentreEarlyPreviewCriteria();

        /// <summary>
        /// Called last by BuildSearchCriteria. Implementations register their filter directly with
        /// QueryLayer instead of returning it.
        /// </summary>
        protected abstract void BuildPackageStatusCriteria();

        /// <summary>
        /// Hook run after the search executes and before the query is saved. The response is
        /// available in downloadCenterSearchResponse.
        /// </summary>
        protected virtual void processResponse()
        {
        }

        /// <summary>
        /// Security criteria are built first, from flags set in BuildSearchParameters. If that
        /// method has not run, all flags stay false and both visibility and early-preview criteria
        /// are combined. Result fields and extended parameters are added before BuildFinalQuery
        /// assembles the query.
        /// </summary>
        protected override string InitiateSearchQuery()
        {
            BuildSecurityCriteria(); 
            BuildSearchCriteria();
            BuildSearchFilterCriteria();
            AddResultFieldNames();
            AddExtendedParameters();
            return BuildFinalQuery();
        }

        public override void InitiateSearch()
        {
            string finalQuery = InitiateSearchQuery();

            // The result is cast to CVDownloadCenterResp, so the query layer must return that type
            // for DOWNLOAD_CENTER searches. Otherwise an InvalidCastException is thrown before
            // processResponse runs.
            downloadCenterSearchResponse = (CVDownloadCenterResp)QueryLayer.Execute(SearchType.DOWNLOAD_CENTER, finalQuery,
                                                                searchRequest.searchProcessingInfo.pageSize, (UInt64)searchRequest.searchProcessingInfo.resultOffset);
            
            // processResponse sees the response just assigned. saveSearchQuery is reached only if
            // execution and post-processing did not throw.
            processResponse();
            saveSearchQuery();
        }

        protected void saveSearchQuery() => saveSearchQuery(true);

        /// <summary>
        /// When restrictedFieldList is set, the caller's field list is kept. Only the platform
        /// mapping field is added, and only if neither its result name nor its index name is
        /// present; both paths return early. Otherwise the list is replaced with the full
        /// download-centre field set below.
        /// </summary>
        protected override void AddResultFieldNames()
        {
            if (restrictedFieldList)
            {
                //adding this field to support getting different platform information for each package
                if (!QueryLayer.Fields.Contains("packageplatformmappingid") &&
                    !QueryLayer.Fields.Contains("PKG_PLATFORM_MAPPING_ID"))
                {
                    QueryLayer.Fields.Add("packageplatformmappingid");
                }
                else
                {
                    //all fields are already there..
                    return;
                }
                return;
            }
            // An existing list is cleared rather than appended to, so repeated calls do not
            // duplicate fields.
            if (QueryLayer.Fields == null)
            {
                QueryLayer.Fields = new List<string>();
            }
            else
            {
                QueryLayer.Fields.Clear();
            }
            
            QueryLayer.Fields.Add("bollink");
            QueryLayer.Fields.Add("category");
            QueryLayer.Fields.Add("categoryid");
            QueryLayer.Fields.Add("downloadtype");
            QueryLayer.Fields.Add("earlypreviewusers");
            QueryLayer.Fields.Add("installpreference");
            QueryLayer.Fields.Add("notificationcontent");
            QueryLayer.Fields.Add("notificationusers");
            QueryLayer.Fields.Add("notvisibleto");
            QueryLayer.Fields.Add("packagedescription");
            QueryLayer.Fields.Add("packageid");

            QueryLayer.Fields.Add("packageplatformmappingid");
            
            QueryLayer.Fields.Add("packagelocation");
            QueryLayer.Fields.Add("packagename");
            QueryLayer.Fields.Add("packagesize");
            QueryLayer.Fields.Add("packagestatus");
            QueryLayer.Fields.Add("platform");
            QueryLayer.Fields.Add("platformid");
            QueryLayer.Fields.Add("productversion");
            QueryLayer.Fields.Add("readmelocation");
            QueryLayer.Fields.Add("recutnumber");
            QueryLayer.Fields.Add("softwareicon");
            QueryLayer.Fields.Add("subcategory");
            QueryLayer.Fields.Add("subcategoryid");
            QueryLayer.Fields.Add("validfrom");
            QueryLayer.Fields.Add("validto");
            QueryLayer.Fields.Add("vendor");
            QueryLayer.Fields.Add("readmecontent");
            QueryLayer.Fields.Add("visibleto");
            QueryLayer.Fields.Add("bolcontent");
            QueryLayer.Fields.Add("serverid");
            QueryLayer.Fields.Add("packagechecksum");
            QueryLayer.Fields.Add("reportname");
            QueryLayer.Fields.Add("reportdescription");
            QueryLayer.Fields.Add("reportguid");
            QueryLayer.Fields.Add("reportformat");
            QueryLayer.Fields.Add("reportrevision");
            QueryLayer.Fields.Add("includeChart");
            QueryLayer.Fields.Add("includeTable");
            QueryLayer.Fields.Add("priceweightage");
            QueryLayer.Fields.Add("minrelease");
            QueryLayer.Fields.Add("minservicepack");
            QueryLayer.Fields.Add("maxrelease");
            QueryLayer.Fields.Add("maxservicepack");
            QueryLayer.Fields.Add("whatsnew");
            QueryLayer.Fields.Add("appstorecategory");
            QueryLayer.Fields.Add("developerid");
            QueryLayer.Fields.Add("certified");
            QueryLayer.Fields.Add("pushtostoreclients");
        }

        /// <summary>
        /// Each ordering is sent only when it is non-empty. Any exception from the database lookups
        /// is logged and swallowed, so the search still runs without custom ordering. Both lookups
        /// run before either parameter is set, so an exception in the platform lookup also drops
        /// the category order.
        /// </summary>
        private void AddExtendedParameters()
        {
            try
            {
                List<string> lstCategories = GetCustomOrderedCategories();
                List<string> lstPlatforms = GetPlatformCustomOrder();
                if (lstCategories != null && lstCategories.Count > 0)
                {
                    GlobalInitializer.getLogger().DebugLvl("SolrDCBaseSearchCriteria::AddExtendedParameters", 5, string.Format("Custom category display order is:[{0}]", string.Join(",", lstCategories.ToArray())));
                    QueryLayer.ExtendedSearchParameters[Pelvevel.InfoRetrieval.Constants.ExtendedParams.CUSTOM_ORDERED_CATEGORIES.ToString()] = lstCategories;
                }
                if (lstPlatforms != null && lstPlatforms.Count > 0)
                {
                    GlobalInitializer.getLogger().DebugLvl("SolrDCBaseSearchCriteria::AddExtendedParameters", 5, string.Format("Custom platform display order is:[{0}]", string.Join(",", lstPlatforms.ToArray())));
                    QueryLayer.ExtendedSearchParameters[Pelvevel.InfoRetrieval.Constants.ExtendedParams.CUSTOM_ORDERED_PLATFORMS.ToString()] = lstPlatforms;
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().DebugLvl("SolrDCBaseSearchCriteria::AddExtendedParameters", 1, string.Format("Skipping custom category display order because of exception"));
                GlobalInitializer.getLogger().logException("SolrDCBaseSearchCriteria::AddExtendedParameters", e);
            }
        }

        /// <summary>
        /// Reads the DisplayOrder property of each category, sorts the category ids by it and maps
        /// them to names. For example, orders {3:2, 7:1} with map {3:Tools, 7:Drivers} give ids [7,
        /// 3] and names [Drivers, Tools]. Ids missing from the map are logged and skipped. Returns
        /// null when no category has a display order or no categories exist, and an empty list when
        /// every id is missing.
        /// </summary>
        private List<string> GetCustomOrderedCategories()
        {
            dbDCLookupEntity lookupEntity = new dbDCLookupEntity();
            List<string> lstCategories = null;
            Dictionary<int, object> categoryOrders = null;
            categoryOrders = lookupEntity.GetEntityProperties((int)DCEntityType.CATEGORY, "DisplayOrder");

            if (categoryOrders != null && categoryOrders.Count > 0)
            {
                Dictionary<int, string> dictCategories = lookupEntity.GetCategoryMap();
                if (dictCategories != null && dictCategories.Count > 0)
                {
                    List<int> lstCategoryIdsInOrder = GetCategoryIDsInCustomOrder(categoryOrders);
                    if (lstCategoryIdsInOrder != null && lstCategoryIdsInOrder.Count > 0)
                    {
                        GlobalInitializer.getLogger().DebugLvl("SolrDCBaseSearchCriteria::GetCustomOrderCategories", 5, string.Format("Sorted display order of the category IDs is:[{0}]", string.Join<int>(",", lstCategoryIdsInOrder.ToArray())));
                        lstCategories = new List<string>();
                        foreach (int categoryId in lstCategoryIdsInOrder)
                        {
                            if (dictCategories.ContainsKey(categoryId))
                            {
                                lstCategories.Add(dictCategories[categoryId]);
                            }
                            else
                            {
                                GlobalInitializer.getLogger().DebugLvl("SolrDCBaseSearchCriteria::GetCustomOrderCategories", 1, string.Format("Could not find categoryId:[{0}] in DCCategory", categoryId));
                            }
                        }
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl("SolrDCBaseSearchCriteria::GetCustomOrderCategories", 3, string.Format("Custom ordering of the categories is not set"));
                    }
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl("SolrDCBaseSearchCriteria::GetCustomOrderCategories", 1, string.Format("No package categories created"));
                }
            }
            return lstCategories;
        }

        /// <summary>
        /// Follows the same steps as GetCustomOrderedCategories, but uses the platform name map and
        /// the same sorting helper. Returns null when no display order is set or no platforms
        /// exist.
        /// </summary>
        private List<string> GetPlatformCustomOrder()
        {
            dbDCLookupEntity lookupEntity = new dbDCLookupEntity();
            List<string> lstPlatforms = null;
            Dictionary<int, object> platformOrders = null;
            platformOrders = lookupEntity.GetEntityProperties((int)DCEntityType.PLATFORM, "DisplayOrder");

            if (platformOrders != null && platformOrders.Count > 0)
            {
                Dictionary<int, string> dictPlatforms = lookupEntity.GetPlatformMap();
                if (dictPlatforms != null && dictPlatforms.Count > 0)
                {
                    List<int> lstPlatformIdsInOrder = GetCategoryIDsInCustomOrder(platformOrders);
                    if (lstPlatformIdsInOrder != null && lstPlatformIdsInOrder.Count > 0)
                    {
                        GlobalInitializer.getLogger().DebugLvl("SolrDCBaseSearchCriteria::GetPlatformCustomOrder", 5, string.Format("Sorted display order of the platform IDs are:[{0}]", string.Join<int>(",", lstPlatformIdsInOrder.ToArray())));
                        lstPlatforms = new List<string>();
                        foreach (int platformId in lstPlatformIdsInOrder)
                        {
                            if (dictPlatforms.ContainsKey(platformId))
                            {
                                lstPlatforms.Add(dictPlatforms[platformId]);
                            }
                            else
                            {
                                GlobalInitializer.getLogger().DebugLvl("SolrDCBaseSearchCriteria::GetPlatformCustomOrder", 1, string.Format("Could not find platformId:[{0}] in DCPlatform", platformId));
                            }
                        }
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl("SolrDCBaseSearchCriteria::GetPlatformCustomOrder", 3, string.Format("Custom ordering of the platforms is not set"));
                    }
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl("SolrDCBaseSearchCriteria::GetPlatformCustomOrder", 1, string.Format("No package platforms created"));
                }
            }
            return lstPlatforms;
        }

        /// <summary>
        /// Serves both categories and platforms. Each value is converted with Convert.ToInt32, so a
        /// null value sorts as 0, and a value that cannot be converted throws;
        /// AddExtendedParameters catches that. List.Sort is not stable, so ids with equal orders
        /// may come back in any relative order. Returns null only for null input.
        /// </summary>
        private List<int> GetCategoryIDsInCustomOrder(Dictionary<int, object> displayOrderProps)
        {
            if (displayOrderProps != null)
            {
                //Sort the categories according to the sort order
                List<KeyValuePair<int, object>> orderedCategoryIds = displayOrderProps.ToList();
                orderedCategoryIds.Sort(delegate(KeyValuePair<int, object> pair1, KeyValuePair<int, object> pair2)
                {
                    return (Convert.ToInt32(pair1.Value).CompareTo(Convert.ToInt32(pair2.Value)));
                });

                return orderedCategoryIds.Select<KeyValuePair<int, object>, int>(pair => pair.Key).ToList();
            }
            return null;
        }

        /// <summary>
        /// Only the five recognised parameters are read here, and others are left to the base
        /// class. If a parameter repeats, the last value wins. The base method runs afterwards in
        /// every case, including when the request has no parameters.
        /// </summary>
        protected override void BuildSearchParameters()
        {
            if (searchRequest != null && searchRequest.searchProcessingInfo != null && searchRequest.searchProcessingInfo.queryParams != null && searchRequest.searchProcessingInfo.queryParams.Count > 0)
            {
                foreach (SearchParameters sp in searchRequest.searchProcessingInfo.queryParams)
                {
                    if (sp.param == "SHOW_FULLY_VISIBLE_PKGS_ONLY")
                    {
                        showFullyVisiblePackagesOnly = SearchUtils.ConvertParamValueToBool(sp.value);
                    }
                    else if (sp.param == "SHOW_EARLY_PREVIEW_PKGS_ONLY")
                    {
                        showEarlyPreviewPackagesOnly = SearchUtils.ConvertParamValueToBool(sp.value);
                    }
                    else if (sp.param == "SKIP_EARLY_PREVIEW_TIME_VALIDITY_CHECK")
                    {
                        skipEarlyPreviewTimeValidityCheck = SearchUtils.ConvertParamValueToBool(sp.value);
                    }
                    else if (sp.param == "POPULATE_SECURITY_FIELDS")
                    {
                        populateSecurityFields = SearchUtils.ConvertParamValueToBool(sp.value);
                    }
                    else if (sp.param == "SHOW_DELETED_PKGS_ONLY")
                    {
                        showDeletedPackagesOnly = SearchUtils.ConvertParamValueToBool(sp.value);
                        //Passing this variable to Query lib to display packages in future time
                        List<string> hidePackagesFromFutureTime = new List<string>();
                        // The flag is sent as its bool text, "True" or "False", in a one-item
                        // list, matching the string-list values used for ExtendedSearchParameters
                        // throughout.
                        hidePackagesFromFutureTime.Add(showDeletedPackagesOnly.ToString());
                        QueryLayer.ExtendedSearchParameters[Pelvevel.InfoRetrieval.Constants.ExtendedParams.DC_SHOW_DELETED_PKGS_ONLY.ToString()] = hidePackagesFromFutureTime;
                    }
                }
            }
            base.BuildSearchParameters();
        }

        /// <summary>
        /// When both only-flags are set, fully visible takes precedence. The chosen criteria are
        /// joined with OR and stored in qGalaxyCriteria.
        /// </summary>
        protected override void BuildSecurityCriteria()
        {
            List<string> list = new List<string>();
            GlobalInitializer.getLogger().DebugLvl("SolrDCBaseSearchCriteria:BuildSecurityCriteria", 5, "Building Download Centre Security critera..");
            if (showFullyVisiblePackagesOnly)
            {
                list.Add(BuildDownloadCentreVisibilityCriteria());
            }
            else if (showEarlyPreviewPackagesOnly)
            {
                list.Add(BuildDownloadCentreEarlyPreviewCriteria());
            }
            else
            {
                //order is important, location rule in Solr DC worked only when EarlyPreview criteria is sent at the end,
                //to support reporting of number of users who accessed the early preview package!
                list.Add(BuildDownloadCentreVisibilityCriteria());
                list.Add(BuildDownloadCentreEarlyPreviewCriteria());
            }
            qGalaxyCriteria = QueryLayer.BuildQuery(list, QueryOperator.OR);
            GlobalInitializer.getLogger().DebugLvl("SolrDCBaseSearchCriteria:BuildSecurityCriteria", 5, "Building Download Centre Security critera completed..");
        }

        /// <summary>
        /// Common criteria must be built before keyword criteria, because BuildKeywordCriteria
        /// checks qCommonCriteria to decide whether to add a match-all query. Package status is
        /// built last and registers its own filter.
        /// </summary>
        protected override void BuildSearchCriteria()
        {
            GlobalInitializer.getLogger().DebugLvl("SolrDCBaseSearchCriteria:BuildDCSearchCriteria", 5, "Building common criteria..");
            BuildCommonCriteria();
            GlobalInitializer.getLogger().DebugLvl("SolrDCBaseSearchCriteria:BuildDCSearchCriteria", 5, "Building common criteria completed..");

            GlobalInitializer.getLogger().DebugLvl("SolrDCBaseSearchCriteria:BuildDCSearchCriteria", 5, "Building keyword criteria..");
            BuildKeywordCriteria();
            GlobalInitializer.getLogger().DebugLvl("SolrDCBaseSearchCriteria:BuildDCSearchCriteria", 5, "Building keyword criteria completed..");

            GlobalInitializer.getLogger().DebugLvl("SolrDCBaseSearchCriteria:BuildDCSearchCriteria", 5, "Building Facets..");
            BuildFacets();
            GlobalInitializer.getLogger().DebugLvl("SolrDCBaseSearchCriteria:BuildDCSearchCriteria", 5, "Building Facets completed..");

            GlobalInitializer.getLogger().DebugLvl("SolrDCBaseSearchCriteria:BuildDCSearchCriteria", 5, "Building package status criteria..");
            BuildPackageStatusCriteria();
            GlobalInitializer.getLogger().DebugLvl("SolrDCBaseSearchCriteria:BuildDCSearchCriteria", 5, "Building package status criteria completed..");

        }

        protected override void BuildKeywordCriteria()
        {
            String keywordToSearch = (searchRequest.advSearchGrp != null && searchRequest.advSearchGrp.cvSearchKeyword != null) ?
                               searchRequest.advSearchGrp.cvSearchKeyword.keyword : string.Empty;

            // An empty or "*" keyword produces a PKG_ID query with value * only when no common
            // criteria exist. Otherwise qKeywordQuery is left as it was, and spell check is not
            // changed.
            if (String.IsNullOrEmpty(keywordToSearch) || keywordToSearch == "*")
            {
                if (string.IsNullOrEmpty(qCommonCriteria))
                {
                    qKeywordQuery = QueryLayer.BuildQuery("PKG_ID", "*", QueryOperator.OR);
                    // Spell Check is turned off for fetch all business packages!
                    QueryLayer.EnableSpellCheck = false;
                }
            }
            else if (!String.IsNullOrEmpty(keywordToSearch))
            {
                string formattedKeyword = keywordToSearch;

                //Append qouotes if not provided. Quotes are needed to break the phrase and search
                if (!formattedKeyword.StartsWith("\"") && !formattedKeyword.EndsWith("\""))
                {
                    formattedKeyword = string.Format("\"{0}\"", formattedKeyword);
                }

                List<string> keywordQueryList = new List<string>();

                // The quoted phrase is matched against PKG_NAME and the raw keyword against
                // KEYWORD, and a package matching either one is returned.
                keywordQueryList.Add(QueryLayer.BuildQuery("PKG_NAME", formattedKeyword, QueryOperator.OR));
                keywordQueryList.Add(QueryLayer.BuildQuery("KEYWORD", keywordToSearch, QueryOperator.OR));

                qKeywordQuery = QueryLayer.BuildQuery(keywordQueryList, QueryOperator.OR);
            }
            // The raw keyword is passed on every call. It is an empty string when none was given,
            // or * for match-all.
            List<string> keywordToSearchparams = new List<string>();
            keywordToSearchparams.Add(keywordToSearch);
            QueryLayer.ExtendedSearchParameters[Pelvevel.InfoRetrieval.Constants.ExtendedParams.KEYWORD_TO_SEARCH.ToString()] = keywordToSearchparams;

        }

        /// <summary>
        /// ITEM_PRICE_WEIGHTAGE is always treated as a range group, and other fields use the base
        /// mapping.
        /// </summary>
        protected override SolrBaseSearchCriteria.GroupType GetGroupType(string fieldName)
        {
            GroupType type;
            if (fieldName == "ITEM_PRICE_WEIGHTAGE")
            {
                type = GroupType.Range;
            }
            else
            {
                type = base.GetGroupType(fieldName);
            }
            return type;
        }

        /// <summary>
        /// Each field value becomes its own query filter registered with QueryLayer, and the method
        /// always returns null, so callers get nothing back to combine. A non-zero groupType on the
        /// value overrides the field's default type.
        /// </summary>
        protected override string BuildCriteriaForFilters(CVSearchFilter eachFilter)
        {
            if (eachFilter != null && eachFilter.filters != null && eachFilter.filters.Count > 0)
            {
                foreach (FieldValue fieldValue in eachFilter.filters)
                {
                    string fieldName = fieldValue.field;
                    GroupType type = GetGroupType(fieldName);
                    if (fieldValue.groupType != 0)
                    {
                        type = (GroupType)fieldValue.groupType;
                    }
                    if (type == GroupType.Normal)
                    {
                        List<string> list = new List<string>();
                        // Null values are skipped, and the others are trimmed and
                        // phrase-processed. The values are joined by the value's intra-field
                        // operator, and no filter is added if none remain.
                        foreach (string str2 in fieldValue.fieldValues.values)
                        {
                            if (str2 != null)
                            {
                                list.Add(QueryLayer.ProcessStringParameterPhrase(str2.Trim()));
                            }
                        }
                        if (list.Count > 0)
                        {
                            string value = QueryLayer.BuildQuery(fieldName, list, ConvertIROperatorToQueryOperator(fieldValue.intraFieldOp), false, false);
                            QueryLayer.BuildQueryFilter(value);
                        }
                    }
                    else
                    {
                        // Range and other special types use the inter-filter operator of the
                        // enclosing filter, and an empty result adds nothing.
                        string wrapper = BuildSpecialCriteria(type, fieldValue, ConvertIROperatorToQueryOperator(eachFilter.interFilterOP));
                        if (!string.IsNullOrEmpty(wrapper))
                        {
                            QueryLayer.BuildQueryFilter(wrapper);
                        }
                    }
                }
            }
            return null;
        }
    }
}
