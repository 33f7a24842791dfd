/*
 * Builds query strings and runs searches against the central index for the subclient identified by
 * apid, all through the shared QueryLayer, which keeps fields, sorts, facets, stats and graph
 * parameters between calls. Overrides of base hooks shape the main search: group-type mapping,
 * special path criteria, keyword and final query, caching key, routing key and case sensitivity.
 * Public helpers run standalone lookups: metadata by GUID or path, node graphs, subclient stats,
 * archive-file facets and the last played job. Because QueryLayer state carries over, two helpers
 * initialise it first and one removes its stats afterwards, so the order of calls on one instance
 * matters. Permission checks look up an item when the input is incomplete, then query for any
 * in-scope entry outside the share-security criteria.
 */
using System;
using com.pelvevel.biz.legacy;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using DM2ContentIndexingMsg;
using DM2AppMsg = AppMsg;
using com.pelvevel.biz.extensions;
using Pelvevel.InfoRetrieval;
using System.Web;
using cvSMTPEmailTemplateMgr;
using com.pelvevel.biz.security;
namespace com.pelvevel.biz.search
{
    public partial class CentralIndexSearchCriteria : SolrBaseSearchCriteria
    {
        /// <summary>
        /// Builds an OR of DATA_TYPE clauses. DATA_TYPE 1 is always included, and DATA_TYPE 7, 8
        /// and 6 are added when apid is nonzero and the database reports case sensitivity for it.
        /// With apid 0 the database is not consulted and only DATA_TYPE 1 is covered.
        /// </summary>
        protected string BuildFileDataTypeQuery()
        {
            List<string> fileDataTypeQuery = new List<String>() { QueryLayer.BuildQuery("DATA_TYPE", 1.ToString())};

            if (apid != 0 && (new DM2WebDB.dmClient()).GetCaseSensitivity(apid))
            {
                fileDataTypeQuery.Add(QueryLayer.BuildQuery("DATA_TYPE", 7.ToString()));
                fileDataTypeQuery.Add(QueryLayer.BuildQuery("DATA_TYPE", 8.ToString()));
                fileDataTypeQuery.Add(QueryLayer.BuildQuery("DATA_TYPE", 6.ToString()));
            }
            return QueryLayer.BuildQuery(fileDataTypeQuery, QueryOperator.OR);
        }

        /// <summary>
        /// Fetches index entries for given GUIDs and/or paths and returns one case-insensitive map
        /// keyed by both each hit's documentId and its filePath, so callers can look up by either.
        /// FILE_FOLDER and CONTENTID are added to the requested fields, and highlighting and
        /// default facets are switched off on the shared QueryLayer.
        /// </summary>
        public Dictionary<string, GResultItem> RetrieveCurrentMetadata(List<string> guids,List<string> paths,List<string> fields, bool excludeDeletedItems = false)
        {
            var resultItems = new Dictionary<string, GResultItem>(StringComparer.OrdinalIgnoreCase);

            QueryLayer.EnableHighlighting = false;
            QueryLayer.EnableDefaultFacets = false;
            QueryLayer.Fields = new List<string>();
            QueryLayer.Fields = fields;

            QueryLayer.Fields.Add("FILE_FOLDER");
            QueryLayer.Fields.Add("CONTENTID");

            var resultCount = 0;
            List<string> criteriaList = new List<string>();
            if (guids != null && guids.Count > 0)
            {
                // The row limit is the number of keys asked for: 3 GUIDs and 2 paths give a limit
                // of 5 rows.
                resultCount = guids.Count;
                criteriaList.Add(QueryLayer.BuildQuery("CONTENTID", guids));
            }
            if (paths != null && paths.Count > 0)
            {
                resultCount += paths.Count;

                List<string> recallCriteria = new List<string>();
                // Paths are normalised through pathImpl.FormatPath before matching
                // FILE_FOLDER_SORT; ConvertAll returns a new list, so the caller's list is not
                // altered.
                paths = paths.ConvertAll(x => pathImpl.FormatPath(x));
                recallCriteria.Add(QueryLayer.BuildQuery("FILE_FOLDER_SORT", paths));
                recallCriteria.Add(QueryLayer.BuildQuery("DATA_TYPE", 4.ToString()));
                // Each path clause needs both the FILE_FOLDER_SORT match and DATA_TYPE 4. The GUID
                // clause and the path clause are then ORed, so an entry matching either one is
                // returned.
                criteriaList.Add(QueryLayer.BuildQuery(recallCriteria, QueryOperator.AND));
            }
            List<string> finalcriteriaList = new List<string>();

            finalcriteriaList.Add(QueryLayer.BuildQuery(criteriaList, QueryOperator.OR));
            // With excludeDeletedItems, a CISTATE clause equal to Constants.CI_STATE_SUCCESS_EDGE
            // joins the OR group in the final query; otherwise entries in any state can match.
            if (excludeDeletedItems)
            {
                finalcriteriaList.Add(QueryLayer.BuildQuery("CISTATE", Constants.CI_STATE_SUCCESS_EDGE));
            }

            CVSearchResp searchResp = QueryLayer.Execute(QueryLayer.BuildQuery(finalcriteriaList) ,(uint)resultCount);

            // Every link is null-checked, so an empty or failed search yields an empty map rather
            // than an exception.
            if (searchResp != null && searchResp.searchResult != null && searchResp.searchResult.resultItem != null && searchResp.searchResult.resultItem.Count > 0)
            {
                foreach (var item in searchResp.searchResult.resultItem)
                {
                    // Each hit is stored twice. A later hit with the same GUID or path, ignoring
                    // case, overwrites the earlier one.
                    resultItems[item.documentId] = item;
                    resultItems[item.filePath] = item;
                }
            }

            return resultItems;
        }

