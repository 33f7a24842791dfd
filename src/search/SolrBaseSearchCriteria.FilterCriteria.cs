/*
 * Turns an advanced search request into query strings and filter queries for a Solr-backed query
 * layer. BuildSearchCriteria runs the builders for each area in a fixed order. Each builder writes
 * shared fields such as qDataTypeFilter, qCIStateFilter, qCommonCriteria, qKeywordQuery and
 * defaultQuery, and later steps read what earlier ones left behind; for example, keyword building
 * falls back to the CI state filter. BuildSearchFilterCriteria then passes each non-empty filter
 * string to QueryLayer as a filter query and also records it in joinQueryFilters.
 * SetQueryLayerParameters and BuildCIStatusCriteria supply extended parameters and the status
 * filter from the same request.
 */
namespace com.pelvevel.biz.search
{
    using AppMsg;
    using Pelvevel.InfoRetrieval;
    using Constants = Pelvevel.InfoRetrieval.Constants;
    using CVApplicationTypes;
    using DM2ContentIndexingMsg;
    using DM2WebLib;
    using DM2WebLib.CustomGen;
    using DM2WebLib.legacy;
    using ICSharpCode.SharpZipLib.Zip;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using SevenZip;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.Linq;
    using System.Net.Security;
    using System.Runtime.Serialization.Json;

    using DW_CI_Layer;

    using global::com.pelvevel.biz.legacy;

    /// <summary>
    /// Required to override base methods that aren't implemented and common code that needs to run across all search criteria.
    /// </summary>
    public abstract partial class SolrBaseSearchCriteria : BaseSearchCriteria
    {
        #region Protected Methods
        /// <summary>
        /// Builds the query layer through the factory, always with SearchProvider.FAST. The layer
        /// type comes from GetQueryLayerType, and the cloud-mode and V2-schema flags are passed
        /// through unchanged.
        /// </summary>
        protected virtual IQueryLayer CreateQueryLayer()
        {
            var queryLayerType = GetQueryLayerType();
            return Pelvevel.InfoRetrieval.QueryLayerFactory.GetQueryLayer(SearchProvider.FAST, queryLayerType, IsCloudMode, IsV2Schema);
        }

        protected virtual void SetQueryLayerParameters()
        {
            // Does nothing without a request, because every value set below depends on
            // searchRequest.mode.
            if (searchRequest != null)
            {
                // These three deleted states go to the query layer as stub exclusions.
                // BuildCIStatusCriteria builds the same list to find which of them the request
                // explicitly asks for.
                var stubTypesToExclude = new List<string> { Constants.CI_STATE_DELETED, Constants.CI_STATE_SOFT_DELETED, Constants.CI_STATE_RECURSIVE_SOFT_DELETED };
                // Each result type gets its own CI state list for the current request mode. The
                // lists are stored under separate extended-parameter keys so the query layer can
                // apply them per item type.
                QueryLayer.ExtendedSearchParameters[Pelvevel.InfoRetrieval.Constants.ExtendedParams.EMAIL_CISTATE.ToString()] = SearchUtils.GetCIState(CIResultType.EMAILITEM, searchRequest.mode);
                QueryLayer.ExtendedSearchParameters[Pelvevel.InfoRetrieval.Constants.ExtendedParams.EMAIL_STUB_CISTATE.ToString()] = SearchUtils.GetCIState(CIResultType.EMAILSTUB, searchRequest.mode);
                QueryLayer.ExtendedSearchParameters[Pelvevel.InfoRetrieval.Constants.ExtendedParams.FILE_CISTATE.ToString()] = SearchUtils.GetCIState(CIResultType.FILEITEM, searchRequest.mode);
                QueryLayer.ExtendedSearchParameters[Pelvevel.InfoRetrieval.Constants.ExtendedParams.STUB_ITEM_TYPE_EXCLUDES.ToString()] = stubTypesToExclude;

                if (isBccAdminSearchConfigured)
                {
                    // Writes the key with a null value; only the presence of the key is set here,
                    // and no value is carried.
                    QueryLayer.ExtendedSearchParameters[Pelvevel.InfoRetrieval.Constants.ExtendedParams.FORCE_SOLR_QUERY.ToString()] = null;
                }
            }
        }
        /// <summary>
        /// Empty hooks in this class. A derived criteria class can override them.
        /// </summary>
        protected virtual void BuildFileSecurityCriteria() { }
        protected virtual void BuildEmailSecurityCriteria() { }



