/*
 * Builds the final Solr query string and its filter queries for a search request, resolves the
 * search server host list, and turns individual field criteria into query fragments.
 * BuildFinalQuery ANDs criteria strings held in instance fields into the main query. In parallel
 * it copies them into joinQueryFilters, which becomes the entity-extraction filter. GetHostInfo
 * maps CIServer records to HostInfo; in cloud mode it collapses them into one entry aimed at the
 * leader node. BuildSpecialCriteria dispatches on GroupType. Some branches return a fragment,
 * while others store their result in fields such as qCVStubFilter, qDataTypeFilter,
 * qLocationFilter and qBackupEndTimeFilter, or in QueryLayer filters, and return an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DM2ContentIndexingMsg;
using Pelvevel.InfoRetrieval;
using DM2WebLib;
using com.pelvevel.biz.legacy;
using DM2WebLib.DM2Cache;
using DM2WebLib.CustomGen;

namespace com.pelvevel.biz.search
{
    public abstract partial class SolrBaseSearchCriteria : BaseSearchCriteria
    {
        #region Private Methods
        /// <summary>
        /// Returns true when the default visibility restriction should be applied. When the request
        /// carries ENABLE_DEFAULT_VISIBLE_QUERY, that value alone decides. Otherwise the
        /// SHOW_EMAILS_ONLY value decides. A missing request, processing info or parameter set
        /// gives false.
        /// </summary>
        protected bool IsVisibleQueryNeeded()
        {
            bool retval = false;
           
            // Checking presence first lets an explicit ENABLE_DEFAULT_VISIBLE_QUERY=false override
            // SHOW_EMAILS_ONLY=true; without it the two parameters could not be told apart.
            if ((searchRequest?.searchProcessingInfo?.queryParams?.IsParamPresent("ENABLE_DEFAULT_VISIBLE_QUERY") ?? false) == true)
            {
                 retval = (searchRequest?.searchProcessingInfo?.queryParams?.GetParamBoolValue("ENABLE_DEFAULT_VISIBLE_QUERY") ?? false) == true;
            }
            else
            {
                 retval = (searchRequest?.searchProcessingInfo?.queryParams?.GetParamBoolValue("SHOW_EMAILS_ONLY") ?? false) == true;
            }
            return retval;
        }
        /// <summary>
        /// Produces an OR of two branches. The first ANDs a CISTATE range over all values with an
        /// IS_VISIBLE term whose value is "*". The second is an IS_VISIBLE term matching "true".
        /// </summary>
        protected string GetVisibleQuery()
        {

            var twoFieldsQuery = new List<string>
            {
                QueryLayer.BuildRangeQuery("CISTATE","*","*"), //INDEXING (IB_STATUS - CISTATE), ALL
                QueryLayer.BuildQuery("IS_VISIBLE", "*", QueryOperator.OpEquals, false) //SHOW_HIDDEN=false
            };
            List<string> totalQueryCollection = new List<string>();
            totalQueryCollection.Add(QueryLayer.BuildQuery(twoFieldsQuery, QueryOperator.OpAnd));

            // bool.ToString() yields "True", so it is lowercased to give the literal "true" in the
            // query.
            totalQueryCollection.Add(QueryLayer.BuildQuery("IS_VISIBLE", true.ToString().ToLower(), QueryOperator.OpAnd, false)); //SHOW_HIDDEN=false

            return (QueryLayer.BuildQuery(totalQueryCollection, QueryOperator.OpOr));
        }

        /// <summary>
        /// Assembles the main query from the pre-built criteria fields, ANDed in a fixed order:
        /// data, raw, discovery, common, custom, search condition, then doc ID. Each non-empty part
        /// is also appended to joinQueryFilters for the entity-extraction filter built below.
        /// searchRequest is dereferenced directly, so it must not be null. The result is the AND of
        /// queryCollection; side effects land on QueryLayer (filters, highlighting, extended
        /// parameters) and on joinServers.
        /// </summary>
        protected virtual string BuildFinalQuery()
        {
            List<string> queryCollection = new List<string>();
            //apply all criterias to add on filter query
            if (!searchRequest.IsFilterPresent("IS_VISIBLE")
                && IsVisibleQueryNeeded())
            {
                // Skipped when the request already filters on IS_VISIBLE, so a caller's own
                // visibility filter is not combined with the default one.
                var q = GetVisibleQuery();
                if (!String.IsNullOrEmpty(q))
                {
                    joinQueryFilters.Add(q);
                    // The visibility restriction goes into joinQueryFilters and a QueryLayer
                    // filter query, but not into queryCollection. It narrows results without
                    // becoming part of the main query string.
                    QueryLayer.BuildQueryFilter(q);
                }
            }
            if (!String.IsNullOrEmpty(qDataCriteria))
            {
                queryCollection.Add(qDataCriteria);
                joinQueryFilters.Add(qDataCriteria);
            }
            if (!String.IsNullOrEmpty(qRawQuery))
            {
                queryCollection.Add(qRawQuery);
                joinQueryFilters.Add(qRawQuery);
            }
            if (!String.IsNullOrEmpty(qDiscoveryCriteria))
            {
                queryCollection.Add(qDiscoveryCriteria);
                joinQueryFilters.Add(qDiscoveryCriteria);
            }
            if (!String.IsNullOrEmpty(qCommonCriteria))
            {
                queryCollection.Add(qCommonCriteria);
                joinQueryFilters.Add(qCommonCriteria);
            }
            if (!String.IsNullOrEmpty(qCustomCriteria))
            {
                queryCollection.Add(qCustomCriteria);
                joinQueryFilters.Add(qCustomCriteria);
            }
            if (!String.IsNullOrEmpty(qSearchCondition))
            {
                queryCollection.Add(qSearchCondition);
                joinQueryFilters.Add(qSearchCondition);
            }
            // The document-ID criteria is only used when similarity search is enabled; otherwise
            // qDocIDQuery is ignored even if set.
            if (!String.IsNullOrEmpty(qDocIDQuery) && QueryLayer.EnableSimilaritySearch)
            {
                queryCollection.Add(qDocIDQuery);
                joinQueryFilters.Add(qDocIDQuery);
            }
            string keyword = string.Empty;
            // The keyword is only read when similarity search is off. With it on, keyword stays
            // empty, so qKeywordQuery is added only when no other criteria exist.
            if (!QueryLayer.EnableSimilaritySearch && searchRequest.advSearchGrp != null && searchRequest.advSearchGrp.cvSearchKeyword != null)
            {
                keyword = searchRequest.advSearchGrp.cvSearchKeyword.keyword;
            }
            if (!String.IsNullOrEmpty(keyword)
                || queryCollection.Count == 0)
            {
                // This is a browse search: no criteria plus an empty, "*" or "*:*" keyword. For
                // example, keyword "*" with every criteria field empty turns highlighting off and
                // leaves queryCollection holding only qKeywordQuery.
                if (queryCollection.Count == 0 && (String.IsNullOrEmpty(keyword) || keyword == "*" || keyword == "*:*"))
                {
                    //disable highlighting for browse search
                    QueryLayer.EnableHighlighting = false;
                }
                // qKeywordQuery goes only into the main query here, not into joinQueryFilters; the
                // entity-extraction branch below moves it when needed.
                queryCollection.Add(qKeywordQuery);
            }

            // For entity-extraction facet requests, a non-default keyword query moves from the
            // main query into the join filters. The main query gets defaultQuery in its place, but
            // only if the keyword query had actually been added. qKeywordQuery itself is also
            // reset to defaultQuery.
            if (EntityExtractionFacetRequest && !string.Equals(qKeywordQuery, defaultQuery))
            {
                joinQueryFilters.Add(qKeywordQuery);
                if (queryCollection.Remove(qKeywordQuery))
                {
                    queryCollection.Add(defaultQuery);
                }
                qKeywordQuery = defaultQuery;
                // The filter query is the entity-extraction parameter prefix followed directly by
                // the AND of every join filter gathered above, so it must run after all additions
                // to joinQueryFilters.
                this.QueryLayer.BuildQueryFilter(string.Format("{0}{1}", this.BuildEntityExtractionParameters(), this.QueryLayer.BuildQuery(joinQueryFilters, QueryOperator.OpAnd)));
            }
            else if (EntityExtractionSearchRequest)
            {
                // Entity-extraction search requests replace joinServers with the entity-extraction
                // server list. They build the same prefixed join filter but leave the main query
                // and qKeywordQuery unchanged.
                joinServers = GetEntityExtractionServerInfo();
                this.QueryLayer.BuildQueryFilter(string.Format("{0}{1}", this.BuildEntityExtractionParameters(), this.QueryLayer.BuildQuery(joinQueryFilters, QueryOperator.OpAnd)));
            }

            // A routing key is set as an extended parameter only when one is returned; a null key
            // leaves any existing entry untouched.
            StringBuilder cloudRoutingKey = GetCloudRoutingKeyForSearch();
            if(cloudRoutingKey != null)
            {
                QueryLayer.ExtendedSearchParameters[Pelvevel.InfoRetrieval.Constants.ExtendedParams.CLOUDROUTING_KEY.ToString()] = new List<string> { cloudRoutingKey.ToString() };
            }

            return (QueryLayer.BuildQuery(queryCollection, QueryOperator.OpAnd));
        }
        /// <summary>
        /// Extension point called by GetHostInfo only when the server record supplied no explicit
        /// context; empty here.
        /// </summary>
        protected virtual void SetAdditionalHostInfo(HostInfo info, CIServer server)
        {
        }
        /// <summary>
        /// Maps one CIServer to a HostInfo. If version is null, nothing is copied and an empty
        /// HostInfo is returned. An explicit context from the record wins. Otherwise the version
        /// string, compared case-insensitively, selects the context; for example "solr 1.1" gives
        /// "exie". An unrecognised version leaves Context unset. selectedCIServer must not be null.
        /// </summary>
        protected HostInfo GetHostInfo(CIServer selectedCIServer)
        {
            HostInfo server = new HostInfo();
            //build server information
            if (selectedCIServer.version != null)
            {
                bool bContextSet = false;
                //context=Solr 1.0
                server.Name = selectedCIServer.clientName;
                server.ID = selectedCIServer.cloudID.ToString();
                server.Port = (uint)selectedCIServer.basePort;
                server.Host = selectedCIServer.hostName;
                server.URL = selectedCIServer.cIServerURL;
                // Params is cleared and IsCloud comes from the instance-wide IsCloudMode, not from
                // the server record.
                server.Params = null;
                server.IsCloud = IsCloudMode;
                server.Collections = selectedCIServer.collections;
                server.SchemaVersion = selectedCIServer.schemaVersion;
                if (!string.IsNullOrEmpty(selectedCIServer.context))
                {
                    server.Context = selectedCIServer.context;
                    bContextSet = true;
                }

                if(!bContextSet)
                { 
                    if (string.Equals(selectedCIServer.version, "Solr 1.0", StringComparison.OrdinalIgnoreCase))
                    {
                        server.Context = "solr";
                    }
                    else if (string.Equals(selectedCIServer.version, "Solr 1.1", StringComparison.OrdinalIgnoreCase))
                    {
                        server.Context = "exie";
                    }
                    else if (string.Equals(selectedCIServer.version, "CJKSolr 4.3", StringComparison.OrdinalIgnoreCase))
                    {
                        server.Context = "solr43";
                    } 
                    else if (string.Equals(selectedCIServer.version, "SolrEntity 1.0", StringComparison.OrdinalIgnoreCase))
                    {
                        server.Context = "solr/entity";
                    }
                    else if ( string.Equals(selectedCIServer.version, "RSolr 1.0", StringComparison.OrdinalIgnoreCase) )
                    {
                        // The RSolr context comes from GetRSolrContextInfo rather than a fixed
                        // string.
                        server.Context = GetRSolrContextInfo();
                    }
                    //call virtual method for additional info
                    SetAdditionalHostInfo(server, selectedCIServer);
                }
            }

            return server;
        }
        protected List<string> GetCollectionNames(List<CIServer> servers)
        {
            List<string> collections = null;
            if (servers != null && servers.Count > 0) {
                collections = servers.Where(server => !string.IsNullOrEmpty(server.cIServerURL)).Select(server => server.cIServerURL.Substring(server.cIServerURL.LastIndexOf('/') + 1)).ToList();
            }
            return collections;
        }
        /// <summary>
        /// Builds the host list for the search and throws when no servers are given. Outside cloud
        /// mode, there is one HostInfo per server in input order. In cloud mode, only the first
        /// server is processed: it is redirected to the leader node, and the loop breaks, giving a
        /// one-element list. In both modes a caching key is then registered in the extended search
        /// parameters.
        /// </summary>
        protected List<HostInfo> GetHostInfo(List<CIServer> ciServers)
        {
            EvDebugDM2Wrapper logger = GlobalInitializer.getLogger();

            List<HostInfo> serversList = new List<HostInfo>();
            if (ciServers == null || ciServers.Count == 0)
            {
                throw new Exception("Request cannot be processed as search server information is not provided or is not available.");
            }
            foreach (CIServer serverInfo in ciServers)
            {
                HostInfo server = new HostInfo();
                // The HostInfo created on the previous line is replaced by the one this call
                // returns.
                server = GetHostInfo(serverInfo);
                serversList.Add(server);
                if (IsCloudMode == true)
                {
                    logger.DebugLvl("SolrBaseSearchCriteria:GetHostInfo", 4, "Building solr host information for requested multi-node server..");
                    // The leader is chosen from the whole server list. Having none is fatal, and
                    // the error message uses the first server's cloudID and engineName.
                    CIServer leaderNode = GetLeaderNode(ciServers);
                    if(leaderNode == null)
                    {
                        logger.Error("SolrBaseSearchCriteria:GetHostInfo", "Leader node not found.. failing the search.");
                        throw new Exception(string.Format("Leader node not found for search server [#{0}/{1}]", ciServers[0].cloudID, ciServers[0].engineName));
                    }
                    bool bFailure = true;
                    // The first server carried no collections, so they are derived from every
                    // server's URL. The URL is set to leader URL + "/solr/" + first collection,
                    // and Collections is set only when there are several. For example, URLs ending
                    // in "a" and "b" give "<leader>/solr/a" with Collections [a, b]. A single
                    // derived name sets only the URL.
                    if ((server.Collections?.Count ?? 0) == 0)
                    {
                        logger.DebugLvl("SolrBaseSearchCriteria:GetHostInfo", 4, "Computing collections information..");
                        List<string> collections = GetCollectionNames(ciServers);
                        if (collections != null && collections.Any())
                        {
                            bFailure = false;
                            server.URL = string.Format("{0}/solr/{1}", leaderNode.cIServerURL, collections[0]);
                            if (collections.Count > 1)
                            {
                                server.Collections = collections;
                            }
                        }
                    }
                    else
                    {
                        // The first server already lists collections. The URL uses its first
                        // collection, then Collections becomes the de-duplicated union across all
                        // servers. HashSet order is not defined, so list order can differ from the
                        // input.
                        logger.DebugLvl("SolrBaseSearchCriteria:GetHostInfo", 4, "Consolidating collections information..");
                        //single server information built from engine Java Bootstrap/Registry
                        server.URL = string.Format("{0}/solr/{1}", leaderNode.cIServerURL, server.Collections[0]);
                        // build collection information from all backing engines
                        HashSet<string> allCollections = new HashSet<string>();
                        ciServers.ForEach( ciServer => {
                            ciServer.collections?.ForEach( coll => { allCollections.Add(coll); });
                        });
                        server.Collections = allCollections.ToList();
                        bFailure = (server.Collections.Count == 0);
                    }
                    // No collection could be found, so the leader URL cannot be completed and the
                    // search is aborted.
                    if (bFailure)
                    {
                        throw new Exception(string.Format("Cannot continue due to missing collections info for search server [#{0}/{1}]", ciServers[0].cloudID, ciServers[0].engineName));
                    }
                    if (server.Collections != null)
                    {
                        logger.DebugLvl("SolrBaseSearchCriteria:GetHostInfo", 4, string.Format("Using leader node with clientid={0} and collections=[{1}]", leaderNode.clientId, string.Join(",", server.Collections.ToArray())));
                    }
                    else
                    {
                        logger.DebugLvl("SolrBaseSearchCriteria:GetHostInfo", 4, string.Format("Using leader node with clientid={0} and url=[{1}]", leaderNode.clientId, server.URL));
                    }
                    // Stops after the first server in cloud mode, because the single leader-based
                    // entry already covers all servers.
                    break;
                }
            }
            // The CACHING_KEY entry is created even when no key follows, so later code can index
            // it. Each call appends another key to the same list.
            var param = Pelvevel.InfoRetrieval.Constants.ExtendedParams.CACHING_KEY.ToString();
            if (!QueryLayer.ExtendedSearchParameters.ContainsKey(param))
            {
                QueryLayer.ExtendedSearchParameters.Add(param, new List<string>());
            }
            var cacheKey = GetKeyForCaching(string.Empty);
            if (!string.IsNullOrEmpty(cacheKey))
            {
                QueryLayer.ExtendedSearchParameters[param].Add(cacheKey);
            }
            return serversList;
        }
        /// <summary>
        /// Trims each value and builds one query for the field, joining the values with the
        /// request's intra-field operator. For example, values [" a ", "b"] with OR match either
        /// "a" or "b". field.fieldValues.values must not be null.
        /// </summary>
        protected virtual string BuildDefaultCriteria(FieldValue field)
        {
            List<string> listOfValues = new List<string>();
            foreach (var valueEntry in field.fieldValues.values)
            {
                listOfValues.Add(valueEntry.Trim());
            }
            //check for and/or operators from the IR message
            return (QueryLayer.BuildQuery(field.field,
                        listOfValues,
                        ConvertIROperatorToQueryOperator(field.intraFieldOp),
                        false,
                        false));
        }

        /// <summary>
        /// Dispatches special group types. Range and DateTime wrap their fragment using the
        /// intra-field operator. CIStateFilter, CVStubFilter, DataTypeFilter, the location types,
        /// PostFilter and CIStatusFilter store their result elsewhere and return an empty string.
        /// Types not listed also return an empty string. interFieldOp is only used by
        /// CIStateFilter, CVStubFilter, DataTypeFilter and BackupEndTimeFilter.
        /// </summary>
        protected virtual string BuildSpecialCriteria(GroupType type, FieldValue field, QueryOperator interFieldOp = QueryOperator.OpAnd)
        {
            //build query for special types
            string queryValue = string.Empty;
            switch (type)
            {
                case GroupType.Range:
                    queryValue = BuildCriteriaForRange(field);
                    queryValue = QueryLayer.BuildQuery(queryValue,
                        ConvertIROperatorToQueryOperator(field.intraFieldOp));
                    break;
                case GroupType.DateTime:
                    queryValue = BuildCriteriaForDate(field,false,false);
                    queryValue = QueryLayer.BuildQuery(queryValue,
                        ConvertIROperatorToQueryOperator(field.intraFieldOp));
                    break;
                case GroupType.HandleSpecialChars:
                    queryValue = BuildSpecialCharCriteria(field);
                    break;
                case GroupType.HandleFolderPath:
                    queryValue = BuildSpecialCharCriteria(field, true);
                    break;
                case GroupType.HandleSpecialCharEx:
                    queryValue = BuildSpecialCharCriteriaEx(field);
                    break;
                case GroupType.ExactString:
                    queryValue = BuildExactStringCriteria(field);
                    break;
                case GroupType.CIStateFilter:
                    BuildCIStateFilter(field, interFieldOp);
                    break;
                case GroupType.UserGuid:   
                        queryValue = BuildCriteriaForUserGuid(field);
                    break;
                case GroupType.CVStubFilter:

                    BuildCVStubFilter(field, interFieldOp);
                    break;
                case GroupType.DataTypeFilter:
                    BuildDataTypeFilter(field, interFieldOp);
                    break;
                case GroupType.BackupEndTimeFilter:
                    // When the backup end time pre-filter is enabled in configuration, the date
                    // query is kept in qBackupEndTimeFilter and nothing is returned. Otherwise it
                    // is returned as ordinary criteria, wrapped with the inter-field operator.
                    bool preQueryFilter = dmConf.IsBackupEndTimeFilterEnabled();
                    // Unlike the DateTime branch, both date flags are true here.
                    string query = BuildCriteriaForDate(field, true, true);
                    if (preQueryFilter == true)
                    {
                        qBackupEndTimeFilter = query;
                    }
                    else
                    {
                        queryValue = QueryLayer.BuildQuery(query, interFieldOp);
                    }
                    break;
                case GroupType.SearchEmailRecepientWithUserGUID:
                // Both email group types share one builder, which expands SMTP addresses through
                // the GUID map.
                case GroupType.SearchEmailFieldsWithUserGUID:
                     queryValue = BuildCriteriaForUserSMTPWithGUID(field);
                    break;
                case GroupType.MultiFieldSearch:
                    queryValue = BuildCriteriaForMultiFieldSearch(field);
                    break;
                case GroupType.LocationSearch:
                case GroupType.LocationSearchByRange:
                case GroupType.LocationSearchByBox:
                case GroupType.LocationSearchByGeoFilter:
                    // The location builder stores its result in qLocationFilter itself, so this
                    // branch returns an empty string. It throws when the inputs are unusable.
                    BuildCriteriaForLocationSearch(field);
                    break;
                case GroupType.PostFilter:
                    BuildCriteriaForPostFilter(field);
                    break;
                case GroupType.CIStatusFilter:
                    BuildCIStatusCriteria(field);
                    break;
                case GroupType.GUID:
                    queryValue = BuildCriteriaForGuid(field);
                    break;
            }
            return queryValue;
        }

        /// <summary>
        /// Post-filter values are always ORed, regardless of the field's intra-field operator.
        /// </summary>
        protected void BuildCriteriaForPostFilter(FieldValue field)
        {
            QueryLayer.BuildPostQueryFilter(field.field, field.fieldValues.values,
                QueryOperator.OpOr);
        }

        /// <summary>
        /// Builds a geographic filter, stores it in qLocationFilter and returns it. A Default group
        /// type is inferred from the value count: 4 values mean a range, anything else a geo
        /// filter. A range needs exactly 4 values. Box and GeoFilter need at least 2, with an
        /// optional third value as an integer radius. Any other case leaves the result empty and
        /// throws CustomException 3001.
        /// </summary>
        protected string BuildCriteriaForLocationSearch(FieldValue fieldValue)
        {
            string retval = string.Empty;
            if (fieldValue != null && fieldValue.fieldValues != null &&
                fieldValue.fieldValues.values != null &&
                fieldValue.fieldValues.values.Any())
            {
                GroupType type = (GroupType)fieldValue.groupType;
                if (type == GroupType.Default)
                {
                    //determine type
                    type = fieldValue.fieldValues.values.Count == 4 ? GroupType.LocationSearchByRange : GroupType.LocationSearchByGeoFilter;
                }

                switch (type)
                {
                    case GroupType.LocationSearchByRange:
                        GlobalInitializer.getLogger().DebugLvl("Location", 4, "Location range search");
                        if (fieldValue.fieldValues.values.Count == 4)
                        {
                            retval = QueryLayer.BuildLocationRangeQuery(fieldValue.field,
                                            fieldValue.fieldValues.values[0],
                                            fieldValue.fieldValues.values[1],
                                            fieldValue.fieldValues.values[2],
                                            fieldValue.fieldValues.values[3]);
                        }
                        break;

                    case GroupType.LocationSearchByBox:
                    case GroupType.LocationSearchByGeoFilter:
                        GlobalInitializer.getLogger().DebugLvl("Location", 4, "Location range search");
                        if (fieldValue.fieldValues.values.Count > 1)
                        {
                            int radius = 0;
                            if (fieldValue.fieldValues.values.Count > 2)
                                radius = Convert.ToInt32(fieldValue.fieldValues.values[2]);
                            // Box and GeoFilter share this builder; only the last argument
                            // differs, true for GeoFilter and false for Box.
                            retval = QueryLayer.BuildLocationQuery(fieldValue.field,
                                fieldValue.fieldValues.values[0],
                                fieldValue.fieldValues.values[1],
                                radius,
                                type == GroupType.LocationSearchByGeoFilter);
                        }
                        break;
                }
            }

            if (!string.IsNullOrEmpty(retval))
                qLocationFilter = retval;
            else
            {
                throw new CustomException(3001,
                "Invalid inputs specified for location search GEO_LOCATION");
            }

            return retval;
        }

        /// <summary>
        /// Chooses how each field expanded from a multi-field search is built. Only EMAIL_BCC_ADMIN
        /// can map to SearchEmailFieldsWithUserGUID, and only when one of the two email flags is
        /// on. Every other field gets Default. Subclasses can override this mapping.
        /// </summary>
        protected virtual GroupType GetGroupTypeForMultiField(string fieldName)
        {
            GroupType groupType = GroupType.Default;
            if (fieldName == "EMAIL_BCC_ADMIN")
            {
                if (searchToFromCcBccWithUserGUIDSAndSMTP || ImplicitSearchByDisplayNameForEmailFields)
                {
                    groupType = GroupType.SearchEmailFieldsWithUserGUID;
                }
                else
                {
                    groupType = GroupType.Default;
                }
            }
            return groupType;
        }
        /// <summary>
        /// Expands a multi-field name through multiFieldMap into each target field. It builds
        /// default or special criteria for each and ORs the results. A name missing from the map
        /// passes an empty collection to BuildQuery.
        /// </summary>
        protected string BuildCriteriaForMultiFieldSearch(FieldValue field)
        {
            var queryCollection = new List<string>();
            if (multiFieldMap.ContainsKey(field.field))
            {
                //determine group type for each field
                GroupType type = GetGroupTypeForMultiField(field.field);
                // MultiFieldSearch would send BuildSpecialCriteria straight back into this method
                // and recurse without end, so an override returning it is downgraded to Default.
                if (type == GroupType.MultiFieldSearch)
                {
                    GlobalInitializer.getLogger().DebugLvl("SolrBaseSearchCriteria:BuildCriteriaForMultiFieldSearch",
                        1,
                        "Invalid group type: Multi Field Group type cannot be specified here. Using Default instead");
                    type = GroupType.Default;
                }

                foreach (var fieldname in multiFieldMap[field.field])
                {
                    // field.field is overwritten in place, so after this method the caller's
                    // FieldValue holds the last mapped field name rather than the original one.
                    field.field = fieldname;
                    string queryValue = string.Empty;

                    if (type == GroupType.Default)
                    {
                        queryValue = BuildDefaultCriteria(field);
                    }
                    else
                    {
                        queryValue = BuildSpecialCriteria(type, field);
                    }
                    queryCollection.Add(queryValue);
                }
            }
            return (QueryLayer.BuildQuery(queryCollection, QueryOperator.OpOr));
        }
        /// <summary>
        /// Looks up a display name for each user GUID in the cache under a prefixed key. Misses and
        /// empty names are skipped, so the result can be shorter than the input, and it is empty
        /// for null or empty input. A cached value that is not a string throws on the cast.
        /// </summary>
        private static List<string> UserGuidToDisplayName(List<string> userGuids)
        {
            List<string> displayNames = new List<string>();
            if (userGuids != null && userGuids.Count > 0)
            {
                foreach (var userGuid in userGuids)
                {
                    string displayName = (string)CacheImpl.Get(string.Format("USERGUID_TO_DISPLAY_NAME_MAPPING_{0}", userGuid));
                    if (!string.IsNullOrEmpty(displayName))
                    {
                        displayNames.Add(displayName);
                    }
                }
            }
            return displayNames;
        }

        /// <summary>
        /// Expands each input value, treated as an SMTP address, into alternatives that are ORed
        /// together. These are a display-name query (flag on and WEC mode), a GUID query (flag on)
        /// and always the literal value. The per-value groups are then joined with the intra-field
        /// operator. Null or empty input returns an empty string.
        /// </summary>
        private string BuildCriteriaForUserSMTPWithGUID(FieldValue field)
        {
            EvDebugDM2Wrapper logger = GlobalInitializer.getLogger();

            string query = string.Empty;
            List<string> queryValue = null;

            string[] encapsulationVal = null; //encapsulate userguid with {} and double quotes

            if (field != null && field.fieldValues != null && field.fieldValues.values != null && field.fieldValues.values.Count > 0)
            {
                List<string> listOfValues = new List<string>();
                foreach (var fieldValue in field.fieldValues.values)
                {
                    bool issearchBasedOnUserSmtp = false;
                    bool issearchBasedOnDisplayName = false;
                    queryValue = new List<string>();
                    var key = string.Format("SMTP_TO_GUIDS_MAPPING_{0}", fieldValue).ToLower();
                    if ( (this.userSMTPToGUIDMap != null) && (this.userSMTPToGUIDMap.ContainsKey(key)) )
                    {
                        //only search for owner == SMTP will be affected by search with userguid
                        logger.DebugLvl("SolrBaseSearchCriteria::BuildCriteriaForUserSMTPWithGUID", (long) 5, "Found smtp [{0}] GUID mappings = [{1}]", new object[]{fieldValue, string.Join(",", this.userSMTPToGUIDMap[key].ToArray())});

                        // By default each GUID is wrapped in double quotes so it is matched as a
                        // phrase.
                        encapsulationVal = new string[] { "\"", "\"" };

                        // EMAIL_RECIPIENTLIST is governed by its own pair of flags; the
                        // to/from/cc/bcc fields share the other pair.
                        if(string.Equals(field.field, "EMAIL_RECIPIENTLIST",CvDotNetCoreStub.CvStringComparison.InvariantCultureIgnoreCase))
                        {
                            issearchBasedOnDisplayName = this.ImplicitSearchByDisplayNameForRCLST;
                            issearchBasedOnUserSmtp = this.searchRCLSTWithUserGUIDSAndSMTP;
                        }
                        else // to,from,cc,bcc
                        {
                            issearchBasedOnDisplayName = this.ImplicitSearchByDisplayNameForEmailFields;
                            issearchBasedOnUserSmtp = this.searchToFromCcBccWithUserGUIDSAndSMTP;
                        }
                        
                        if (issearchBasedOnDisplayName && searchRequest != null && searchRequest.mode == SiteMode.MODE_WEC)
                        {
                            List<string> displayNames = UserGuidToDisplayName(this.userSMTPToGUIDMap[key]);
                            if (displayNames != null && displayNames.Count > 0)
                            {
                                logger.DebugLvl("SolrBaseSearchCriteria::BuildCriteriaForUserSMTPWithGUID", (long)10, "Display name values used for alternative method to fire search: [{0}] for smtp: [{1}]",
                            new object[] { string.Join(",", displayNames.ToArray()), fieldValue });
                                List<string> newList = new List<string>(displayNames.Select(x => BuildDisplayNameQueryValue(x)).ToList());
                                queryValue.Add(QueryLayer.BuildQuery(field.field, newList, QueryOperator.OpOr, false, false));
                            }
                        }

                        if (issearchBasedOnUserSmtp)
                        {
                            // Each mapped GUID has its hyphens replaced by 'X' and is quoted. For
                            // example, "ab-cd" becomes "\"abXcd\"".
                            List<string> userGuidValues = new List<string>(this.userSMTPToGUIDMap[key].Select(x => BuildUserGuidQueryValue(x, encapsulationVal)).ToList());

                            // When the registry setting is on (default true), recipient-list
                            // searches also add a braced form of each GUID not already starting
                            // with "{". For example, "ab-cd" adds "\"\{abXcd\}\"" alongside
                            // "\"abXcd\"".
                            if (dmConf.GetWebSearchServerRegistrySettingAsBoolean("sFormattedRCLSTSearch", true))
                            {
                                if (string.Equals(field.field, "EMAIL_RECIPIENTLIST", CvDotNetCoreStub.CvStringComparison.InvariantCultureIgnoreCase))
                                {
                                    encapsulationVal = new string[] { @"""\{", @"\}""" };
                                    List<string> guids = this.userSMTPToGUIDMap[key];
                                    if (guids != null && guids.Count > 0)
                                    {
                                        foreach (var guid in guids)
                                        {
                                            if (!string.IsNullOrEmpty(guid) && !guid.StartsWith("{"))
                                            {
                                                userGuidValues.Add(BuildUserGuidQueryValue(guid, encapsulationVal));
                                            }
                                        }
                                    }
                                }
                            }
							if (userGuidValues != null && userGuidValues.Count > 0)
                            {
                            queryValue.Add(QueryLayer.BuildQuery(field.field, userGuidValues, QueryOperator.OpOr, false, false));
                            }
                        }
                    }
                    else if (ImplicitSearchByDisplayNameForEmailFields ||searchRCLSTWithUserGUIDSAndSMTP ||
                            searchToFromCcBccWithUserGUIDSAndSMTP)
                    {
                        logger.DebugLvl("SolrBaseSearchCriteria::BuildCriteriaForUserSMTPWithGUID", 1, "GUID mappings not available for current search field [{0}]. Filter input = [{1}]", new object[] { field.field, fieldValue });
                    }
                    // The literal value is always added, so addresses without a mapping, or with
                    // the features off, still match as typed.
                    queryValue.Add(QueryLayer.BuildQuery(field.field, fieldValue, QueryOperator.OpOr, false, false));
                    listOfValues.Add(QueryLayer.BuildQuery(queryValue, QueryOperator.OpOr));
                }

                if (listOfValues.Count > 0)
                {
                    // Per-value groups are combined with the request's intra-field operator, so
                    // AND requires every address to match.
                    query =  QueryLayer.BuildQuery(listOfValues, ConvertIROperatorToQueryOperator(field.intraFieldOp));
                }
            }
            return query;
        }
        /// <summary>
        /// Quotes each non-empty GUID after replacing hyphens with 'X' and trimming, then joins
        /// them with the intra-field operator. For example, " a1-b2" becomes "\"a1Xb2\"".
        /// </summary>
        protected virtual string BuildCriteriaForUserGuid(FieldValue field)
        {
            List<string> guids = new List<string>();
            foreach (var value in field.fieldValues.values)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    string guid = SearchUtils.StringReplace(value, '-', 'X');
                    guids.Add($"\"{guid.Trim()}\"");
                }
            }

            return (QueryLayer.BuildQuery(field.field, guids, ConvertIROperatorToQueryOperator(field.intraFieldOp), false, false));
        }
        /// <summary>
        /// Unlike the user GUID form, hyphens become lowercase 'x', the whole value is lowercased
        /// and no quotes are added. For example, "A1-B2 " becomes "a1xb2".
        /// </summary>
        protected virtual string BuildCriteriaForGuid(FieldValue field)
        {
            List<string> guids = new List<string>();
            foreach (var value in field.fieldValues.values)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    string guid = SearchUtils.StringReplace(value, '-', 'x');
                    guids.Add($"{guid.Trim().ToLower()}");
                }
            }
            return (QueryLayer.BuildQuery(field.field, guids, ConvertIROperatorToQueryOperator(field.intraFieldOp), false, false));
        }
        /// <summary>
        /// Surrounds the GUID with encapsulationVal[0] and [1], replacing hyphens with 'X'. The
        /// array needs at least two entries. An empty GUID returns an empty string, which callers
        /// still add to their lists.
        /// </summary>
        protected string BuildUserGuidQueryValue(string userGuid, string[] encapsulationVal)
        {
            string userGuidValue = string.Empty;
            if (!string.IsNullOrEmpty(userGuid))
                userGuidValue = $"{encapsulationVal[0]}{SearchUtils.StringReplace(userGuid, '-', 'X').Trim()}{encapsulationVal[1]}";

            return userGuidValue;
        }
        /// <summary>
        /// Quotes a display name so it is matched as a phrase; an empty name returns an empty
        /// string.
        /// </summary>
        protected string BuildDisplayNameQueryValue(string displayName)
        {
            string displayNameValue = string.Empty;
            if (!string.IsNullOrEmpty(displayName))
                displayNameValue = $"\"{displayName}\"";

            return displayNameValue;
        }
        /// <summary>
        /// Builds the field query with the intra-field operator, then wraps it with the inter-field
        /// operator. The result is stored in qCVStubFilter, which is how it reaches the search,
        /// since BuildSpecialCriteria does not use the return value.
        /// </summary>
        private string BuildCVStubFilter(FieldValue field, QueryOperator interfieldOp = QueryOperator.OpAnd)
        {
            QueryOperator intraFieldOp = ConvertIROperatorToQueryOperator(field.intraFieldOp);
            qCVStubFilter = QueryLayer.BuildQuery(field.field,
                field.fieldValues.values,
                intraFieldOp,
                false, false);
            qCVStubFilter = QueryLayer.BuildQuery(qCVStubFilter,
                    interfieldOp);
            return qCVStubFilter;
        }
        /// <summary>
        /// Built like the stub filter but stored in qDataTypeFilter. With exactly one value, "1"
        /// sets showFilesOnly and "2" sets showEmailsOnly. Other integers change neither flag.
        /// Non-numeric text throws from int.Parse. The flags are only ever set to true here, never
        /// cleared.
        /// </summary>
        protected string BuildDataTypeFilter(FieldValue field, QueryOperator interfieldOp = QueryOperator.OpAnd)
        {
            QueryOperator intraFieldOp = ConvertIROperatorToQueryOperator(field.intraFieldOp);

            qDataTypeFilter = QueryLayer.BuildQuery(field.field,
                field.fieldValues.values,
                intraFieldOp,
                false, false);

            qDataTypeFilter = QueryLayer.BuildQuery(qDataTypeFilter,
                    interfieldOp);

            if (field.fieldValues.values.Count == 1 )
            {
                switch(int.Parse(field.fieldValues.values[0]))
                {
                    case 1:
                        showFilesOnly = true;
                        break;
                    case 2:
                        showEmailsOnly = true;
                        break;
                }
            }
            return qDataTypeFilter;
        }
        #endregion
    }
}
