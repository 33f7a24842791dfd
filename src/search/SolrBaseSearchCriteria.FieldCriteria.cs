/*
 * Turns the field criteria, facets and stats of a search request into Solr query text through the
 * query layer, which each builder reaches via the QueryLayer property. GetGroupType maps each
 * field name to a GroupType, and that choice picks the builder: quoted exact strings, escaped and
 * quoted paths, date ranges, numeric ranges or user-GUID email lookups. InitiateSearchQuery sets
 * the required order: search criteria unless similarity search is on, then security, then archive
 * rules if enabled, then search filters and result fields, and last the final query. BuildFacets
 * turns selected entity-extraction facets into filter queries in joinQueryFilters instead of facet
 * parameters. Two email-search settings are read from the process cache or global parameters, and
 * they decide which email fields go through a GUID or display-name lookup.
 */
namespace com.pelvevel.biz.search
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Pelvevel.InfoRetrieval;
    using DM2WebLib.DM2Cache;
    using DM2Cache = DM2WebLib.DM2Cache;
    using CommonDataServices;
    using System.Data;
    using DataManagementMsg = global::DataManagementMsg;
    using Pelvevel.Utils;
    using DM2Schema;
    using global::com.pelvevel.biz.legacy;
    using DM2WebDB;

    public abstract partial class SolrBaseSearchCriteria: BaseSearchCriteria
    {
        protected bool canBuildJavaGUIDDiscoveryFilter = true;
        protected bool canBuildEndUserFilter = true;
        protected bool canSaveQurey = true;

        /// <summary>
        /// Filter queries that BuildFacets builds from the selected values of an entity-extraction
        /// facet, kept apart from ordinary facet parameters.
        /// </summary>
        protected List<string> joinQueryFilters = new List<string>();
        protected string defaultQuery = "*";
        /// <summary>
        /// Each of these strings gets a backslash put in front of it by BuildSpecialCharCriteria;
        /// ":" is handled before "\\".
        /// </summary>
        protected string[] _specialchars = new string[] {":", "\\"};
        /// <summary>
        /// Temporary marker placed in front of each special char and then swapped for a backslash
        /// in a second pass. Going through a marker keeps the backslash added for ":" from being
        /// doubled by the "\\" pass: "C:\dir" becomes "C&lt;tag&gt;:&lt;tag&gt;\dir" and then
        /// "C\:\\dir".
        /// </summary>
        protected readonly string DM2PathReplaceTag = "<DM2ReplaceTag>";
        protected bool buildSecurityFilterQuery = true;
        /// <summary>
        /// Decides how a field's values are turned into query text; GetGroupType picks the member
        /// from the field name. DEFAULT and Normal are aliases of Default (0).
        /// </summary>
        protected enum GroupType {
            Default = 0,
            Range = 1,
            DateTime = 2,
            HandleFolderPath = 3,
            HandleSpecialChars = 4,
            CIStateFilter = 5,
            CVStubFilter = 6,
            DataTypeFilter = 7,
            BackupEndTimeFilter = 8,
            UserGuid = 9,
            ExactString = 10,
            SearchEmailRecepientWithUserGUID = 11,
            SearchEmailFieldsWithUserGUID = 12,
            BrowsePath = 13,
            ExactPath = 14,
            RecursivePathSearch = 15,
            MultiFieldSearch = 16,
            LocationSearch = 17,
            RecursivePathSearchById = 18,
            LocationSearchByRange = 19,
            LocationSearchByBox = 20,
            LocationSearchByGeoFilter = 21,
            AllParentsByPath = 22,
            AllParentsById = 23,
            HandleSpecialCharEx = 24,
            PostFilter = 25,
            CIStatusFilter = 26,
            GUID = 27,
            ValidAfidFilter = 28,
            IndexLookup = 29,
            DEFAULT = Default,
            Normal = Default

        }

        /// <summary>
        /// InitQueryLayer is called on every read before internalQueryLayer is returned, so each
        /// builder can use this property without setting anything up first.
        /// </summary>
        protected Pelvevel.InfoRetrieval.IQueryLayer QueryLayer
        {
            get
            {
                InitQueryLayer();
                return internalQueryLayer;
            }
        }

        /// <summary>
        /// Setting this to true also clears entitySearchRequest, so the facet flag wins over the
        /// search flag.
        /// </summary>
        private bool EntityExtractionFacetRequest
        {
            get { 
                return entityFacetRequest;
            }
            set
            {
                if (value)
                    entitySearchRequest = false;

                entityFacetRequest = value;
            }
        }

        private bool EntityExtractionSearchRequest
        {
            get { 
                return entitySearchRequest;
            }
            // Only a true value is stored, and only while the facet flag is false; assigning false
            // does nothing, so once set this flag stays true unless the facet setter clears it.
            set {
                if (!EntityExtractionFacetRequest && value)
                    entitySearchRequest = value;
            }
        }

        /// <summary>
        /// True when the value is tagged HandleSpecialCharsForTag; otherwise the field-name mapping
        /// decides. A null fv yields a null field name, which matches no case in GetGroupType and
        /// gives Default, so the result is false.
        /// </summary>
        private bool IsSpecialCharExFieldValue(DM2ContentIndexingMsg.FieldValue fv)
        {
            if (fv?.groupType == DM2ContentIndexingMsg.IRFilterGroupType.HandleSpecialCharsForTag)
            {
                return true;
            }
            return GetGroupType(fv?.field) == SolrBaseSearchCriteria.GroupType.HandleSpecialCharEx;
        }

        /// <summary>
        /// Wraps each non-empty value in double quotes so it is matched as one phrase; null and
        /// empty values are dropped. For example, values ["red", "", "blue"] become "\"red\"" and
        /// "\"blue\"", joined by the field's intra-field operator.
        /// </summary>
        private string BuildExactStringCriteria(DM2ContentIndexingMsg.FieldValue field)
        {
            List<string> fieldValues = new List<string>();
            foreach (var fieldValue in field.fieldValues.values)
            {
                if (!string.IsNullOrEmpty(fieldValue))
                {

                    fieldValues.Add(string.Format("\"{0}\"", fieldValue));                    
                }
            }

            return QueryLayer.BuildQuery(field.field, fieldValues, ConvertIROperatorToQueryOperator(field.intraFieldOp), false, false);
        }

        /// <summary>
        /// True when the EnableUserGUIDsAndSMTPBasedSearch setting is 1 or more, so level 1 turns
        /// on GUID lookup for the recipient list only. Each read goes back to the setting.
        /// </summary>
        public bool searchRCLSTWithUserGUIDSAndSMTP
        {
            get
            {
                if (getSearchWithUserGUIDSAndSMTPSetting <= 0)
                {
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// True only when the setting is 2 or more, so level 2 adds From/To/Cc/Bcc on top of the
        /// recipient list.
        /// </summary>
        public bool searchToFromCcBccWithUserGUIDSAndSMTP
        {
            get
            {
                if (getSearchWithUserGUIDSAndSMTPSetting <= 1)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// The levels run the other way from the GUID setting: a value of 1 or more turns on
        /// display-name search for From/To/Cc/Bcc.
        /// </summary>
        bool ImplicitSearchByDisplayNameForEmailFields
        {
            get {
                return ImplicitSearchByDisplayNameForEmailFieldsSetting > 0;
            }
        }

        /// <summary>
        /// A value of 2 or more also adds the recipient list to display-name search.
        /// </summary>
        bool ImplicitSearchByDisplayNameForRCLST
        {
            get
            {
                return ImplicitSearchByDisplayNameForEmailFieldsSetting > 1;
            }
        }

        /// <summary>
        /// Gathers the SMTP values from every email filter in the groups and resolves them all with
        /// one GetSMTPToGuid call. Null groups and empty filter lists are skipped. Values are
        /// passed on as given, duplicates included. The result is null, not empty, when nothing was
        /// gathered.
        /// </summary>
        Dictionary<string, List<string>> GetUserGUIDSForUsersInEmailFilter(List<DM2ContentIndexingMsg.CVSearchGroup> emailFilter)
        {
            Dictionary<string, List<string>> smtpToGuidDictionary = null;
            var smtpList = new List<string>();
            foreach (DM2ContentIndexingMsg.CVSearchGroup group in emailFilter)
            {
                if (group != null && group.filter != null && group.filter.filters != null && group.filter.filters.Count > 0)
                {
                    foreach (var singleFilter in group.filter.filters)
                    {
                        // Recipient-list values are always gathered, whatever the settings; the
                        // header fields below are gathered only when one of the two settings
                        // allows it.
                        if (singleFilter.field.Equals("EMAIL_RECIPIENTLIST", StringComparison.InvariantCultureIgnoreCase)
                        && singleFilter.fieldValues != null && singleFilter.fieldValues.values != null && singleFilter.fieldValues.values.Count > 0)
                        {
                            smtpList.AddRange(singleFilter.fieldValues.values);
                        }
                        if (searchToFromCcBccWithUserGUIDSAndSMTP || ImplicitSearchByDisplayNameForEmailFields)
                        {
                            // EMAIL_BCC_ADMIN is gathered here even though GetGroupType gives it
                            // no email group type.
                            if (singleFilter.field.Equals("EMAIL_FROM", StringComparison.InvariantCultureIgnoreCase)
                                || singleFilter.field.Equals("EMAIL_TO", StringComparison.InvariantCultureIgnoreCase)
                                || singleFilter.field.Equals("EMAIL_CC", StringComparison.InvariantCultureIgnoreCase)
                                || singleFilter.field.Equals("EMAIL_BCC", StringComparison.InvariantCultureIgnoreCase)
                                || singleFilter.field.Equals("EMAIL_BCC_ADMIN", StringComparison.InvariantCultureIgnoreCase)                                )
                            {
                                if (singleFilter.fieldValues != null && singleFilter.fieldValues.values != null && singleFilter.fieldValues.values.Count > 0)
                                {
                                    smtpList.AddRange(singleFilter.fieldValues.values);
                                }
                            }
                        }

                    }
                }
            }
            // The lookup is skipped when no values were found, and the caller then gets null.
            if (smtpList.Count > 0)
            {
                smtpToGuidDictionary = GetSMTPToGuid(smtpList);
            }
            return smtpToGuidDictionary;
        }
        /// <summary>
        /// Builds a phrase query for a path-like field. For each non-empty value it trims
        /// whitespace and quotes, gives UNC paths a prefix, can add a wildcard to drive letters,
        /// escapes ":" and "\\", and wraps the result in quotes unless a wildcard must stay active.
        /// Example: "\\\\srv\\share" becomes "srv\\share", then "UNC-NT_srv\\share", and is finally
        /// sent as "\"UNC-NT_srv\\\\share\"".
        /// </summary>
        protected string BuildSpecialCharCriteria(DM2ContentIndexingMsg.FieldValue field, bool handleDriveLetter = false)
        {
            List<string> fieldValues = new List<string>();
            string trimmedValue = string.Empty;
            foreach (var fieldValue in field.fieldValues.values)
            {
                if (!string.IsNullOrEmpty(fieldValue))
                {
                    trimmedValue = fieldValue.Trim();
                    // trimmed quotes as they were causing whole path to be searched as phrase search
                    trimmedValue = trimmedValue.Trim('"');
                    // Both backslash and forward-slash UNC forms are handled: whichever leading
                    // slashes there are get stripped, and "UNC-NT_" is put in front.
                    if (trimmedValue.StartsWith("\\\\") || trimmedValue.StartsWith("//"))
                    {
                        trimmedValue = trimmedValue.TrimStart('\\');
                        trimmedValue = trimmedValue.TrimStart('/');
                        trimmedValue = "UNC-NT_" + trimmedValue;
                    }

                    bool skipProcessing=false;
                    // A bare drive like "C:" or "C:\\" gets a trailing "*" and stays unquoted so
                    // it works as a prefix match; "C:" ends up as "C\\:*" once escaped. Escaping
                    // still runs, because skipProcessing only turns off the quoting.
                    if(handleDriveLetter){ // handle drive letter e.g. C:
                        if(trimmedValue.EndsWith(":") || trimmedValue.EndsWith(":\\")){
                            if(!trimmedValue.EndsWith("*")){
                                trimmedValue += "*";
                            }
                            skipProcessing = true;
                        }
                    }
                    // The sub-option with id 1 and name "true" (any case) allows wildcards. A
                    // value that contains "*" and has no quoted "..." part is left unquoted, so
                    // the "*" works as a wildcard and not as a literal.
                    if(field != null && field.filterSubOptions != null && field.filterSubOptions.Exists(item => item.id.Equals(1) && item.name != null && item.name.Equals("true", StringComparison.OrdinalIgnoreCase))){
                        string str = "\"([^\"]*)\"";
                        // Wildcards * or ? got escaped if filenamematchwildcard option is present and input contains wildcards, so checking before hand if the value is combination of quoted text and wildcards then escaping of * and ? won't be done 
                        if (!Regex.IsMatch(trimmedValue, str) && trimmedValue.Contains("*"))
                        {
                            skipProcessing = true;
                        }
                    }
                    // Runs for every value, including wildcard and drive-letter values that will
                    // not be quoted.
                    foreach (var specialchar in _specialchars)
                    {
                        trimmedValue = trimmedValue.Replace(specialchar, this.DM2PathReplaceTag + specialchar);
                    }
                    trimmedValue = trimmedValue.Replace(this.DM2PathReplaceTag, "\\");

                    // Quoting turns the value into a phrase, so path separators and spaces are not
                    // split into separate terms.
                    if (!skipProcessing)
                    {
                        trimmedValue = string.Format("\"{0}\"", trimmedValue);
                    }
                    fieldValues.Add(trimmedValue);
                }
            }

            return QueryLayer.BuildQuery(field.field, fieldValues, ConvertIROperatorToQueryOperator(field.intraFieldOp), false, false);
        }

        /// <summary>
        /// Lets the query layer process the phrase first, then strips all leading and trailing
        /// quotes and wraps the result in exactly one pair. Input with or without quotes gives the
        /// same result: "\"a b\"" and "a b" both become "\"a b\"". No UNC or drive-letter handling
        /// is done here.
        /// </summary>
        protected string BuildSpecialCharCriteriaEx(DM2ContentIndexingMsg.FieldValue field)
        {
            List<string> fieldValues = new List<string>();
            string trimmedValue = string.Empty;
            foreach (var fieldValue in field.fieldValues.values)
            {
                if (!string.IsNullOrEmpty(fieldValue))
                {
                    trimmedValue = fieldValue.Trim();
                    trimmedValue = QueryLayer.ProcessStringParameterPhrase(trimmedValue);
                    // trimmed quotes as they were causing whole path to be searched as phrase search
                    trimmedValue = trimmedValue.TrimStart('\"').TrimEnd('\"');
                    trimmedValue = "\"" + trimmedValue + "\"";
                    fieldValues.Add(trimmedValue);
                }
            }

            return QueryLayer.BuildQuery(field.field, fieldValues, ConvertIROperatorToQueryOperator(field.intraFieldOp), false, false);
        }

        /// <summary>
        /// Builds a range query for a date field. With no values the result is an empty string. A
        /// moniker is resolved by GetMonikerValue into "start;end". Otherwise values[0] is the
        /// start and values[1], if present, the end, and both are formatted from Unix time.
        /// </summary>
        protected string BuildCriteriaForDate(DM2ContentIndexingMsg.FieldValue field, bool roundOffDate = false, bool addDay = false)
        {
            string query = string.Empty;
            if (field.fieldValues.values.Count > 0)
            {
                string startTime = string.Empty;
                string endTime = string.Empty;
                if (field.fieldValues.isMoniker)
                {
                    string outValue = GetMonikerValue(field.fieldValues.values[0]);
                    if (!string.IsNullOrEmpty(outValue))
                    {
                        // The moniker result is expected to hold the start and end separated by
                        // ';', in that order.
                        string[] arrayTime = outValue.Split(';');
                        startTime = arrayTime[0];
                        endTime   = arrayTime[1];
                    }
                    else
                    {                        
                        // An unknown moniker is only logged; the range is still built below with
                        // both bounds empty.
                        GlobalInitializer.getLogger().DebugLvl(
                                               "SolrBaseSearchCriteria::BuildCriteriaForDate",
                                               CVLgr.CVFileLogTraceLevels.lvlVerbose,
                                               "Invalid moniker value {0} specified in input",
                                               field.fieldValues.values[0]);
                    }
                }
                else
                {
                    // roundOffDate applies to both bounds, but addDay applies only to the end,
                    // which moves the end bound one day later.
                    startTime = GetFormattedTime(field.fieldValues.values[0], roundOffDate);
                    if (field.fieldValues.values.Count > 1)
                    {
                        endTime = GetFormattedTime(field.fieldValues.values[1], roundOffDate, addDay);
                    }
                }                
                // Reached for monikers and plain values alike, so an open bound is passed as an
                // empty string.
                query = QueryLayer.BuildRangeQuery(field.field, startTime, endTime, false, false);
            }
            return query;
        }

        /// <summary>
        /// Order: galaxy criteria first, then per-user file and email criteria, then discovery
        /// criteria with a null argument. Subclasses may override this.
        /// </summary>
        protected virtual void BuildSecurityCriteria()
        {
            GlobalInitializer.getLogger().DebugLvl("SolrBaseSearchCriteria:BuildSecurityCriteria", CVLgr.CVFileLogTraceLevels.lvlInfo, "Building GalaxyCriteria..");
            BuildGalaxyCriteria();
            GlobalInitializer.getLogger().DebugLvl("SolrBaseSearchCriteria:BuildSecurityCriteria", CVLgr.CVFileLogTraceLevels.lvlInfo, "Building GalaxyCriteria completed..");

            BuildUserSecurityCriteria();
            BuildDiscoveryCriteria(null);
        }

        protected void BuildUserSecurityCriteria()
        {
            // File security applies only when it is enabled and the user's domain is a FILESYSTEM
            // service; a null user or domain skips it.
            if (this.canBuildFileSecurityCriteria && searchRequest.userInformation != null && searchRequest.userInformation.domain != null && searchRequest.userInformation.domain.serviceType == DataManagementMsg.ServiceType.FILESYSTEM)
            {
                GlobalInitializer.getLogger().DebugLvl("SolrBaseSearchCriteria:BuildUserSecurityCriteria", CVLgr.CVFileLogTraceLevels.lvlInfo, "Building FileSecurityCriteria..");
                BuildFileSecurityCriteria();
                GlobalInitializer.getLogger().DebugLvl("SolrBaseSearchCriteria:BuildUserSecurityCriteria", CVLgr.CVFileLogTraceLevels.lvlInfo, "Building FileSecurityCriteriaCompleted..");
            }

            // Email security depends only on its own flag, not on the domain type.
            if (this.canBuildEmailSecurityCriteria)
            {
                GlobalInitializer.getLogger().DebugLvl("SolrBaseSearchCriteria:BuildUserSecurityCriteria", CVLgr.CVFileLogTraceLevels.lvlInfo, "Building EmailSecurityCriteria..");
                BuildEmailSecurityCriteria();
                GlobalInitializer.getLogger().DebugLvl("SolrBaseSearchCriteria:BuildUserSecurityCriteria", CVLgr.CVFileLogTraceLevels.lvlInfo, "Building EmailSecurityCriteria Completed..");
            }
        }

        /// <summary>
        /// Converts a Unix time string to "yyyy-MM-ddTHH:mm:ss" (the "s" format, with no fraction)
        /// and appends "Z" with no time-zone conversion. addDay adds one day before formatting.
        /// roundOffDate appends Solr's "/DAY" date math, which rounds the instant down to the start
        /// of its day.
        /// </summary>
        protected string GetFormattedTime(string time, bool roundOffDate = false, bool addDay = false)
        {
            DateTime formattedTime = Helpers.UnixTimeToDateTime(time);
            string endOFDay = string.Empty;

            if (addDay)
                formattedTime = formattedTime.AddDays(1);

            if (roundOffDate)
                endOFDay = "/DAY";


            return formattedTime.ToString("s")+"Z" + endOFDay;
        }

        /// <summary>
        /// Numeric range: values[0] is the start and values[1], if present, the end; a single value
        /// leaves the end empty. The strings are passed on as they are. With no values the result
        /// is an empty string.
        /// </summary>
        protected string BuildCriteriaForRange(DM2ContentIndexingMsg.FieldValue field)
        {
            string query = string.Empty;
            if (field.fieldValues.values.Count > 0)
            {
                string start = string.Empty;
                string end = string.Empty;
                start = field.fieldValues.values[0];
                if (field.fieldValues.values.Count > 1)
                {
                    end = field.fieldValues.values[1];
                }

                query = QueryLayer.BuildRangeQuery(field.field, start, end, false, false);
            }
            return query;
        }

        /// <summary>
        /// Values within each field are trimmed and always joined with AND, and intraFieldOp is not
        /// read. The field queries are then joined with the group's inter-filter operator. A group
        /// with no filters gives an empty string.
        /// </summary>
        protected string BuildCriteriaForEntity(DM2ContentIndexingMsg.CVSearchGroup eachGroup)
        {
            string finalQuery = string.Empty;
            DM2ContentIndexingMsg.CVSearchFilter criteria = eachGroup.filter;
            List<string> queryCollection = new List<string>();
            if (criteria.filters != null && criteria.filters.Count > 0)
            {
                List<string> subQueryCollection = new List<string>();
                foreach (var fieldLevelCriteria in criteria.filters)
                {
                    string field = fieldLevelCriteria.field;
                    List<string> valueCollectionToQuery = new List<string>();
                    
                    foreach (var fieldValue in fieldLevelCriteria.fieldValues.values)
                    {
                            valueCollectionToQuery.Add(fieldValue.Trim());
                    }
                    string fieldLevelQuery = QueryLayer.BuildQuery(field, valueCollectionToQuery, QueryOperator.AND);
                    subQueryCollection.Add(fieldLevelQuery);
                }
                finalQuery = QueryLayer.BuildQuery(subQueryCollection, ConvertIROperatorToQueryOperator(criteria.interFilterOP));
                queryCollection.Add(finalQuery);
            }

            return finalQuery;
        }

        /// <summary>
        /// Every facet is first registered with AddFacet(facet). String parameters take priority
        /// over date parameters, and date parameters over range parameters; only the first
        /// non-empty kind is used.
        /// </summary>
        protected void BuildFacets()
        {
            if (searchRequest.facetRequests != null && searchRequest.facetRequests.facetRequest != null)
            {
                bool fromBaseCriteria;
                foreach (var facet in searchRequest.facetRequests.facetRequest)
                {
                    QueryLayer.AddFacet(facet);
                    fromBaseCriteria = false;
                    // An entity-extraction facet becomes a search filter here only while no entity
                    // facet request is set. Its selected values then go into joinQueryFilters and
                    // not into facet parameters. fromBaseCriteria is reset for each facet.
                    if (facet.identity == databrowseMsg.FacetIdentity.ENTITY_EXTRACTION && !EntityExtractionFacetRequest)
                    {
                        EntityExtractionSearchRequest = true;
                        fromBaseCriteria = true;
                    }
                    if (facet.stringParameter != null && facet.stringParameter.Count > 0)
                    {
                        if (fromBaseCriteria)
                        {
                            // Every string parameter is used here, not just the selected ones, and
                            // they are joined with AND.
                            joinQueryFilters.Add(QueryLayer.BuildQueryForFacetField(facet.name, facet.stringParameter, QueryOperator.AND));
                        }
                        else
                        {
                            foreach (var param in facet.stringParameter)
                            {
                                QueryLayer.AddFacet(facet.name, param, facet.offset, facet.count, (int)facet.identity);
                            }
                        }
                    }
                    else if (facet.dateParameter != null && facet.dateParameter.Count > 0)
                    {
                        if (fromBaseCriteria)
                        {
                            List<string> queryParams = new List<string>();
                            // Only selected date ranges are used; bounds are formatted with no
                            // rounding and no added day.
                            foreach (var param in facet.dateParameter.Where(x => x.selected))
                            {
                                queryParams.Add(QueryLayer.BuildRangeQuery(facet.name, GetFormattedTime(param.startUnixDate.ToString()), GetFormattedTime(param.endUnixDate.ToString())));
                            }
                            joinQueryFilters.Add(QueryLayer.BuildQuery(queryParams, QueryOperator.AND));
                        }
                        else
                        {
                            foreach (var param in facet.dateParameter)
                            {
                                QueryLayer.AddFacet(facet.name, param, facet.offset, facet.count, (int)facet.identity);
                            }
                        }
                    }
                    else if (facet.rangeParameter != null && facet.rangeParameter.Count > 0)
                    {
                        if (fromBaseCriteria)
                        {
                            List<string> queryParams = new List<string>();
                            foreach (var param in facet.rangeParameter.Where(x => x.selected))
                            {
                                queryParams.Add(QueryLayer.BuildRangeQuery(facet.name, param.start.ToString(), param.end.ToString()));
                            }
                            joinQueryFilters.Add(QueryLayer.BuildQuery(queryParams, QueryOperator.AND));
                        }
                        else
                        {
                            foreach (var param in facet.rangeParameter)
                            {
                                QueryLayer.AddFacet(facet.name, param, facet.offset, facet.count, (int)facet.identity);
                            }
                        }
                    }
                    else
                    {
                        // An entity facet with no parameters adds no filter. Any other facet with
                        // no parameters is added once with a null parameter.
                        if (!fromBaseCriteria)
                        {
                            QueryLayer.AddFacet(facet.name, null, facet.offset, facet.count, (int)facet.identity);
                        }
                    }
                }
               
            }
        }

        /// <summary>
        /// Each stats request is passed through unchanged; nothing happens when the list is null or
        /// empty.
        /// </summary>
        protected void BuildStats()
        {
            if (searchRequest.facetRequests != null && searchRequest.facetRequests.statsRequest != null && searchRequest.facetRequests.statsRequest.Count > 0 )
            {
                foreach (var istats in searchRequest.facetRequests.statsRequest)
                {
                    QueryLayer.AddStats(istats);
                }
            }
        }

        /// <summary>
        /// OR maps to OR, and AND and NULL map to AND. ANDNOT and ORNOT both become NOT, so the
        /// difference between them is lost. Any other value keeps the AND default.
        /// </summary>
        protected Pelvevel.InfoRetrieval.QueryOperator ConvertIROperatorToQueryOperator(DM2ContentIndexingMsg.IRBooleanOperator irOperator)
        {
            Pelvevel.InfoRetrieval.QueryOperator opType = Pelvevel.InfoRetrieval.QueryOperator.AND;
            switch (irOperator)
            {
                case DM2ContentIndexingMsg.IRBooleanOperator.OR:
                    opType = Pelvevel.InfoRetrieval.QueryOperator.OR;
                    break;
                case DM2ContentIndexingMsg.IRBooleanOperator.AND:
                case DM2ContentIndexingMsg.IRBooleanOperator.NULL:
                    opType = Pelvevel.InfoRetrieval.QueryOperator.AND;
                    break;
                case DM2ContentIndexingMsg.IRBooleanOperator.ANDNOT:
                case DM2ContentIndexingMsg.IRBooleanOperator.ORNOT:
                    opType = Pelvevel.InfoRetrieval.QueryOperator.NOT;
                    break;
            }
            return opType;
        }

        /// <summary>
        /// The match is exact and case-sensitive on the field name; unlisted names and null give
        /// Default. Several GroupType members are never returned here and are left to overrides.
        /// The email cases read the settings on every call.
        /// </summary>
        protected virtual SolrBaseSearchCriteria.GroupType GetGroupType(string fieldName)
        {
            SolrBaseSearchCriteria.GroupType eGroupType = SolrBaseSearchCriteria.GroupType.Default;

            switch (fieldName)
            {
                case "GLOBAL_TICKS":
                case "SIZEINKB":
                case "SIZE_KB_ROUND":
                case "ITEM_ADDED":
                case "ITEM_ADDED_TIME":
                case "MIN_RELEASE_AND_SP":
                case "MAX_RELEASE_AND_SP":
                case "VERSION_TIME":
                    eGroupType = SolrBaseSearchCriteria.GroupType.Range;
                    break;
                case "MODIFIEDTIME":
                case "MODIFIED_TIME_ROUND":
                case "DELIVEREDTIME":
                case "EXTRACTING_AT":
                case "INDEXED_AT":
                case "EMAIL_RECEIVED_TIME":
                case "BACKUPTIME":
                case "BIRTH_DATE":
                case "STUDY_DATE_UTC":
                case "SERIES_DATE_UTC":
                case "ACQUISITION_DATE_UTC":
                case "CONTENT_DATE":
                case "FILE_ACCESSEDTIME":
                case "DATE_ADDED":
                case "DATE_DELETED":
                case "EMAIL_MODIFIED_TIME":
                case "CACHING_TIME":
                case "FILE_CHANGE_TIME":
                case "EXPIRY_DATE":
                case "ENTITY_EXTRACTEDAT":
                case "INDEXCOPY_JOB_TIME":
                    eGroupType = SolrBaseSearchCriteria.GroupType.DateTime;
                    break;
                case "CI_URL":
                case "FILE_FOLDER":
                case "FILE_FOLDER_SORT":
                    eGroupType = SolrBaseSearchCriteria.GroupType.HandleFolderPath;
                    break;
                case "FOLDER":
                case "FOLDER_PATH":
                case "FILE_FOLDER_PATH":
                    eGroupType = SolrBaseSearchCriteria.GroupType.HandleSpecialChars;
                    break;
                case "CISTATE":
                    eGroupType = SolrBaseSearchCriteria.GroupType.CIStateFilter;
                    break;
                case "LINKS":
                case "EMAIL_FOLDER_SORT":
                    eGroupType = SolrBaseSearchCriteria.GroupType.HandleSpecialCharEx;
                    break;
                case "TAGS":
                    eGroupType = SolrBaseSearchCriteria.GroupType.ExactString;
                    break;
                case "OWNER":
                case "CVOWNER":
                    eGroupType = SolrBaseSearchCriteria.GroupType.UserGuid;
                    break;
                case "CVSTUB":
                    eGroupType = SolrBaseSearchCriteria.GroupType.CVStubFilter;
                    break;
                case "DATA_TYPE":
                    eGroupType = SolrBaseSearchCriteria.GroupType.DataTypeFilter;
                    break;
                case "BACKUPENDTIME":
                    eGroupType = SolrBaseSearchCriteria.GroupType.BackupEndTimeFilter;
                    break;
                // Without either recipient-list setting this field stays Default.
                case "EMAIL_RECIPIENTLIST":
                    if ((searchRCLSTWithUserGUIDSAndSMTP || ImplicitSearchByDisplayNameForRCLST))
                    {
                        eGroupType = SolrBaseSearchCriteria.GroupType.SearchEmailRecepientWithUserGUID;
                    }
                    break;
                // EMAIL_BCC_ADMIN is not listed, so it always maps to Default here.
                case "EMAIL_FROM":
                case "EMAIL_TO":
                case "EMAIL_CC":
                case "EMAIL_BCC":
                    if (searchToFromCcBccWithUserGUIDSAndSMTP || ImplicitSearchByDisplayNameForEmailFields)
                    {
                        eGroupType = SolrBaseSearchCriteria.GroupType.SearchEmailFieldsWithUserGUID;
                    }
                    break;
                case "GEO_LOCATION":
                    eGroupType = SolrBaseSearchCriteria.GroupType.LocationSearch;
                    break;
                case "CONTENT_INDEXING_STATUS":
                    eGroupType = SolrBaseSearchCriteria.GroupType.CIStatusFilter;
                    break;
            }
            return eGroupType;
        }

        /// <summary>
        /// Similarity search skips only the keyword criteria; security, filters and result fields
        /// are still added before the final query is built.
        /// </summary>
        protected virtual string InitiateSearchQuery()
        {
            if (!QueryLayer.EnableSimilaritySearch)
            {
                BuildSearchCriteria();
            }

            BuildSecurityCriteria();

            if (enableArchivingRule)
            {
                BuildArchiveCriteria();
            }

            BuildSearchFilterCriteria();

            AddResultFieldNames();

            return BuildFinalQuery();
        }

        /// <summary>
        /// The key is scoped to the user, so "facets" for user GUID "abc" becomes "abc_facets".
        /// Without a request, user information or GUID the result is null.
        /// </summary>
        protected virtual string GetKeyForCaching(string key)
        {
            if (searchRequest == null || searchRequest.userInformation == null || string.IsNullOrEmpty(searchRequest.userInformation.userGuid))
            {
                return null;
            }
            return searchRequest.userInformation.userGuid + "_" + key;
        }

        /// <summary>
        /// Reads the stream-reader limits into the shared ConfigParams.StreamReader, with defaults
        /// of 10 documents per response and 3 responses held in memory.
        /// </summary>
        protected void initStreamReaderParams()
        {
            ConfigParams.StreamReader.MaxDocumentsPerResponse =
                (int)DM2WebLib.dmConf.GetWebSearchServerRegistrySettingAsNumber("nSolrStream_MaxDocumentsPerResponse", 10);

            ConfigParams.StreamReader.MaxResponseInMemory =
                (int)DM2WebLib.dmConf.GetWebSearchServerRegistrySettingAsNumber("nSolrStream_MaxCVSearchResponseInMemory", 3);
        }

        /// <summary>
        /// Looks in the process cache first. On a miss it reads the global parameter and caches the
        /// converted int. Convert.ToInt32(null) gives 0, so a missing parameter means level 0 and
        /// that 0 is cached.
        /// </summary>
        private int getSearchWithUserGUIDSAndSMTPSetting
        {
            get
            {
                int settingValue = 0;
                Object settingFromCache = DM2Cache.CacheImpl.Get("EnableUserGUIDsAndSMTPBasedSearch");
                if (settingFromCache != null)
                {
                    settingValue = Convert.ToInt32(settingFromCache);
                }
                else
                {
                    settingFromCache = new dmGlobalParam().GetGlobalParam("EnableUserGUIDsAndSMTPBasedSearch");
                    settingValue = Convert.ToInt32(settingFromCache);
                    DM2Cache.CacheImpl.Add("EnableUserGUIDsAndSMTPBasedSearch", settingValue);
                }
                return settingValue;
            }
        }

        /// <summary>
        /// ImplicitSearchByDisplayNameForEmailFieldsSetting:
        /// Controls if user wants to search for user GUIDs of users they are searching for in CC, BCC, TO, FROM field. When set to 1, search results will contain emails of
        /// these users as well based on backups done when they were part of the galaxy. 2 will also include Recepient List in the above search.
        /// </summary>
        private int ImplicitSearchByDisplayNameForEmailFieldsSetting
        {
            // Read from the global parameters once per instance, then kept in the nullable backing
            // field.
            get
            {
                if (!ImplicitSearchByDisplayNameForEmailFieldsVal.HasValue)
                {
                    ImplicitSearchByDisplayNameForEmailFieldsVal = new dmGlobalParam().ImplicitSearchByDisplayNameForEmailFields;
                }
                return ImplicitSearchByDisplayNameForEmailFieldsVal.Value;
            }
        }

        /// <summary>
        /// Read once per instance. A null or non-string parameter is stored as an empty string, so
        /// it is not fetched again.
        /// </summary>
        public string FacetMethodFieldSetting {
            get { 
                if(FacetMethodFieldSettingValue == null) {
                    FacetMethodFieldSettingValue = new dmGlobalParam().GetGlobalParam("FacetMethodFieldInfo") as string;
                    FacetMethodFieldSettingValue ??= string.Empty;
                }
                return FacetMethodFieldSettingValue;
            }
        }
    }
}