        /// <summary>
        /// Turns each prepared filter string into a filter query and, in the same step, appends it
        /// to joinQueryFilters, so the two stay in step. It reads fields that the other builders
        /// fill, such as qDataTypeFilter, qCIStateFilter and qGalaxyCriteria, so it only sees them
        /// once those builders have run.
        /// </summary>
        protected virtual void BuildSearchFilterCriteria()
        {
            if (buildSecurityFilterQuery == true)
            {
                if (!String.IsNullOrEmpty(qGalaxyCriteria))
                {
                    QueryLayer.BuildQueryFilter(qGalaxyCriteria);
                    joinQueryFilters.Add(qGalaxyCriteria);
                }

                if (!String.IsNullOrWhiteSpace(qJavaGUIDiscoverySearchFilter) && this.canBuildJavaGUIDDiscoveryFilter == true)
                {
                    QueryLayer.BuildQueryFilter(qJavaGUIDiscoverySearchFilter);
                    joinQueryFilters.Add(qJavaGUIDiscoverySearchFilter);
                }

                // The file and email security filters are collected first so they become a single
                // filter query. For example, file filter A and email filter B give one filter, A
                // OR B, rather than two filters that both have to match.
                List<string> fileOrEmailFilter = new List<string>();

                if (!String.IsNullOrEmpty(qFileSecurityFilter))
                {
                    fileOrEmailFilter.Add(qFileSecurityFilter);
                }

                if (!String.IsNullOrEmpty(qEmailSecurityFilter))
                {
                    fileOrEmailFilter.Add(qEmailSecurityFilter);
                }

                // The security filters are applied only when end-user filtering is allowed. If it
                // is not, whatever security strings were built are dropped here.
                if (fileOrEmailFilter.Count > 0 && this.canBuildEndUserFilter == true)
                {
                    string query = QueryLayer.BuildQuery(fileOrEmailFilter, QueryOperator.OR);
                    QueryLayer.BuildQueryFilter(query);
                    joinQueryFilters.Add(query);
                }
            }

            if (enableHealthcare == true)
            {
                // With healthcare enabled, results are limited to documents whose FAST_MIME is
                // application/dicom.
                string filter = QueryLayer.BuildQuery("FAST_MIME", "application/dicom", QueryOperator.OR, false, false);
                QueryLayer.BuildQueryFilter(filter);
                joinQueryFilters.Add(filter);
            }

            if (!String.IsNullOrEmpty(qDataTypeFilter))
            {
                if (enableSyncBrowse)
                {
                    // {!tag=cv} is a Solr local-params tag. It lets a facet refer to this data
                    // type filter by name, for example to exclude it.
                    QueryLayer.BuildQueryFilter(qDataTypeFilter, "{!tag=cv}");
                }
                else
                {
                    QueryLayer.BuildQueryFilter(qDataTypeFilter);
                }

                joinQueryFilters.Add(qDataTypeFilter);
            }

            if (!String.IsNullOrEmpty(qCIStateFilter))
            {
                QueryLayer.BuildQueryFilter(qCIStateFilter);
                joinQueryFilters.Add(qCIStateFilter);
            }

            if (!String.IsNullOrEmpty(qCIStatusFilter))
            {
                QueryLayer.BuildQueryFilter(qCIStatusFilter);
                joinQueryFilters.Add(qCIStatusFilter);
            }

            if (!String.IsNullOrEmpty(qCVStubFilter))
            {
                QueryLayer.BuildQueryFilter(qCVStubFilter);
                joinQueryFilters.Add(qCVStubFilter);
            }

            if (!String.IsNullOrEmpty(qBackupEndTimeFilter))
            {
                QueryLayer.BuildQueryFilter(qBackupEndTimeFilter);
                joinQueryFilters.Add(qBackupEndTimeFilter);
            }

            if (!String.IsNullOrEmpty(qArchiveCritera))
            {
                QueryLayer.BuildQueryFilter(qArchiveCritera);
                joinQueryFilters.Add(qArchiveCritera);
            }

            if (!String.IsNullOrEmpty(qLocationFilter))
            {
                QueryLayer.BuildQueryFilter(qLocationFilter);
                joinQueryFilters.Add(qLocationFilter);
            }

            // Collapsing needs both a field and a sort spec; if either is empty, no grouping or
            // collapse is added.
            if (!( String.IsNullOrEmpty(collapseField) ) && !( String.IsNullOrEmpty(collapseSortSpec) ) )
            {
                if ( cloudStreamMode ) 
                {
                    // Stream mode groups on a single sort field, so a comma-separated list is
                    // rejected with an exception.
                    if ( collapseSortSpec.Contains(',') )
                    {
                        throw new Exception("Multiple fields are not supported in collapse sort specification");
                    }
                    
                    // A spec such as "ModifiedTime desc" splits into field ModifiedTime and
                    // direction desc. A bare "ModifiedTime" splits into one part, so it is padded
                    // to ModifiedTime ASC.
                    var sortSpec = collapseSortSpec.Split(' ');
                    if ( sortSpec == null || sortSpec.Length < 2 )
                    {
                        GlobalInitializer.getLogger().DebugLvl("BuildSearchFilterCriteria", 1, $"Collapse sort is invalid. Assumming collapse sort as [{collapseSortSpec} ASC]");
                        sortSpec = new string[] {collapseSortSpec, "ASC"};
                    }
                    BuildGroupingParameters(collapseField, sortSpec[0], sortSpec[1]);
                    // Stream mode uses grouping parameters instead of a collapse filter and
                    // returns here. Nothing after this point in the method runs, and no collapse
                    // string is added to joinQueryFilters.
                    return;
                }

                string query = QueryLayer.BuildCollapseQueryFilter(collapseField, collapseSortSpec);
                joinQueryFilters.Add(query);
            }
        }