        /// <summary>
        /// Cache keys get "Edge_" and apid appended, so entries are kept per subclient: key
        /// "facets" with apid 12 becomes "facetsEdge_12".
        /// </summary>
        protected override string GetKeyForCaching(string key)
        {
            return key + "Edge_" + apid.ToString();
        }

        /// <summary>
        /// Extends the base final query in two ways. It adds share-security criteria when share
        /// browse is enabled and permissions are on for apid. It also handles a folder-path facet
        /// request. All parts are joined by QueryLayer.BuildQuery.
        /// </summary>
        protected override string BuildFinalQuery()
        {
            List<String> list = new List<String>();
            
            list.Add(base.BuildFinalQuery());
            if(this.enableShareBrowse && PermissionHelper.IsPermissionsEnabled(apid))
            {
                string permissionsQuery = BuildShareSecurityCriteria(true);
                if (!string.IsNullOrEmpty(permissionsQuery))
                {
                    list.Add(permissionsQuery);
                }
            }

            if(this.searchRequest != null && this.searchRequest.facetRequests != null && 
                this.searchRequest.facetRequests.facetRequest != null &&
                this.searchRequest.facetRequests.facetRequest.Count > 0)
            {
                IQueryLayer queryLayer = CreateQueryLayer();

                // Only the first facet request is examined here.
                databrowseMsg.FacetInfo reqFacet = this.searchRequest.facetRequests.facetRequest[0];
                string crit = null;
                // For FILE_FOLDER_PATH_DATATYPE with a value, a separate query layer is set up
                // from the request's server list and the same galaxy filter. It looks up the entry
                // whose FILE_FOLDER_SORT equals the formatted path with DATA_TYPE 4, asking for
                // only its CONTENTID and one row.
                if(reqFacet.stringParameter != null && reqFacet.name == "FILE_FOLDER_PATH_DATATYPE")
                {
                    queryLayer.Initialize(GetHostInfo(this.searchRequest.listOfCIServer));
                    string path = pathImpl.FormatPath(reqFacet.stringParameter[0].name);
                    List<String> parentQuery = new List<string>();
                    parentQuery.Add(queryLayer.BuildQuery("FILE_FOLDER_SORT",path));
                    parentQuery.Add(queryLayer.BuildQuery("DATA_TYPE", 4.ToString()));
                    crit = QueryLayer.BuildQuery(parentQuery);
                    queryLayer.CacheSolrFilters = true;
                    queryLayer.BuildQueryFilter(this.qGalaxyCriteria);
                    queryLayer.Fields = new List<string>();
                    queryLayer.Fields.Add("CONTENTID");
                    CVSearchResp parentFolder = queryLayer.Execute(crit, 1, 0);
                    // Only an exact single hit turns crit into PARENT_GUID equal to that hit's
                    // CONTENTID and removes the facet from the main QueryLayer. Otherwise crit
                    // keeps the FILE_FOLDER_SORT and DATA_TYPE 4 clause, and that clause is what
                    // gets added to the final query.
                    if(parentFolder != null && parentFolder.searchResult != null &&
                        parentFolder.searchResult.resultItem != null && parentFolder.searchResult.resultItem.Count == 1)
                    {
                        GResultItem item = parentFolder.searchResult.resultItem[0];
                        crit = QueryLayer.BuildQuery("PARENT_GUID", item.documentId);

                        QueryLayer.RemoveFacet(reqFacet.name);

                        path = path.Trim('"');
                        if (!path.EndsWith("\\"))
                        {
                            path = path + "\\\\";
                        }
                    }
                }

                if(!string.IsNullOrWhiteSpace(crit))
                {
                    list.Add(crit);
                }
            }

            return QueryLayer.BuildQuery(list);
        }

