/*
 * Specializes central-index search for Azure AD items: it selects the AzureAD query layer, routes
 * cloud requests by the client that owns the subclient, and adds membership lookups on top of
 * ordinary search. A membership request arrives as the GET_AD_MEMBERSHIP_TYPE search parameter,
 * which HandleSearchParameter parses into membershipType and membershipRequest;
 * BuildSearchCriteria and InitiateSearch both read those two fields, so the parameter must be
 * handled before either runs. Direct types add a graph query from AD_ID to a relationship field
 * and need CV_TURBO_GUID, while indirect types rewrite the AD_ID filter into a relationship field
 * plus an object-type filter. When the needed key is missing, a first search fetches it from the
 * first hit and a second search runs with rebuilt filters. The class also fixes the compare
 * fields, fills missing compare start times and sets the export output fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Pelvevel.InfoRetrieval;
using IRBooleanOperator = DM2ContentIndexingMsg.IRBooleanOperator;
using static Pelvevel.InfoRetrieval.Constants;

using AppMsg;
using IdxMetadataMsg;
using DM2WebLib;
using DM2WebDB;
using com.pelvevel.biz.legacy;
using DM2ContentIndexingMsg;
using DM2WebLib.Utils;
using DM2WebLib.CustomGen;
namespace com.pelvevel.biz.search
{
    public class AzureADIndexSearchCriteria : CentralIndexSearchCriteriaPITVersions
    {
        /// <summary>
        /// Describes an indirect membership lookup: field replaces AD_ID in the request filters,
        /// and objTypes become the AD_OBJECT_TYPE filter values, sent as their integer enum values.
        /// </summary>
        protected  class IndirectMembershipQueryInfo
        {
            public string field;
            public List<AzureADObjectType> objTypes;
            public IndirectMembershipQueryInfo(string f,AzureADObjectType type)
            {
                field = f;
                objTypes = new List<AzureADObjectType>() { type };
            }
            public IndirectMembershipQueryInfo(string f, List<AzureADObjectType> types)
            {
                field = f;
                objTypes = types;
            }
        }
        /// <summary>
        /// Describes a direct membership lookup: field is the target of the graph query that starts
        /// from AD_ID.
        /// </summary>
        protected class DirectMembershipQueryInfo
        {
            public string field;
            public DirectMembershipQueryInfo( ) { }
        }
        /// <summary>
        /// Membership types found here take the direct path in both BuildMembershipFilters and
        /// InitiateSearchForMembership, since this dictionary is checked first; DIRECTGROUP and
        /// DIRECTROLE share the AD_OWNEDOBJECTS field.
        /// </summary>
        protected static Dictionary<ADMembershipType, DirectMembershipQueryInfo> directMemshipDict = new Dictionary<ADMembershipType, DirectMembershipQueryInfo>() {
            { ADMembershipType.DIRECTGROUP          , new DirectMembershipQueryInfo() { field="AD_OWNEDOBJECTS" } },
            { ADMembershipType.DIRECTGROUPMEMBERS   , new DirectMembershipQueryInfo() { field="AD_GROUP_USERS" } },
            { ADMembershipType.DIRECTROLE           , new DirectMembershipQueryInfo() { field="AD_OWNEDOBJECTS" } },
            { ADMembershipType.DIRECTROLEMEMBERS    , new DirectMembershipQueryInfo() { field="AD_ROLE_MEMBERS" } },
        };
        /// <summary>
        /// Types found here take the indirect path; for example TRANSITIVEGROUPOWNERS filters
        /// AD_OWNEDOBJECTS and restricts results to the GROUP and USER object types.
        /// </summary>
        protected static Dictionary<ADMembershipType, IndirectMembershipQueryInfo> indirectMemshipDict = new Dictionary<ADMembershipType, IndirectMembershipQueryInfo>()
        {
            { ADMembershipType.TRANSITIVEGROUPS     , new IndirectMembershipQueryInfo("AD_GROUP_USERS",AzureADObjectType.USER) },
            { ADMembershipType.TRANSITIVEROLES      , new IndirectMembershipQueryInfo("AD_ROLE_MEMBERS" , AzureADObjectType.SERVICEPRINCIPAL) },
            { ADMembershipType.TRANSITIVEGROUPOWNERS, new IndirectMembershipQueryInfo("AD_OWNEDOBJECTS", new List<AzureADObjectType>(){ AzureADObjectType.GROUP,AzureADObjectType.USER }) },
            { ADMembershipType.TRANSITIVEROLEOWNERS , new IndirectMembershipQueryInfo("AD_OWNEDOBJECTS", new List<AzureADObjectType>(){ AzureADObjectType.GROUP , AzureADObjectType.USER  }) },
        };
        /// <summary>
        /// Only meaningful while membershipRequest is true; a failed parse leaves it at the enum's
        /// default value.
        /// </summary>
        private ADMembershipType membershipType;
        /// <summary>
        /// Set by each GET_AD_MEMBERSHIP_TYPE parameter, so the last such parameter decides whether
        /// the membership paths are used.
        /// </summary>
        private bool membershipRequest;

        public AzureADIndexSearchCriteria(int apid,List<CIServer> listOfCIServer) : base(apid,listOfCIServer)
        {

        }
        public AzureADIndexSearchCriteria():base()
        {

        }
        protected internal override QueryLayerType GetQueryLayerType( )
        {
            return QueryLayerType.AzureAD;
        }

        protected override bool ShouldAdjustCustomPropertiesForInsert(CVCentralIndexItemReq req)
        {
            // CCCI cores skip the custom property adjustment on insert; every other core type gets
            // it.
            return req.indexingOptions.coreType == IndexCoreType.CCCI ? false:true;
        }
        protected override StringBuilder GetCloudRoutingKey()
        {
            // The routing key is the owning client's id as text, looked up from the subclient id
            // apid; a result of zero or below means no client was found and the request fails.
            dmClient subClientDb = new dmClient();
            int clientId = subClientDb.GetClientIdBySubclient(apid,true);
            if (clientId <= 0)
            {
                throw new CustomException(CVCSErrorCodes.CUSTOMERROR, String.Format("Cannot find clientId for given subclient [{0}]", apid));
            }
            return new StringBuilder(clientId.ToString());
        }
        protected override void PerformDataAgingOperation(CVCentralIndexItemReq req)
        {
            // REMOVE_CLIENT_ALL carries no filters, so the safety check that would guard a
            // filtered age-out is switched off before the delete query is built.
            if (req != null && req.opType == IndexOperationType.REMOVE_CLIENT_ALL)
            {
                // data aging with no filters provided
                needSafetyCheckForDataAging = false;
            }

            string query = BuildDataAgingQuery(req);
            SubmitDeleteQuery(query,true, false);

            GlobalInitializer.getLogger().DebugLvl("AzureADIndexSearchCriteira:PerformDataAgingOperation", (int)CVLogLevel.CVDebugLogLevel7, "Successfully deleted items from AzureAD index");
            return;
        }

        protected override void HandleSearchParameter(SearchParameters eachParam)
        {
            if (eachParam.param == "GET_AD_MEMBERSHIP_TYPE")
            {
                // Enum.TryParse also accepts numeric strings that match no named member, so a
                // value such as "99" sets membershipRequest to true; such a type is then only
                // logged by BuildMembershipFilters and rejected by InitiateSearchForMembership.
                membershipRequest = Enum.TryParse(eachParam.value, out membershipType);
                if (membershipRequest == false)
                {
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("AzureADIndexSearchCriteria:HandleSearchParameter", (int)CVLogLevel.CVDebugLogLevel2,
                        "Invalid memberhsip request [" + eachParam.value + "] ");
                }
                // The membership parameter is consumed here and is never passed to the base
                // handler.
                return;
            }
            // Every other parameter keeps the base handling.
            base.HandleSearchParameter(eachParam);
        }

        protected override GroupType GetGroupType(string fieldName)
        {
            GroupType fieldGroupType = GroupType.Default;
            // The three relationship fields used by membership queries are classed PostFilter and
            // AD_ID is classed GUID; any other field falls back to the base classification.
            switch (fieldName)
            {
                case "AD_GROUP_USERS":
                case "AD_ROLE_MEMBERS":
                case "AD_OWNEDOBJECTS":
                    fieldGroupType = GroupType.PostFilter;
                    break;
                case "AD_ID":
                    fieldGroupType = GroupType.GUID;
                    break;
                default:
                        fieldGroupType = base.GetGroupType(fieldName);
                        break;
            }
            return fieldGroupType;
        }

        protected override void BuildSearchCriteria()
        {
            // Membership filters are rewritten before the base builds its criteria, so the base
            // sees the changed filters and not the caller's AD_ID filter.
            if (membershipRequest == true)
            {
                BuildMembershipFilters();
            }
            base.BuildSearchCriteria();
        }
        public override void InitiateSearch()
        {
            // Both the membership path and the plain path end in PostProcessResponse.
            if (membershipRequest)
            {
                InitiateSearchForMembership();
            }
            else
            {
                base.InitiateSearch();
            }
            PostProcessResponse();  // Fill-up additional information to final response
        }
        protected override string InitiateSearchQuery()
        {
            // The request is prepared first so that the deleted-items query added next is part of
            // the string the base builds.
            PrepareSearchRequest();

            if (showonlyDeleted == true)
            {
                BuildShowOnlyDeletedItemsQuery();
            }
            return base.InitiateSearchQuery();
        }

        protected void BuildMembershipFilters()
        {
            // The direct path needs CV_TURBO_GUID already in the request; without it no graph
            // filter is added here, and InitiateSearchForDirectMembership fetches the guid with a
            // preliminary search instead.
            if (directMemshipDict.ContainsKey(membershipType) == true )    // process direct membership type queries
            {
                    // add query "$turboguid IN (select $res_guid from AD_OWNEDOBJECTS where cvturboguid = $(turboguid))"
                    if (searchRequest?.IsFilterPresent("CV_TURBO_GUID")==true)
                    {
                        DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("AzureADIndexSearchCriteria:BuildMembershipFilters", (int)CVLogLevel.CVDebugLogLevel5,
                            $"Adding graph query filter from AD_ID to [{directMemshipDict[membershipType].field}] to get membership details for type [{membershipType}]");
                        // For example DIRECTGROUPMEMBERS adds a graph query parameter from AD_ID
                        // to AD_GROUP_USERS.
                        QueryLayer.AddGraphQueryParameter("AD_ID", directMemshipDict[membershipType].field); 
                    }
                    else
                    {
                        DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("AzureADIndexSearchCriteria:BuildMembershipFilters", (int)CVLogLevel.CVDebugLogLevel3,
                            $"NOT adding graph query filter for type [{membershipType}] as CV_TURBO_GUID not present in request");
                    }
                    return;
            }
            else if (indirectMemshipDict.ContainsKey(membershipType) == true)   // process indirect memberhip types
            {
                // add filter: "AD_ID","AD_GROUP_USERS",...
                if (searchRequest?.IsFilterPresent("AD_ID")==true)
                {
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("AzureADIndexSearchCriteria:BuildMembershipFilters", (int)CVLogLevel.CVDebugLogLevel5,
                        $"Modifying search filters to get membership details for type [{membershipType}]");
                    // The indirect path needs AD_ID in the request; without it
                    // InitiateSearchForIndirectMembership looks the id up first.
                    ModifySearchReqForIndirectMembershipQuery(membershipType);
                }
                else
                {
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("AzureADIndexSearchCriteria:BuildMembershipFilters", (int)CVLogLevel.CVDebugLogLevel3,
                        $"NOT Modifying search filters to get membership details for type [{membershipType}] as AD_ID is missing in request");
                }
                return;
            }
            else
            {
                // Types in neither dictionary are only logged here; InitiateSearchForMembership is
                // where they raise an error.
                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("AzureADIndexSearchCriteria:BuildMembershipFilters", (int)CVLogLevel.CVDebugLogLevel5,
                    $"Ignoring the memberhsip [{membershipType}] as it cannot be mapped to graph query / modified query list");
            }
        }
        /// <summary>
        /// Rewrites the current search request in place and is only called once an AD_ID filter is
        /// known to be present. Forcing AND on the first filter group makes the relationship filter
        /// and the object-type filter both have to match rather than either one.
        /// </summary>
        protected void ModifySearchReqForIndirectMembershipQuery(ADMembershipType membershipType)
        {
            // combine the first filter group with AND
            searchRequest.advSearchGrp.fileFilter[0].interGroupOP = IRBooleanOperator.AND;
            searchRequest.advSearchGrp.fileFilter[0].filter.interFilterOP = IRBooleanOperator.AND;

            // Change "filter" field for search
            searchRequest?.advSearchGrp?.fileFilter?.ForEach(ff => 
                ff.filter.filters.ForEach(fv => {
                    if (fv.field == "AD_ID")
                    {
                        // For example with TRANSITIVEGROUPS a filter on AD_ID with value X becomes
                        // a filter on AD_GROUP_USERS with the same value X.
                        fv.field = indirectMemshipDict[membershipType].field;
                    }
                }
            ));

            // Add "filter" on object type
            bool objTypeSpecified = false;
            // For example TRANSITIVEROLES yields a one-item list holding the integer value of
            // SERVICEPRINCIPAL as a string.
            List<string> newObjTypes = indirectMemshipDict[membershipType].objTypes.Select(t => ((int)t).ToString()).ToList();
            searchRequest?.advSearchGrp?.fileFilter?.ForEach(ff =>
                ff.filter.filters.ForEach(fv => {
                    if (fv.field == "AD_OBJECT_TYPE")
                    {
                        objTypeSpecified = true;
                        // Any AD_OBJECT_TYPE values the caller supplied are replaced rather than
                        // merged, in every filter group where the field occurs.
                        fv.fieldValues = new Value();
                        fv.fieldValues.values = newObjTypes;
                    }
                }
            ));
            // With no existing object-type filter, one is appended, but only when at least one
            // filter group exists.
            if (objTypeSpecified == false)
            {
                if (searchRequest?.advSearchGrp?.fileFilter?.Count>0)
                {
                    AddFieldToFileFilter("AD_OBJECT_TYPE", newObjTypes);
                }
            }

        }

        /// <summary>
        /// Runs the direct membership search in one or two passes depending on whether the request
        /// already names a CV_TURBO_GUID.
        /// </summary>
        protected void InitiateSearchForDirectMembership()
        {
            if (searchRequest?.IsFilterPresent("CV_TURBO_GUID") != true)
            {
                /// request doesn't have "CV_TURBO_GUID", so we need to get cvturboguid first
                /// shoot a request for the dsplayname or turboguid
                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("AzureAdIndexSearchCriteria:InitiateSearchForMembership", (int)CVLogLevel.CVDebugLogLevel5,
                    $"Firing request to get cvturboguid  for input request to handle membership request [{membershipType}]");

                // build query to get CV_TURBO_GUID and perform search
                QueryLayer.Fields = QueryLayer?.Fields ?? new List<string>();
                // The preliminary search has to return CV_TURBO_GUID so the first hit's turboGuid
                // can seed the second search.
                QueryLayer.Fields?.Add("CV_TURBO_GUID");
                
                // save existing offset value for resultoffset
                long resultOffset = searchRequest?.searchProcessingInfo?.resultOffset ?? 0;

                // modify it in processing
                searchRequest.searchProcessingInfo = searchRequest.searchProcessingInfo ?? new SearchProcessingInfo();
                // The offset is forced to zero so the preliminary search returns the first
                // matching item; the caller's offset is saved above and restored for the final
                // search.
                searchRequest.searchProcessingInfo.resultOffset = 0;

                // initiate intermediate search
                base.InitiateSearch();

                if (searchResponse?.searchResult?.resultItem?.Count > 0)
                {
                    // Servers are picked again for the AZUREAD core before the second search.
                    RepickServers(IndexCoreType.AZUREAD);

                    // rebuild all search reqeust filters again with the values we got

                    // restore result offset value
                    searchRequest.searchProcessingInfo.resultOffset = resultOffset;

                    // All original filters are discarded; the final search filters only on the
                    // turbo guid of the first hit, and any further hits are ignored.
                    searchRequest?.advSearchGrp?.fileFilter.Clear();
                    AddFieldToFileFilter("CV_TURBO_GUID",new List<string>() { searchResponse.searchResult.resultItem[0].turboGuid });

                    base.InitiateSearch();
                }
                else
                {
                    // error/no information to process
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("AzureAdIndexSearchCriteria:InitiateSearchForMembership", (int)CVLogLevel.CVDebugLogLevel5,
                        $"Failed to get cvturboguid for input request to handle membership request [{membershipType}]");
                    // No hit means there is nothing to look up, so the request fails with an
                    // invalid-input error and no second search is run.
                    throw new CustomException(CVCSErrorCodes.INVALIDInput, $"Failed to get cvturboguid  for input request to handle membership request [{membershipType}]");
                }
            }
            else
            {
                // CV_TURBO_GUID is already present, so BuildMembershipFilters has added the graph
                // query and a single search is enough.
                base.InitiateSearch();
            }
        }
        /// <summary>
        /// Runs the indirect membership search, fetching AD_ID and BACKUPTIME with a preliminary
        /// search when the request has no AD_ID.
        /// </summary>
        protected void InitiateSearchForIndirectMembership()
        {
            if (searchRequest?.IsFilterPresent("AD_ID") != true)
            {
                /// request doesn't have "AD_ID", so we need to compile AD_ID first from turbo guid
                /// shoot a request for the dsplayname or turboguid
                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("AzureAdIndexSearchCriteria:InitiateSearchForIndirectMembership", (int)CVLogLevel.CVDebugLogLevel5,
                    $"Firing request to get AD_ID and backuptime for input request to handle membership request [{membershipType}]");

                // build query to get AD_ID and perform search
                QueryLayer.Fields = QueryLayer?.Fields ?? new List<string>();
                QueryLayer.Fields?.Add("AD_ID");
                // BACKUPTIME is fetched as well so the final search can be bounded by the found
                // item's backup time.
                QueryLayer.Fields?.Add("BACKUPTIME");

                // save existing offset value for resultoffset
                long resultOffset = searchRequest?.searchProcessingInfo?.resultOffset ?? 0;

                // modify it in processing
                searchRequest.searchProcessingInfo = searchRequest.searchProcessingInfo ?? new SearchProcessingInfo();
                // As in the direct path, the offset is zeroed for the lookup and the saved value
                // is restored afterwards.
                searchRequest.searchProcessingInfo.resultOffset = 0;

                // initiate intermediate search
                base.InitiateSearch();

                if (searchResponse?.searchResult?.resultItem?.Count > 0)
                {
                    RepickServers(IndexCoreType.AZUREAD);

                    // rebuild all search reqeust filters again with the values we got
                    // restore result offset value
                    searchRequest.searchProcessingInfo.resultOffset = resultOffset;
                    // The caller's backup time has to be read here, before the filters are
                    // cleared; it is null when the request had no BACKUPTIME filter.
                    String bkpTime = searchRequest?.GetFilterValues("BACKUPTIME")?.FirstOrDefault();

                    searchRequest?.advSearchGrp?.fileFilter.Clear();
                    // The id comes from the first hit's Azure AD common data and is null when any
                    // part of that chain is missing.
                    AddFieldToFileFilter("AD_ID", new List<string>() { searchResponse.searchResult.resultItem[0].appSpecific?.azureADItem?.commonData?.id });
                    // The BACKUPTIME filter gets two values: the caller's original backup time and
                    // the backup time of the item that was found.
                    AddFieldToFileFilter("BACKUPTIME", new List<string>() { bkpTime,searchResponse.searchResult.resultItem[0].backupTime.ToString() });

                    base.InitiateSearch();
                }
                else
                {
                    // error/no information to process
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("AzureAdIndexSearchCriteria:InitiateSearchForIndirectMembership", (int)CVLogLevel.CVDebugLogLevel5,
                        $"Failed to get AD_ID for input request to handle membership request [{membershipType}]");
                    throw new CustomException(CVCSErrorCodes.INVALIDInput, $"Failed to get AD_ID for input request to handle membership request [{membershipType}]");
                }
            }
            else
            {
                // AD_ID is already present, so BuildMembershipFilters has already rewritten the
                // filters and a single search is enough.
                base.InitiateSearch();
            }
        }
        protected void InitiateSearchForMembership()
        {
            // Types in neither dictionary, including numeric values accepted by the parse, are
            // rejected here with an invalid-input error.
            if (directMemshipDict.ContainsKey(membershipType) == true)
            {
                InitiateSearchForDirectMembership();
            }
            else if (indirectMemshipDict.ContainsKey(membershipType) == true)
            {
                InitiateSearchForIndirectMembership();
            }
            else
            {
                throw new CustomException(CVCSErrorCodes.INVALIDInput, $"Invalid membership request [{membershipType}]. ");
            }
        }

        // Compare Results Overrides


        protected override string GetComparsionIdField()
        {
            // Compared results are matched across the two time ranges by AD_ID, and AD_CONTENTHASH
            // decides whether a matched item changed.
            return "AD_ID";
        }

        protected override string GetCompareOnField()
        {
            return "AD_CONTENTHASH";
        }
        protected override void InitCompareResults(PITCompareSearchReq compareReq, ExportResultsInput expInput)
        {
            // A fromTime of zero is treated as unset and is replaced by the start of the backup
            // job cycle containing toTime; Convert.ToInt32 throws OverflowException when toTime
            // does not fit in an int.
            if (compareReq.timeRange1.fromTime == 0)
                compareReq.timeRange1.fromTime = new dmClient().GetBkpJobCycleStartTime(apid, Convert.ToInt32(compareReq.timeRange1.toTime));

            if (compareReq.timeRange2.fromTime == 0)
                compareReq.timeRange2.fromTime = new dmClient().GetBkpJobCycleStartTime(apid, Convert.ToInt32(compareReq.timeRange2.toTime));
            base.InitCompareResults(compareReq, expInput);
        }
        protected void SetupTransformer(ExportResultsInput exportInput)
        {
            // A null or non-streamed export gets AD_OBJECT_TYPE as the only output field,
            // replacing any earlier outputFields entry; streamed exports are left unchanged.
            if (exportInput == null || !exportInput.streamedMode)
            {
                QueryLayer.ExtendedSearchParameters[ExtendedParams.outputFields.ToString()] = new List<string>() { "AD_OBJECT_TYPE" };
            }
        }
        protected override void SetupExportDetails(ExportResultsInput exportInput)
        {
            SetupTransformer(exportInput);
            base.SetupExportDetails(exportInput);
        }
        protected override IStreamLayer GetTransformedStream(IStreamLayer inputStream, out List<string> fieldList)
        {
            // This reads the exportInput member rather than a method argument, so it uses whatever
            // export input was set before the stream is transformed.
            SetupTransformer(exportInput);
            return base.GetTransformedStream(inputStream, out fieldList);
        }
    }
}