        /// <summary>
        /// Builds the file group criteria from the file filter when allowed. The result is kept in
        /// qFileGroupCriteria and also joined into joinQueryFilters.
        /// </summary>
        protected void BuildFileGroupCriteria()
        {
            if (canBuildFileCriteria == true)
            {
                qFileGroupCriteria = BuildCriteria(searchRequest.advSearchGrp.fileFilter);
                joinQueryFilters.Add(qFileGroupCriteria); // join all filters for fq purposes
            }
        }

        /// <summary>
        /// Combines the common filter groups into qCommonCriteria. Entity extraction groups are
        /// handled apart from ordinary groups. If no group yields a query, qCommonCriteria keeps
        /// its earlier value.
        /// </summary>
        protected void BuildCommonCriteria()
        {
            if (canBuildCommonCriteria == true)
            {
                List<CVSearchGroup> commonFilterGroups = searchRequest.advSearchGrp.commonFilter;
                List<string> queries = new List<string>();
                string groupFilter = string.Empty;
                string exFilter = string.Empty;

                // The operator between groups comes only from the first group's interGroupOP. It
                // defaults to OR when the list is null or empty.
                QueryOperator interGroupOp = QueryOperator.OR;
                if (commonFilterGroups != null && commonFilterGroups.Count > 0)
                {
                    interGroupOp = ConvertIROperatorToQueryOperator(commonFilterGroups[0].interGroupOP);
                }

                foreach (CVSearchGroup commonGroup in commonFilterGroups)
                {
                    // An entity extraction group also marks the request as an entity extraction
                    // search, which decides below where its query goes.
                    if (commonGroup.groupIdentifier == GroupName.EntityExtraction)
                    {
                        groupFilter = BuildCriteriaForEntity(commonGroup);
                        EntityExtractionSearchRequest = true;
                    }
                    else
                    {
                        exFilter = BuildCriteriaForGroup(commonGroup);
                    }

                    // this query needs to be added if it is coming from the non-default common grouping
                    if (!string.IsNullOrEmpty(groupFilter))
                    {
                        // A facet request folds the entity query into the combined common
                        // criteria. Otherwise the entity query goes straight into
                        // joinQueryFilters, which is the only place it is joined.
                        if (EntityExtractionFacetRequest)
                        {
                            queries.Add(groupFilter);
                        }
                        else if (EntityExtractionSearchRequest)
                        {
                            // join query filters must be added from here because we are building search criteria from candidate criteria
                            // so the fill join query filters will not be available for us later on
                            joinQueryFilters.Add(groupFilter);
                        }
                    }

                    // this query needs to be added if it is coming from the default common grouping
                    // ie. email and file grouping
                    if (!string.IsNullOrEmpty(exFilter))
                    {
                        queries.Add(exFilter);
                    }
                }

                if (queries.Count > 0)
                {
                    // For example, group queries g1 and g2 with a first-group operator of AND give
                    // g1 AND g2.
                    qCommonCriteria = QueryLayer.BuildQuery(queries, interGroupOp);
                }
            }
        }

        /// <summary>
        /// Builds each custom filter group and joins the non-empty results into qCustomCriteria.
        /// The operator between groups comes from the first group, and OR is the default.
        /// </summary>
        protected void BuildCustomCriteria()
        {
            if (canBuildCustomCriteria == true)
            {
                List<CVSearchGroup> customFilterGroups = searchRequest.advSearchGrp.customFilter;
                List<string> queries = new List<string>();

                string groupFilter = string.Empty;

                QueryOperator interGroupOp = QueryOperator.OR;
                if (customFilterGroups != null && customFilterGroups.Count > 0)
                {
                    interGroupOp = ConvertIROperatorToQueryOperator(customFilterGroups[0].interGroupOP);
                }

                foreach (CVSearchGroup customGroup in customFilterGroups)
                {
                    // Groups that produce an empty string are skipped, so they never add an empty
                    // operand to the joined query.
                    groupFilter = BuildCriteriaForGroup(customGroup);

                    if (string.IsNullOrEmpty(groupFilter) == false)
                    {
                        queries.Add(groupFilter);
                    }
                }

                if (queries.Count > 0)
                {
                    qCustomCriteria = QueryLayer.BuildQuery(queries, interGroupOp);
                }
            }
        }