        /// <summary>
        /// Returns true only when all of these hold: cloud mode is on, the database reports the
        /// indexing client type for apid as Cloud, and the name is exactly "APPID" or "apid". The
        /// comparison is case-sensitive, so "AppId" gives false. Each call in cloud mode creates a
        /// new database client.
        /// </summary>
        protected bool IsRoutingField(string fieldName)
        {
            bool isCloudRoutingKeyField = false;
            if (this.IsCloudMode)
            {
                DM2WebDB.dmClient dbClient = new DM2WebDB.dmClient();
                if (dbClient.GetIndexingClientType(apid) == DM2WebLib.IndexingClientType.Cloud)
                {
                    isCloudRoutingKeyField = fieldName == "APPID" || fieldName == "apid";
                }
            }
            return isCloudRoutingKeyField;
        }
        /// <summary>
        /// Returns a new builder holding apid's digits under the same cloud conditions as
        /// IsRoutingField, and null otherwise. FormatGuid appends to the returned builder, so each
        /// call needs a fresh one.
        /// </summary>
        protected override StringBuilder GetCloudRoutingKey()
        {
            StringBuilder keyBuilder = null;
            if (this.IsCloudMode)
            {
                DM2WebDB.dmClient dbClient = new DM2WebDB.dmClient();
                if (dbClient.GetIndexingClientType(apid) == DM2WebLib.IndexingClientType.Cloud)
                {
                    keyBuilder = new StringBuilder(apid.ToString());
                }
            }
            return keyBuilder;
        }
        /// <summary>
        /// Prefixes a GUID with a routing key and "!". With useCloudKey, guid "abc" and apid 12 in
        /// cloud mode gives "12!abc", and a non-blank routingKey "r1" gives "r1!abc" instead. The
        /// GUID comes back unchanged if it already contains "!" or if no key is available. guid
        /// must not be null when useCloudKey is true, since Contains is called on it.
        /// </summary>
        public string FormatGuid(string guid, bool useCloudKey, string routingKey = null)
        {
            string formattedGuid = guid;

            if (useCloudKey && !guid.Contains("!"))
            {
                StringBuilder cloudRoutingKeyBuilder = null;
                if (!string.IsNullOrWhiteSpace(routingKey))
                {
                    cloudRoutingKeyBuilder = new StringBuilder(routingKey);
                }
                else
                {
                    cloudRoutingKeyBuilder = this.GetCloudRoutingKey();
                }
                if (cloudRoutingKeyBuilder != null)
                {
                    cloudRoutingKeyBuilder.Append("!");
                    cloudRoutingKeyBuilder.Append(guid);
                    formattedGuid = cloudRoutingKeyBuilder.ToString();
                }
            }

            return formattedGuid;
        }
        /// <summary>
        /// When excludeSyncRoot is set, the keyword query from the base class is joined with
        /// BuildExcludeRootFolderQuery. base.BuildKeywordCriteria has to run first so that
        /// qKeywordQuery is filled.
        /// </summary>
        protected override void BuildKeywordCriteria()
        {
            base.BuildKeywordCriteria();
            if(this.excludeSyncRoot)
            {
                List<string> andCriterias = new List<string>();
                andCriterias.Add(this.qKeywordQuery);
                andCriterias.Add(BuildExcludeRootFolderQuery());
                this.qKeywordQuery = QueryLayer.BuildQuery(andCriterias);
            }
        }

        /// <summary>
        /// Maps the six path-related pseudo field names to their group types. Any other name,
        /// including a differently cased one, falls back to the base mapping.
        /// </summary>
        protected override GroupType GetGroupType(string fieldName)
        {
            GroupType type = GroupType.Default;
           

            switch (fieldName)
            {
                case "BROWSE_PATH":
                    type = GroupType.BrowsePath;
                    break;
                case "RECURSIVE_PATH":
                    type = GroupType.RecursivePathSearch;
                    break;
                case "EXACT_PATH":
                    type = GroupType.ExactPath;
                    break;
                case "RECURSIVE_PATH_BY_ID":
                    type = GroupType.RecursivePathSearchById;
                    break;
                case "RECURSIVE_ALL_PARENTS_BY_ID":
                    type = GroupType.AllParentsById;
                    break;
                case "RECURSIVE_ALL_PARENTS_BY_PATH":
                    type = GroupType.AllParentsByPath;
                    break;
                default:
                    type = base.GetGroupType(fieldName);
                    break;
            }
            return type;
        }

        /// <summary>
        /// Case-sensitive search applies only when apid is nonzero and the database reports case
        /// sensitivity for it; apid 0 never queries the database and always gives case-insensitive
        /// search.
        /// </summary>
        internal protected override QueryLayerType GetQueryLayerType()
        {
            QueryLayerType type = QueryLayerType.CASE_INSENSITIVE_SEARCH;
            
            if (this.apid != 0 && (new DM2WebDB.dmClient()).GetCaseSensitivity(this.apid))
            {
                type = QueryLayerType.CASE_SENSITIVE_SEARCH;
            }
            else
            {
                type = QueryLayerType.CASE_INSENSITIVE_SEARCH;
            }

            return type;
        }

        /// <summary>
        /// Browse, recursive-path and exact-path groups return a criterion string. The by-id and
        /// all-parents groups instead register a graph query parameter on the shared QueryLayer,
        /// and the caller gets an empty string for them.
        /// </summary>
        protected override string BuildSpecialCriteria(GroupType type, FieldValue field,QueryOperator interFieldOp=QueryOperator.AND)
        {
            string crit = string.Empty;
            switch (type)
            {
                case GroupType.BrowsePath:
                    crit = BuildCriteriaForBrowse(field, interFieldOp);
                    break;
                case GroupType.RecursivePathSearch:
                    crit = BuildRecursivePathQuery(field, interFieldOp);
                    break;
                case GroupType.ExactPath:
                    crit = BuildCriteriaForExactPath(field, interFieldOp);
                    break;
                case GroupType.RecursivePathSearchById:
                    BuildRecursivePathByIdQuery(field, interFieldOp);
                    break;
                case GroupType.AllParentsById:
                    BuildCriteriaToGetAllParentsById(field, interFieldOp);
                    break;
                case GroupType.AllParentsByPath:
                    BuildCriteriaToGetAllParentsByPath(field, interFieldOp);
                    break;
                default:
                    crit = base.BuildSpecialCriteria(type, field, interFieldOp);
                    break;
            }
            return crit;
        }

