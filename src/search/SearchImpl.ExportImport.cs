/*
 * Adds request-shaping, server-lookup and service entry points to the search implementation:
 * delegate and facet tweaks to incoming search requests, a cached per-user discovery check,
 * index-server resolution for a role, and handlers for index retention, space reclamation,
 * streamed result reading, export and import. Streamed reading depends on a reader object cached
 * under "StreamResultsId_{id}". GetNextSearchResults pulls one chunk per call, and
 * EndReadSearchResults closes the reader and evicts it, so it belongs after the last read. Export
 * enters through the output-type overload, which dispatches to a SOLR export criteria for
 * Excel/CSV or to a raw SOLR stream for XML. Both paths first run prepareForSearch, fill in index
 * servers if needed, and reject non-SOLR engines. Most entry points turn failures into error codes
 * on the response; the export methods log and rethrow instead.
 */
using Pelvevel.InfoRetrieval;
using com.pelvevel.biz.common;
using com.pelvevel.biz.export;
using com.pelvevel.biz.legacy;
using pelvevel.utils;
using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2Cache = DM2WebLib.DM2Cache;
using DM2WebLib.CustomGen;
using DM2WebLib.DM2Cache;
using DM2WebLib.Utils;
using IndexingMsg;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using AppMsg;
using com.pelvevel.biz.com.pelvevel.biz.IndexRetention.Retention;
using com.pelvevel.biz.com.pelvevel.biz.helper.discovery;

using DC = DM2ContentIndexingDataContract;

using static com.pelvevel.biz.common.AnalyticsEngineImpl;
using static com.pelvevel.biz.common.utils;
using NameValueMap = DM2ContentIndexingMsg.NameValueMap;
using UserInfo = DM2ContentIndexingMsg.UserInfo;

namespace com.pelvevel.biz.search
{
    public partial class SearchImpl
    {
        /// <summary>
        /// Mutates the request in place by appending a query parameter that turns on delegate
        /// search and a common filter group matching CUSTODIAN_NAME against the delegate. Missing
        /// searchProcessingInfo, queryParams and commonFilter containers are created, but
        /// request.advSearchGrp itself must already exist. Nothing is deduplicated, so calling this
        /// twice adds a second parameter and a second filter group.
        /// </summary>
        private void AddDelegateRequest(CVSearchReq request, string delegateName)
        {
            if (request.searchProcessingInfo == null)
            {
                request.searchProcessingInfo = new SearchProcessingInfo();
            }

            if (request.searchProcessingInfo.queryParams == null)
            {
                request.searchProcessingInfo.queryParams = new List<SearchParameters>();
            }

            SearchParameters parameters = new SearchParameters();
            parameters.param = "ENABLE_ALL_DELEGATE_SEARCH";
            parameters.value = bool.TrueString;
            // Appended rather than replaced, so an existing ENABLE_ALL_DELEGATE_SEARCH entry stays
            // in the list beside this one.
            request.searchProcessingInfo.queryParams.Add(parameters);

            if (request.advSearchGrp.commonFilter == null)
            {
                request.advSearchGrp.commonFilter = new List<CVSearchGroup>();
            }

            CVSearchGroup searchYour = new CVSearchGroup();
            searchYour.filter = new CVSearchFilter();
            searchYour.filter.filters = new List<FieldValue>();           
            FieldValue fv = new FieldValue();
            fv.field = "CUSTODIAN_NAME";
            Value value = new Value();
            value.values = new List<string>();

            // Only the first character is checked. jdoe becomes "jdoe" with surrounding quotes,
            // while a value that already starts with a quote is kept exactly as given, even
            // without a closing quote. A null delegateName throws here.
            if (!delegateName.StartsWith("\""))
            {
                delegateName = String.Format("\"{0}\"", delegateName);
            }

            value.values.Add(delegateName.ToString());
            fv.fieldValues = value;
            searchYour.filter.filters.Add(fv);

            request.advSearchGrp.commonFilter.Add(searchYour);
        }

        /// <summary>
        /// Strips a domain prefix from a login name. A backslash takes priority; a forward slash is
        /// used only when no backslash is present. Example: CORP\alice splits into CORP and alice,
        /// and alice is returned only if the CORP lookup yields no domain info or reports isCS;
        /// otherwise CORP\alice is returned whole. A name without either separator is returned
        /// unchanged, and a null name throws.
        /// </summary>
        public static string GetLoginUserName(string userName)
        {
            bool bProtocolPresent = userName.Contains("\\");
            bool bAltForwardSlashPresent = (bProtocolPresent)? false: userName.Contains("/");
            String userNameWithoutDomain = userName;
            String splitterString = (bProtocolPresent) ? "\\" : String.Empty;
            if (!bProtocolPresent)
            {
                splitterString = (bAltForwardSlashPresent) ? "/" : String.Empty;
            }
            if (bProtocolPresent || bAltForwardSlashPresent)
            {
                // Split breaks on every separator, yet only the first two pieces are read. So
                // a/b/c returns b, and a trailing separator such as CORP\ returns an empty string.
                String[] split1 = userName.Split(splitterString.ToCharArray());                
                DomainInfo userDomainInfo = WebUtilities.GetFullDomainInfo(split1[0]);
                // The prefix is dropped only in these two cases. For any other domain found by the
                // lookup, the caller gets the original string with the domain still in it.
                if (userDomainInfo == null || userDomainInfo.isCS)
                {
                    userNameWithoutDomain = split1[1];
                }
            }
            return userNameWithoutDomain;
        }