        protected void BuildEmailGroupFilterCriteria()
        {
            if (canBuildEmailCriteria == true)
            {
                // When any user-resolution option is on, the users named in the email filter are
                // mapped to GUIDs first. The map is filled in userSMTPToGUIDMap before the email
                // criteria are built from the same filter.
                if (searchRCLSTWithUserGUIDSAndSMTP || searchToFromCcBccWithUserGUIDSAndSMTP || ImplicitSearchByDisplayNameForEmailFields)
                {
                    userSMTPToGUIDMap = GetUserGUIDSForUsersInEmailFilter(searchRequest.advSearchGrp.emailFilter);
                }

                qEmailGroupCriteria = BuildCriteria(searchRequest.advSearchGrp.emailFilter);
            }
        }

        protected void BuildGraphGroupCriteria()
        {
            // Null-conditional access makes a missing request, search group or graph filter a
            // no-op. Each graph group adds its own graph query parameter to the query layer.
            List<CVGraphSearchGroup> groups = searchRequest?.advSearchGrp?.graphFilter;
            if (groups != null && groups.Count > 0)
            {
                foreach (var group in groups)
                {
                    BuildCriteriaForGraphGroup(group);
                }
            }
        }

        /// <summary>
        /// True when any filter in the set has groupType 24 or a field whose group type is
        /// HandleSpecialCharEx. A null filter set, or a null list inside it, gives false.
        /// </summary>
        protected bool IsSpecialCharFilter(CVSearchFilter filters)
        {
            return filters?.filters?.Any(fv => fv?.groupType == 24 || GetGroupType(fv?.field) == GroupType.HandleSpecialCharEx) ?? false;
        }

        protected void BuildCriteriaForGraphGroup(CVGraphSearchGroup group)
        {
            // The group's search group gives the starting query of the traversal.
            string startingQuery = BuildCriteriaForGroup(group.searchGrp);

            string connectionQuery = null;
            bool isConnerctionQuerySpecialChar = false;
            // For example, a maxDepth of 3 stays 3, while 0 or a negative value becomes -1.
            int traversalDepth = ( group.maxDepth > 0 ) ? group.maxDepth : -1; // -1 = infinite depth
            if (group.traversalFilter?.Count > 0)
            {
                // Only the first traversal filter is used. Both the connection query and the
                // special-character flag are taken from it.
                connectionQuery = BuildCriteriaForFilters(group.traversalFilter[0]);
                isConnerctionQuerySpecialChar = IsSpecialCharFilter(group.traversalFilter[0]);
            }

            QueryLayer.AddGraphQueryParameter(group.fromField, group.toField, startingQuery, group.returnRoot, traversalDepth, connectionQuery, isConnerctionQuerySpecialChar);
        }

        /// <summary>
        /// Builds the galaxy security criteria by ORing the app id queries of every consolidated
        /// security group, plus the client conditions for conditional write requests.
        /// </summary>
        protected void BuildGalaxyCriteria()
        {
            string MethodName = "SolrBaseSearchCriteria:BuildGalaxyCriteria";
            var logger = GlobalInitializer.getLogger();
            // Build criteria for Galaxy security filter.
            if (searchRequest.advSearchGrp.galaxyFilter == null)
            {
                // With no galaxy filter, error 3005 is added to the response and the method
                // returns. In that case qGalaxyCriteria and defaultQuery keep their current
                // values.
                string errorMessage = "Unable to proceed as appid list is null. No galaxy filter provided";
                searchResponse.errList.Add(new Error { errorCode = 3005, errLogMessage = errorMessage });
                return;
            }
            Dictionary<int, CVGalaxySecurityGroup> groupIdToSecurityGroup = ConsolidateGalaxySecurityGroup();
            List<string> queries = new List<string>();

            foreach (var item in groupIdToSecurityGroup)
            {
                // Null group entries are skipped without logging.
                if (item.Value == null)
                {
                    continue;
                }

                var group = item.Value;
                bool isGroup = group != null && group.appIdList != null && group.appIdList.Count > 0;
                logger.DebugLvl(MethodName, 3, "Number of sub clients on search request:[{0}]", isGroup == true ? group.appIdList.Count : 0);

                if (isGroup)
                {
                    queries.AddRange(GetAppIdList(group));
                }

                // Conditional write requests also match the group's clients. For example, clients
                // 5 and 7 give (CLIENTID 5 OR 7) AND APPTYPE 106, and that condition becomes one
                // more operand of the OR.
                if (requestType == SearchReqType.METALLIC_CONDITIONAL_WRITE_REQ && group.clients != null && group.clients.Count > 0)
                {
                    List<string> con = new List<string>();
                    con.Add(QueryLayer.BuildQuery("CLIENTID", group.clients.Select(x => x.clientId.ToString()).ToList(), QueryOperator.OR, isLiteral: false, isExact: true));
                    con.Add(QueryLayer.BuildQuery("APPTYPE", 106.ToString(), QueryOperator.OR, isLiteral: false, isExact: false));
                    queries.Add(QueryLayer.BuildQuery(con, QueryOperator.AND));

                }

                // queries keeps growing across groups, so each pass rebuilds the criteria from
                // every group seen so far.
                qGalaxyCriteria = QueryLayer.BuildQuery(queries, QueryOperator.OR);

                // Only the first non-empty result replaces a "*" default query; once defaultQuery
                // is changed it no longer equals "*", so later groups leave it alone.
                if (defaultQuery == "*" && !String.IsNullOrEmpty(qGalaxyCriteria))
                {
                    defaultQuery = qGalaxyCriteria;
                }
            }

            // queries holds the app id queries of every group that had an appIdList, plus any
            // conditional-write client filters, all ORed together.
            qGalaxyCriteria = QueryLayer.BuildQuery(queries, QueryOperator.OR);
        }