        /// <summary>
        /// Each value becomes BuildFolderLevelQuery(value, !returnCurrentItem), and the results are
        /// joined with interFieldOp. With a null field or null fieldValues the list stays empty.
        /// </summary>
        protected virtual string BuildRecursivePathQuery(FieldValue field, QueryOperator interFieldOp)
        {
            List<string> criteria = new List<string>();
            if (field != null && field.fieldValues != null)
            {
                foreach (var level in field.fieldValues.values)
                {
                    criteria.Add(BuildFolderLevelQuery(level, !this.returnCurrentItem));
                    
                }
            }
            return QueryLayer.BuildQuery(criteria, interFieldOp);
        }

        /// <summary>
        /// Seeds a graph query from the CONTENTID clause for the given GUIDs, with PARENT_GUID as
        /// the from field and CONTENTID as the to field. returnCurrentItem fills the slot that
        /// GetAllNodes fills with includeCurrentItem. Nothing is registered for a missing or empty
        /// value list.
        /// </summary>
        protected void BuildRecursivePathByIdQuery(FieldValue field, QueryOperator interFieldOp)
        {
            string crit = string.Empty;
            if (field != null && field.fieldValues != null && field.fieldValues.values != null && field.fieldValues.values.Any())
            {
                crit = QueryLayer.BuildQuery("CONTENTID", field.fieldValues.values);
                QueryLayer.AddGraphQueryParameter("PARENT_GUID","CONTENTID",crit, this.returnCurrentItem);
            }
        }

        /// <summary>
        /// Same seeding with the fields reversed, CONTENTID as from and PARENT_GUID as to. The
        /// null-conditional chain makes a null field or value list a no-op.
        /// </summary>
        protected void BuildCriteriaToGetAllParentsById(FieldValue field, QueryOperator interFieldOp)
        {
            var guids = field?.fieldValues?.values;
            if (guids != null && guids.Any())
            {
                var guidsQuery = QueryLayer.BuildQuery("CONTENTID", guids);
                QueryLayer.AddGraphQueryParameter("CONTENTID", "PARENT_GUID", guidsQuery, this.returnCurrentItem);
            }
        }

        /// <summary>
        /// Like the by-id variant, but the seed is an OR of BuildUrlQuery clauses, one per path, so
        /// several paths seed one traversal.
        /// </summary>
        protected void BuildCriteriaToGetAllParentsByPath(FieldValue field, QueryOperator interFieldOp)
        {
            var paths = field?.fieldValues?.values;
            if (paths != null && paths.Any())
            {
                var pathQueries = new List<string>();
                foreach (var path in paths)
                {
                    pathQueries.Add(BuildUrlQuery(path));
                }
                var pathQuery = QueryLayer.BuildQuery(pathQueries, QueryOperator.OR);
                QueryLayer.AddGraphQueryParameter("CONTENTID", "PARENT_GUID", pathQuery, this.returnCurrentItem);
            }
        }
        /// <summary>
        /// For each path, ORs two clauses. The first takes entries whose FILE_FOLDER_PATH_DATATYPE
        /// matches the path pattern but not the level pattern. The second takes entries whose
        /// FILE_FOLDER_SORT equals the folder itself and whose DATA_TYPE is not 4. The per-path
        /// results are joined with interFieldOp.
        /// </summary>
        protected virtual string BuildCriteriaForBrowse(FieldValue field, QueryOperator interFieldOp)
        {
            string crit = string.Empty;
            if (field != null && field.fieldValues != null)
            {
                List<string> paths = new List<string>();
                foreach (var path in field.fieldValues.values)
                {
                    List<string> browseCrits = new List<string>();
                    List<string> notChild = new List<string>();
                    // The pattern is the path with trailing separators removed plus "\*", passed
                    // through FormatSpecialPath with surrounding quotes stripped, so "C:\a\"
                    // yields the pattern for "C:\a\*".
                    string specialPath = FormatSpecialPath(path.TrimEnd(pathImpl.PathSeparator.ToCharArray()) + @"\*").Trim('"');
                    // The level is counted on the same trimmed path as the pattern, one below the
                    // pattern's depth, so "C:\a" and "C:\a\" both give 3.
                    int level = (path.TrimEnd(pathImpl.PathSeparator.ToCharArray()) + @"\*").Split(pathImpl.PathSeparator.ToCharArray()).Length;
                    notChild.Add(QueryLayer.BuildQuery("FILE_FOLDER_PATH_DATATYPE", specialPath));
                    notChild.Add(QueryLayer.BuildQuery("FILE_FOLDER_PATH_DATATYPE", level.ToString() + "/*", QueryOperator.NOT));

                    browseCrits.Add(QueryLayer.BuildQuery(notChild, QueryOperator.AND));

                    List<string> specialFolder = new List<string>();
                    // A trailing separator is dropped here too, except from a root path such as "/".
                    string folderPath = path.Length > 1 ? path.TrimEnd(pathImpl.PathSeparator.ToCharArray()) : path;
                    specialFolder.Add(QueryLayer.BuildQuery("FILE_FOLDER_SORT", pathImpl.FormatPath(folderPath)));
                    specialFolder.Add(QueryLayer.BuildQuery("DATA_TYPE", 4.ToString(), QueryOperator.NOT));

                    browseCrits.Add(QueryLayer.BuildQuery(specialFolder, QueryOperator.AND));

                    paths.Add(QueryLayer.BuildQuery(browseCrits, QueryOperator.OR));
                }
                crit = QueryLayer.BuildQuery(paths, interFieldOp);
            }
            return crit;
        }