        //this function returns where user has valid java discovery filter 
        public static bool isJavaDiscoveryValid(UserInfo userInfo)
        {
            String functionName = "isJavaDiscoveryValid";
            // Incomplete input returns false at once, with no cache read or write.
            if (userInfo == null || string.IsNullOrWhiteSpace(userInfo.userGuid) || string.IsNullOrWhiteSpace(userInfo.userName))
            {
                GlobalInitializer.getLogger().DebugLvl(functionName, 2, "Input userinformation is not complete...");
                return false;
            }

            bool userHaveJavaDiscovery = false;

            // The flag is cached per user GUID under the JAVA_GUI_DISCOVERY_VALID entity. Only a
            // null result counts as a miss, so a cached false is returned just like a cached true.
            bool? userHaveJavaDiscoveryInCache = DM2Cache.CacheImpl.GetBool("JAVA_GUI_DISCOVERY_VALID", userInfo.userGuid);
            if (userHaveJavaDiscoveryInCache != null)
            {
                userHaveJavaDiscovery = (bool)userHaveJavaDiscoveryInCache;
            }
            else
            {
                // When disableJavaGuiDiscoveryFilter is set, the discovery call is skipped and
                // false is computed. That false is still cached below, so a user keeps it until
                // the cache entry goes away, even if the setting changes.
                if (!disableJavaGuiDiscoveryFilter)
                {
                    //call virtualize user discovery to see if user have any java discover filter
                    DC.GetAllUserAndGroupListResp discoveryUserRes = null;
                    discoveryUserRes = UserAndUserGroupDiscovery.getDiscoveryComplianceUsersAndGroupsWrap(userInfo);

                    if (discoveryUserRes?.shareUserAndGroupCapabilityList != null)
                    {
                        // The user qualifies if either the user-capability list or the
                        // external-group list returned by discovery is non-empty.
                        if ((discoveryUserRes?.shareUserAndGroupCapabilityList.userDetailsAndCapabilities != null && discoveryUserRes?.shareUserAndGroupCapabilityList.userDetailsAndCapabilities.Count > 0) ||
                            (discoveryUserRes?.shareUserAndGroupCapabilityList.externalGroupDetailsAndCapabilities != null && discoveryUserRes?.shareUserAndGroupCapabilityList.externalGroupDetailsAndCapabilities.Count > 0))
                        {
                            // User is part of list of virtualize users
                            userHaveJavaDiscovery = true;
                        }
                    }
                }                

                // The result is cached on both the disabled and the queried path, so discovery
                // runs at most once per user until the entry is removed.
                DM2Cache.CacheImpl.AddToCustomEntity("JAVA_GUI_DISCOVERY_VALID", userHaveJavaDiscovery, userInfo.userGuid);
                GlobalInitializer.getLogger().DebugLvl(functionName, 2, "User [{0}] have valid javagui discovery filter flag [{1}]", userInfo.userGuid, userHaveJavaDiscovery);
            }

            return userHaveJavaDiscovery;
        }

        /// <summary>
        /// Customizes Search Request
        /// </summary>
        public static void CustomizeSearchRequest(DC.CVSearchReq searchReq, String userGuid)
        {
            String functionName = "SearchImpl:CustomizeSearchRequest";
            // Applies preference-based default facets, then adds ENABLE_DEFAULTFACETS=False and
            // ENABLE_DYNAMIC_SEARCH_RESULT_FIELDS, whose value comes from the setting and defaults
            // to false. Any exception, including one from a null searchReq, is only logged at
            // level 1. The request can therefore be left partly customized, and the caller is
            // never told.
            try
            {
                PreferenceBasedFacetRequest preferenceBasedFacetRequest = new PreferenceBasedFacetRequest(searchReq, userGuid);

                // Set the default facet request based on preference setting
                preferenceBasedFacetRequest.SetDefaultFacetRequest();

                // Enable/Disable Default Facets
                searchReq.searchProcessingInfo = (searchReq.searchProcessingInfo ?? new DC.SearchProcessingInfo());
                // The parameter container is created before the helper calls below, which add
                // entries to searchReq.
                searchReq.searchProcessingInfo.queryParams = (searchReq.searchProcessingInfo.queryParams ?? new List<DC.SearchParameters>());
                SearchUtils.AddSearchQueryParamDataContract(searchReq, "ENABLE_DEFAULTFACETS", bool.FalseString, true);

                //Enable Dynamic Search result fields
                bool enableDynaSearchResultFields = DM2WebDB.dmSetting.GetSettingBoolValue("ENABLE_DYNAMIC_SEARCH_RESULT_FIELDS", false);
                SearchUtils.AddSearchQueryParamDataContract(searchReq, "ENABLE_DYNAMIC_SEARCH_RESULT_FIELDS", enableDynaSearchResultFields.ToString(), true);

            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().DebugLvl(functionName, 1, "Failed to customize the search request, error:{0}", e);
            }
        }