        /// <summary>
        /// Builds qKeywordQuery from the request keyword and publishes the keyword to the query
        /// layer. Nothing happens when there is no advanced search group or keyword object.
        /// </summary>
        protected virtual void BuildKeywordCriteria()
        {
            if (searchRequest.advSearchGrp != null && searchRequest.advSearchGrp.cvSearchKeyword != null)
            {
                string keyword = null;
                if (searchRequest.advSearchGrp != null && searchRequest.advSearchGrp.cvSearchKeyword != null)
                {
                    keyword = searchRequest.advSearchGrp.cvSearchKeyword.keyword;
                }

                // When no default query has been set, the CI state filter stands in for it. This
                // works only if BuildCIStateCriteria ran first, as BuildSearchCriteria arranges.
                if (defaultQuery == "*" && !String.IsNullOrEmpty(qCIStateFilter))
                {
                    defaultQuery = qCIStateFilter;
                }

                // For example, an empty keyword, with defaultQuery "*" and qCIStateFilter X,
                // searches X with spell check turned off. A real term instead sets
                // userKeywordFound.
                if (string.IsNullOrEmpty(keyword) || keyword == "*")
                {
                    //spell checker should be disabled when there is no user input. Hence we don't want to consider default query for qKeywordQuery
                    keyword = defaultQuery;
                    QueryLayer.EnableSpellCheck = false;
                }
                else
                {
                    userKeywordFound = true;
                }

                qKeywordQuery = QueryLayer.BuildQuery("KEYWORD", keyword, QueryOperator.OR, isLiteral: false, isExact: false);

                // The KEYWORDS parameter always holds exactly one entry: the keyword actually
                // searched, which may be the fallback.
                List<string> keywords = new List<string>();
                keywords.Add(keyword);
                QueryLayer.ExtendedSearchParameters[Pelvevel.InfoRetrieval.Constants.ExtendedParams.KEYWORDS.ToString()] = keywords;
            }
        }