        /// <summary>
        /// Builds one BuildUrlQuery clause per path and joins them with interFieldOp; a null field
        /// or null fieldValues gives an empty string.
        /// </summary>
        protected virtual string BuildCriteriaForExactPath(FieldValue field, QueryOperator interFieldOp)
        {
            string crit = string.Empty;
            if (field != null && field.fieldValues != null)
            {
                List<string> urlCrit = new List<string>();
                foreach (var path in field.fieldValues.values)
                {
                    urlCrit.Add(BuildUrlQuery(path));
                }
                crit = QueryLayer.BuildQuery(urlCrit, interFieldOp);
            }
            return crit;
        }

        /// <summary>
        /// Walks the index graph from one item along fromField to toField and returns each reached
        /// node's path and GUID. Results are limited to apid and visible entries, and to CISTATE
        /// success unless includeDeletedItems is set. They are sorted by CI_URL, with sort value 0
        /// for topToBottom and 1 otherwise.
        /// </summary>
        public AppMsg.CVCentralIndexItemResp GetAllNodes(AppMsg.CVCentralIndexItemReq itemReq, string fromField, string toField, bool includeCurrentItem=false,bool topToBottom=true, bool includeDeletedItems =false)
        {
            AppMsg.CVCentralIndexItemResp resp = new AppMsg.CVCentralIndexItemResp();
            // A request that is null, has no items or has more than one item ends in
            // CustomException 1001.
            if(itemReq != null && itemReq.indexItems != null && itemReq.indexItems.Count == 1)
            {
                AppMsg.CVCentralIndexItem item = itemReq.indexItems[0];
                List<string> restrict = new List<String>();
                restrict.Add(QueryLayer.BuildQuery("APPID", this.apid.ToString()));
                restrict.Add(QueryLayer.BuildQuery("IS_VISIBLE", TRUE_STRING));
                if (!includeDeletedItems)
                {
                    restrict.Add(QueryLayer.BuildQuery("CISTATE", Constants.CI_STATE_SUCCESS_EDGE));
                }
                string restrictQuery = QueryLayer.BuildQuery(restrict);
                string crit = null;
                // The GUID is preferred; the path is used only when the GUID is blank, and when
                // both are blank the call throws CustomException 1001.
                if(!string.IsNullOrWhiteSpace(item.guid))
                {
                    crit = QueryLayer.BuildQuery("CONTENTID", item.guid);
                }
                else if(!string.IsNullOrWhiteSpace(item.itemPath))
                {
                    crit = BuildUrlQuery(item.itemPath);
                }
                else
                {
                    throw new DM2WebLib.CustomException(1001, "Either item guid or itemPath is expected in the request");
                }
                
                // The seed criterion starts the traversal, and includeCurrentItem is passed
                // straight through.
                QueryLayer.AddGraphQueryParameter(fromField, toField, crit, includeCurrentItem);

                QueryLayer.SortFields = new Dictionary<string, int>() { { "CI_URL", topToBottom ? 0 : 1 } };

                resp.indexItems = new List<DM2AppMsg.CVCentralIndexItem>();

                GResultItem parent = null;
                // BatchQuery pages through the results on the shared QueryLayer with restrictQuery
                // until Next returns null. With no hits the response carries an empty list, not
                // null.
                var batchQuery = new BatchQuery(this.QueryLayer, restrictQuery);
                while ((parent = batchQuery.Next()) != null)
                {   
                    DM2AppMsg.CVCentralIndexItem retItem = new DM2AppMsg.CVCentralIndexItem()
                    {
                        itemPath = parent.filePath,
                        guid = parent.documentId
                    };
                    resp.indexItems.Add(retItem);
                 }   
            }
            else
            {
                throw new DM2WebLib.CustomException(1001, "Atmost one index item is expected in the request");
            }
            
            return resp;
        }

        /// <summary>
        /// Returns the three clauses every stats request filters on: this apid, IS_VISIBLE "true",
        /// and CISTATE equal to Constants.CI_STATE_SUCCESS_EDGE.
        /// </summary>
        protected virtual List<string> BuildSubclientStatsReqQueries()
        {
            return new List<string>() 
            { 
                QueryLayer.BuildQuery("APPID", this.apid.ToString(), QueryOperator.AND),
                QueryLayer.BuildQuery("IS_VISIBLE", "true", QueryOperator.AND),
                QueryLayer.BuildQuery("CISTATE", Constants.CI_STATE_SUCCESS_EDGE, QueryOperator.AND)
            };
        }