        /**
         * Process Index Retention Rules for a search index
         */
        public AppMsg.GenericResp ProcessIdxRetentionRules(AppMsg.IdxRetentionReq req)
        {
            // Starts as an empty response, which is what the caller receives on success. Error
            // codes: 3022 when the client id or app type is zero, 3001 for any failure while
            // building or applying retention. Because the inner catch takes every exception type,
            // an ArgumentException raised inside Create or ApplyRetention also yields 3001, not
            // 3022. A null req fails on the first check and reaches the outer general catch, so it
            // also yields 3001.
            AppMsg.GenericResp resp = new AppMsg.GenericResp();
            String functionName = "SearchImpl:ProcessIdxRetentionRules";

            try
            {
                // This check is outside the inner try, so its ArgumentException is the only one
                // that reaches the 3022 handler.
                if (req.indexServerClientId == 0 || req.appType == 0)
                    throw new ArgumentException("IndexServer clientId or roleType is missing in idx retention request.");

                try
                {
                    BaseIdxRetention idxRetention = BaseIdxRetention.Create(req);
                    idxRetention.ApplyRetention(req);
                }
                catch (Exception e)
                {
                    resp = new AppMsg.GenericResp();
                    resp.errorMessage = e.Message;
                    resp.errorCode = 3001;
                    GlobalInitializer.getLogger().logException(functionName, e);
                }

            }
            catch (ArgumentException e)
            {
                GlobalInitializer.getLogger().Error(functionName, e.Message);
                resp = new AppMsg.GenericResp();
                resp.errorMessage = e.Message;
                resp.errorCode = 3022;
                GlobalInitializer.getLogger().logException(functionName, e);
            }
            catch (Exception e)
            {
                resp = new AppMsg.GenericResp();
                resp.errorMessage = e.Message;
                resp.errorCode = 3001;
                GlobalInitializer.getLogger().logException(functionName, e);
            }

            return resp;
        }

        /// <summary>
        /// Start space reclamation process on the index server so that unreferenced data gets cleaned up.
        /// </summary>
        /// <param name="spaceReclamationReq">Request with information regarding space reclamation process.</param>        
        /// <returns></returns>
        public AppMsg.GenericResp StartSpaceReclamation(IndexingMsg.StartSpaceReclamationReq spaceReclamationReq)
        {
            // Returns an empty response on success. On failure, a CustomException keeps its own
            // code and message, invalid input gives 1001, and anything else gives 1003. Every
            // failure is logged.
            AppMsg.GenericResp resp = new AppMsg.GenericResp();
            string functionName = "SearchImpl:StartSpaceReclamation";

            try
            {
                // Validate input parameters
                if (spaceReclamationReq == null 
                    || (spaceReclamationReq.indexServerClientId == 0) 
                    || (spaceReclamationReq.appType == 0)
                    || (spaceReclamationReq.subclientId == 0))
                {
                    // The null-conditional accesses let a null request still build this message;
                    // its values then appear as empty brackets, for example
                    // IndexserverClientId:[].
                    throw new ArgumentException($"Invalid input: " +
                        $"IndexserverClientId:[{spaceReclamationReq?.indexServerClientId}] " +
                        $"AppType:[{spaceReclamationReq?.appType}] " +
                        $"Subclient :[{spaceReclamationReq?.subclientId}]");
                }

                // Create picks the reclamation implementation from the request, and the work is
                // then started on that object.
                BaseSpaceReclamation baseSpaceReclamation = BaseSpaceReclamation.Create(spaceReclamationReq);
                baseSpaceReclamation.StartSpaceReclamation(spaceReclamationReq);
            }
            catch (CustomException customException)
            {
                // Set error code and message in the response
                resp = new AppMsg.GenericResp() 
                { 
                    errorCode = customException.ErrorCode, 
                    errorMessage = customException.Message 
                };

                GlobalInitializer.getLogger().logException(functionName, customException);
            }
            catch (ArgumentException argException)
            {
                // Set error code and message in the response
                resp = new AppMsg.GenericResp() 
                { 
                    errorCode = 1001, 
                    errorMessage = argException.Message
                };

                GlobalInitializer.getLogger().logException(functionName, argException);
            }
            catch (Exception exception)
            {
                // Set error code and message in the response
                resp = new AppMsg.GenericResp() 
                { 
                    errorMessage = exception.Message, 
                    errorCode = 1003 
                };

                GlobalInitializer.getLogger().logException(functionName, exception);
            }

            return resp;
        }

