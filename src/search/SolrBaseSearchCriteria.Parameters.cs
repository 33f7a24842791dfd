/*
 * Reads the search request's query parameters into QueryLayer settings and fields of this class,
 * then turns nested filter groups into query strings. BuildSearchParameters first resets defaults,
 * walks the parameter list once, and keeps grouping, legacy sort and timeout values in locals.
 * After the loop it hands those locals to BuildSortingParameters and BuildGroupingParameters, so a
 * later parameter can override an earlier one. QueryLayer.ExtendedSearchParameters is the shared
 * string-keyed map of string lists that most settings are written into. The criteria builders nest
 * from groups to filter lists, and each level combines its non-empty parts through
 * QueryLayer.BuildQuery. BuildDataCriteria expects qFileGroupCriteria and qEmailGroupCriteria to
 * be set before it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using DM2ContentIndexingMsg;
using DM2Log;
using DM2WebLib;
using CVCloudMgmtDbUtils;
using com.pelvevel.biz.legacy;
using CVLib.CVNetworkingLib.cvwrappers;
using DbAccess;

using static Pelvevel.InfoRetrieval.Constants;
using Pelvevel.InfoRetrieval;
using IRBooleanOperator = DM2ContentIndexingMsg.IRBooleanOperator;

namespace com.pelvevel.biz.search
{
    /// <summary>
    ///  Base class that contains logic to handle queries for solr systems
    /// </summary>
    public abstract partial class SolrBaseSearchCriteria : BaseSearchCriteria
    {
        ///<summary>
        ///BuildSearchParameters
        /// The method is responsible for parsing the search request and extracting and setting
        /// the various search parameters to build the criteria for search and to process
        /// the request
        ///</summary>
        protected virtual void BuildSearchParameters()
        {
            // Used as the source name in the debug log lines written for bad GROUP_MIN_COUNT and
            // GROUP_LIMIT values and for the incremental-files grouping fallback.
            const string fnName = "SolrBaseSearchCriteria::BuildSearchParameters";

            //Initialize the default values
            QueryLayer.EnableHighlighting = true;
            // These flags are reset on every call, so a QueryLayer reused across requests does not
            // keep settings from an earlier parse; parameters in the loop below may override each
            // one.
            QueryLayer.EnableFacetQuery = true;
            QueryLayer.EnableSpellCheck = false;
            QueryLayer.IsNonWindowsSystem = false;
            QueryLayer.EnableDefaultFacets = true;
            QueryLayer.CacheSolrFilters = true;

            //Search parameters that are specific to SolrBaseSearchCriteria classes
            string grouByField = string.Empty;
            // Grouping values are only gathered here during the loop and applied once afterwards,
            // so the order of the grouping parameters in the request does not matter.
            string groupSortField = string.Empty;
            string groupSortDirection = string.Empty;
            // A minimum count of 1 and a limit of 1 match the defaults of the short
            // BuildGroupingParameters overload; BuildGroupingParameters omits a minimum count that
            // is not above 1.
            int groupMinCount = 1;
            int groupLimit = 1;
            bool groupFlatResults = true;

            // showGroupsFirst can be turned on implicitly by the mixed-view parameters;
            // groupFoldersFirstParamSet records that GROUP_FOLDERS_FIRST was given, so its
            // explicit value is never replaced by that implicit default.
            bool showGroupsFirst = false;
            bool groupFoldersFirstParamSet = false;
            bool groupFacets = false;

            // Stored in fields so that later query building can restrict results to emails or to
            // files.
            showEmailsOnly = SearchUtils.IsEmailsOnlyReq(searchRequest);
            showFilesOnly = SearchUtils.IsFilesOnlyReq(searchRequest);
            
            // Reset before parsing; only ENABLE_HEALTHCHECK and ENABLE_FOLDERBROWSE can turn these
            // back on for this request.
            enableHealthcare = false;
            enableFolderBrowse = false;

            // Legacy sort style and field from SORT_STYLE and SORTFIELD; the style only takes
            // effect when SORTFIELD supplies a non-empty field, because BuildSortingParameters
            // ignores it otherwise.
            int oldSortStyle = 1;
            string oldSortField = string.Empty;

            // Starts from the configured timeout; QUERY_TIMEOUT_MS can replace it, and the final
            // value is assigned to QueryLayer at the end even when the request has no query
            // parameters.
            int queryTimeout = DM2WebLib.dmConf.getTimeoutInMS();

            // A null ExtendedSearchParameters map is skipped here, but the code below writes into
            // the map without a check.
            if (QueryLayer.ExtendedSearchParameters != null)
            {
                // The NO_DUPLICATES list is appended to by FACETMETADATA_FIELD, so it is emptied
                // here; otherwise entries from a previous parse on the same QueryLayer would still
                // be present.
                if (QueryLayer.ExtendedSearchParameters.ContainsKey(ExtendedParams.NO_DUPLICATES.ToString()))
                {
                    // Only a non-null list is cleared; a key that holds null is left as it is.
                    if (QueryLayer.ExtendedSearchParameters[ExtendedParams.NO_DUPLICATES.ToString()] != null)
                    {
                        //Clear the contents since this needs to be build afresh
                        QueryLayer.ExtendedSearchParameters[ExtendedParams.NO_DUPLICATES.ToString()].Clear();
                    }
                }
            }

            /** Set up the extendedsearchParameters which could be used by the querybuilder */
            if (searchRequest?.advSearchGrp?.modeOfQuerying == SearchMode.RawQuery)
                QueryLayer.ExtendedSearchParameters[ExtendedParams.IS_RAWQUERY.ToString()] = new List<string>() { "true" };
            
            setFacetDefaultMethods();
            /** We need to verify the SEARCH PARAMETERS
             * Set the sort order and sort style 
             */
            if (searchRequest != null && searchRequest.searchProcessingInfo != null && searchRequest.searchProcessingInfo.queryParams != null && searchRequest.searchProcessingInfo.queryParams.Count > 0)
            {
                // Parameters are matched by exact, case-sensitive name, except "Sampling Rate",
                // which ignores case. A name given twice is processed twice: scalar settings keep
                // the last value, while LANGUAGE and FACETMETADATA_FIELD add to their lists.
                foreach (DM2ContentIndexingMsg.SearchParameters searchParam in searchRequest.searchProcessingInfo.queryParams)
                {
                    //Determine if response fields need to be restricted
                    if (searchParam.param == "RESPONSE_FIELD_LIST" && !string.IsNullOrEmpty(searchParam.value))
                    {
                        // restrictedFieldList records that the caller asked for a specific set of
                        // response fields. Because this check and GROUP_FOLDERS_FIRST sit outside
                        // the else-if chain below, those two parameters also reach
                        // HandleSearchParameter at the end of the chain.
                        restrictedFieldList = true;
                        // Empty entries are dropped but spaces are kept, so "NAME,,SIZE" gives
                        // [NAME, SIZE] while "NAME, SIZE" gives [NAME, " SIZE"].
                        QueryLayer.Fields = searchParam.value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();

                        // Matches only when the whole value is exactly this marker; in that case
                        // the field list holds that single entry.
                        if (searchParam.value == "FL_NEW_TAG_VERSION_2")
                        {
                            // An OUTLOOK_CONTENTSTORE_SYNC_VERSION parameter that comes later in
                            // the list overwrites the sync version set here.
                            QueryLayer.ExtendedSearchParameters[ExtendedParams.IS_SYNC_V2.ToString()] = new List<string>() { true.ToString() };
                            _syncVersion = Pelvevel.InfoRetrieval.Constants.OutlookAddinConsts.SyncVersion.SYNC_V2;
                        }
                        // List.Contains matches whole, case-sensitive entries, so "body" or "
                        // BODY" does not set the two BODY flags below.
                        if (QueryLayer.Fields.Contains("BODY"))
                        {
                            //Indicate to the compressing engine that BODY field is requested
                            QueryLayer.ExtendedSearchParameters[ExtendedParams.RESPONSE_INCLUDE_CVBODY.ToString()] = new List<string>() { true.ToString() };
                            // RETURN_HIDDEN_FIELDS and COMPRESS_BODY write the same two keys, so
                            // whichever parameter is processed last decides their values.
                            QueryLayer.ExtendedSearchParameters[ExtendedParams.IS_COMPRESS_REQUESTED_LIST_CVBODY.ToString()] = new List<string>() { true.ToString() };
                        }
                    }

                    // Check if group folder modes are enabled
                    if (searchParam.param == "GROUP_FOLDERS_FIRST")
                    {
                        groupFoldersFirstParamSet = true;
                        // Because of the flag set above, the value given here wins over the
                        // implicit default from ENABLE_MIXEDVIEW or ENABLE_MIXEDVIEWSEARCH,
                        // whichever order they arrive in.
                        showGroupsFirst = SearchUtils.ConvertParamValueToBool(searchParam.value);
                    }

                    //
                    //Parse the sort style if exists
                    //
                    if (searchParam.param == "SORT_STYLE")
                    {
                        // Only "asc", "acs" or "Ascending", in any case, map to ascending; every
                        // other value gives descending.
                        oldSortStyle = (string.Compare(searchParam.value, "asc", true) == 0 || string.Compare(searchParam.value, "acs", true) == 0 || string.Compare(searchParam.value, "Ascending", true) == 0) ? ((int)DM2ContentIndexingMsg.SortDir.ASC) : ((int)DM2ContentIndexingMsg.SortDir.DESC);
                    }
                    else if (searchParam.param == "SORTFIELD")
                    {
                        // Kept aside and turned into a structured sort entry by
                        // BuildSortingParameters after the loop.
                        oldSortField = searchParam.value;
                    }
                    else if (searchParam.param == "LANGUAGE")
                    {
                        // The list is created lazily, so it stays null when no LANGUAGE parameter
                        // is present.
                        if (QueryLayer.Languages == null)
                        {
                            QueryLayer.Languages = new List<string>();
                        }
                        /** Also need to check if the language is not already present in QueryLayer.Languages. Can occur in case of Change only search where we add language param*/
                        if (!QueryLayer.Languages.Contains(searchParam.value.ToUpper()))
                        {
                            // Languages are stored upper-cased and without duplicates, so "en" and
                            // "EN" give a single "EN" entry.
                            QueryLayer.Languages.Add(searchParam.value.ToUpper());
                        }
                    }
                    else if (searchParam.param == "ENABLE_SYNONYM")
                    {
                        QueryLayer.EnableSynonymSearch = SearchUtils.ConvertParamValueToBool(searchParam.value);
                    }
                    else if (searchParam.param == "ENABLE_LEMMATIZATION")
                    {
                        QueryLayer.EnableLemmatization = SearchUtils.ConvertParamValueToBool(searchParam.value);
                    }
                    else if (searchParam.param == "SIMILARITY")
                    {
                        QueryLayer.EnableSimilaritySearch = SearchUtils.ConvertParamValueToBool(searchParam.value);
                    }
                    else if (searchParam.param == "DOCVECTOR")
                    {
                        if (!string.IsNullOrEmpty(searchParam.value))
                        {
                            // The document-id query is built only for a non-empty value and is
                            // kept in qDocIDQuery for later use.
                            qDocIDQuery = QueryLayer.BuildQuery("CONTENTID", searchParam.value, QueryOperator.AND, false, false);
                        }
                    }
                    else if (searchParam.param == "ENABLE_HIGHLIGHTING")
                    {
                        QueryLayer.EnableHighlighting = SearchUtils.ConvertParamValueToBool(searchParam.value);
                    }
                    else if (searchParam.param == "ENABLE_SPELLCHECKING")
                    {
                        QueryLayer.EnableSpellCheck = SearchUtils.ConvertParamValueToBool(searchParam.value);
                    }
                    else if (searchParam.param == "ENABLE_NAVIGATION")
                    {
                        /******
                        ** The Facet flag gets default set from the configuration param in napps.properties
                        ** In order to give priority to the API, we should check to see if the flag is set FALSE
                        ** in napps.properties.
                        ** This doesn't change the fact that all the queries with CVFacet param will go ahead and
                        ** do the faceting, because the param honouring code needs to be in individual subclasses
                        ** and not in the BaseSearchCriteria.BuildSearchParameters
                        *******/
                        QueryLayer.EnableFacetQuery = !dmConf.IsFacetDisabled();
                        // Configuration can disable faceting, and the request can only switch it
                        // off, never on. For example, with faceting disabled in configuration the
                        // flag stays false even for a value of true.
                        if (QueryLayer.EnableFacetQuery)
                        {
                            QueryLayer.EnableFacetQuery = SearchUtils.ConvertParamValueToBool(searchParam.value);
                        }
                    }
                    
                    else if (searchParam.param == "ENABLE_HEALTHCHECK")
                    {
                        // The ENABLE_HEALTHCHECK parameter sets the enableHealthcare field.
                        enableHealthcare = SearchUtils.ConvertParamValueToBool(searchParam.value);
                    }
                    else if (searchParam.param == "ENABLE_DYNAMIC_SEARCH_RESULT_FIELDS")
                    {
                        enableDynamicSearchFields = SearchUtils.ConvertParamValueToBool(searchParam.value);
                    }
                    else if (searchParam.param == "ENABLE_FOLDERBROWSE")
                    {
                        enableFolderBrowse = SearchUtils.ConvertParamValueToBool(searchParam.value);
                    }
                    else if (searchParam.param == "ENABLE_SYNCBROWSE")
                    {
                        enableSyncBrowse = SearchUtils.ConvertParamValueToBool(searchParam.value);
                    }
                    else if (searchParam.param == "ENABLE_MIXEDVIEW")
                    {
                        // Mixed view turns groups-first on by default unless GROUP_FOLDERS_FIRST
                        // was already seen; if GROUP_FOLDERS_FIRST comes later it overwrites
                        // showGroupsFirst anyway.
                        if (!groupFoldersFirstParamSet)
                        {
                            showGroupsFirst = true;
                        }
                        // After the loop, ENABLE_ALL_VERSIONS forces enableMixedView back to true
                        // whatever this value is.
                        enableMixedView = SearchUtils.ConvertParamValueToBool(searchParam.value);
                    }
                    else if (searchParam.param == "EXCLUDE_SYNC_ROOT_FOLDER")
                    {
                        excludeSyncRoot = SearchUtils.ConvertParamValueToBool(searchParam.value);
                    }
                    else if (searchParam.param == "ENABLE_SHARE_BROWSE")
                    {
                        enableShareBrowse = SearchUtils.ConvertParamValueToBool(searchParam.value);
                    }
                    else if (searchParam.param == "RETURN_DYNAMIC_PROPERTIES")
                    {
                        QueryLayer.ReturnOnlyDynamicProps = SearchUtils.ConvertParamValueToBool(searchParam.value);
                    }
                    else if (searchParam.param == "ENABLE_MIXEDVIEWSEARCH")
                    {
                        if (!groupFoldersFirstParamSet)
                        {
                            showGroupsFirst = true;
                        }
                        enableMixedViewSearch = SearchUtils.ConvertParamValueToBool(searchParam.value);
                        // Mixed-view search implies mixed view, so a later ENABLE_MIXEDVIEW
                        // parameter can still change enableMixedView on its own.
                        enableMixedView = enableMixedViewSearch;
                    }
                    else if (searchParam.param == "ENABLE_ALL_VERSIONS")
                    {
                        enableAllVersions = SearchUtils.ConvertParamValueToBool(searchParam.value);
                    }
                    else if (searchParam.param == "ENABLE_REPORTING")
                    {
                        enableReporting = SearchUtils.ConvertParamValueToBool(searchParam.value);
                    }
                    else if (searchParam.param.Equals("Sampling Rate", StringComparison.InvariantCultureIgnoreCase))
                    {
                        int intValue = 0;
                        // The result of TryParse is ignored; on failure intValue stays 0, so
                        // "abc", "0" and "-5" all leave the current SamplingRate unchanged.
                        int.TryParse(searchParam.value, out intValue);
                        if (intValue > 0)
                        {
                            QueryLayer.SamplingRate = intValue;
                        }
                    }
                    else if (searchParam.param == "SHOW_FOLDERS")
                    {
                        // An empty value keeps the includeFoldersInResponse value already set.
                        if (!string.IsNullOrEmpty(searchParam.value))
                        {
                            includeFoldersInResponse = SearchUtils.ConvertParamValueToBool(searchParam.value);
                        }

                    }
                    else if (searchParam.param == "NONWINDOWS_PLATFORM")
                    {
                        QueryLayer.IsNonWindowsSystem = SearchUtils.ConvertParamValueToBool(searchParam.value);
                    }
                    else if (searchParam.param == "ENABLE_DEFAULTFACETS")
                    {
                        QueryLayer.EnableDefaultFacets = SearchUtils.ConvertParamValueToBool(searchParam.value);
                    } 
                    else if (searchParam.param == "ENABLE_ENTITY_EXTRACTION_FACETS")
                    {
                        // The page size on the request object itself is set to zero, which changes
                        // searchRequest for every later step of this search.
                        this.searchRequest.searchProcessingInfo.pageSize = 0;
                        EntityExtractionFacetRequest = true;
                        // Default facets are turned off here, but an ENABLE_DEFAULTFACETS
                        // parameter that comes later in the list turns them back on.
                        QueryLayer.EnableDefaultFacets = false;
                    }
                    else if (searchParam.param == "NO_SOLR_CACHING")
                    {
                        // The parameter is a "no caching" switch, so its value is inverted: a
                        // value read as true sets CacheSolrFilters to false.
                        QueryLayer.CacheSolrFilters = !SearchUtils.ConvertParamValueToBool(searchParam.value);
                    }
                    else if (searchParam.param == "ENABLE_OVERALLSTATS")
                    {
                        List<string> value = new List<string>();
                        value.Add(SearchUtils.ConvertParamValueToBool(searchParam.value).ToString());
                        // Stored as "True" or "False" through bool.ToString, unlike DISABLE_SORT,
                        // which stores the lowercase literal "true".
                        QueryLayer.ExtendedSearchParameters[ExtendedParams.RESPONSE_OVERALLSTATS.ToString()] = value;
                    }
                    else if (searchParam.param == "FACETMETADATA_FIELD")
                    {
                        if (!string.IsNullOrEmpty(searchParam.value))
                        {
                            string facValue = string.Empty;
                            // Labels are matched exactly and with case, so "Folder" or "Custodian"
                            // map to nothing and add no entry.
                            switch (searchParam.value)
                            {
                                case "FILE_FOLDER":
                                case "filefolder":
                                case "FOLDER":
                                case "folder":
                                    // The facet type is stored as its integer value in string
                                    // form.
                                    facValue = ((int)FacetType.FACET_FOLDER).ToString();
                                    break;
                                case "CUSTODIAN":
                                case "cvownerdisp":
                                    facValue = ((int)FacetType.FACET_CUSTODIAN).ToString();
                                    break;
                                default:
                                    break;
                            }

                            if (!string.IsNullOrEmpty(facValue))
                            {
                                // The list is created on first use, since the earlier cleanup only
                                // emptied an existing list.
                                if (!QueryLayer.ExtendedSearchParameters.ContainsKey(ExtendedParams.NO_DUPLICATES.ToString()))
                                {
                                    QueryLayer.ExtendedSearchParameters[ExtendedParams.NO_DUPLICATES.ToString()] = new List<string>();
                                }
                                // Entries are appended without a duplicate check, so sending both
                                // "FOLDER" and "folder" adds the folder facet number twice.
                                QueryLayer.ExtendedSearchParameters[ExtendedParams.NO_DUPLICATES.ToString()].Add(facValue);
                            }
                        }

                    }

                    else if (searchParam.param == "DISABLE_SORT")
                    {
                        // A false value leaves the key as it is; it does not remove a DISABLE_SORT
                        // entry that is already set.
                        if (SearchUtils.ConvertParamValueToBool(searchParam.value))
                        {
                            List<string> value = new List<string>();
                            value.Add("true");
                            QueryLayer.ExtendedSearchParameters[ExtendedParams.DISABLE_SORT.ToString()] = value;
                        }
                    }
                    else if (searchParam.param == "DISABLE_SORT_BY_SCORE")
                    {
                        // BuildSortingParameters may also set this key later, when explicit sort
                        // fields exist in Search or Alerts mode.
                        if (SearchUtils.ConvertParamValueToBool(searchParam.value))
                        {
                            List<string> value = new List<string>();
                            value.Add("true");
                            QueryLayer.ExtendedSearchParameters[ExtendedParams.DISABLE_SORT_BY_SCORE.ToString()] = value;
                        }

                    }
                    else if (searchParam.param == "QUERY_TIMEOUT_MS")
                    {
                        int iTimeout = 0;
                        // A non-numeric value keeps the configured timeout, but any integer is
                        // accepted, so "0" or a negative number replaces it.
                        if (!string.IsNullOrEmpty(searchParam.value) && int.TryParse(searchParam.value, out iTimeout))
                        {
                            queryTimeout = iTimeout;
                        }
                    }
                    else if (searchParam.param == "DISABLE_RESPONSEHEADER")
                    {
                        List<string> value = new List<string>();
                        value.Add(SearchUtils.ConvertParamValueToBool(searchParam.value).ToString());
                        QueryLayer.ExtendedSearchParameters[ExtendedParams.DISABLE_RESPONSEHEADER.ToString()] = value;
                    }
                    else if (searchParam.param == "RSS_PREVIEW_URL_PREFIX")
                    {
                        List<string> value = new List<string>();
                        value.Add(HttpUtility.UrlDecode(searchParam.value));
                        QueryLayer.ExtendedSearchParameters[ExtendedParams.RSS_PREVIEW_URL_PREFIX.ToString()] = value;
                    }
                    else if (searchParam.param == "ENABLE_ALL_DELEGATE_SEARCH")
                    {
                        enableAllDelegateSearch = SearchUtils.ConvertParamValueToBool(searchParam.value);
                    }
                    else if (searchParam.param == "REMOVE_OWNER_IN_DELEGATE_SEARCH")
                    {
                        removeOwnerInDelegateSearch = SearchUtils.ConvertParamValueToBool(searchParam.value);
                    }
                    else if (searchParam.param == "ENABLE_ARCHIVING_RULE")
                    {
                        enableArchivingRule = SearchUtils.ConvertParamValueToBool(searchParam.value);
                    }
                    
                    else if (searchParam.param == "GROUP_RESULTS_BY")
                    {
                        // GROUP_RESULTS_BY is replaced after the loop when
                        // RETURN_LATEST_INCREMENTAL_FILES is on.
                        grouByField = searchParam.value;
                    }
                    else if (searchParam.param == "SORT_GROUPS_BY")
                    {
                        groupSortField = searchParam.value;
                    }
                    else if (searchParam.param == "SORT_ORDER_GROUPS_BY")
                    {
                        // Only these four spellings, compared without case, set a direction; any
                        // other value keeps the one already set, which is empty by default, so no
                        // group sort order is sent.
                        if (searchParam.value.Equals("Ascending", StringComparison.CurrentCultureIgnoreCase)
                            || searchParam.value.Equals("asc", StringComparison.CurrentCultureIgnoreCase))
                        {
                            groupSortDirection = "asc";
                        }
                        else if (searchParam.value.Equals("Descending", StringComparison.CurrentCultureIgnoreCase)
                            || searchParam.value.Equals("desc", StringComparison.CurrentCultureIgnoreCase))
                        {
                            groupSortDirection = "desc";
                        }
                    }
                    else if (searchParam.param == "EXCLUDE_DEFAULT_FACET_QUERIES_FOR_FIELDS")
                    {
                        if (!string.IsNullOrEmpty(searchParam.value))
                        {
                            //Split the values by comma and by space
                            List<string> values = searchParam.value.Split(new char[] { ',', ' ' }).ToList<string>();
                            QueryLayer.ExtendedSearchParameters[ExtendedParams.EXCLUDE_DEFAULT_QUERY_FACETFIELDS.ToString()] = values;
                        }
                    }
                    else if (searchParam.param == "GROUP_MIN_COUNT")
                    {
                        // A failed TryParse still writes 0 through the out parameter. For example,
                        // "abc" gives 0, and BuildGroupingParameters then omits GROUP_MIN_COUNT
                        // because 0 is not above 1.
                        if (!Int32.TryParse(searchParam.value, out groupMinCount))
                        {
                            GlobalInitializer.getLogger().DebugLvl(fnName, 1, "Invalid value passed for parameter:[{0}={1}]", "GROUP_MIN_COUNT", searchParam.value);
                        }
                    }
                    else if (searchParam.param == "GROUP_LIMIT")
                    {
                        // As with the minimum count, a bad value sets groupLimit to 0, so
                        // GROUP_LIMIT is left out of the grouping parameters.
                        if (!Int32.TryParse(searchParam.value, out groupLimit))
                        {
                            GlobalInitializer.getLogger().DebugLvl(fnName, 1, "Invalid value passed for parameter:[{0}={1}]", "GROUP_LIMIT", searchParam.value);
                        }
                    }
                    else if (searchParam.param == "GROUP_FACETS")
                    {
                        groupFacets = SearchUtils.ConvertParamValueToBool(searchParam.value);
                    }
                    else if (searchParam.param == "GROUP_FLAT_RESULTS")
                    {
                        // The value is always sent as GROUP_FLAT_RESULTS when grouping is active;
                        // the local defaults to true.
                        groupFlatResults = SearchUtils.ConvertParamValueToBool(searchParam.value);
                    }
                    else if (searchParam.param == "INCLUDE_PWD_PROTECTED_ENCRYPTED_DOCUMENTS")
                    {
                        // An empty value keeps the current includeEncryptedDocsInSearch setting.
                        if (!string.IsNullOrEmpty(searchParam.value))
                        {
                            includeEncryptedDocsInSearch = SearchUtils.ConvertParamValueToBool(searchParam.value);
                        }
                    }
                    else if (searchParam.param == "INTEGER_TO_YES_NO_FIELDS")
                    {
                        string[] fields = null;
                        if (!string.IsNullOrEmpty(searchParam.value))
                        {
                            // Splitting and rejoining removes empty entries, so "A,,B," is stored
                            // as the single string "A,B".
                            fields = searchParam.value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            if (fields.Length > 0)
                            {
                                QueryLayer.ExtendedSearchParameters[ExtendedParams.INTEGER_TO_YES_NO_FIELDS.ToString()] = new List<string>() { string.Join(",", fields) };
                            }
                        }
                    }
                    else if (searchParam.param == "RETURN_LATEST_INCREMENTAL_FILES")
                    {
                        if (!string.IsNullOrEmpty(searchParam.value))
                        {
                            // When this is true, the code after the loop replaces the grouping
                            // field, sort field and direction, and forces group facets on.
                            returnLatestIncrementalFiles = SearchUtils.ConvertParamValueToBool(searchParam.value);
                        }
                    }
                    else if (searchParam.param == "ENABLE_DUPLICATE_FILE_STATS")
                    {
                        List<string> value = new List<string>();

                        value.Add(SearchUtils.ConvertParamValueToBool(searchParam.value).ToString());
                        QueryLayer.ExtendedSearchParameters[ExtendedParams.ENABLE_DUPLICATE_FILE_STATS.ToString()] = value;
                    }
                    else if (searchParam.param == "RETURN_CLIENT_FIELDS_IN_RAW_STREAM")
                    {
                        List<string> value = new List<string>();

                        value.Add(SearchUtils.ConvertParamValueToBool(searchParam.value).ToString());
                        QueryLayer.ExtendedSearchParameters[ExtendedParams.RETURN_CLIENT_FIELDS_IN_RAW_STREAM.ToString()] = value;
                    }
                    else if (searchParam.param == "INDEX_ROUTING_KEY")
                    {
                        // A blank or whitespace-only key is ignored; otherwise it is kept both in
                        // the indexRoutingKey field and in the extended parameters under the
                        // EdgeExtendedParams key.
                        if (!string.IsNullOrWhiteSpace(searchParam.value))
                        {
                            indexRoutingKey = searchParam.value;
                            QueryLayer.ExtendedSearchParameters[EdgeExtendedParams.INDEX_ROUTING_KEY.ToString()] = new List<string>() { searchParam.value.ToString() };
                        }
                    }

                    else if (searchParam.param == "USE_STREAMING_API")
                    {
                        bool enable = SearchUtils.ConvertParamValueToBool(searchParam.value);
                        // The exception ends parameter parsing, so no later parameters, sorting,
                        // grouping or timeout settings are applied for this request.
                        if (enable && !IsCloudMode)
                        {
                            throw new Exception("Streaming not supported in non-cloud mode");
                        }
                        QueryLayer.ExtendedSearchParameters[ExtendedParams.IS_STREAMING_REQUESTED.ToString()] = new List<string>() { enable.ToString() };
                        // The stream reader parameters are initialised whether streaming was
                        // enabled or disabled.
                        this.initStreamReaderParams();
                    }
                    else if (searchParam.param == "HIGH_CARDINALITY_FIELDS")
                    {
                        QueryLayer.ExtendedSearchParameters[ExtendedParams.HIGH_CARDINALITY_FIELDS.ToString()] = new List<string>() { SearchUtils.ConvertParamValueToBool(searchParam.value).ToString() };
                    }
                    else if (searchParam.param == "STREAM_ITEMS_PER_BATCH")
                    {
                        // The batch size is passed on as the raw string, without parsing.
                        QueryLayer.ExtendedSearchParameters[ExtendedParams.STREAM_ITEMS_PER_BATCH.ToString()] = new List<string>() { searchParam.value };
                    }
                    else if (searchParam.param == "RETURN_FULL_FOLDER_PATH")
                    {
                        QueryLayer.ExtendedSearchParameters[ExtendedParams.GET_FULL_FOLDER_PATH.ToString()] = new List<string>() { SearchUtils.ConvertParamValueToBool(searchParam.value).ToString() };
                    }
                    else if (searchParam.param == "OUTLOOK_CONTENTSTORE_SYNC_VERSION")
                    {
                        // Enum.Parse is case-sensitive and throws for a value that names no member
                        // of the enum, which ends the whole parse.
                        _syncVersion = (Pelvevel.InfoRetrieval.Constants.OutlookAddinConsts.SyncVersion)Enum.Parse(typeof(Pelvevel.InfoRetrieval.Constants.OutlookAddinConsts.SyncVersion), searchParam.value);
                    }
                    else if (searchParam.param == "RETURN_HIDDEN_FIELDS")
                    {
                        QueryLayer.ExtendedSearchParameters[ExtendedParams.RESPONSE_INCLUDE_CVBODY.ToString()] = new List<string>() { SearchUtils.ConvertParamValueToBool(searchParam.value).ToString() };
                    }
                    else if (searchParam.param == "COMPRESS_BODY")
                    {
                        QueryLayer.ExtendedSearchParameters[ExtendedParams.IS_COMPRESS_REQUESTED_LIST_CVBODY.ToString()] = new List<string>() { SearchUtils.ConvertParamValueToBool(searchParam.value).ToString() };
                    }
                    else if (searchParam.param.Equals("ALT_KEY"))
                    {
                        if(!string.IsNullOrWhiteSpace(searchParam.value))
                            QueryLayer.ExtendedSearchParameters[ExtendedParams.IS_ALT_KEY.ToString()] = new List<string>() { searchParam.value.ToString() };
                    }
                    else if (searchParam.param == "RETURN_EXCH_RETENTION_DETAILS")
                    {
                        // The raw value is stored unconverted, while the bool conversion below
                        // decides whether the retention details are filled in.
                        QueryLayer.ExtendedSearchParameters[ExtendedParams.EXCH_RETENTION_RESPONSE.ToString()] = new List<string>() { searchParam.value.ToString() };

                        if (SearchUtils.ConvertParamValueToBool(searchParam.value))
                        {
                            PopulateExchangeRetentionDetails();
                        }
                    }
                    else if (searchParam.param == "COLLAPSE_FIELD")
                    {
                        // Collapse field and sort spec are only stored in fields here, to be used
                        // when the query is built.
                        collapseField = searchParam.value;
                    }
                    else if (searchParam.param == "COLLAPSE_SORT")
                    {
                        collapseSortSpec = searchParam.value;
                    }
                    else if (searchParam.param == "ENABLE_JSON_FACET")
                    {
                        QueryLayer.EnableJSONFacets = SearchUtils.ConvertParamValueToBool(searchParam.value);
                    }
                    else
                    {
                        // Parameters not matched in this chain are passed to
                        // HandleSearchParameter.
                        HandleSearchParameter(searchParam);
                    }
                }

                // This runs after the loop, so ENABLE_ALL_VERSIONS forces mixed view on even if
                // ENABLE_MIXEDVIEW was false.
                if (enableAllVersions)
                {
                    enableMixedView = true;
                    List<string> value = new List<string>();
                    value.Add(true.ToString());
                    QueryLayer.ExtendedSearchParameters[ExtendedParams.SEARCH_VERSIONS_ENABLED.ToString()] = value;
                }

                if (returnLatestIncrementalFiles)
                {
                    // Reads the first galaxy filter directly. With exactly one client whose
                    // clientId is 7, the grouping field becomes "CVURL_7"; with zero or several
                    // clients it falls back to plain "CVURL".
                    if (searchRequest.advSearchGrp.galaxyFilter[0].clients != null && searchRequest.advSearchGrp.galaxyFilter[0].clients.Count == 1)
                    {
                        grouByField = string.Format("{0}_{1}", "CVURL", searchRequest.advSearchGrp.galaxyFilter[0].clients[0].clientId);
                    }
                    else
                    {
                        grouByField = "CVURL";
                        GlobalInitializer.getLogger().DebugLvl(fnName, 2, "Return latest incremental files is enabled, but clientID not specified in request. Going to group on field [{0}] instead of [{0}_clientId]", "CVURL");
                    }
                    // Grouping by URL with newest MODIFIEDTIME first and the default limit of 1
                    // keeps one, latest, entry per file.
                    groupFacets = true;
                    groupSortField = "MODIFIEDTIME";
                    groupSortDirection = "desc";
                }

                // Update sorting parameters
                BuildSortingParameters(oldSortField, oldSortStyle);

                //
                //Handle the grouping request if present
                //
                BuildGroupingParameters(grouByField, groupSortField, groupSortDirection, groupMinCount, groupLimit, groupFacets, groupFlatResults);

                //Handle GroupFirst
                if (showGroupsFirst)
                {
                    // Writes ARE_GROUPS_FIRST only when groups-first ended up true; false writes
                    // nothing.
                    List<string> value = new List<string>();

                    value.Add(true.ToString());
                    QueryLayer.ExtendedSearchParameters[ExtendedParams.ARE_GROUPS_FIRST.ToString()] = value;
                }
            }

            /******************************************************
             *Only enable faceting for queries that will need it.
             ***********/
            var isFacetedQuery = this.IsQueryFacetEnabled();
            // The list named disableFaceting holds the IsQueryFacetEnabled result as "True" or
            // "False", written whether or not query parameters were present.
            var disableFaceting = new List<string>();
            disableFaceting.Add(isFacetedQuery.ToString());

            this.QueryLayer.ExtendedSearchParameters[ExtendedParams.FACET_QUERY_ENABLED.ToString()] = disableFaceting;

            // Applied last so that a QUERY_TIMEOUT_MS value replaces the configured default.
            this.QueryLayer.QueryTimeoutInMS = queryTimeout;
        }

        /// <summary>
        /// Merges the legacy SORTFIELD and SORT_STYLE pair into the request's structured sort list,
        /// copies that list into QueryLayer.SortFields, and turns off score sorting when custom
        /// sorts exist in Search or Alerts mode. For example, SORTFIELD=SIZE with SORT_STYLE=asc
        /// adds an entry for SIZE, ascending, after any structured sort entries already present. It
        /// changes searchRequest itself by creating or extending sortParams.
        /// </summary>
        private void BuildSortingParameters(string oldSortField, int oldSortStyle)
        {
            if (!string.IsNullOrEmpty(oldSortField))
            {
                if (this.searchRequest.searchProcessingInfo.sortParams == null)
                {
                    this.searchRequest.searchProcessingInfo.sortParams = new List<PagingConfig>();
                }
                this.searchRequest.searchProcessingInfo.sortParams.Add(new PagingConfig() { sortField = oldSortField, sortDirection = (SortDir)oldSortStyle });
                GlobalInitializer.getLogger().DebugLvl("SolrBaseSearchCriteria::BuildSortingParameters", 5, "Converted queryParam based sorting params to structure based sorting params [sortField:{0}, sortStyle:{1}]", oldSortField, ((SortDir)oldSortStyle).ToString());
            }

            //Now parse the sorting parameters and set it into the variable
            if (this.searchRequest.searchProcessingInfo.sortParams != null && this.searchRequest.searchProcessingInfo.sortParams.Count > 0)
            {
                // SortFields is replaced with a new dictionary keyed by field; a field listed
                // twice keeps its last direction, so a legacy SORTFIELD that repeats a structured
                // field overrides it.
                QueryLayer.SortFields = new Dictionary<string, int>();
                foreach (var sortParams in this.searchRequest.searchProcessingInfo.sortParams)
                {
                    QueryLayer.SortFields[sortParams.sortField] = (int)sortParams.sortDirection;
                }
            }

            /* Disable sort by score if custom sorting is requested */
            if ((this.searchRequest.searchProcessingInfo.sortParams?.Count ?? 0) > 0)
            {
                // Score sorting is disabled only in Search and Alerts modes; other modes keep it
                // even when custom sort fields exist.
                if (this.searchRequest.mode == SiteMode.Search || this.searchRequest.mode == SiteMode.Alerts)
                {
                    this.QueryLayer.ExtendedSearchParameters[ExtendedParams.DISABLE_SORT_BY_SCORE.ToString()] = new List<string>() { true.ToString() };
                }
            }
        }

        /// <summary>
        /// Fills QueryLayer.GroupingParameter only when a grouping field is given; otherwise any
        /// existing dictionary is left untouched. Optional keys are added only when they carry
        /// meaning. For example, groupMinCount 1 and groupLimit 0 give neither GROUP_MIN_COUNT nor
        /// GROUP_LIMIT, while GROUP_FLAT_RESULTS is always present, as lowercase "true" or "false".
        /// </summary>
        private void BuildGroupingParameters(string groupByField, string groupSort, string groupSortingOrder, int groupMinCount, int groupLimit, bool groupFacets, bool groupFlatResults)
        {
            //
            //Handle the grouping request if present
            //
            if (!string.IsNullOrEmpty(groupByField))
            {
                QueryLayer.GroupingParameter = new Dictionary<string, string>();
                QueryLayer.GroupingParameter.Add("GROUP_RESULTS_BY", groupByField);
                if (!string.IsNullOrEmpty(groupSort))
                {
                    QueryLayer.GroupingParameter.Add("SORT_GROUPS_BY", groupSort);
                }
                if (!string.IsNullOrEmpty(groupSortingOrder))
                {
                    QueryLayer.GroupingParameter.Add("SORT_ORDER_GROUPS_BY", groupSortingOrder);
                }
                if (groupMinCount > 1)
                {
                    QueryLayer.GroupingParameter.Add("GROUP_MIN_COUNT", groupMinCount.ToString());
                }
                if (groupLimit >= 1)
                {
                    QueryLayer.GroupingParameter.Add("GROUP_LIMIT", groupLimit.ToString());
                }

                if (groupFacets)
                {
                    QueryLayer.GroupingParameter.Add("GROUP_FACETS", groupFacets.ToString().ToLower());
                }

                QueryLayer.GroupingParameter.Add("GROUP_FLAT_RESULTS", groupFlatResults.ToString().ToLower());
            }
        }

        /// <summary>
        /// Uses the same defaults as the locals in BuildSearchParameters: minimum count 1, limit 1,
        /// no group facets and flat results.
        /// </summary>
        private void BuildGroupingParameters(string groupByField, string groupSort, string groupSortingOrder) => BuildGroupingParameters(groupByField, groupSort, groupSortingOrder, 1, 1, false, true);

        /// <summary>
        /// Returns an empty string when there are no join servers. Otherwise it builds a "join"
        /// prefix that matches cvturboguid on both sides and lists every server as
        /// host:port/first-parameter-value joined by commas, such as "h1:8983/c1,h2:8983/c2". Each
        /// server must have at least one entry in Params.
        /// </summary>
        protected string BuildEntityExtractionParameters()
        {
            var prefix = string.Empty;
            if (joinServers != null && joinServers.Count > 0)
            {
                var fields_join = new List<string>() { "from", "to", "fromIndex" };
                var value_join = new List<string>() { "cvturboguid", "cvturboguid", string.Join(",", joinServers.Select(x => $"{x.Host}:{x.Port}/{x.Params[0].Value}")) };
                prefix = QueryLayer.BuildQueryPrefix("join", fields_join, value_join);
            }

            return prefix;
        }

        /// <summary>
        /// Helper method to build the query if the request has a raw query
        /// </summary>
        protected void BuildRawQuery()
        {
            // Does nothing unless the request has a non-empty raw query; in that case the result
            // is kept in qRawQuery.
            if (searchRequest.advSearchGrp != null && !string.IsNullOrEmpty(searchRequest.advSearchGrp.rawQuery))
            {
                string sRawQuery = searchRequest.advSearchGrp.rawQuery;

                //Modify the raw query value to have proper brackets - helps to construct queries correctly 
                if (!sRawQuery.StartsWith("(") || !sRawQuery.EndsWith(")"))
                {
                    // Wraps the query unless it already both starts with "(" and ends with ")". "a
                    // OR b" becomes "(a OR b)", while "(a) OR (b)" is left as it is because it
                    // passes both checks.
                    sRawQuery = string.Format("({0})", sRawQuery);
                }

                qRawQuery = QueryLayer.BuildQuery(sRawQuery, QueryOperator.NONE);
            }
        }

        /// <summary>
        /// Combines the criteria of all groups with the inter-group operator taken from the first
        /// group only, or AND when the list is empty. Groups that yield an empty query are skipped
        /// before combining, and groupList is walked without a null check.
        /// </summary>
        protected string BuildCriteria(List<CVSearchGroup> groupList)
        {
            string qCriteria = string.Empty;

            QueryOperator intereGroupType = QueryOperator.AND;

            if (groupList != null && groupList.Count > 0)
            {
                intereGroupType = ConvertIROperatorToQueryOperator(groupList[0].interGroupOP);
            }

            List<string> qGroupList = new List<string>();

            foreach (CVSearchGroup group in groupList)
            {
                string q = this.BuildCriteriaForGroup(group);
                if (!string.IsNullOrEmpty(q))
                {
                    qGroupList.Add(q);
                }
            }

            qCriteria = QueryLayer.BuildQuery(qGroupList, intereGroupType);

            return qCriteria;
        }

        /// <summary>
        /// The method is responsible for building the query criteria from each group
        /// </summary>
        /// <param name="eachGroup"></param>
        /// <returns></returns>
        protected string BuildCriteriaForGroup(CVSearchGroup eachGroup)
        {
            // Returns an empty string for a null group, which BuildCriteria then skips.
            string qGroupCriteria = string.Empty;

            if (eachGroup != null)
            {
                qGroupCriteria = BuildCriteriaForFilters(eachGroup.filter);
            }

            return qGroupCriteria;
        }

        /// <summary>
        /// The method is responsible for building the query from a list of CVSearchFilters
        /// </summary>
        /// <param name="eachFilter"></param>
        /// <returns></returns>
        protected virtual string BuildCriteriaForFilters(CVSearchFilter eachFilter)
        {
            // Virtual, so subclasses can change how a whole filter is turned into a query; a null
            // filter yields an empty string.
            string sQuery = string.Empty;

            if (eachFilter != null)
            {
                sQuery = BuildCriteriaForFilters(eachFilter.filters, eachFilter.interFilterOP);
            }

            return sQuery;
        }

        /// <summary>
        /// The method is responsible for building the filter out a list of filters. This is the core
        /// method handling the criteriabuilding.
        /// </summary>
        /// <param name="filters"></param>
        /// <param name="filterOP"></param>
        /// <returns></returns>
        protected string BuildCriteriaForFilters(List<FieldValue> filters, IRBooleanOperator filterOP)
        {
            /*
             * Step 1: Break each Field based on the type - Handle types EQ, DateRange , other queries, units etc
             * Step 2: Create the query for each type
             * Step 3: Combine them 
             */
            string qFilters = string.Empty;
            // With a null or empty filter list, the method returns an empty string without calling
            // BuildQuery.
            if (filters != null && filters.Count > 0)
            {
                List<string> filterList = new List<string>();

                foreach (FieldValue eachFilter in filters)
                {
                    string fieldToBeSearched = eachFilter.field;

                    // The group type is first derived from the field name, and a non-NONE group
                    // type set on the filter in the request replaces it.
                    GroupType groupType = GetGroupType(fieldToBeSearched);
                    //Use the groupType set in the request over the one that we determined
                    if (eachFilter.groupType != (int)DM2WebLib.GroupType.NONE)
                    {
                        groupType = (GroupType)eachFilter.groupType;
                    }

                    string qOneFilter = null;

                    /* Explicitly handle the queries where the type is set to CVAnyGroupType.DEFAULT */
                    if (groupType == GroupType.DEFAULT)
                    {
                        // DEFAULT-type filters go to BuildDefaultCriteria without the list
                        // operator; every other type goes to BuildSpecialCriteria together with
                        // the converted operator.
                        qOneFilter = BuildDefaultCriteria(eachFilter);
                    }
                    else
                    {
                        qOneFilter = BuildSpecialCriteria(groupType, eachFilter, ConvertIROperatorToQueryOperator(filterOP));
                    }
                    if (!string.IsNullOrEmpty(qOneFilter))
                    {
                        // Filters marked useCaching are sent to QueryLayer.BuildQueryFilter and
                        // are left out of the returned string. For example, with three filters of
                        // which one is cached, only the other two are combined below.
                        if (eachFilter.useCaching)
                            QueryLayer.BuildQueryFilter(qOneFilter);
                        else
                            filterList.Add(qOneFilter);
                    }
                }

                // Combines the non-cached filter queries using the list's own boolean operator.
                qFilters = QueryLayer.BuildQuery(filterList, ConvertIROperatorToQueryOperator(filterOP));
            }

            return qFilters;
        }

        /// <summary>
        /// The method is responsible for building the query from a list of CVSearchFilters
        /// </summary>
        /// <param name="eachGroup"></param>
        /// <returns></returns>
        protected string BuildCriteriaForGroups(CVSearchGroup eachGroup)
        {
            // Builds one query per filter in the group and combines them with the group's
            // inter-group operator; filters with no sub-filters are skipped.
            string qFilters = string.Empty;

            if (eachGroup != null && eachGroup.filters != null && eachGroup.filters.Count > 0)
            {
                List<string> queryList = new List<string>();
                foreach (CVSearchFilter eachFilter in eachGroup.filters)
                {
                    if (eachFilter.filters != null && eachFilter.filters.Count > 0)
                    {
                        List<string> singleFilter = new List<string>();
                        // The filter's operator is applied here and again below on a one-item
                        // list; the resulting qTemp is added even when singleFilter is empty.
                        string qOneFil = this.BuildCriteriaForFilters(eachFilter);
                        if (!string.IsNullOrEmpty(qOneFil))
                        {
                            singleFilter.Add(qOneFil);
                        }
                        string qTemp = QueryLayer.BuildQuery(singleFilter, ConvertIROperatorToQueryOperator(eachFilter.interFilterOP));
                        queryList.Add(qTemp);
                    }
                }
                qFilters = QueryLayer.BuildQuery(queryList, ConvertIROperatorToQueryOperator(eachGroup.interGroupOP));
            }

            return qFilters;
        }

        protected void BuildDataCriteria()
        {
            // File criteria take priority. If they are empty, the email criteria are used alone,
            // even if those are empty too; when both are non-empty they are ANDed together.
            qDataCriteria = qFileGroupCriteria;

            if (string.IsNullOrEmpty(qDataCriteria))
            {
                qDataCriteria = qEmailGroupCriteria;
            }
            else if (!string.IsNullOrEmpty(qEmailGroupCriteria))
            {
                List<string> queryList = new List<string>();
                queryList.Add(qFileGroupCriteria);
                queryList.Add(qEmailGroupCriteria);
                qDataCriteria = QueryLayer.BuildQuery(queryList, QueryOperator.AND);
            }
        }
    }
}
