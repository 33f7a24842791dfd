/*
 * Runs searches, lookups, soft deletes, retention and statistics queries against the Dynamic365
 * central index, on top of the shared central index search criteria. Before a search runs, it
 * completes the returned field list, picks a routing key from the object type filter, and then
 * lets the base class build the query; afterwards it fills in display names for the entity and
 * instance GUIDs found in results and facets. Display name filters go the other way: names are
 * resolved to GUIDs by paged sub-searches run on fresh instances of this class, whose requests
 * copy the caller's application id, user, collapse, backup time and indexing state settings.
 * GUID-to-name maps are cached under a key of field, application id and to-time, and that cache is
 * cleared whenever an entity or instance routing key is set. Deletes become one batched atomic
 * update, and the stats methods add per-instance or per-entity size and count aggregates over the
 * latest version of item objects.
 */
using System;
using com.pelvevel.biz.legacy;
using System.Collections.Generic;
using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2WebLib.Utils;
using DM2WebLib.CentralIndexer;
using System.Text;
using AppMsg;
using NameValueMap = AppMsg.NameValueMap;
using Pelvevel.InfoRetrieval;
using IRBooleanOperator = DM2ContentIndexingMsg.IRBooleanOperator;
using SolrSearch;
using DM2WebLib.DM2Cache;
using System.Linq;
using DM2WebLib.CustomGen;
using databrowseMsg;
using IdxMetadataMsg;
using UserInfo = DM2ContentIndexingMsg.UserInfo;

namespace com.pelvevel.biz.search
{
    using Constants = Pelvevel.InfoRetrieval.Constants;
    using DataTypeEnum = Pelvevel.InfoRetrieval.Constants.DataTypeEnum;
    public class Dynamic365IndexSearchCriteria : CentralIndexSearchCriteriaPITVersions
    {
        /// <summary>
        /// Logger application name handed back by the LoggerAppName override below.
        /// </summary>
        public static readonly string DYNAMIIC_INDEX_LOGGER_APP = "Dynamic365IndexOps";

        /// <summary>
        /// PerformAdditionalSearch uses this constructor to build a sub-criteria bound to the same
        /// application id and CI server list as the outer search.
        /// </summary>
        public Dynamic365IndexSearchCriteria(int apid, List<CIServer> listOfCIServer) : base(apid, listOfCIServer)
        {
        }

        public Dynamic365IndexSearchCriteria()
        {
        }

        protected override string LoggerAppName => DYNAMIIC_INDEX_LOGGER_APP;

        protected internal override QueryLayerType GetQueryLayerType()
        {
            return QueryLayerType.CVDAPP_D365_INDEX_COLLECTIONNAME;
        }

        /// <summary>
        /// Custom properties are adjusted on insert only when the request names an index core type;
        /// a core type of CV_INDEX_NONE skips the adjustment.
        /// </summary>
        protected override bool ShouldAdjustCustomPropertiesForInsert(CVCentralIndexItemReq req)
        {
            return req.indexingOptions.coreType != IndexCoreType.CV_INDEX_NONE;
        }

        protected override StringBuilder GetCloudRoutingKey()
        {
            // No routing key used for Dynamic365 index
            return null;
        }

        /// <summary>
        /// Searches are scoped by indexRoutingKey, which SetIndexRoutingKey fills from the
        /// request's filters; while it is unset this returns null, as GetCloudRoutingKey always
        /// does.
        /// </summary>
        protected override StringBuilder GetCloudRoutingKeyForSearch()
        {
            if (indexRoutingKey == null)
            {
                return null;
            }
            return new StringBuilder(indexRoutingKey);
        }

        /// <summary>
        /// Ages items out with a single delete query; for a data aging request the safety check
        /// flag is cleared first, so it is already off when BuildDataAgingQuery and
        /// SubmitDeleteQuery run. A null req leaves the flag as it is and is handed to
        /// BuildDataAgingQuery unchanged.
        /// </summary>
        protected override void PerformDataAgingOperation(CVCentralIndexItemReq req)
        {
            if (req != null && req.opType == IndexOperationType.CVIDX_DATA_AGING_TYPE)
            {
                needSafetyCheckForDataAging = false;
            }
            string query = BuildDataAgingQuery(req);
            CVSearchResp resp = SubmitDeleteQuery(query);
            // Both counts come from the delete response and fall back to 0 when the response or
            // its processing info is null; the full query text is logged only at the more verbose
            // level 5.
            AppLogger.DebugLvl("Dynamic356IndexSearchCriteira:PerformDataAgingOperation", 1, string.Format("Successfully aged [{0}] items out of [{1}] from Dynamic365 index in the context of DataAging operation",
                resp?.proccessingInfo?.updatedRows ?? 0, resp?.proccessingInfo?.totalHits ?? 0));
            AppLogger.DebugLvl("Dynamic356IndexSearchCriteira:PerformDataAgingOperation", 5, $"Aged items query [{query}]");
        }

        /// <summary>
        /// Index lookup fields, which GetGroupType assigns to the entity and instance display
        /// names, become a criterion on GUIDs resolved from those names; every other group type
        /// keeps the base handling.
        /// </summary>
        protected override string BuildSpecialCriteria(GroupType type, FieldValue field, QueryOperator interFieldOp = QueryOperator.DEFAULT)
        {
            if (type == GroupType.IndexLookup)
            {
                return BuildCriteriaObjectGuidByName(field);
            }
            return base.BuildSpecialCriteria(type, field, interFieldOp);
        }

        /// <summary>
        /// Classifies filter fields: entity, D365_ID and instance ids are GUID fields, while entity
        /// and instance display names need a name-to-GUID lookup through BuildSpecialCriteria; any
        /// other field is classified by the base class.
        /// </summary>
        protected override GroupType GetGroupType(string fieldName)
        {
            GroupType type = GroupType.Default;
            switch (fieldName)
            {
                case Constants.DYNAMIC365_ENTITY_ID:
                case "D365_ID":
                case Constants.DYNAMIC365_INSTANCE_ID:
                    type = GroupType.GUID;
                    break;
                case Constants.DYNAMIC365_ENTITY_DISPLAY_NAME:
                case Constants.DYNAMIC365_INSTANCE_DISPLAY_NAME:
                    type = GroupType.IndexLookup;
                    break;
                default:
                    type = base.GetGroupType(fieldName);
                    break;
            }
            return type;
        }