        private bool getCIServerForRole(CIEngineRoleDetails roleDetails, CVSearchReq req)
        {
            // Validate Subclient from request 
            if (req.advSearchGrp.galaxyFilter.Count == 0)
            {
                // An empty galaxy filter stops the search before any server lookup happens.
                GlobalInitializer.getLogger().DebugLvl("SearchImpl:getCIServerForRole", 1, "Edge:Galaxy security is empty. Search cannot continue.");
                return false;
            }

            // Cloud id comes from the first server already on the request and stays 0 when the
            // request lists none.
            int cloudId = 0;

            if (req.listOfCIServer != null && req.listOfCIServer.Count > 0)
            {
                cloudId = req.listOfCIServer[0].cloudID;
            }

            CVGalaxySecurityGroup subclientFilter = null;

            // Servers are resolved only when there is exactly one galaxy filter group and it names
            // at least one app. With two or more groups, whatever listOfCIServer already holds is
            // used as is.
            if (req.advSearchGrp != null && req.advSearchGrp.galaxyFilter != null && req.advSearchGrp.galaxyFilter.Count == 1)
            {
                subclientFilter = req.advSearchGrp.galaxyFilter[0];
                if (subclientFilter.appIdList != null && subclientFilter.appIdList.Count > 0)
                {
                    // Servers already on the request are wrapped and passed to the lookup as the
                    // ones already contacted.
                    CIServers serversContacted = null;

                    if (req.listOfCIServer != null)
                    {
                        serversContacted = new CIServers();
                        serversContacted.listOfCIServer = req.listOfCIServer;
                    }

                    int searchEngineClientId = 0;  // Client Id of the search engine
                    if(req.searchProcessingInfo != null && req.searchProcessingInfo.queryParams != null)
                    {
                        // Looks for INCLUDE_SEARCH_ENGINE by case-insensitive name and uses the
                        // first match. Its value must parse as an int, so "42" selects engine
                        // client 42, while a non-numeric or empty value leaves 0.
                        int qpEngineClientId = req.searchProcessingInfo.queryParams.FindIndex(param => param.param.Equals("INCLUDE_SEARCH_ENGINE", StringComparison.OrdinalIgnoreCase));
                        if(qpEngineClientId != -1 && !string.IsNullOrEmpty(req.searchProcessingInfo.queryParams[qpEngineClientId].value))
                        {
                            int engineClientId = 0;
                            if (int.TryParse(req.searchProcessingInfo.queryParams[qpEngineClientId].value, out engineClientId))
                            {
                                searchEngineClientId = engineClientId;
                            }
                        }
                    }

                    // Only the first app id is used, and the lookup result replaces the request's
                    // server list outright.
                    req.listOfCIServer = GetCIServer(subclientFilter.appIdList[0], cloudId, roleDetails.Role, roleDetails.CoreType, serversContacted, searchEngineClientId);
                }
            }

            if (req.listOfCIServer == null || req.listOfCIServer.Count == 0)
            {
                // A false result here means the lookup returned nothing for this subclient and
                // role, or the list was already empty when no lookup ran.
                GlobalInitializer.getLogger().DebugLvl("SearchImpl:getCIServerForRole", 1,
                    string.Format("List of CIServer empty. Search cannot continue for subclient: [{0}] and role: [{1}]",
                    subclientFilter?.appIdList?.FirstOrDefault(), roleDetails?.Role));
                return false;
            }

            // solrRole is instance state and is set only when servers were found, so a failed call
            // leaves the previous role in place.
            solrRole = roleDetails.Role;
            return true;
        }

        /// <summary>
        /// returns index server
        /// Gets Index Server Servers
        /// </summary>
        public static List<CIServer> GetIndexServer(int subclientid, CIServers ciServers = null)
        {
            // Looks up servers for the subclient, passing 0 for the second and fourth arguments of
            // GetCIServer.
            return GetCIServer(subclientid, 0, ciServers, 0);
        }