        /// <summary>
        /// Fills qDataTypeFilter only when it is still empty, using the application type of the
        /// first galaxy filter. SEARCH_COMMON is used when there is none. The folder addition at
        /// the end applies even to a filter that was already set.
        /// </summary>
        protected virtual void BuildDataTypeCriteria()
        {
            if (string.IsNullOrEmpty(qDataTypeFilter))
            {
                CVSearchType applicationType = searchRequest.advSearchGrp != null && searchRequest.advSearchGrp.galaxyFilter != null && searchRequest.advSearchGrp.galaxyFilter.Count > 0 ? searchRequest.advSearchGrp.galaxyFilter[0].applicationType : CVSearchType.SEARCH_COMMON;
                List<string> dataTypes = new List<string>();

                switch (applicationType)
                {
                    // SEARCH_EML adds the email types and sets showEmailsOnly, and SEARCH_FSAR
                    // adds the FILE data type and sets showFilesOnly.
                    case CVSearchType.SEARCH_EML:
                        dataTypes.Add(((int)SearchDataType.EMAIL).ToString());
                        dataTypes.Add(((int)SearchDataType.EMAIL_STUB).ToString());
                        showEmailsOnly = true;
                        break;

                    case CVSearchType.SEARCH_FSAR:
                        dataTypes.Add(((int)SearchDataType.FILE).ToString());
                        showFilesOnly = true;
                        break;

                    default:
                        dataTypes.Add(((int)SearchDataType.EMAIL).ToString());
                        dataTypes.Add(((int)SearchDataType.FILE).ToString());
                        dataTypes.Add(((int)SearchDataType.EMAIL_STUB).ToString());
                        dataTypes.Add(((int)SearchDataType.FILE_STUB).ToString());
                        break;
                }

                // Mixed view adds the conversation data type as one more OR value.
                if (enableMixedView)
                {
                    dataTypes.Add(((int)SearchDataType.CONVERSATION).ToString());
                }

                qDataTypeFilter = QueryLayer.BuildQuery("DATA_TYPE", dataTypes, QueryOperator.OR, isLiteral: false, isExact: false);

                // For file-only searches on the V2 schema, unless every server is a search engine,
                // the data types are ANDed with an IS_INTERSECT condition on ObjectType 200.
                if (showFilesOnly == true && IsV2Schema && !IsSearchEngine)
                {
                    List<string> onlyFolders = new List<string>();
                    onlyFolders.Add(qDataTypeFilter);
                    onlyFolders.Add(QueryLayer.BuildQuery("ObjectType", 200.ToString(), QueryOperator.IS_INTERSECT, isLiteral:false, isExact:false));
                    qDataTypeFilter = QueryLayer.BuildQuery(onlyFolders, QueryOperator.AND);
                }
            }

            // Folders are ORed on top, so folder documents match even outside the chosen data
            // types.
            if (includeFoldersInResponse)
            {
                List<string> folders = new List<string>();
                folders.Add(qDataTypeFilter);
                folders.Add(QueryLayer.BuildQuery("DATA_TYPE", ((int)SearchDataType.FOLDER).ToString(), QueryOperator.OR, isLiteral: false, isExact: false));
                qDataTypeFilter = QueryLayer.BuildQuery(folders, QueryOperator.OR);
            }
        }

        /// <summary>
        /// True only when the server list exists and every server is a search engine. A null list
        /// gives false; an empty list gives true, because All is true for an empty sequence.
        /// </summary>
        protected bool IsSearchEngine => searchRequest?.listOfCIServer?.All(server=> server.serverType == AppMsg.CloudServerType.SEARCH_ENGINE) ?? false;

        /// <summary>
        /// Finishes qCIStateFilter. It builds the base state filter if none exists, may take over
        /// the status filter, and then ORs on encrypted-document and folder alternatives.
        /// </summary>
        protected virtual void BuildCIStateCriteria()
        {
            List<string> additionalFilters = null;
            if (string.IsNullOrEmpty(qCIStateFilter))
            {
                BuildCIStateFilter();
            }

            if (!string.IsNullOrEmpty(qCIStatusFilter))
            {
                // On search engines, the status filter already holds CISTATE values, so it becomes
                // the state filter. Clearing qCIStatusFilter stops BuildSearchFilterCriteria from
                // applying it a second time.
                if (IsSearchEngine)
                {
                    qCIStateFilter = qCIStatusFilter;
                    qCIStatusFilter = null;
                }
            }

            if (includeEncryptedDocsInSearch == true)
            {
                // An encrypted document matches only when both its CISTATE and its ERRNO mark it
                // as encrypted.
                List<string> subFilter = new List<string>();
                subFilter.Add(QueryLayer.BuildQuery("CISTATE", ((int)CIState.ENCRYPTED_CIFILE).ToString(), QueryOperator.OR, isLiteral: false, isExact: false));
                subFilter.Add(QueryLayer.BuildQuery("ERRNO", ((int)CIErrno.ENCRYPTED_FILE).ToString(), QueryOperator.OR, isLiteral: false, isExact: false));

                additionalFilters = new List<string> { QueryLayer.BuildQuery(subFilter, QueryOperator.AND) };
            }

            if (includeFoldersInResponse)
            {
                List<string> folders = new List<string>();
                folders.Add(QueryLayer.BuildQuery("CISTATE", "17" /* CL_IR_LOCALFSFILE */, QueryOperator.OR, isLiteral: false, isExact: false));
                folders.Add(QueryLayer.BuildQuery("DATA_TYPE", ((int)SearchDataType.FOLDER).ToString(), QueryOperator.OR, isLiteral: false, isExact: false));
                if (additionalFilters == null)
                {
                    additionalFilters = new List<string>();
                }

                additionalFilters.Add(QueryLayer.BuildQuery(folders, QueryOperator.AND));
            }

            // The result is the state filter OR (encrypted condition) OR (folder condition),
            // keeping only the alternatives that are enabled.
            if (additionalFilters != null && additionalFilters.Count > 0)
            {
                var subFilter = QueryLayer.BuildQuery(additionalFilters, QueryOperator.OR);
                var filters = new List<string>() { qCIStateFilter, subFilter };
                qCIStateFilter = QueryLayer.BuildQuery(filters, QueryOperator.OR);
            }
        }