        /// <summary>
        /// Registers two stats on the shared QueryLayer. ProcessSubclientStatsResp matches on
        /// exactly these field and group names, so renaming one here needs the same change there.
        /// </summary>
        protected virtual void AddSubclientStatsReq()
        {
            // Get the no. of items indexed by summing up the SIZEINKB hence obtaining the application size too

            databrowseMsg.StatsInfo sizeInKBStats = new databrowseMsg.StatsInfo()
            {
                statsField = "SIZEINKB",
                responseFields = new List<string>() 
                { 
                    "sum", 
                    "count" 
                }
            };

            // Get the number of content indexed i.e., ci status = 1 from CI_STATUS
            databrowseMsg.StatsInfo ciStatusStats = new databrowseMsg.StatsInfo()
            {
                statsField = "CI_STATUS",
                responseFields = new List<string>() 
                { 
                    "count" 
                }, 
                statsGroup = new List<databrowseMsg.StatsGroup>()
                {
                    new databrowseMsg.StatsGroup()
                    {
                        groupName = "CI_STATUS",
                        sortField = "count",
                        sortStyle = "desc"
                    }
                }
            };

            QueryLayer.AddStats(sizeInKBStats);
            QueryLayer.AddStats(ciStatusStats);
        }

        /// <summary>
        /// Copies stats from the response into scIdxStats. The SIZEINKB count and sum become the
        /// item count and application size, and the count of the CI_STATUS group item named "1"
        /// becomes noOfItemsContentIndexed. A null response or missing stats leaves scIdxStats
        /// untouched.
        /// </summary>
        protected virtual void ProcessSubclientStatsResp(DM2ContentIndexingMsg.CVSearchResp searchResp, IdxStats scIdxStats)
        {
            searchResp?.facetResults?.statsResult?.ForEach
                (
                    delegate (databrowseMsg.StatsInfo statsResult)
                    {

                        //If the statsResult is of the sizeInKB, set the no. of items indexed, and the application size                        
                        switch (statsResult?.statsField)
                        {
                            case "SIZEINKB":
                                // Missing values fall back to 0. The sum is a double and the cast
                                // truncates it, so 2048.9 gives 2048.
                                scIdxStats.noOfItemsIndexed = statsResult?.statistics?.count ?? default(Int64);
                                scIdxStats.applicationSize = (Int64)(statsResult?.statistics?.sum ?? default(double));
                                // Do not go into the statsGroup since SIZEINKB doesn't contain included group items
                                break;
                            case "CI_STATUS":
                                statsResult?.statsGroup?.ForEach
                                (
                                    delegate (databrowseMsg.StatsGroup statsGroup)
                                    {

                                        if (statsGroup.groupName == "CI_STATUS")
                                        {
                                            statsGroup?.groupItem.ForEach
                                            (
                                                delegate (databrowseMsg.GroupItem groupItem)
                                                {
                                                    // The display name is parsed with Convert.ToInt32,
                                                    // which throws on non-numeric text. Items other than
                                                    // 1 are ignored, and if none comes back,
                                                    // noOfItemsContentIndexed keeps its previous value.
                                                    if (Convert.ToInt32(groupItem.groupItemDisplayName) == 1)
                                                    {
                                                        scIdxStats.noOfItemsContentIndexed = groupItem?.statistics?.count ?? default(Int64);
                                                    }
                                                }
                                            );

                                        }
                                    }
                                );
                                break;
                            default:
                                break;
                        }
                    }
                );
        }

        /// <summary>
        /// Wrapper function that acts as an interface for sub client stats request processing. 
        /// Any changes made to the solr request or its response processing will have to be made here as well
        /// </summary>
        /// <param name="scIdxStats">The subclient index stats object that gets modified per the response obtained</param>
        public void ProcessIdxSubclientStatsReq(IdxStats scIdxStats)
        {
            // Stats must be registered on the shared QueryLayer before Execute runs the stats
            // search, and the response is read only after it.
            List<string> qCriteria = BuildSubclientStatsReqQueries();

            AddSubclientStatsReq();

            DM2ContentIndexingMsg.CVSearchResp searchResp = (DM2ContentIndexingMsg.CVSearchResp)QueryLayer.Execute(SearchType.stats, QueryLayer.BuildQuery(qCriteria));

            ProcessSubclientStatsResp(searchResp, scIdxStats);
        }

        /// <summary>
        /// The field name is virtual, and both GetLastPlayedJobId and GetArchiveFileFacetInfo read
        /// it, so an override changes both.
        /// </summary>
        protected virtual string BackupJobIdField
        {
            get
            {
                return "JOBID";
            }
        }