        /// <summary>
        /// Retrieves the next set of results for the specified stream reader.
        /// </summary>
        public virtual DM2ContentIndexingMsg.CVSearchResp GetNextSearchResults(String id)
        {
            // The reader must already be cached under this exact key in the business-layer cache;
            // EndReadSearchResults uses the same key to close and evict it.
            object obj = DM2WebLib.DM2Cache.CacheImpl.Get(String.Format("StreamResultsId_{0}", id), DM2WebLib.DM2Cache.CacheImpl.CacheEntity.DM2BizLayerCache);
            DM2ContentIndexingMsg.CVSearchResp resp = null;
            List<DM2ContentIndexingMsg.Error> errList = new List<DM2ContentIndexingMsg.Error>();
            try
            {
                if (obj == null)
                {
                    // 12803 covers a missing entry, an entry of the wrong type and a null chunk;
                    // 12801 marks end of stream. Each is turned into an entry in errList below
                    // instead of propagating.
                    throw new CustomException(12803,
                        String.Format("Unable to retrieve results. Cannot find StreamResultId {0} in cache", id));
                }

                CvSearchResponseStreamReader reader = (obj as CvSearchResponseStreamReader);
                if (reader == null)
                {
                    throw new CustomException(12803,
                        String.Format("Unable to retrieve results. invalid type of object found in cache for id {0}", id));
                }

                // ReadNext runs before the end-of-stream check. On the final chunk, resp holds
                // data and then 12801 is attached to it, so the caller receives the last results
                // together with the end marker.
                resp = reader.ReadNext();

                if (reader.EndOfStream)
                {
                    throw new CustomException(12801, reader.LastErrorMsg);
                }

                if (resp == null)
                {
                    throw new CustomException(12803, reader.LastErrorMsg);
                }
            }
            catch (CustomException e)
            {
                GlobalInitializer.getLogger().DebugLvl("SearchImpl:GetNextSearchResults", 1, "Failed to read stream results: {0}", e.Message);
                errList.Add(new DM2ContentIndexingMsg.Error() { errorCode = e.ErrorCode, errLogMessage = e.Message });
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("SearchImpl:GetNextSearchResults", e);
                errList.Add(new DM2ContentIndexingMsg.Error() { errorCode = 1003, errLogMessage = e.Message });
            }


            // errList is never null here. Errors are attached to the chunk read so far, or to a
            // new empty response when nothing was read.
            if (errList != null && errList.Count > 0)
            {
                if (resp == null)
                {
                    resp = new DM2ContentIndexingMsg.CVSearchResp();
                }
                resp.errList = errList;
            }

            //Print Only if Needed
            if (GlobalInitializer.getLogger().GetLogLevel() >= 10)
            {
                // The response is encoded only at log level 10 or higher, so normal runs skip the
                // serialization cost.
                GlobalInitializer.getLogger().DebugLvl("SearchImpl:GetNextSearchResults", 10, "Search response  : [{0}]", EncodeWrapper(resp));
            }

            return resp;
        }

        /// <summary>
        /// Ends read results for the given stream reader.
        /// </summary>
        public virtual AppMsg.GenericResp EndReadSearchResults(String id)
        {
            // Returns an empty response on success. CustomException failures return their code
            // without logging; other failures are logged and return 1003.
            AppMsg.GenericResp resp = new AppMsg.GenericResp();
            try
            {
                //get reader object from cache
                String key = String.Format("StreamResultsId_{0}", id);
                Object obj = DM2WebLib.DM2Cache.CacheImpl.Get(key, DM2WebLib.DM2Cache.CacheImpl.CacheEntity.DM2BizLayerCache);
                if (obj == null)
                {
                    throw new CustomException(12803,
                        String.Format("Unable to retrieve results. Cannot find StreamResultId {0} in cache", id));
                }
                CvSearchResponseStreamReader reader = (obj as CvSearchResponseStreamReader);
                if (reader == null)
                {
                    throw new CustomException(12803,
                        String.Format("Unable to retrieve results. invalid type of object found in cache for id {0}", id));
                }

                // Close runs before Remove. If Close throws, the cache entry stays, and a later
                // call with the same id can still find the reader.
                reader.Close();

                GlobalInitializer.getLogger().DebugLvl("SearchImpl:EndReadSearchResults", 4, "Removing streamreader from cache");
                DM2WebLib.DM2Cache.CacheImpl.Remove(key, DM2WebLib.DM2Cache.CacheImpl.CacheEntity.DM2BizLayerCache);
            }
            catch (CustomException e)
            {
                resp.errorCode = e.ErrorCode;
                resp.errorMessage = e.Message;
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("SearchImpl:EndReadSearchResults", e);
                resp.errorCode = 1003;
                resp.errorMessage = e.Message;
            }

            return resp;
        }