        /// <summary>
        /// Both keys come from GetIndexLookupCacheKey, so they match the keys under which
        /// GetDisplayNames stores the entity and instance maps for the current application id and
        /// to-time.
        /// </summary>
        protected void ClearIndexLookupCache()
        {
            // Clear the caches for Entity Display Name => Entity Id lookup and Instance Display Name => Instance Id lookup, because Routing Key has changed.
            // Could have avoided this step if we have many segregated caches with respect to differnet routing keys, but we don't have such data in cache key as of now
            CacheImpl.Remove(GetIndexLookupCacheKey(Constants.DYNAMIC365_ENTITY_ID), CacheImpl.CacheEntity.BrowseQuery);
            CacheImpl.Remove(GetIndexLookupCacheKey(Constants.DYNAMIC365_INSTANCE_ID), CacheImpl.CacheEntity.BrowseQuery);
        }

        /// <summary>
        /// Chooses indexRoutingKey from the request's object type filter, and only when that filter
        /// holds exactly one value that parses as an integer; with no filter, several values or a
        /// non-numeric value, the key keeps whatever value it already had.
        /// </summary>
        protected void SetIndexRoutingKey()
        {
            List<string> objTypes = CustomExtensionCommon.GetFilterValues(searchRequest, Constants.DYNAMIC365_OBJECT_TYPE);
            if (objTypes?.Count == 1 && int.TryParse(objTypes[0], out int objType))
            {
                switch (objType)
                {
                    case (int)Dynamic365ObjectType.DYNAMIC365_OBJECTTYPE_ENTITY:
                    case (int)Dynamic365ObjectType.DYNAMIC365_OBJECTTYPE_INSTANCE:
                        {
                            // Empty GUID is the routing key for all instance and entity objects
                            indexRoutingKey = Guid.Empty.ToString().Replace('-', 'x');
                            ClearIndexLookupCache();
                            break;
                        }
                    // Backup task and unrecognised object types return without touching the
                    // routing key or the lookup cache.
                    case (int)Dynamic365ObjectType.DYNAMIC365_OBJECTTYPE_INSTANCEBACKUPTASK:
                        return;
                    case (int)Dynamic365ObjectType.DYNAMIC365_OBJECTTYPE_ITEM:
                        {
                            // Below the Parent GUID is the routing key
                            List<string> parentGuids = CustomExtensionCommon.GetFilterValues(searchRequest, Constants.DYNAMIC365_OBJECT_TYPE_PARENT_GUID);
                            // An item search is routed by its parent GUID only when exactly one
                            // parent GUID filter value is given; otherwise the key is left
                            // unchanged.
                            if (parentGuids?.Count == 1)
                            {
                                indexRoutingKey = parentGuids[0];
                            }
                            break;
                        }
                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// After the base preparation, each requested display name field pulls its id field into
        /// the returned field list, so GetEntityIdsFromResponse and GetInstanceIdsFromResponse find
        /// the GUIDs to translate. An id already listed is not added twice, and with no explicit
        /// field list nothing changes.
        /// </summary>
        protected override void PrepareSearchRequest()
        {
            base.PrepareSearchRequest();
            if(QueryLayer.Fields?.Count > 0)
            {
                if (QueryLayer.Fields.Any(f => string.Equals(f, Constants.DYNAMIC365_ENTITY_DISPLAY_NAME)))
                {
                    if(!QueryLayer.Fields.Any(f => string.Equals(f, Constants.DYNAMIC365_ENTITY_ID)))
                    {
                        QueryLayer.Fields.Add(Constants.DYNAMIC365_ENTITY_ID);
                    }
                }

                if (QueryLayer.Fields.Any(f => string.Equals(f, Constants.DYNAMIC365_INSTANCE_DISPLAY_NAME)))
                {
                    if (!QueryLayer.Fields.Any(f => string.Equals(f, Constants.DYNAMIC365_INSTANCE_ID)))
                    {
                        QueryLayer.Fields.Add(Constants.DYNAMIC365_INSTANCE_ID);
                    }
                }
            }
        }

        /// <summary>
        /// The base search runs first, then the response is post-processed so that display names
        /// are filled in before the caller reads it.
        /// </summary>
        public override void InitiateSearch()
        {
            base.InitiateSearch();
            PostProcessResponse();
        }

        /// <summary>
        /// Order matters: the field list is completed before the routing key is read from the
        /// request filters, and both happen before the base class builds the query; the
        /// show-only-deleted query is added only when that flag is set.
        /// </summary>
        protected override string InitiateSearchQuery()
        {
            PrepareSearchRequest();
            SetIndexRoutingKey();
            if (this.showonlyDeleted)
            {
                this.BuildShowOnlyDeletedItemsQuery();
            }
            // Now execute the query scoped with routing key. The below base class constructs query based on routing key
            return base.InitiateSearchQuery();
        }

        /// <summary>
        /// Entity names are resolved before instance names; each step catches and logs its own
        /// failure, so a failed lookup leaves GUIDs without names instead of failing the search.
        /// </summary>
        protected override void PostProcessResponse()
        {
            base.PostProcessResponse();
            ProcessEntityDisplayNamesInResponse();
            ProcessInstanceDisplayNamesInResponse();
        }

        /// <summary>
        /// Collects entity GUIDs from two places: the names of the entity id facet's values, and,
        /// when entity display names were requested, the entityId of each result item. The list may
        /// hold nulls, empty strings and duplicates; ProcessEntityDisplayNamesInResponse skips the
        /// lookup when no entry is non-empty.
        /// </summary>
        protected IEnumerable<string> GetEntityIdsFromResponse()
        {
            List<string> guids = new List<string>();
            int index = searchResponse?.facetResults?.facetResult?.FindIndex(facet => string.Equals(facet.name, Constants.DYNAMIC365_ENTITY_ID)) ?? -1;
            if(index != -1)
            {
                guids.AddSafeRange(searchResponse.facetResults.facetResult[index].stringParameter.Select(sp => sp.name));
            }
            if(QueryLayer.Fields.Any(f => string.Equals(f, Constants.DYNAMIC365_ENTITY_DISPLAY_NAME)))
            {
                guids.AddSafeRange(searchResponse?.searchResult?.resultItem?.Select(item => item.appSpecific?.d365Item?.entityId));
            }
            return guids;
        }

        /// <summary>
        /// Same collection as GetEntityIdsFromResponse, taken from the instance id facet and from
        /// each result item's instanceId.
        /// </summary>
        protected IEnumerable<string> GetInstanceIdsFromResponse()
        {
            List<string> guids = new List<string>();
            int index = searchResponse?.facetResults?.facetResult?.FindIndex(facet => string.Equals(facet.name, Constants.DYNAMIC365_INSTANCE_ID)) ?? -1;
            if (index != -1)
            {
                guids.AddSafeRange(searchResponse.facetResults.facetResult[index].stringParameter.Select(sp => sp.name));
            }

            if (QueryLayer.Fields.Any(f => string.Equals(f, Constants.DYNAMIC365_INSTANCE_DISPLAY_NAME)))
            {
                guids.AddSafeRange(searchResponse?.searchResult?.resultItem.Select(item => item.appSpecific?.d365Item?.instanceId));
            }

            return guids;
        }

        /// <summary>
        /// Sets displayName on each value of the facet at index whose name is a key in guidNameMap;
        /// values with an empty name or no match keep their current display name. For example, a
        /// facet value g1 with the map {g1 → Sales} gets the display name Sales.
        /// </summary>
        protected void SetFacetDisplayNameFromMap(Dictionary<string, string> guidNameMap, int index)
        {
            if (index <= searchResponse?.facetResults?.facetResult.Count && index != -1)
            {
                searchResponse?.facetResults?.facetResult[index]?.stringParameter?.ForEach(result =>
                {
                    if (!string.IsNullOrEmpty(result.name) && guidNameMap.TryGetValue(result.name, out string displayName))
                    {
                        result.displayName = displayName;
                    }
                });
            }
        }

        /// <summary>
        /// Fills entityDisplayName on result items and the display names of the entity id facet
        /// from one GUID-to-name map built by GetDisplayNames. Items whose entityId is empty or
        /// missing from the map are left as they are, and an empty or null map skips both updates.
        /// </summary>
        protected void ProcessEntityDisplayNamesInResponse()
        {
            try
            {
                // Get all entity guids from the main query result (facet and results)
                IEnumerable<string> entityIds = this.GetEntityIdsFromResponse();
                if (entityIds != null)
                {
                    // Retrieve the displayname for each entity guid via a secondary Solr query
                    bool anyNonEmpty = entityIds.Any(id => !string.IsNullOrEmpty(id)); // Avoid wild card search response if entity id is empty
                    if (anyNonEmpty)
                    {
                        Dictionary<string, string> entityGuidNameMap = this.GetDisplayNames(entityIds, Constants.DYNAMIC365_ENTITY_ID);
                        if (entityGuidNameMap?.Count > 0)
                        {
                            searchResponse?.searchResult?.resultItem?.ForEach(item =>
                            {
                                if (!string.IsNullOrEmpty(item.appSpecific?.d365Item?.entityId) &&
                                    entityGuidNameMap.TryGetValue(item.appSpecific.d365Item.entityId, out string entityDisplayName))
                                {
                                    item.appSpecific.d365Item.entityDisplayName = entityDisplayName;
                                }
                            });
                            // Update displayNames in the facet response
                            int index = searchResponse?.facetResults?.facetResult?.FindIndex(facet => string.Equals(facet.name, Constants.DYNAMIC365_ENTITY_ID)) ?? -1;
                            if (index != -1)
                            {
                                this.SetFacetDisplayNameFromMap(entityGuidNameMap, index);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.logException("Dynamic365IndexSearchCriteria:ProcessEntityDisplayNamesInResponse", e);
            }
        }

        /// <summary>
        /// Mirrors ProcessEntityDisplayNamesInResponse for instance GUIDs, filling
        /// instanceDisplayName on result items and the display names of the instance id facet.
        /// </summary>
        protected void ProcessInstanceDisplayNamesInResponse()
        {
            try
            {
                // Get all instance guids from the main query result (facet and results)
                IEnumerable<string> instanceIds = this.GetInstanceIdsFromResponse();
                if (instanceIds != null)
                {
                    // Retrieve the displayname for each instance guid via a secondary Solr query
                    bool anyNonEmpty = instanceIds.Any(id => !string.IsNullOrEmpty(id));  // Avoid wild card search response if Instance id is empty
                    if (anyNonEmpty)
                    {
                        Dictionary<string, string> instnaceGuidNameMap = this.GetDisplayNames(instanceIds, Constants.DYNAMIC365_INSTANCE_ID);
                        if (instnaceGuidNameMap?.Count > 0)
                        {
                            searchResponse?.searchResult?.resultItem?.ForEach(item =>
                            {
                                if (!string.IsNullOrEmpty(item.appSpecific?.d365Item?.instanceId) &&
                                    instnaceGuidNameMap.TryGetValue(item.appSpecific.d365Item.instanceId, out string instanceDisplayName))
                                {
                                    item.appSpecific.d365Item.instanceDisplayName = instanceDisplayName;
                                }
                            });
                            // Update displayNames in the facet response
                            int index = searchResponse?.facetResults?.facetResult?.FindIndex(facet => string.Equals(facet.name, Constants.DYNAMIC365_INSTANCE_ID)) ?? -1;
                            if (index != -1)
                            {
                                this.SetFacetDisplayNameFromMap(instnaceGuidNameMap, index);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.logException("Dynamic365IndexSearchCriteria:ProcessInstanceDisplayNamesInResponse", e);
            }
        }

        /// <summary>
        /// Cache key for a GUID-to-name map: field name, application id and the search's to-time,
        /// with 0 when no to-time is set. For apid 12 and no to-time the key ends in _12_0, so
        /// searches with different to-times keep separate maps.
        /// </summary>
        protected string GetIndexLookupCacheKey(string fieldName)
        {
            return $"{fieldName}_{apid}_{GetToTimeRange() ?? 0}";
        }

        /// <summary>
        /// Only entity and instance id fields are translated; any other field returns null. The
        /// cache is given GetDisplayNamesOfObjectGuids as the query to run for the GUIDs, together
        /// with the field name and the key from GetIndexLookupCacheKey.
        /// </summary>
        protected Dictionary<string, string> GetDisplayNames(IEnumerable<string> guids, string fieldName)
        {
            switch (fieldName)
            {
                case Constants.DYNAMIC365_ENTITY_ID:
                case Constants.DYNAMIC365_INSTANCE_ID:
                {
                    StringToStringIndexLookupCache cache = new StringToStringIndexLookupCache(GetDisplayNamesOfObjectGuids);
                    return cache.QueryIndexWithCaching(guids, fieldName, GetIndexLookupCacheKey(fieldName));
                }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Looks the GUIDs up as object GUIDs of entity or instance objects, chosen by fieldName,
        /// and maps each returned cvObjectGuid to its d365Item display name; a GUID returned twice
        /// keeps the last name seen. With no non-empty GUID no search runs, and on an exception the
        /// map built so far is returned after logging.
        /// </summary>
        protected Dictionary<string, string> GetDisplayNamesOfObjectGuids(string fieldName, IEnumerable<string> guids)
        {
            Dictionary<string, string> objGuidsToDisplayName = new Dictionary<string, string>();
            try
            {
                CVSearchReq reqForGUIDToDispNameSearch = PrepareReqForGUIDToDispNameSearch(fieldName, Constants.CV_OBJECT_GUID, guids.ToList());
                if (reqForGUIDToDispNameSearch != null)
                {
                    CVSearchResp searchResp = PerformAdditionalSearch(reqForGUIDToDispNameSearch);
                    searchResp?.searchResult?.resultItem?.ForEach((item) =>
                    {
                        objGuidsToDisplayName[item.cvObjectGuid] = item.appSpecific.d365Item.displayName;
                    });
                }
            }
            catch (Exception e)
            {
                Logger.logException("Dynamic365IndexSearchCriteria:GetObjectGuidsOfNames", e);
            }
            return objGuidsToDisplayName;
        }

        /// <summary>
        /// Builds a bare sub-request that shares the outer search's mode, application id, CI server
        /// list and user name and GUID, so sub-queries are limited in the same way as the main one.
        /// It expects searchRequest, its server list and its user information to be set. The single
        /// file filter group joins its filters with AND.
        /// </summary>
        protected CVSearchReq CreateNewCVSearchReqForSubQueries()
        {
            CVSearchReq subReq = new CVSearchReq()
            {
                mode = this.searchRequest.mode,
                advSearchGrp = new CvAdvancedSearchGroup()
                {
                    galaxyFilter = new List<CVGalaxySecurityGroup>()
                    {
                        new CVGalaxySecurityGroup()
                        {
                            appIdList = new List<int>()
                            {
                                apid
                            }
                        }
                    },
                    fileFilter = new List<CVSearchGroup>()
                    {
                        new CVSearchGroup()
                        {
                            filter = new CVSearchFilter()
                            {
                                interFilterOP = IRBooleanOperator.IR_AND
                            }
                        }
                    }
                },
                searchProcessingInfo = new SearchProcessingInfo()
                {
                    queryParams = new List<SearchParameters>()
                },
                listOfCIServer = this.searchRequest.listOfCIServer.ToList(),
                userInformation = new UserInfo()
                {
                    userName = this.searchRequest.userInformation.userName,
                    userGuid = this.searchRequest.userInformation.userGuid
                }
            };

            // Of the outer query parameters only the collapse field and collapse sort are carried
            // over, so sub-queries collapse results the same way; a missing parameter list copies
            // nothing.
            foreach (SearchParameters param in this.searchRequest.searchProcessingInfo?.queryParams ?? new List<SearchParameters>())
            {
                if (param.param == Constants.QUERY_PARAM_COLLAPSE_FIELD || param.param == Constants.QUERY_PARAM_COLLAPSE_SORT)
                {
                    subReq.searchProcessingInfo.queryParams.Add(new SearchParameters()
                    {
                        param = param.param,
                        value = param.value
                    });
                }
            }

            // The backup time and indexing state filters of the outer request are added to the
            // sub-request when present, keeping lookups within the same time range and indexing
            // states.
            FieldValue backupTimeFilter = CustomExtensionCommon.GetFieldValue(this.searchRequest, CatalogConstants.BACKUPTIME)?.Clone();
            if (backupTimeFilter != null)
            {
                CustomExtensionCommon.AddFieldValueToFileFilter(subReq, backupTimeFilter);
            }

            FieldValue indexingStatusFilter = CustomExtensionCommon.GetFieldValue(this.searchRequest, CatalogConstants.CI_STATE_FIELD)?.Clone();
            if (indexingStatusFilter != null)
            {
                CustomExtensionCommon.AddFieldValueToFileFilter(subReq, indexingStatusFilter);
            }

            return subReq;
        }

        /// <summary>
        /// Builds the GUID-to-name sub-request, or returns null when guids is null or holds only
        /// null or empty values. It asks for 1000 results per page, returns only the object GUID
        /// and display name fields, and filters on the Dynamic365 data type and the non-empty GUIDs
        /// in lookupFieldName.
        /// </summary>
        protected CVSearchReq PrepareReqForGUIDToDispNameSearch(string fieldName, string lookupFieldName, List<string> guids)
        {
            CVSearchReq subReq = null;
            if (guids != null && guids.Any(g => !string.IsNullOrEmpty(g)))
            {
                List<string> responseColoumList = new List<string>()
                {
                    Constants.CV_OBJECT_GUID,
                    Constants.DYNAMIC365_DISPLAY_NAME,
                };

                subReq = this.CreateNewCVSearchReqForSubQueries();
                subReq.searchProcessingInfo = subReq.searchProcessingInfo ?? new SearchProcessingInfo();
                subReq.searchProcessingInfo.pageSize = 1000;

                // Set the fields we need from Solr response
                string responseFieldListStr = string.Join(Constants.COMMA, responseColoumList);
                CustomExtensionCommon.AddQueryParam(subReq, Constants.QUERY_PARAM_RESPONSE_FIELD_LIST, responseFieldListStr);

                // Set filter by data type
                CustomExtensionCommon.AddFieldToFileFilter(subReq, Constants.DATA_TYPE,
                    new List<string>() { ((int)DataTypeEnum.DataTypeDynamic365).ToString() }, IRBooleanOperator.IR_OR);

                // Set the lookup field name and value
                CustomExtensionCommon.AddFieldToFileFilter(subReq, lookupFieldName, guids.Where(g => !string.IsNullOrEmpty(g)).ToList(), IRBooleanOperator.IR_OR);

                // Set the display name filter to pull only entity or instance objects
                D365ObjectType objTypeToPull = D365ObjectType.DYNAMIC365_OBJECTTYPE_NONE;
                switch (fieldName)
                {
                    case Constants.DYNAMIC365_ENTITY_ID:
                        objTypeToPull = D365ObjectType.DYNAMIC365_OBJECTTYPE_ENTITY;
                        break;
                    case Constants.DYNAMIC365_INSTANCE_ID:
                        objTypeToPull = D365ObjectType.DYNAMIC365_OBJECTTYPE_INSTANCE;
                        break;
                }

                // Any fieldName other than the entity or instance id leaves the type at NONE, and
                // then no object type filter is added.
                if (objTypeToPull != D365ObjectType.DYNAMIC365_OBJECTTYPE_NONE)
                {
                    CustomExtensionCommon.AddFieldToFileFilter(subReq, Constants.DYNAMIC365_OBJECT_TYPE, 
                        new List<string>() { ((int)objTypeToPull).ToString() }, IRBooleanOperator.IR_OR);
                }
            }
            return subReq;
        }

        /// <summary>
        /// Turns a display name filter into a query on ids: the names are resolved to object GUIDs
        /// and matched on the entity or instance id field. When no GUID is found, the original
        /// names are matched on the entity or instance unique name field instead. For example, an
        /// entity display name filter Sales resolving to g1 and g2 gives a query on the entity id
        /// field for g1 and g2, joined by the filter's intra-field operator. A null field or one
        /// with no values gives a null query.
        /// </summary>
        protected string BuildCriteriaObjectGuidByName(FieldValue field)
        {
            string query = null;
            if (field != null && field.fieldValues?.values?.Count > 0)
            {
                List<string> values = null;
                values = GetObjectGuidsOfNames(field);
                string lookupFieldName = null;
                if (values == null || values.Count == 0)
                {
                    AppLogger.DebugLvl("Dynamic365IndexSearchCriteria:BuildCriteriaObjectGuidByName", 1, $"Unable to find object guids of names [{string.Join(Constants.COMMA, field.fieldValues.values)}]. Search will be done with uniqueName instead");
                    values = field.fieldValues.values;
                    switch (field.field)
                    {
                        case Constants.DYNAMIC365_ENTITY_DISPLAY_NAME:
                            lookupFieldName = Constants.DYNAMIC365_ENTITY_NAME;
                            break;
                        case Constants.DYNAMIC365_INSTANCE_DISPLAY_NAME:
                            lookupFieldName = Constants.DYNAMIC365_INSTANCE_NAME;
                            break;
                    }
                }
                else {
                    switch (field.field)
                    {
                        case Constants.DYNAMIC365_ENTITY_DISPLAY_NAME:
                            lookupFieldName = Constants.DYNAMIC365_ENTITY_ID;
                            break;
                        case Constants.DYNAMIC365_INSTANCE_DISPLAY_NAME:
                            lookupFieldName = Constants.DYNAMIC365_INSTANCE_ID;
                            break;
                    }
                }
                query = QueryLayer.BuildQuery(lookupFieldName, values, ConvertIROperatorToQueryOperator(field.intraFieldOp), false, false);
            }
            return query;
        }

        /// <summary>
        /// Returns the cvObjectGuid of every item the name lookup finds across all pages; the
        /// result is null when the search throws or returns no result list, and empty when nothing
        /// matches.
        /// </summary>
        protected List<string> GetObjectGuidsOfNames(FieldValue fieldValue)
        {
            List<string> guids = null;
            try
            {
                CVSearchReq subReq = PrepareReqForDispNameToGUIDSearch(fieldValue);
                CVSearchResp subResp = PerformAdditionalSearch(subReq);
                // Extract just the guids of the member filesystem objects
                guids = subResp?.searchResult?.resultItem?.Select(item =>
                {
                    return item.cvObjectGuid;
                }).ToList();
            }
            catch (Exception e)
            {
                Logger.logException("Dynamic365IndexSearchCriteria:GetObjectGuidsOfNames", e);
            }
            return guids;
        }

        /// <summary>
        /// Runs req page by page on a new instance of this class bound to the same application id
        /// and server list, and gathers all result items into one response. The first round
        /// initializes the sub-criteria with req, and later rounds only reset its query layer.
        /// Paging stops on an empty page or once the items seen reach totalHits. For example, with
        /// 2500 hits and a page size of 1000, pages of 1000, 1000 and 500 are read and the loop
        /// ends at 2500.
        /// </summary>
        protected CVSearchResp PerformAdditionalSearch(CVSearchReq req)
        {
            // Clone of member SearchCriteria
            Dynamic365IndexSearchCriteria subcriteria = new Dynamic365IndexSearchCriteria(apid, searchRequest?.listOfCIServer);
            // Only result items are gathered; the returned processing info is a new, empty object,
            // so callers get no totals from it.
            CVSearchResp subResp = new CVSearchResp()
            {
                proccessingInfo = new GProcessingInfo(),
                searchResult = new GResultItems()
                {
                    resultItem = new List<GResultItem>()
                }
            };

            // Iterate over pagination
            int processed = 0;
            do
            {
                if(processed == 0)
                {
                    subcriteria.init(req);
                }
                else
                {
                    subcriteria.ReInitialize();
                }

                // Set the filesystem index search
                subcriteria.InitiateSearch();
                processed += subcriteria.SearchResponse?.searchResult?.resultItem?.Count ?? 0;
                // req must carry searchProcessingInfo, which both sub-request builders in this
                // class set; the offset advances by one page per round, so the caller's request
                // ends up positioned past the last page read.
                req.searchProcessingInfo.resultOffset += req.searchProcessingInfo.pageSize;

                // Fetch the list of CVObjectGuids for the given list of the item guids
                subResp.searchResult.resultItem.AddSafeRange(subcriteria.SearchResponse?.searchResult?.resultItem);

            } while ((subcriteria.SearchResponse?.searchResult?.resultItem?.Count ?? 0) > 0 &&
                    (subcriteria.SearchResponse?.proccessingInfo?.totalHits ?? 0) > processed);

            return subResp;
        }

        /// <summary>
        /// Builds the name-to-GUID sub-request for a display name filter: 1000 results per page,
        /// only the object GUID and display name fields returned, the Dynamic365 data type, an OR
        /// match of the names against both the display name and the name field, and the object type
        /// that fits the filter's field. fieldValue must not be null.
        /// </summary>
        protected CVSearchReq PrepareReqForDispNameToGUIDSearch(FieldValue fieldValue)
        {
            List<string> responseColoumList = new List<string>()
            {
                Constants.CV_OBJECT_GUID,
                Constants.DYNAMIC365_DISPLAY_NAME,
            };
            CVSearchReq subReq = this.CreateNewCVSearchReqForSubQueries();
            subReq.searchProcessingInfo = subReq.searchProcessingInfo ?? new SearchProcessingInfo();
            subReq.searchProcessingInfo.pageSize = 1000;

            // Set the fields we need from Solr response
            string responseFieldListStr = string.Join(Constants.COMMA, responseColoumList);
            CustomExtensionCommon.AddQueryParam(subReq, Constants.QUERY_PARAM_RESPONSE_FIELD_LIST, responseFieldListStr);

            // Entity DisplayName can be translated to Entity Guids across all instances, but not the Instance DisplayName
            // (Instance Names are possibly similar across Organizations). So we need to filter based on Instance GUID
            if (fieldValue.field == Constants.DYNAMIC365_ENTITY_DISPLAY_NAME)
            {
                FieldValue fieldFilter = CustomExtensionCommon.GetFieldValue(this.searchRequest, Constants.DYNAMIC365_INSTANCE_DISPLAY_NAME)?.Clone();
                if (fieldFilter != null)
                {
                    List<string> values = GetObjectGuidsOfNames(fieldFilter);
                    // Set the lookup field name and value
                    CustomExtensionCommon.AddFieldToFileFilter(subReq, Constants.DYNAMIC365_INSTANCE_ID, values, IRBooleanOperator.IR_OR);
                }

                fieldFilter = CustomExtensionCommon.GetFieldValue(this.searchRequest, Constants.DYNAMIC365_INSTANCE_ID)?.Clone();
                if (fieldFilter != null)
                {
                    CustomExtensionCommon.AddFieldValueToFileFilter(subReq, fieldFilter);
                }
            }

            // Set filter by data type
            CustomExtensionCommon.AddFieldToFileFilter(subReq, Constants.DATA_TYPE,
                new List<string>() { ((int)DataTypeEnum.DataTypeDynamic365).ToString() }, IRBooleanOperator.IR_OR);

            // Set the lookup field name and value.
            // This can't be applied directly in the file filter, because it will be AND (rather than OR) condition when translated to Solr query.
            // Hence apply them in a advsearch condition group with the condition operator of OR.
            subReq.advSearchGrp.cvSearchCondition = new CVSearchCondition();
            // Both filters share the same fieldValues, so a name matches an object through either
            // its display name or its name.
            subReq.advSearchGrp.cvSearchCondition.conditions = new List<CVSearchCondition>()
                {
                    new CVSearchCondition()
                    {
                        filters = new List<FieldValue>()
                        {
                            new FieldValue()
                            {
                                field = Constants.DYNAMIC365_DISPLAY_NAME,
                                fieldValues = fieldValue.fieldValues,
                                intraFieldOp = IRBooleanOperator.IR_OR
                            },
                            new FieldValue()
                            {
                                field = Constants.DYNAMIC365_NAME,
                                fieldValues = fieldValue.fieldValues,
                                intraFieldOp = IRBooleanOperator.IR_OR
                            }
                        },
                        conditionOP = IRBooleanOperator.IR_OR
                    }
                };

            // Set the display name filter to pull only entity or instance objects
            D365ObjectType objTypeToPull = D365ObjectType.DYNAMIC365_OBJECTTYPE_NONE;
            switch(fieldValue.field)
            {
                case Constants.DYNAMIC365_ENTITY_DISPLAY_NAME:
                    objTypeToPull = D365ObjectType.DYNAMIC365_OBJECTTYPE_ENTITY;
                    break;
                case Constants.DYNAMIC365_INSTANCE_DISPLAY_NAME:
                    objTypeToPull = D365ObjectType.DYNAMIC365_OBJECTTYPE_INSTANCE;
                    break;
            }

            // Only entity and instance display name fields set an object type; any other field
            // adds no object type filter.
            if(objTypeToPull != D365ObjectType.DYNAMIC365_OBJECTTYPE_NONE)
            {
                CustomExtensionCommon.AddFieldToFileFilter(subReq, Constants.DYNAMIC365_OBJECT_TYPE,
                    new List<string>() { ((int)objTypeToPull).ToString() }, IRBooleanOperator.IR_OR);
            }

            return subReq;
        }

        /// <summary>
        /// Soft-deletes items: each one becomes an atomic update that sets the indexing state to
        /// soft deleted and records the deletion time, and all updates go out in one request,
        /// committed unless req.noCommit is set. An item is matched by its guid on CONTENTID, or,
        /// when it has no guid, by a query built from its old properties. Because the submit comes
        /// after the loop, an exception for any item means nothing in the request is updated.
        /// </summary>
        public override void DeleteItems(CVCentralIndexItemReq req)
        {
            List<string> guids = new List<string>();
            HashSet<string> updateQueries = new HashSet<string>();
            var atomicUpdateQuery = string.Empty;
            foreach (CVCentralIndexItem indexItem in req.indexItems)
            {
                var matchQuery = string.Empty;
                List<string> queryList = new List<string>();
                // An item with neither a guid nor old properties aborts the whole request with an
                // exception.
                if (string.IsNullOrWhiteSpace(indexItem.guid))
                {
                    // We may not be able to identify item without a guid
                    if (indexItem.oldProperties == null || indexItem.oldProperties.nameValues == null || indexItem.oldProperties.nameValues.Count == 0)
                        throw new Exception("GUID and old propertis are missing");

                    queryList.Add(BuildMatchQueryFromOldProperties(indexItem.oldProperties));
                }
                // if its a different guid we will need to limit ourselves only to that CONTENTID 2 deletes of the same guid need not be queued
                else if (!guids.Contains(indexItem.guid))
                {
                    queryList.Add(QueryLayer.BuildQuery(CentralIndexConstants.CONTENTID, indexItem.guid, QueryOperator.IN));
                    guids.Add(indexItem.guid);
                }
                else
                {
                    // A guid already queued in this request is logged and skipped, so only the
                    // first item with that guid is updated; items without a guid are never
                    // deduplicated.
                    GlobalInitializer.getLogger().DebugLvl("Dynamic365IndexSearchCriteria:DeleteItems", 2, "Ignoring this item [{0}] as same guid has already been added", indexItem.guid);
                    continue;
                }

                if (queryList.Count == 0)
                    throw new Exception("Matching query is missing");

                matchQuery = QueryLayer.BuildQuery(queryList, QueryOperator.AND);

                List<string> fieldsToUpdate = new List<string>();
                // The soft delete state and deletion time are added to the item before its custom
                // properties are turned into field updates.
                CentralIndexHelper.addProp(indexItem, CatalogConstants.CI_STATE_FIELD, Constants.CI_STATE_SOFT_DELETED);
                CentralIndexHelper.addProp(indexItem, CentralIndexConstants.DATE_DELETED_FIELD, GetDateTimeDeleted(indexItem));

                if (indexItem.customProperties != null && indexItem.customProperties.nameValues != null && indexItem.customProperties.nameValues.Count > 0)
                {
                    fieldsToUpdate.AddRange(BuildCustomQuery(indexItem.customProperties, false, true));
                }

                // Updates are collected in a HashSet, so two items that produce the same update
                // text are sent once.
                updateQueries.Add(QueryLayer.BuildAtomicUpdateQuery(fieldsToUpdate, matchQuery, false, true));
            }

            atomicUpdateQuery = QueryLayer.BuildFinalAtomicUpdateQuery(updateQueries.ToList());
            SubmitUpdateQuery(atomicUpdateQuery, !req.noCommit, req.indexingOptions.versionFlag, Pelvevel.InfoRetrieval.Constants.EdgeOperationName.SCRUB_DELETION, true);
        }

        /// <summary>
        /// Limits the base statistics queries to item objects and registers the latest version
        /// collapse filter on the query layer; that filter is not part of the returned list.
        /// </summary>
        protected override List<string> BuildSubclientStatsReqQueries()
        {
            List<string> finalQueryList = base.BuildSubclientStatsReqQueries();
            List<int> filesystemInclList = new List<int>()
            {
                (int)Dynamic365ObjectType.DYNAMIC365_OBJECTTYPE_ITEM,
            };
            finalQueryList.Add(QueryLayer.BuildQuery(Constants.DYNAMIC365_OBJECT_TYPE,
                filesystemInclList.Select(o => o.ToString()).ToList(), QueryOperator.IN));

            // This method is supposed to query the data only for the latest versions of the items
            BuildLatestVersionFilterWithCache();
            return finalQueryList;
        }

        /// <summary>
        /// When filter caching is off it is switched on only while the collapse filter is built and
        /// then switched off again, so this filter is always built with caching on and the setting
        /// ends as it began.
        /// </summary>
        protected void BuildLatestVersionFilterWithCache()
        {
            if (!QueryLayer.CacheSolrFilters)
            {
                QueryLayer.CacheSolrFilters = true;
                QueryLayer.BuildCollapseQueryFilter(CatalogConstants.CV_OBJECT_GUID_FIELD, $"{CatalogConstants.BACKUPTIME} desc");
                QueryLayer.CacheSolrFilters = false;
            }
            else
            {
                BuildLatestVersionFilter();
            }
        }

        protected void BuildLatestVersionFilter()
        {
            // Collapses on the object GUID ordered by backup time, newest first.
            QueryLayer.BuildCollapseQueryFilter(CatalogConstants.CV_OBJECT_GUID_FIELD, $"{CatalogConstants.BACKUPTIME} desc");
        }

        /// <summary>
        /// Registers a stats request on the query layer that sums and counts SIZEINKB per value of
        /// contentField, with groups sorted by count descending. The returned object is what the
        /// caller passes to RemoveStats once the query has run.
        /// </summary>
        protected virtual StatsInfo AddContentStatsReq(string contentField)
        {
            StatsInfo statsinfo = new StatsInfo()
            {
                statsField = CatalogConstants.SIZEINKB,
                responseFields = new List<string>()
                {
                    CatalogConstants.STATSINFO_SUM,
                    CatalogConstants.STATSINFO_COUNT,
                },
                statsGroup = new List<StatsGroup>()
                {
                    new StatsGroup() {
                        groupName = contentField,
                        sortField = CatalogConstants.STATSINFO_COUNT,
                        sortStyle = CatalogConstants.STATSINFO_DESC,
                    }
                }
            };
            QueryLayer.AddStats(statsinfo);
            return statsinfo;
        }

        /// <summary>
        /// Reads the SIZEINKB stats of the contentField grouping into contentIdxStats, keyed by
        /// each group item's display name: the sum becomes applicationSize and the count
        /// noOfItemsIndexed. A name seen twice keeps the later entry. For example, a group item g1
        /// with sum 2048 and count 12 gives g1 → size 2048 with 12 items.
        /// </summary>
        protected virtual void ProcessContentStatsResp(CVSearchResp searchResp, string field, Dictionary<string, IdxStats> contentIdxStats)
        {
            searchResp?.facetResults?.statsResult?.ForEach(statsResult =>
            {
                if(statsResult?.statsField == CatalogConstants.SIZEINKB)
                {
                    statsResult?.statsGroup?.ForEach(statsGroup =>
                    {
                        if (string.Equals(statsGroup.groupName, field))
                        {
                            statsGroup?.groupItem.ForEach(groupItem =>
                            {
                                contentIdxStats[groupItem.groupItemDisplayName] = new IdxStats()
                                {
                                    applicationSize = (long)(groupItem?.statistics?.sum).Value,
                                    noOfItemsIndexed = (groupItem?.statistics?.count).Value,
                                };
                            });
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Base filters for content stats: this application id, visible items, the success edge
        /// indexing state and item objects only, joined with AND by the callers. As in
        /// BuildSubclientStatsReqQueries, the latest version filter goes onto the query layer
        /// rather than into the list.
        /// </summary>
        public List<string> BuildContentStatsQueries()
        {
            List<int> filesystemObjTypes = new List<int>()
            {
                (int)Dynamic365ObjectType.DYNAMIC365_OBJECTTYPE_ITEM
            };
            List<string> queries = new List<string>()
            {
                QueryLayer.BuildQuery(CatalogConstants.APPIDQUERY, apid.ToString()),
                QueryLayer.BuildQuery(CatalogConstants.IS_VISIBLE, CatalogConstants.TRUEBOOL),
                QueryLayer.BuildQuery(CatalogConstants.CI_STATE_FIELD, Constants.CI_STATE_SUCCESS_EDGE)
            };

            queries.Add(QueryLayer.BuildQuery(Constants.DYNAMIC365_OBJECT_TYPE,
                filesystemObjTypes.Select(o => o.ToString()).ToList(), QueryOperator.IN));

            // This method is supposed to query the stats only for the latest versions of the items
            BuildLatestVersionFilterWithCache();
            return queries;
        }

        /// <summary>
        /// Per-instance size and item counts: the content stats filters are joined with AND and run
        /// as a stats search grouped by instance id, and the stats request is removed afterwards so
        /// later queries on the same query layer do not carry it. The map is keyed by the group
        /// item display name.
        /// </summary>
        public Dictionary<string, IdxStats> ProcessIdxInstanceStatsReq()
        {
            List<string> contentStatsQueries = BuildContentStatsQueries();
            StatsInfo statsInfo = AddContentStatsReq(Constants.DYNAMIC365_INSTANCE_ID);
            CVSearchResp searchResp = (CVSearchResp)QueryLayer.Execute(SearchType.STATS_SEARCH, 
                QueryLayer.BuildQuery(contentStatsQueries, QueryOperator.AND));

            Dictionary<string, IdxStats> finalUpdatedMap = new Dictionary<string, IdxStats>();
            ProcessContentStatsResp(searchResp, Constants.DYNAMIC365_INSTANCE_ID, finalUpdatedMap);
            QueryLayer.RemoveStats(statsInfo);
            return finalUpdatedMap;
        }

        /// <summary>
        /// Resets the query layer so this instance can run another page; PerformAdditionalSearch
        /// calls it for each page after the first.
        /// </summary>
        public void ReInitialize()
        {
            QueryLayer.Initialize();
        }

        /// <summary>
        /// Per-entity size and item counts within one instance: the same flow as
        /// ProcessIdxInstanceStatsReq, with an extra filter on instanceId and grouping by entity
        /// id.
        /// </summary>
        public Dictionary<string, IdxStats> ProcessIdxEntitiesStatsReq(string instanceId)
        {
            List<string> contentStatsQueries = BuildContentStatsQueries();
            // Build the query to filter based on the instance Id
            contentStatsQueries.Add(QueryLayer.BuildQuery(Constants.DYNAMIC365_INSTANCE_ID, instanceId));
            StatsInfo statsInfo = AddContentStatsReq(Constants.DYNAMIC365_ENTITY_ID);
            CVSearchResp searchResp = (CVSearchResp)QueryLayer.Execute(SearchType.STATS_SEARCH,
                QueryLayer.BuildQuery(contentStatsQueries, QueryOperator.AND));

            Dictionary<string, IdxStats> finalUpdatedMap = new Dictionary<string, IdxStats>();
            ProcessContentStatsResp(searchResp, Constants.DYNAMIC365_ENTITY_ID, finalUpdatedMap);
            QueryLayer.RemoveStats(statsInfo);
            return finalUpdatedMap;
        }

        /// <summary>
        /// For the base comparison, items are identified by object GUID and compared on the content
        /// hash field returned by GetCompareOnField.
        /// </summary>
        protected override string GetComparsionIdField()
        {
            return Constants.CV_OBJECT_GUID;
        }

        protected override string GetCompareOnField()
        {
            return Constants.DYNAMIC365_CONTENTHASH;
        }

        /// <summary>
        /// Adds to the base retention updates an EXPIRED_TIME of the current local time as Unix
        /// time, and the default subclient retention type.
        /// </summary>
        protected override List<string> GetRetentionUpdateQueries()
        {
            List<string> fieldsToUpdate = base.GetRetentionUpdateQueries();
            fieldsToUpdate.Add(QueryLayer.BuildAtomicUpdateQuery("EXPIRED_TIME", Pelvevel.Utils.Helpers.DateTimeToUnixTimeAsString(System.DateTime.Now), string.Empty, false));
            fieldsToUpdate.Add(QueryLayer.BuildAtomicUpdateQuery(CatalogConstants.RETENTION_TYPE_FIELD, ((int)Constants.RetentionCriteria.SUBCLIENT_RETENTION_DEFAULT).ToString(), string.Empty, false));
            return fieldsToUpdate;
        }

        /// <summary>
        /// Builds retention queries from name-value pairs: a retention days value adds a range on
        /// the deletion date up to the time it yields, plus a deleted indexing state; each GUID
        /// pair joins an entity id list that is applied only when a days criterion exists. For
        /// example, 30 days with GUIDs g1 and g2 gives three queries, while the same GUIDs with no
        /// usable days value give none. Other names are ignored.
        /// </summary>
        protected override List<string> BuildRetentionQueries(List<NameValueMap> nameValues)
        {
            List<string> queries = new List<string>();
            List<string> guids = new List<string>();
            StringBuilder criteriaStr = new StringBuilder();
            foreach (NameValueMap nv in nameValues)
            {
                switch (nv.name)
                {
                    case "IDX_RETENTION_DAYS":
                        string daysInUnixTime = GetDaysInUnixTime(nv.value);
                        // An empty result from GetDaysInUnixTime skips this pair, so no date or
                        // state filter is added for it.
                        if (string.IsNullOrEmpty(daysInUnixTime))
                        {
                            break;
                        }

                        queries.Add(QueryLayer.BuildRangeQuery(CentralIndexConstants.DATE_DELETED_FIELD, string.Empty, GetFormattedTime(daysInUnixTime, checkIsBackUpTime: false, checkIsBackUpTimeInSolrFormat: false), false, false));
                        queries.Add(QueryLayer.BuildQuery(CatalogConstants.CI_STATE_FIELD, Constants.CI_STATE_DELETED, QueryOperator.EQUALS, false, false));
                        criteriaStr.AppendFormat("DateDeleted retention with numDays [" + nv.value + "]");
                        break;
                    case Constants.RETENTION_IDX_GUID_NV:
                        guids.Add(nv.value);
                        break;
                }
            }
            if (guids?.Count > 0 && queries?.Count > 0)
            {
                AppLogger.DebugLvl("Dynamic365IndexSearchCriteria:BuildRetentionQueries", 2, $"Subclient:[{apid}] Processing [{guids.Count}] entities for {criteriaStr.ToString()} ");
                queries.Add(QueryLayer.BuildQuery(Constants.DYNAMIC365_ENTITY_ID, guids, QueryOperator.IN, false, false));
            }
            return queries;
        }

        // The time formatted for the index; the retention times are no backup times, so neither check applies.
        private string GetFormattedTime<T>(T time, bool checkIsBackUpTime, bool checkIsBackUpTimeInSolrFormat) => GetFormattedTime(time.ToString());
    }
}