        /// <summary>
        /// The newest backup job played into the index for the subclient: the highest job id among
        /// its items; 0 when it has none.
        /// </summary>
        public long GetLastPlayedJobId()
        {
            // The shared QueryLayer is initialised before the job id field, its sort with value 1
            // and a single row for this apid are set.
            this.QueryLayer.Initialize();
            this.QueryLayer.Fields = new List<string> { BackupJobIdField };
            this.QueryLayer.SortFields = new Dictionary<string, int> { { BackupJobIdField, 1 } };
            DM2ContentIndexingMsg.CVSearchResp resp = this.QueryLayer.Execute(QueryLayer.BuildQuery("APPID", apid.ToString(), QueryOperator.AND), 1, 0);
            // The value is read from the hit's customProperties by exact name; any missing link or
            // unparsable text gives 0.
            string jobId = resp?.searchResult?.resultItem?.FirstOrDefault()?.customProperties?.nameValues?.FirstOrDefault(p => p.name == BackupJobIdField)?.value;
            long lastJobId;
            return long.TryParse(jobId, out lastJobId) ? lastJobId : 0;
        }
        /// <summary>
        /// Runs a facet-only search over this apid's entries with job id in the range 0 to jobId.
        /// It returns AFILEID buckets paged by offset and size, each with an IS_VISIBLE sub-facet
        /// of up to 2 values, plus the maximum AFILEOFFSET per AFILEID, paged the same way. Offset
        /// 0 with size 100 asks for the first 100 buckets; offset 100 asks for the next 100.
        /// </summary>
        public DM2ContentIndexingMsg.CVSearchResp GetArchiveFileFacetInfo(int offset, int size, long jobId)
        {
            this.QueryLayer.QueryLogger = this.AppLogger;
            this.QueryLayer.Initialize();
            this.QueryLayer.EnableJSONFacets = true;
            this.QueryLayer.EnableFacetQuery = true;
            var apidQuery = QueryLayer.BuildQuery("APPID", apid.ToString(), QueryOperator.AND);
            var jobIdQuery = QueryLayer.BuildRangeQuery(BackupJobIdField, "0", jobId.ToString());
            this.QueryLayer.AddFacet(new databrowseMsg.FacetInfo()
            {
                name = "AFILEID",
                offset = offset,
                count = size,
                advOptions = new databrowseMsg.FacetInfoAdvOptions()
                {
                    subFacets = new List<databrowseMsg.FacetInfo>()
                    {
                        new databrowseMsg.FacetInfo()
                        {
                            name = "IS_VISIBLE",
                            offset = 0,
                            count = 2
                        }
                    }
                }

            });
            // The COMMCELLNO facet, with count -1, is added only for the first page, so later
            // pages don't repeat it.
            if(offset == 0)
            {
                this.QueryLayer.AddFacet(new databrowseMsg.FacetInfo()
                {
                    name = "COMMCELLNO",
                    offset = 0,
                    count = -1
                });
            }
            
            var criteria = new List<string>() {apidQuery, jobIdQuery};

            databrowseMsg.StatsInfo statsInfo = new databrowseMsg.StatsInfo()
            {
                statsField = "AFILEOFFSET",
                responseFields = new List<string>()
                {
                    "max"
                },
                statsGroup = new List<databrowseMsg.StatsGroup>()
                {
                    new databrowseMsg.StatsGroup()
                    {
                        groupName = "AFILEID",
                        count = size,
                        offset = offset
                    }
                }
            };

            this.QueryLayer.AddStats(statsInfo);

            // Zero rows are requested because only facets and stats are used. The stats entry is
            // then removed from the shared QueryLayer so it is not sent with the next query.
            CVSearchResp searchResp = this.QueryLayer.Execute(QueryLayer.BuildQuery(criteria), 0);

            this.QueryLayer.RemoveStats(statsInfo);

            return searchResp;
        }