        protected void FillExportInputBeforeSearchPreparation(ExportResultsInput exportInput, CVSearchReq searchReq)
        {
            // Runs only when the first galaxy filter group lists clients, and later groups are
            // ignored. It is called before prepareForSearch, so it reads the client list exactly
            // as the caller sent it.
            if(searchReq.advSearchGrp != null && searchReq.advSearchGrp.galaxyFilter != null && searchReq.advSearchGrp.galaxyFilter.Count>0
                && searchReq.advSearchGrp.galaxyFilter[0].clients != null && searchReq.advSearchGrp.galaxyFilter[0].clients.Count > 0)
            {
                Dictionary<int, string> cacheCsIdNameCombo = new Dictionary<int, string>();
                foreach (var client in searchReq.advSearchGrp.galaxyFilter[0].clients)
                {
                    // Dictionary.Add throws on a repeated clientId, so a client listed twice
                    // aborts the export.
                    cacheCsIdNameCombo.Add(client.clientId, client.clientName);
                }

                if (exportInput.convertFields == null)
                {
                    exportInput.convertFields = new Dictionary<string, ValueConverter.ValueConverterInput>();
                }
                // Registers a converter that maps CLIENTID values in exported rows to client names
                // through the map just built. It overwrites any CLIENTID converter already
                // present.
                exportInput.convertFields["CLIENTID"] = new ValueConverter.ValueConverterInput() { convert = ValueConverter.ConvertToClientName,
                                                                                                            converterInput = cacheCsIdNameCombo };

                // Summary shows the client names comma-joined, for example clients 2:hostA and
                // 5:hostB give "hostA,hostB". exportInput.summaryInfo must already be non-null.
                exportInput.summaryInfo.clients = String.Join(",", cacheCsIdNameCombo.Values);
            }
        }

        /// <summary>
        /// Export the search results
        /// </summary>
        public virtual System.IO.Stream ExportSearchResults(CVSearchReq searchReq, int outType)
        {
            // Maps the integer to the writer enum. Undefined values are rejected with a message
            // naming the enum.
            System.IO.Stream stream = null;

            //validate outtype
            if (!Enum.IsDefined(typeof(CVExportSearchWriter), outType))
            {
                throw new Exception($"Invalid ouput type [{outType}]. The value is not defined in  {nameof(CVExportSearchWriter)} enum");
            }
            CVExportSearchWriter exportWriter = (CVExportSearchWriter)outType;

            //set export type based on search type
            CVExportSearchType exportType = CVExportSearchType.NORMAL;
            // A non-empty statsRequest switches the export to STATS; a null request stays NORMAL
            // and is rejected by the overload it reaches.
            if (searchReq!=null && searchReq.facetRequests != null && searchReq.facetRequests.statsRequest != null && searchReq.facetRequests.statsRequest.Count>0)
            {
                exportType = CVExportSearchType.STATS;
            }

            //process export request
            if (exportWriter == CVExportSearchWriter.EXCEL || exportWriter == CVExportSearchWriter.CSV)
            {
                // Excel and CSV go through the export-criteria path in streamed mode; only XML
                // uses the raw search stream. Any other defined writer value is rejected.
                ExportResultsInput expInput = new ExportResultsInput();
                expInput.outputType = exportWriter;
                expInput.exportType = exportType;
                expInput.streamedMode = true;
                
                // Runs on a fresh base SearchImpl, not on this instance. Overrides of
                // ExportSearchResults or ExportRawSearchResults in a derived class are bypassed,
                // and instance state such as solrRole starts over.
                SearchImpl searchImpl = new SearchImpl();
                stream = searchImpl.ExportSearchResults(searchReq, expInput);
            }
            else
            if (exportWriter == CVExportSearchWriter.XML)
            {
                SearchImpl searchImpl = new SearchImpl();
                stream = searchImpl.ExportRawSearchResults(searchReq);
            }
            else
            {
                throw new Exception($"Unsupported output type [{exportWriter}]");
            }

            return stream;
        }