        /// <summary>
        /// Turns the requested CI result types into qCIStatusFilter. The field it queries depends
        /// on whether every server is an index server or a search engine.
        /// </summary>
        protected virtual void BuildCIStatusCriteria(FieldValue field)
        {
            if(field?.fieldValues?.values?.Count > 0)
            { 
                var ciTypes = new List<CIResultType>();
                field.fieldValues.values.ForEach(val =>
                {
                    // Values that do not parse as a CIResultType are dropped without notice.
                    if (Enum.TryParse(val, out CIResultType enumVal))
                    {
                        ciTypes.Add(enumVal);
                    }
                });

                // An empty server list counts as all index servers, because All is true for an
                // empty sequence, so the index-server branch runs first.
                var isIndexServerQuery = searchRequest.listOfCIServer.All(server => IndexServerImpl.IsIndexServer(server.cloudID));

                var ciStatus = new List<string>();
                var intersectCIStates = new List<string>();
                string firstQueryField = null;
                if (isIndexServerQuery)
                {
                    firstQueryField = "CI_STATUS";
                    ciTypes.ForEach(type =>
                    {
                        // NA has no status mapping here and is skipped.
                        if (type != CIResultType.NA)
                        {
                            ciStatus.AddRange(SearchUtils.GetCIStatus(type));
                        }
                    });
                }
                else if (IsSearchEngine)
                {
                    firstQueryField = "CISTATE";
                    ciTypes.ForEach(type =>
                    {
                        ciStatus.AddRange(SearchUtils.GetCIState(type, searchRequest.mode));
                    });

                    var stubTypesToExclude = new List<string> { Constants.CI_STATE_DELETED, Constants.CI_STATE_SOFT_DELETED, Constants.CI_STATE_RECURSIVE_SOFT_DELETED };
                    // This keeps only the deleted states that the request asks for explicitly in
                    // its CISTATE filter, so they can be added back below.
                    intersectCIStates = searchRequest?.GetFilterValues("CISTATE")?.Intersect(stubTypesToExclude)?.ToList();
                }
                else
                { 
                    // When the servers are a mix of both kinds, no status filter is built, and
                    // ciStatus stays empty.
                    GlobalInitializer.getLogger().DebugLvl("SolrBaseSearchCriteriaCommon:BuildCIStatusCriteria", 2, $"Skipping CIStatus criteria for vrtual cloud between search engine and index servers");
                }

                if(ciStatus?.Count > 0)
                {
                    GlobalInitializer.getLogger().DebugLvl("SolrBaseSearchCriteriaCommon:BuildCIStatusCriteria", 5, $"Building CIStatus criteria using field [{firstQueryField}]");
                    // Distinct removes states shared by several result types, so each value
                    // appears only once in the OR.
                    qCIStatusFilter = QueryLayer.BuildQuery(firstQueryField, ciStatus.Distinct().ToList<string>(), QueryOperator.OR, isLiteral: false, isExact: false);

                    // For IS_INTERSECT, the status query is ANDed with a CISTATE [* TO *] range,
                    // which requires the field to be present.
                    if (ConvertIROperatorToQueryOperator(field.intraFieldOp) == QueryOperator.IS_INTERSECT)
                    {
                        // BCCAD cloud needs the additional filters for intersect specific to v2
                        List<string> filters = new List<string>() { QueryLayer.BuildRangeQuery("CISTATE", "*", "*", isLiteral:false, isExact:false), QueryLayer.BuildQuery(qCIStatusFilter, QueryOperator.IS_INTERSECT) };
                        qCIStatusFilter = QueryLayer.BuildQuery(filters, QueryOperator.AND);
                    }

                    // Explicitly requested deleted states are ORed in, so the status filter does
                    // not hide them.
                    if ( intersectCIStates?.Count > 0 )
                    {
                        var combineNotDeletedWithStatus = QueryLayer.BuildQuery(firstQueryField, intersectCIStates, QueryOperator.OR, isLiteral:false, isExact:false);
                        qCIStatusFilter = QueryLayer.BuildQuery(new List<string>() { combineNotDeletedWithStatus, qCIStatusFilter }, QueryOperator.OR);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the builders in order and logs how long each takes. BuildDataTypeCriteria and
        /// BuildCIStateCriteria must run before BuildKeywordCriteria, which may fall back to the CI
        /// state filter as its default query.
        /// </summary>
        protected virtual void BuildSearchCriteria()
        {
            Stopwatch sw = new Stopwatch();
            sw.Restart();
            BuildFacets();
            sw.Stop();
            GlobalInitializer.getLogger().DebugLvl("SolrBaseSearchCriteria:BuildSearchCriteria", 5, "Building Facets completed. Time taken [{0}]ms", sw.ElapsedMilliseconds);

            sw.Restart();
            BuildCommonCriteria();
            sw.Stop();
            GlobalInitializer.getLogger().DebugLvl("SolrBaseSearchCriteria:BuildSearchCriteria", 5, "Building common criteria completed. Time taken [{0}]ms", sw.ElapsedMilliseconds);

            sw.Restart();
            BuildEmailGroupFilterCriteria();
            sw.Stop();
            GlobalInitializer.getLogger().DebugLvl("SolrBaseSearchCriteria:BuildSearchCriteria", 5, "Building EmailgroupFilterCrtiteria completed. Time taken [{0}]ms", sw.ElapsedMilliseconds);

            sw.Restart();
            BuildCustomCriteria();
            sw.Stop();
            GlobalInitializer.getLogger().DebugLvl("SolrBaseSearchCriteria:BuildSearchCriteria", 5, "Building custom criteria completed. Time taken [{0}]ms", sw.ElapsedMilliseconds);


            // File group criteria are skipped when the user's domain has serviceType 3. This is
            // the only step whose time is not logged.
            if(searchRequest.userInformation == null || searchRequest.userInformation.domain == null || searchRequest.userInformation.domain.serviceType != 3)
            {
                sw.Restart();
                BuildFileGroupCriteria();
                sw.Stop();
            }

            sw.Restart();
            BuildGraphGroupCriteria();
            sw.Stop();
            GlobalInitializer.getLogger().DebugLvl("SolrBaseSearchCriteria:BuildSearchCriteria", 5, "Building GraphgroupFilterCrtiteria completed.. Time taken [{0}]ms", sw.ElapsedMilliseconds);

            sw.Restart();
            BuildDataCriteria();
            sw.Stop();
            GlobalInitializer.getLogger().DebugLvl("SolrBaseSearchCriteria:BuildSearchCriteria", 5, "Building data criteria completed. Time taken [{0}]ms", sw.ElapsedMilliseconds);

            sw.Restart();
            BuildRawQuery();
            sw.Stop();
            GlobalInitializer.getLogger().DebugLvl("SolrBaseSearchCriteria:BuildSearchCriteria", 5, "Building Raw query completed. Time taken [{0}]ms", sw.ElapsedMilliseconds);

            sw.Restart();
            BuildStats();
            sw.Stop();
            GlobalInitializer.getLogger().DebugLvl("SolrBaseSearchCriteria:BuildSearchCriteria", 5, "Building Stats completed. Time taken [{0}]ms", sw.ElapsedMilliseconds);

            sw.Restart();
            BuildDataTypeCriteria();
            sw.Stop();
            GlobalInitializer.getLogger().DebugLvl("SolrBaseSearchCriteria:BuildSearchCriteria", 5, "Building data type criteria completed. Time taken [{0}]ms", sw.ElapsedMilliseconds);

            // Conditional write requests skip CI state criteria entirely, so no state filter is
            // built for them here.
            if (requestType != SearchReqType.METALLIC_CONDITIONAL_WRITE_REQ)
            {
                sw.Restart();
                BuildCIStateCriteria();
                sw.Stop();
                GlobalInitializer.getLogger().DebugLvl("SolrBaseSearchCriteria:BuildSearchCriteria", 5, "Building cistate criteria completed. Time taken [{0}]ms", sw.ElapsedMilliseconds);
            }
           
            sw.Restart();
            BuildKeywordCriteria();
            sw.Stop();
            GlobalInitializer.getLogger().DebugLvl("SolrBaseSearchCriteria:BuildSearchCriteria", 5, "Building keyword criteria completed. Time taken [{0}]ms", sw.ElapsedMilliseconds);

            sw.Restart();
            BuildSearchConditionCriteria();
            sw.Stop();
            GlobalInitializer.getLogger().DebugLvl("SolrBaseSearchCriteria:BuildSearchCriteria", 5, "Building searchcondition criteria completed. Time taken [{0}]ms", sw.ElapsedMilliseconds);
        }

        /// <summary>
        /// Builds qSearchCondition only when the request has a search condition; otherwise the
        /// field is left unchanged.
        /// </summary>
        protected void BuildSearchConditionCriteria()
        {
            var cvSearchCondition = searchRequest?.advSearchGrp?.cvSearchCondition;
            if (cvSearchCondition != null)
            {
                qSearchCondition = BuildQuery(cvSearchCondition);
                GlobalInitializer.getLogger().DebugLvl("BuildSearchConditionCriteria", 10, "SearchCondition: {0}", qSearchCondition);
            }
        }

        #endregion
    }

}