        /// <summary>
        /// Returns normally when the edit is allowed and throws otherwise. One query looks for any
        /// in-scope entry that fails the share-security criteria, and a single such hit raises
        /// CustomException 3024. permInput is filled in place with folder path, parent GUID and
        /// data type when these had to be looked up.
        /// </summary>
        protected void CanUserEdit(PermissionInput permInput)
        {
            // If the permType is None or if permission check is needed (or not) skip the check
            if (permInput.permType.Equals(PermissionCheckType.None) || !IsPermissionCheckNeeded())
            {
                GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteria:CanUserEdit", DM2WebLib.EVLogLevels.LVL5, "Skipping permission check as type is None or permission is not needed for the current client and user");
                return;
            }

            // Without an item GUID, only the exact Item type may run, and it finds items through
            // permInput.query; any other type without a GUID throws.
            if (String.IsNullOrEmpty(permInput.itemguid) && !permInput.permType.Equals(PermissionCheckType.Item))
            {
                throw new Exception("Permission check using query can only be done at item level ( parent or recursive type check is not supported)");
            }

            // Need to get the folder path existing in the Central Index in order to build the query for the permission check
            List<string> responseFields = new List<string>();
            responseFields.Add("CONTENTID");
            responseFields.Add("PARENT_GUID");
            responseFields.Add("FILE_FOLDER");
            responseFields.Add("DATA_TYPE");

            GResultItem item = null;
            bool continueCheck = true;
            // The item is looked up when there is no GUID, when a Parent check lacks parentguid,
            // or when a Recursive check lacks folderpath. A missing item is an error for a known
            // GUID. For a query-only input it means nothing matched, and the check is skipped.
            if (String.IsNullOrEmpty(permInput.itemguid) || (permInput.permType.HasFlag(PermissionCheckType.Parent) && String.IsNullOrEmpty(permInput.parentguid)) || (permInput.permType.HasFlag(PermissionCheckType.Recursive) && String.IsNullOrEmpty(permInput.folderpath)))
            {
                item = GetItemProperties(permInput.itemguid, responseFields, permInput.query);
                if (item == null)
                {
                    if (!String.IsNullOrEmpty(permInput.itemguid))
                    {
                        throw new Exception(String.Format("Failed to get details of item {0} to check permissions", permInput.itemguid));
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteria:CanUserEdit", DM2WebLib.EVLogLevels.LVL5, "No Item found matching the query. Skipping permission check. ");
                        continueCheck = false;
                    }
                }
                else
                {
                    permInput.folderpath = item.folderPath;
                    permInput.parentguid = item.parentGuid;
                    permInput.dataType = item.dataType;
                }
            }

            if (continueCheck)
            {
                // Now the Share browse part ...

                GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteria:CanUserEdit", DM2WebLib.EVLogLevels.LVL5, "Checking permission ....");
                string sharebrowseCheck = BuildShareSecurityCriteria(false);

                List<String> idCriteria = new List<String>();
                // Every supplied scope is ORed: the query, the item GUID, the parent GUID for a
                // Parent check, and the folder-level query for its path for a Recursive check on a
                // DATA_TYPE 4 entry. For example, item X with the Parent flag and parent P gives
                // query OR CONTENTID X OR CONTENTID P.
                if (!String.IsNullOrEmpty(permInput.query))
                {
                    idCriteria.Add(permInput.query);
                }
                if (!String.IsNullOrEmpty(permInput.itemguid))
                {
                    idCriteria.Add(QueryLayer.BuildQuery("CONTENTID", permInput.itemguid));
                }
                if (permInput.permType.HasFlag(PermissionCheckType.Parent))
                {
                    idCriteria.Add(QueryLayer.BuildQuery("CONTENTID", permInput.parentguid));
                }
                if (permInput.permType.HasFlag(PermissionCheckType.Recursive) && permInput.dataType == 4)
                {
                    idCriteria.Add(BuildFolderLevelQuery(permInput.folderpath, false));
                }

                List<String> comCriteria = new List<String>();
                // The scope is combined with the negated share-security criteria, so each hit is
                // an in-scope entry that does not match them, and totalHits above 0 means denial.
                comCriteria.Add(QueryLayer.BuildQuery(idCriteria, QueryOperator.OR));
                comCriteria.Add(QueryLayer.BuildQuery(sharebrowseCheck, QueryOperator.NOT));
                var comQuery = QueryLayer.BuildQuery(comCriteria);

                CVSearchResp checkResp = QueryLayer.Execute(comQuery);

                if (checkResp != null && checkResp.proccessingInfo != null && checkResp.proccessingInfo.totalHits > 0)
                {
                    GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteria:CanUserEdit", DM2WebLib.EVLogLevels.LVL1, "User do not have permission on [{0}] item(s) to perform this operation..", checkResp.proccessingInfo.totalHits);
                    throw new DM2WebLib.CustomException(3024, "User do not have permission to perform this operation");
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteria:CanUserEdit", DM2WebLib.EVLogLevels.LVL2, "User has permission on the item to perform this operation..");
                }
            }
        }

        /// <summary>
        /// Returns false when permissions are off for apid, or when the current user's edge-drive
        /// subclient is apid itself; otherwise returns true.
        /// </summary>
        protected bool IsPermissionCheckNeeded()
        {
            bool needed = false;

            if (!PermissionHelper.IsPermissionsEnabled(apid))
            {
                GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteria:IsPermissionCheckNeeded", DM2WebLib.EVLogLevels.LVL2, "Permission is disabled. .Skipping permission check..");
            }
            else
            {
                CvEntitiesMsg.UserEntity user;
                LogInInfo.GetLoggedInUserInfo(out user);
                // A missing user, or one with a nonpositive id that isn't the public sharing id,
                // is accepted only on a public-share URI login. Even then only a null user is
                // replaced by the public sharing user, and an existing user object keeps its id.
                // Any other login throws.
                if (user == null || (user.userId <= 0 && user.userId != DM2WebDB.dmSecurity.GetPublicSharingUserId()))
                {
                    //use Public user if the login type is URI
                    if (LogInInfo.IsPublicShareURI())
                    {
                        user = user ?? new CvEntitiesMsg.UserEntity() { userId = DM2WebDB.dmSecurity.GetPublicSharingUserId() };
                    }
                    else
                    {
                        throw new Exception("Unable to get current logged in user info. Failed to check for permissions");
                    }
                }

                if ((new DM2WebDB.dmClient()).GetEdgeDriveSubClient(user.userId) == apid)
                {
                    needed = false;
                    GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteria:IsPermissionCheckNeeded", DM2WebLib.EVLogLevels.LVL5, "User is the owner of current item. Skipping permission check... ");
                }
                else
                {
                    needed = true;
                }
            }

            return needed;
        }
    }
}