        /// <summary>
        /// Export the search results
        /// </summary>
        public virtual System.IO.Stream ExportSearchResults(CVSearchReq req, ExportResultsInput expInput)
        {
            // The order matters: fill export input, prepare the request, make sure servers exist,
            // reject non-SOLR engines, then build the SOLR criteria and stream. Any exception is
            // logged and rethrown unchanged, and elapsed milliseconds are logged on every path.
            System.IO.Stream stream = null;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            try
            {
                // Validae request
                if (req == null)
                {
                    throw new Exception($"Export Search request supplied is NULL.");
                }

                if(VERBOSE)
                {
                    GlobalInitializer.getLogger().DebugLvl("SearchImpl:ExportSearchResults", 5, "Export Request before processing : [{0}]", EncodeWrapper(req));
                }

                // Must precede prepareForSearch; see FillExportInputBeforeSearchPreparation.
                FillExportInputBeforeSearchPreparation(expInput, req);

                // Prepare request
                if (!prepareForSearch(req))
                {
                    throw new Exception($"Export preparation failed.");
                }

                // Add enforcement : List of CIServer is required 
                if (req.listOfCIServer == null || req.listOfCIServer.Count == 0)
                {
                    // Called only when preparation left no servers on the request.
                    ensureCIServer(req);
                }

                // Check if request contains any legacy search engine, export is only supported with SOLR search engine
                if (supportSolrOnlyCheckFailed(req))
                {
                    // This check runs before the cast below; the as cast would give null if the
                    // criteria were not SOLR-based.
                    throw new Exception($"Export not supported on target search engine, as it is not of type SOLR.");
                }

                if (VERBOSE)
                {
                    GlobalInitializer.getLogger().DebugLvl("SearchImpl:ExportSearchResults", 5, "Export Request after processing : [{0}]", EncodeWrapper(req));
                }

                // Export using SOLR
                SolrBaseSearchCriteria solrSearchCriteria = ((GetSearchCriteria(req.mode) as SolrBaseSearchCriteria));

                //export criteria
                SolrExportCriteria exportCriteria = ExportFactory.GetExportCriteria(expInput);
                // init must come before ExportStream, because it hands the prepared request and
                // search criteria to the export criteria chosen by ExportFactory from expInput.
                exportCriteria.init(req, solrSearchCriteria);
                GlobalInitializer.getLogger().DebugLvl("SearchImpl:ExportSearchResults", 2, "Initiating Export...");

                stream = exportCriteria.ExportStream();

                if (stream!=null)
                {
                    GlobalInitializer.getLogger().DebugLvl("SearchImpl:ExportSearchResults", 5, "Export completed...");
                }
                else
                {
                    // A null stream is logged as a failure but still returned to the caller, not
                    // thrown.
                    GlobalInitializer.getLogger().DebugLvl("SearchImpl:ExportSearchResults", 1, "Export Failed...");
                }

            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("SearchImpl:ExportSearchResults", e);
                throw;
            }
            finally
            {
                stopwatch.Stop();
                GlobalInitializer.getLogger().DebugLvl("SearchImpl:ExportSearchResults", 1, "Time taken by Export [{0}]ms", stopwatch.ElapsedMilliseconds);
            }

            return stream;
        }

        /// <summary>
        /// Export the search results using raw writer
        /// </summary>
        public virtual System.IO.Stream ExportRawSearchResults(CVSearchReq req)
        {
            // Same preparation steps as the export-criteria overload, except that no export input
            // is filled. After init, the SOLR criteria's own stream is returned directly.
            System.IO.Stream stream = null;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            try
            {
                // Validae request
                if (req == null)
                {
                    throw new Exception($"Export Search request supplied is NULL.");
                }

                if (VERBOSE)
                {
                    GlobalInitializer.getLogger().DebugLvl("SearchImpl:ExportRawSearchResults", 5, "Export Request before processing : [{0}]", EncodeWrapper(req));
                }
                
                // Prepare request
                if (!prepareForSearch(req))
                {
                    throw new Exception($"Export preparation failed.");
                }

                // Add enforcement : List of CIServer is required 
                if (req.listOfCIServer == null || req.listOfCIServer.Count == 0)
                {
                    ensureCIServer(req);
                }

                // Check if request contains any legacy search engine, export is only supported with SOLR search engine
                if (supportSolrOnlyCheckFailed(req))
                {
                    throw new Exception($"Export not supported on target search engine, as it is not of type SOLR.");
                }

                if (VERBOSE)
                {
                    GlobalInitializer.getLogger().DebugLvl("SearchImpl:ExportRawSearchResults", 5, "Export Request after processing : [{0}]", EncodeWrapper(req));
                }

                // Export using SOLR
                SolrBaseSearchCriteria solrSearchCriteria = ((GetSearchCriteria(req.mode) as SolrBaseSearchCriteria));

                solrSearchCriteria.init(req);

                // init reports problems through SearchResponse.errList and not by throwing. Only
                // an empty or null list lets the stream run; otherwise the first error's message
                // becomes the exception text.
                if (solrSearchCriteria.SearchResponse.errList == null || solrSearchCriteria.SearchResponse.errList.Count == 0)
                {
                    GlobalInitializer.getLogger().DebugLvl("SearchImpl:ExportRawSearchResults", 2, "Initiating ExecuteStream ...");
                    stream = solrSearchCriteria.ExecuteStream();
                    GlobalInitializer.getLogger().DebugLvl("SearchImpl:ExportRawSearchResults", 5, "The direct search stream has been returned to the caller");
                }
                else
                {
                    throw new Exception($"Failed to initialize ExportCriteria {solrSearchCriteria.SearchResponse.errList[0].errLogMessage}..");
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("SearchImpl:ExportRawSearchResults", e);
                throw;
            }
            finally
            {
                stopwatch.Stop();
                GlobalInitializer.getLogger().DebugLvl("SearchImpl:ExportRawSearchResults", 1, "Time taken by Export [{0}]ms", stopwatch.ElapsedMilliseconds);
            }

            return stream;
        }

        /// <summary>
        /// Returns the status of import index operation.
        /// Import Index
        /// </summary>
        public CVImportIndexResp PerformImportIndexOperation(CVImportIndexReq importReq)
        {
            // Returns a response on every path; failures are set on resp.error instead of thrown.
            // jobId is 0 until converted and is used only for logging. If the request's jobId does
            // not convert, the log line reports 0.
            CVImportIndexResp resp = null;
            ulong jobId = 0;
            try
            {
                if (importReq == null)
                    throw new CustomException(1001, "ImportReq is null");

                jobId = Convert.ToUInt64(importReq.jobId);
                LogUtil.LogXMLObject("SearchImpl:PerformImportIndexOperation", "Request received", importReq, jobId, 5);

                // Zero or negative destination ids yield error 1001 before any server lookup.
                if (importReq.destinationAppId <= 0)
                    throw new CustomException(1001, "Invalid destination subclientid");

                CIServer ciServer = GetImportIndexDestinationServer(importReq.destinationAppId, jobId);
                CentralIndexSearchCriteria criteria = CentralIndexSearchCriteria.Create(importReq.destinationAppId, new List<CIServer>() { ciServer }, 0, false);
                SolrBaseSearchCriteria searchCriteria = null;
                // A source search criteria is built only for MERGE and IMPORT_TO_DISK; every other
                // operation passes null to ImportIndex.
                if (importReq.importOpType == ImportIndexOpType.MERGE || importReq.importOpType == ImportIndexOpType.IMPORT_TO_DISK)
                {
                    searchCriteria = GetImportIndexSourceSearchCriteria(importReq.searchReq);
                }
                resp = criteria.ImportIndex(importReq, searchCriteria);
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException("SearchImpl:PerformImportIndexOperation", e);
                // The error code comes from GetCustomException, and the message starts as the raw
                // exception text.
                CustomException customException = GetCustomException(e);

                resp = resp ?? new CVImportIndexResp();
                resp.error = new Error() { errLogMessage = e.Message, errorCode = customException.ErrorCode };
                // Search-server failures replace the message with the failed host list, reading
                // busy for a timeout and down otherwise. The same hosts are also exposed in
                // customMap under INDEX_SERVERS, or null when there are none.
                if (e is Pelvevel.InfoRetrieval.SearchServerException)
                {
                    var failedSolrhosts = (e as Pelvevel.InfoRetrieval.SearchServerException).GetFailedSolrHostnames();
                    if (e is Pelvevel.InfoRetrieval.SearchServerTimeoutException)
                    {
                        resp.error.errLogMessage = "Index server [" + StringUtil.JoinValues<String>("," , failedSolrhosts) + "] is busy";
                    }
                    else
                    {
                        resp.error.errLogMessage = "Index server [" + StringUtil.JoinValues<String>(",", failedSolrhosts) + "] is down";
                    }
                    resp.error.customMap = new NameValueMap() { name = "INDEX_SERVERS", values = failedSolrhosts != null ? failedSolrhosts.ToList() : null };
                }
            }

            // The response is logged at level 1 when it carries an error and at level 5 otherwise.
            int logLevel = (resp?.error != null) ? 1 : 5;
            LogUtil.LogXMLObject("SearchImpl:PerformImportIndexOperation", "Reponse returned", resp, jobId, logLevel);
            return resp;
        }

        /// <summary>
        /// Picks the first server after removing duplicates by URL; DistinctBy keeps the first
        /// entry per URL. An invalid cloud triggers one engine-info refresh and a recheck. Codes:
        /// 15301 when no server is found or any unexpected error occurs, 15303 when the cloud is
        /// still invalid after the refresh.
        /// </summary>
        private CIServer GetImportIndexDestinationServer(int destAppId, ulong uJobId)
        {
            CIServer serverInfo = null;
            try
            {
                LogUtil.getLogger().DebugLvl("SearchImpl:GetImportIndexDestinationServer", 4, uJobId, String.Format("Fetching destination server information for subclientid: {0}", destAppId));
                List<CIServer> ciServerList = GetCIServer(destAppId, 0, null);
                if (ciServerList == null || ciServerList.Count == 0)
                    throw new CustomException(15301, String.Format("Failed to find destination server information for subclient: {0}", destAppId));
                ciServerList = ciServerList.DistinctBy(server => server.cIServerURL).ToList();
                serverInfo = ciServerList[0];

                if(!IsValidCloud(serverInfo.cloudID))
                {
                    // The refresh runs only when the first check fails, so a valid cloud costs no
                    // refresh.
                    RefreshEngineInfo(EAnalyticsRemoveCaller.REVIEWSET, "Refresh the cache from ImportIndex API");
                }

                if (!IsValidCloud(serverInfo.cloudID))
                    throw new CustomException(15303, $"Destination server [{serverInfo.engineName}] is not valid for import index operation.");

            }
            catch (CustomException)
            {
                // Rethrown as is so that 15301 and 15303 reach the caller unchanged, while other
                // exceptions are wrapped as 15301 and lose their original type.
                throw;
            }
            catch (Exception e)
            {
                throw new CustomException(15301, e.Message);
            }

            return serverInfo;
        }
    }
}
