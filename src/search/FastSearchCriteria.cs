/*
 * Turns a CVSearchReq into an IRSearchContainer for the InfoRetrieval library and runs it. init
 * stores the request, creates the response and calls BuildSearchCriteria, which runs its steps in
 * order: it creates the container and criteria, adds one IRContextInfo per requested index server,
 * copies paging and query parameters, binds the common, email, file and galaxy filter groups, and
 * applies refinements. InitiateSearch then hands the container to a single result manager, or to a
 * federator when there are several, and copies results or errors into searchResponse.
 * BuildSearchCriteria and InitiateSearch catch exceptions and record them as Error entries in
 * searchResponse.errList, so init must run before either search method.
 */
using System;
using System.Collections.Generic;
using com.pelvevel.biz.legacy;
using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2WebDB;
using Pelvevel.InfoRetrieval;
using Pelvevel.Utils;
using com.pelvevel.biz.search.federation;
using IRBooleanOperator = Pelvevel.InfoRetrieval.IRBooleanOperator;
using ValueDataType = Pelvevel.InfoRetrieval.ValueDataType;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Derived classes supply the file and email security filters through the two abstract hooks,
    /// and this class does the rest of building and running the query. The fields hold the state
    /// that BuildSearchCriteria builds and InitiateSearch reads later.
    /// </summary>
    public abstract class FastSearchCriteria : BaseSearchCriteria
    {

        /// <summary>
        /// Criteria object that the filter-building methods add content and security bindings to.
        /// It is also set as searchContainer.Criteria and passed to ExecuteSearch on the
        /// single-source path.
        /// </summary>
        protected IRSearchCriteria searchCriteria;
        /// <summary>
        /// Container passed to the result managers or the federator. It holds the criteria, the
        /// processing info and one context per index server.
        /// </summary>
        protected IRSearchContainer searchContainer;

        protected List<IRFilterCriteriaGroup> contentFilterCriteria;
        /// <summary>
        /// Receives the binder built from the file filter groups and returns the binder to
        /// register. That binder is null when canBuildFileCriteria is false. If the hook returns
        /// null, no file binding is added.
        /// </summary>
        protected abstract CriteriaGroupBinder BuildFileSecurityFilter(CriteriaGroupBinder criteriaBinder);
        /// <summary>
        /// Same contract as BuildFileSecurityFilter, applied to the binder built from the email
        /// filter groups.
        /// </summary>
        protected abstract CriteriaGroupBinder BuildEmailSecurityFilter(CriteriaGroupBinder criteriaBinder);

        /// <summary>
        /// Read once when the object is constructed, so a later change of log level does not affect
        /// this instance. It gates the costlier debug calls, such as serializing the whole
        /// criteria.
        /// </summary>
        public bool VERBOSE = GlobalInitializer.getLogger().GetLogLevel() >= 5;


        /// <summary>
        /// processRequest runs before searchRequest is assigned. searchResponse and its errList
        /// must exist before BuildSearchCriteria, because every build failure is recorded there.
        /// </summary>
        internal override void init(CVSearchReq req)
        {
            
            processRequest(req);

            searchRequest = req;

            // A fresh response per init, so errors and results from an earlier init on this object
            // are dropped.
            searchResponse = new CVSearchResp();

            searchResponse.errList = new List<Error>();
            
            BuildSearchCriteria();
  
        }
        
        /// <summary>
        /// Only FIND_COUNT is handled. It runs the full search and returns the total hit count as a
        /// string, or "0" when no processing info came back, as after a failed search. Any other
        /// type is logged and rejected with NotSupportedException.
        /// </summary>
        public override Object InitiateSearchEx(SearchType type)
        {
            string searchCount = "0";
            if (type == SearchType.FIND_COUNT)
            {
                InitiateSearch();
                if (searchResponse != null && searchResponse.proccessingInfo != null)
                {
                    GlobalInitializer.getLogger().DebugLvl("FastSearchCriteria:InitiateSearchEx", 5, "Total hits :{0}", searchResponse.proccessingInfo.totalHits);
                    searchCount = searchResponse.proccessingInfo.totalHits.ToString();
                }
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl("FastSearchCriteria:InitiateSearchEx", 1, "Invalid parameter specified. [{0}] is not supprted for FAST", type);
                throw new NotSupportedException();
            }

            return searchCount;

        }
       


        /// <summary>
        /// Steps run in a fixed order: InitCriteria creates the objects the later steps write into,
        /// InitSearchEngine needs searchContainer, and filter building needs searchCriteria. Any
        /// exception stops the remaining steps and leaves a partly built container. It is logged
        /// and stored as error 3001 with the exception message, and is not rethrown.
        /// </summary>
        protected void BuildSearchCriteria() 
        {
            string tag = "FastSearchCriteria:BuildSearchCriteria";
            try
            {
                InitCriteria();
                InitSearchEngine();
                BuildSearchProcessingInfo();
                BuildSearchFilterCriteria();
                ApplyFacetsToQuery();
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(tag, e);
                Error error = new Error();
                error.errorCode = 3001;
                error.errLogMessage = e.Message;
                searchResponse.errList.Add(error);
            }

        }

        /// <summary>
        /// Replaces any previous container and criteria, so calling it again discards earlier
        /// bindings and contexts.
        /// </summary>
        protected void InitCriteria() 
        {
            
            searchContainer = new IRSearchContainer();

            
            contentFilterCriteria = new List<IRFilterCriteriaGroup>();

            searchCriteria = new IRSearchCriteria();
           
            // The criteria identifier comes from the request's search ID.
            searchCriteria.Identifier = searchRequest.searchRequestID;
            
            // An empty request ID still yields a unique criteria identifier, a new GUID. In that
            // case InitSearchEngine leaves searchContainer.ID unset, so the two identifiers
            // differ.
            if (string.IsNullOrEmpty(searchRequest.searchRequestID))
            {
                searchCriteria.Identifier = Guid.NewGuid().ToString();
            }

            processingInfo = new QueryProcessingInfo();
            // The query timeout comes from configuration, not from the request.
            processingInfo.TimeoutInMS = dmConf.getTimeoutInMS();
            
            searchContainer.ProcessingInfo = processingInfo;

            searchContainer.Criteria = searchCriteria;
            
            searchContainer.EnableCommonProcessingInfo = true;
            

        }

        /// <summary>
        /// Adds one FAST-typed IRContextInfo per entry in listOfCIServer and picks the host type
        /// and host details from the server's version and provider type. A server that is not Solr,
        /// QI, QIE or SPP still gets a context, but with an empty HostInfo and no host type set
        /// here. With no servers listed, readCIServerFromConfig is called instead.
        /// </summary>
        protected void InitSearchEngine()
        {
            string tag = "FastSearchCriteria:InitSearchEngine";
            if (!string.IsNullOrEmpty(searchRequest.searchRequestID))
            {
                // The container ID is only overwritten when the request carries an ID.
                searchContainer.ID = searchRequest.searchRequestID;
            }
            if (searchRequest.listOfCIServer != null && searchRequest.listOfCIServer.Count > 0)
            {
                HostInfo hostInfo = null;
                IRContextInfo searchContext = null;
                // Every context is given the same raw query text, or an empty string when the
                // advanced group has none.
                string rawQuery = string.Empty;
                if (searchRequest.advSearchGrp != null && !string.IsNullOrEmpty(searchRequest.advSearchGrp.rawQuery))
                {
                    rawQuery = searchRequest.advSearchGrp.rawQuery;
                }

                foreach (CIServer cIServ in searchRequest.listOfCIServer)
                {
                    
                    // A new context and a new HostInfo are made for each server, so no details
                    // carry over from the previous entry.
                    searchContext = new IRContextInfo(IRContextInfo.SearchType.FAST);
                    searchContext.Identifier = cIServ.engineID;
                    // The identifier falls back from engineID to cloudID when that is positive,
                    // and otherwise to a fresh GUID. For example, an empty engineID with cloudID 7
                    // gives "7".
                    if(string.IsNullOrEmpty(searchContext.Identifier))
                    {
                        if(cIServ.cloudID>0)
                        {
                            searchContext.Identifier = cIServ.cloudID.ToString();
                        }
                        else
                        {
                            searchContext.Identifier = Guid.NewGuid().ToString();
                        }
                        
                    }
                    hostInfo = new HostInfo();
                    // A version starting with "Solr", in any letter case, takes priority over the
                    // provider type. Such a server is handled here even if its type is QI or SPP.
                    if (cIServ.version != null && cIServ.version.StartsWith("Solr", StringComparison.OrdinalIgnoreCase))
                    {
                        searchContext.HostType = "SOLR";
                        CIServer cIServerInfo = null;
                        if (cIServ.clientId > 0)
                        {
                            // Stored server details are looked up only for a positive clientId.
                            // When there is no lookup, or it returns null, the request's own entry
                            // supplies the host name, port, URL and client fields.
                            cIServerInfo = GetCIServerInfo(cIServ.clientId, cIServ.cloudID);
                        }
                        if (cIServerInfo == null)
                        {
                            GlobalInitializer.getLogger().DebugLvl(tag, 5, "The CI Server is null");
                            hostInfo.Name = cIServ.clientName;
                            hostInfo.ID = cIServ.clientId.ToString();
                            hostInfo.Port = (uint)cIServ.basePort;
                            hostInfo.Host = cIServ.hostName;
                            hostInfo.URL = cIServ.cIServerURL;
                        }
                        else
                        {
                            hostInfo.Name = cIServerInfo.clientName;
                            hostInfo.ID = cIServerInfo.clientId.ToString();
                            hostInfo.Port = (uint)cIServerInfo.basePort;
                            hostInfo.Host = cIServerInfo.hostName;
                            hostInfo.URL = cIServerInfo.cIServerURL;     
                        }

                        
                        // Rewrites the type on the request's own CIServer entry, so anything
                        // reading listOfCIServer afterwards sees LOCAL for this server.
                        cIServ.type = SearchProvider.LOCAL;
                    }
                    else if (cIServ.type == SearchProvider.QI || cIServ.type==SearchProvider.QIE)
                    {
                        CIServer cIServerInfo = null;
                        if (cIServ.clientId > 0)
                        {
                            // As in the Solr branch, stored details are preferred over the
                            // request's entry when the lookup succeeds, and that includes the
                            // version.
                            cIServerInfo = GetCIServerInfo(cIServ.clientId, cIServ.cloudID);
                        }
                        
                        // Default major version, used when neither the stored entry nor the
                        // request entry gives a usable version.
                        string version = "5";
                        if (cIServerInfo == null)
                        {
                            GlobalInitializer.getLogger().DebugLvl(tag, 5, "The CI Server is null");
                            // Only the first character of the version is used, and a leading "0"
                            // falls back to the default. For example, "7.1" gives "7" and "0.9"
                            // keeps "5".
                            if (!string.IsNullOrEmpty(cIServ.version) && cIServ.version.Substring(0, 1) != "0")
                            {
                                version = cIServ.version.Substring(0, 1);
                            }
                            
                            hostInfo.Name = cIServ.clientName;
                            hostInfo.ID = cIServ.clientId.ToString();
                            hostInfo.Port = (uint)cIServ.basePort;
                            hostInfo.Host = cIServ.hostName;
                            hostInfo.URL = cIServ.cIServerURL;
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(cIServerInfo.version) && cIServerInfo.version.Substring(0, 1) != "0")
                            {
                                version = cIServerInfo.version.Substring(0, 1);
                            }
                            
                            hostInfo.Name = cIServerInfo.clientName;
                            hostInfo.ID = cIServerInfo.clientId.ToString();
                            hostInfo.Port = (uint)cIServerInfo.basePort;
                            hostInfo.Host = cIServerInfo.hostName;
                            hostInfo.URL = cIServerInfo.cIServerURL;
                        }

                        //For V10 SJ Servers with V10 CIServer
                        if (cIServ.type == SearchProvider.UNKNOWN)
                        {
                            cIServ.type = SearchProvider.QI;
                        }

                        // HostType joins the enum name and the version digit. For example, type
                        // QIE with version "7.1" gives "QIE7".
                        string searchEngine = Enum.GetName(typeof(SearchProvider), cIServ.type);

                        GlobalInitializer.getLogger().DebugLvl(tag, 4, "Engine type: [{0}] and version: [{1}]", searchEngine, version);
                        
                        searchContext.HostType = searchEngine + version;
                    }
                    else if (cIServ.type == SearchProvider.SPP)
                    {
                        searchContext.HostType = "SPP";
                        // SharePoint server details, including the URL and stored credentials, are
                        // read for the client ID in every mode.
                        CIServer serverInfo = SearchUtils.GetSharepointInformation(cIServ.clientId);
                        // INDIVIDUAL mode authenticates as the requesting user. Any other mode
                        // uses the credentials stored with the server, through GetAccessInfo.
                        if (searchRequest.mode == SiteMode.INDIVIDUAL)
                        {
                            //Building access assuming SPP Authentication is set to SPP Authentication.
                            searchContext.AccessInfo = new Pelvevel.InfoRetrieval.Credentials();

                            // The Domino user information is used only when it is present, its
                            // user name is non-empty and its domain has service type 3. In every
                            // other case the main userInformation supplies the account.
                            if ((searchRequest.dominoUserInformation != null) &&
                                (searchRequest.dominoUserInformation.userName.Length > 0) &&
                                (searchRequest.dominoUserInformation.domain.serviceType == 3))
                            {
                                searchContext.AccessInfo.user = searchRequest.dominoUserInformation.userName;

                                searchContext.AccessInfo.domain = searchRequest.dominoUserInformation.domain.domainName;
                                // A password stored for the user GUID takes precedence, and the
                                // password sent in the request is only the fallback.
                                searchContext.AccessInfo.password = _Login.getPasswordByGUID(searchRequest.dominoUserInformation.userGuid);

                                if (string.IsNullOrEmpty(searchContext.AccessInfo.password))
                                {
                                    searchContext.AccessInfo.password = searchRequest.dominoUserInformation.password;
                                }

                            }
                            else
                            {
                                searchContext.AccessInfo.user = searchRequest.userInformation.userName;

                                if (searchRequest.userInformation.domain.domainName != null)
                                {
                                    searchContext.AccessInfo.domain = searchRequest.userInformation.domain.domainName;
                                }

                                searchContext.AccessInfo.password = _Login.getPasswordByGUID(searchRequest.userInformation.userGuid);

                                if (string.IsNullOrEmpty(searchContext.AccessInfo.password))
                                {
                                    searchContext.AccessInfo.password = searchRequest.userInformation.password;
                                }

                            }

                            // When neither source gives a password, error 1124 is recorded and the
                            // thrown exception aborts the whole build. BuildSearchCriteria then
                            // records it a second time as error 3001.
                            if (string.IsNullOrEmpty(searchContext.AccessInfo.password))
                            {
                                DM2ContentIndexingMsg.Error error = new DM2ContentIndexingMsg.Error();
                                error.errorCode = 1124;
                                error.errLogMessage = "Unable to proceed probably due to WebService restarted. Please try to login again.";
                                searchResponse.errList.Add(error);
                                GlobalInitializer.getLogger().DebugLvl(tag, 1, error.errLogMessage);
                                throw new Exception(error.errLogMessage);
                            }

                        }//end if individual mode
                        else
                        {
                            // Non-individual modes depend on serverInfo.credentials being present.
                            searchContext.AccessInfo = GetAccessInfo(serverInfo);
                        }

                        hostInfo.URL = serverInfo.cIServerURL;
                        // hostInfo was created fresh for this server and only its URL is set so
                        // far, so this lookup runs whenever clientId is positive. GetClient fills
                        // in the client name and can change the ID through its ref arguments, and
                        // both feed hostInfo.
                        if(string.IsNullOrEmpty(hostInfo.Name) && cIServ.clientId>0)
                        {
                            DM2WebDB.dmClient client = new DM2WebDB.dmClient();
                            string clientName = string.Empty;
                            int clientId = cIServ.clientId;
                            searchContext.ClientID = clientId;
                            client.GetClient(ref clientName, ref clientId);
                            hostInfo.Name = clientName;
                            hostInfo.ID = clientId.ToString();
                        }
                        searchContext.ClientName = hostInfo.Name;
                    }

                    // The raw query and the host are attached to every context, whatever branch
                    // ran above.
                    searchContext.RawQuery = rawQuery;

                    searchContext.AddQueryHost(hostInfo);

                    if (searchRequest.advSearchGrp != null)
                    {
                        // The querying mode of the advanced search group is mapped to an IR search
                        // type and applied to each context.
                        searchContext.IRSearchType = SearchUtils.GetSearchType(SearchRequest.advSearchGrp.modeOfQuerying);
                    }

                    searchContainer.AddSearchContext(searchContext);

                }
            }
            else
            {
                readCIServerFromConfig();

            }
        }

        /// <summary>
        /// Builds credentials from the server's stored account and decrypts the stored password
        /// through configuration. Domain stays unset when the stored credentials have none.
        /// </summary>
        private Pelvevel.InfoRetrieval.Credentials GetAccessInfo(CIServer server)
        {
            Pelvevel.InfoRetrieval.Credentials  cred = new Pelvevel.InfoRetrieval.Credentials();

            cred.user = server.credentials.userName;

            cred.password = dmConf.GetDecryptedPassword(server.credentials.password);
            
            if(server.credentials.domain!=null)
            {
                cred.domain = server.credentials.domain.domainName;
            }

            return cred;
        }

        private void readCIServerFromConfig()
        {
            
        }

        /// <summary>
        /// Copies paging from the request. When SampleSize is above 1, the page size is widened to
        /// PageSize * (SampleSize + 1); for example, page size 20 with sample size 3 gives 80. A
        /// sample size of 0 or 1 leaves the page size as sent.
        /// </summary>
        protected void BuildSearchProcessingInfo()
        {
            searchContainer.ProcessingInfo.PageSize = searchRequest.searchProcessingInfo.pageSize;

            // The request offset is cast to UInt64, so it must not be negative.
            searchContainer.ProcessingInfo.ResultOffset = (UInt64)searchRequest.searchProcessingInfo.resultOffset;

            searchContainer.ProcessingInfo.SampleSize = searchRequest.searchProcessingInfo.sampleSize;
            if (searchContainer.ProcessingInfo.SampleSize > 1)
            {
                searchContainer.ProcessingInfo.PageSize = searchContainer.ProcessingInfo.PageSize * (searchContainer.ProcessingInfo.SampleSize + 1);
            }

            BuildSearchParameters();

        }

       
        /// <summary>
        /// A null parameter list leaves QueryParameters as it was. Otherwise a new list replaces
        /// it, holding one IRParameter per request entry in request order.
        /// </summary>
        protected void BuildSearchParameters()
        {
            if(searchRequest.searchProcessingInfo.queryParams==null)
            {
                return;
            }

            searchContainer.ProcessingInfo.QueryParameters = new List<IRParameter>();

            IRParameter pram = null;

            foreach (SearchParameters par in searchRequest.searchProcessingInfo.queryParams)
            {
                pram = new IRParameter();
                pram.Param = par.param;
                pram.Value = par.value;
                // The request's value type is mapped to the library's type through
                // SearchUtils.GetValType.
                pram.TypeVal = SearchUtils.GetValType(par.valtype);
                searchContainer.ProcessingInfo.QueryParameters.Add(pram);
            }


        }

        /// <summary>
        /// Fills searchCriteria in a fixed order: keyword, common filters, email filters, file
        /// filters and then galaxy security filters. Each step adds its own binding, so this order
        /// is also the order in which the bindings are added.
        /// </summary>
        protected void BuildSearchFilterCriteria() 
        {
            // A keyword that is null, empty or only whitespace leaves searchCriteria.keyword
            // unset.
            if (searchRequest.advSearchGrp != null && 
                searchRequest.advSearchGrp.cvSearchKeyword != null &&
                !string.IsNullOrWhiteSpace(searchRequest.advSearchGrp.cvSearchKeyword.keyword))
            {
                searchCriteria.keyword = searchRequest.advSearchGrp.cvSearchKeyword.keyword;
            }

            // The keyword and the filter bindings are combined with AND.
            searchCriteria.KeywordSearchFilterBindOperator = IRBooleanOperator.AND;

            if (VERBOSE)
            {
                GlobalInitializer.getLogger().DebugLvl("FastSearchCriteria:BuildSearchFilterCriteria", 5, "Building common criteria..");
            }

            BuildCommonCriteria();

            if (VERBOSE)
            {
                GlobalInitializer.getLogger().DebugLvl("FastSearchCriteria:BuildSearchFilterCriteria", 5, "Building common criteria completed..");
                GlobalInitializer.getLogger().DebugLvl("FastSearchCriteria:BuildSearchFilterCriteria", 5, "Building EmailgroupFilterCrtiteria..");
            }


            BuildEmailGroupFilterCriteria();

            if (VERBOSE)
            {
                GlobalInitializer.getLogger().DebugLvl("FastSearchCriteria:BuildSearchFilterCriteria", 5, "Building EmailgroupFilterCrtiteria completed..");
                GlobalInitializer.getLogger().DebugLvl("FastSearchCriteria:BuildSearchFilterCriteria", 5, "Building FileGroupFilterCriteria..");
            }

            // File filters, including the file security filter, are skipped when userInformation
            // is null or the user's domain has service type 3.
            if (searchRequest.userInformation != null && searchRequest.userInformation.domain.serviceType != 3)
            {
                BuildFileGroupFilterCriteria();

                if (VERBOSE)
                {
                    GlobalInitializer.getLogger().DebugLvl("FastSearchCriteria:BuildSearchFilterCriteria", 5, "Building FileGroupFilterCriteria completed..");
                    GlobalInitializer.getLogger().DebugLvl("FastSearchCriteria:BuildSearchFilterCriteria", 5, "Building GalaxyCriteria..");
                }

            }
            
            // Galaxy security criteria are built on every path, whatever happened to the file
            // filters.
            BuildGalaxyCriteria();
            GlobalInitializer.getLogger().DebugLvl("FastSearchCriteria:BuildSearchFilterCriteria", 5, "Building GalaxyCriteria completed..");
           

        }



        

        #region Criteria Building Function


        
        /// <summary>
        /// Turns a list of request filter groups into IRFilterCriteriaGroup entries plus the binder
        /// that joins them. When the setting EmailQueryWithCopyField parses as true, the work goes
        /// to BuildCriteriaWithCopyField; a missing or unparsable setting counts as false. Both
        /// paths number the groups in place on the request and trim every value in place.
        /// </summary>
        protected List<IRFilterCriteriaGroup> BuildCriteria(string groupName, List<CVSearchGroup> groupList, out CriteriaGroupBinder criteriaBinder)
        {
            List<IRFilterCriteriaGroup> criteriaList = new List<IRFilterCriteriaGroup>();
            bool isCopyCriteria = false;
            
            DM2WebDB.dmSetting set = new DM2WebDB.dmSetting();
                
            object groupCc = set.GetSetting("EmailQueryWithCopyField");
                
            if(groupCc !=null)
            {
                Boolean.TryParse(groupCc.ToString(), out isCopyCriteria);
            }
            

            if (isCopyCriteria)
            {
                criteriaList = BuildCriteriaWithCopyField(groupName, groupList, out criteriaBinder);
            }
            else
            {

                // The binder's inter-group operator comes from the first group only, and an empty
                // list falls back to OR. The other two operators passed to the binder are fixed at
                // AND and OR.
                DM2ContentIndexingMsg.IRBooleanOperator interGrpOp = DM2ContentIndexingMsg.IRBooleanOperator.OR;
                if (groupList != null && groupList.Count > 0)
                {
                    interGrpOp = groupList[0].interGroupOP;


                }
                criteriaBinder = SearchUtils.BuildCriteriaGroupBinder(groupName, interGrpOp, DM2ContentIndexingMsg.IRBooleanOperator.AND, DM2ContentIndexingMsg.IRBooleanOperator.OR);


                CALTANOXformPolicyManager xFormPolicyManager = new CALTANOXformPolicyManager();


                IRFilterCriteriaGroup criteria = null;
                ValueOperatorSet valOpSet = null;
                ValueOperatorSet entValOpSet = null;
                int index = 0;
                foreach (CVSearchGroup srchGrp in groupList)
                {
                    // Overwrites groupId on the request's group with its position (0, 1, 2 and so
                    // on), and the same number becomes criteria.ID.
                    srchGrp.groupId = index++;
                    CVSearchFilter srchFilter = srchGrp.filter;
                    criteria = null;
                    if (srchFilter.filters != null)
                    {

                        foreach (FieldValue fieldVal in srchFilter.filters)
                        {
                            string curField = fieldVal.field;
                            Value value = fieldVal.fieldValues;

                            // Trimmed values are written back into the request's Value object, so
                            // later readers of the request see the trimmed text.
                            List<string> newStrings = new List<string>();
                            foreach (string val in fieldVal.fieldValues.values)
                            {
                                newStrings.Add(val.Trim());
                            }
                            value.values = newStrings;

                            // For entity groups, the field name becomes ENTITY and every field
                            // adds to one shared entValOpSet. That value set is passed by ref and
                            // never reset, so it spans every field and group in this call.
                            if (srchGrp.groupIdentifier == GroupName.ENTITIES)
                            {
                                SearchUtils.BuildEntityValuesOperatorSet(fieldVal.field, value.valtype, value.values, fieldVal.intraFieldOp, ref entValOpSet);
                                valOpSet = entValOpSet;
                                curField = "ENTITY";
                            }
                            else
                            {
                                ValueOperatorSet curValOpSet = SearchUtils.BuildValuesOperatorSet(value.valtype, value.values, fieldVal.intraFieldOp);
                                // Non-entity value sets go through the transform policy manager,
                                // and its result is what the criteria group gets.
                                valOpSet = xFormPolicyManager.TransformStringField(curField, curValOpSet);
                            }

                            // The first field of a group creates the criteria group, and all three
                            // of its operators come from the filter's interFilterOP.
                            if (criteria == null)
                            {
                                criteria = SearchUtils.BuildFilterCriteriaGroup(SearchUtils.GetGroupName(srchGrp.groupIdentifier, groupName), curField, valOpSet);
                                criteria.ID = srchGrp.groupId.ToString();
                                criteria.IntraGroupBooleanOperator = SearchUtils.GetBooleanOperator(srchFilter.interFilterOP);
                                criteria.AuxSetBooleanOperator = SearchUtils.GetBooleanOperator(srchFilter.interFilterOP);
                                criteria.AuxBindingBooleanOperator = SearchUtils.GetBooleanOperator(srchFilter.interFilterOP);

                            }
                            else
                            {
                                // A later field is merged into the same group when it has no
                                // values there yet. A field that already has values becomes an
                                // auxiliary criteria group instead; for example, two EMAIL_FROM
                                // filters give one field entry plus one aux group.
                                if ((!criteria.FieldValueMap.ContainsKey(curField)) || (criteria.FieldValueMap[curField] == null)
                                    || criteria.FieldValueMap[curField].Values == null || criteria.FieldValueMap[curField].Values.Count == 0)
                                    SearchUtils.BuildFilterCriteriaGroup(curField, valOpSet, ref criteria);
                                else
                                {
                                    //if field already exists, add it as auxcriteria
                                    IRFilterCriteriaGroup searchCrit = SearchUtils.BuildFilterCriteriaGroup(SearchUtils.GetGroupName(srchGrp.groupIdentifier, groupName), curField, valOpSet);
                                    criteria.AddAuxCriteria(searchCrit);
                                }

                            }
                        }
                        // A group's criteria is added only when its filter list is non-null, in
                        // group order.
                        criteriaList.Add(criteria);
                    }
                }

            }


            return criteriaList;

        }

        /// <summary>
        /// Variant of BuildCriteria used when EmailQueryWithCopyField is true. An email address
        /// field that has a copy mapping and a non-NOT operator is built as a separate copy group
        /// that also searches the related fields. Other fields form the group's main criteria, much
        /// as in BuildCriteria. At the end of each request group, the copy groups are attached
        /// under the main criteria, or stand on their own when there is none.
        /// </summary>
        protected List<IRFilterCriteriaGroup> BuildCriteriaWithCopyField(string groupName, 
            List<CVSearchGroup> groupList, out CriteriaGroupBinder criteriaBinder)
        {
            GlobalInitializer.getLogger().DebugLvl("BaseSearchCriteria::BuildCriteriaWithCopyField", 2, "Build criteria with copy group");
            List<IRFilterCriteriaGroup> criteriaList = new List<IRFilterCriteriaGroup>();
            DM2ContentIndexingMsg.IRBooleanOperator interGrpOp = DM2ContentIndexingMsg.IRBooleanOperator.OR;
            if (groupList != null && groupList.Count > 0)
            {
                interGrpOp = groupList[0].interGroupOP;


            }

            criteriaBinder = SearchUtils.BuildCriteriaGroupBinder(groupName, interGrpOp, DM2ContentIndexingMsg.IRBooleanOperator.AND, DM2ContentIndexingMsg.IRBooleanOperator.OR);

            CALTANOXformPolicyManager xFormPolicyManager = new CALTANOXformPolicyManager();


            IRFilterCriteriaGroup criteria = null;
            ValueOperatorSet valOpSet = null;
            ValueOperatorSet entValOpSet = null;
            int index = 0;
            foreach (CVSearchGroup srchGrp in groupList)
            {
                srchGrp.groupId = index++;
                CVSearchFilter srchFilter = srchGrp.filter;
                criteria = null;
                // Collects the copy groups of the current request group, and is reset for each
                // group.
                List<IRFilterCriteriaGroup> copyGroups = new List<IRFilterCriteriaGroup>();
                if (srchFilter.filters != null)
                {
                    
                    foreach (FieldValue fieldVal in srchFilter.filters)
                    {
                        string curField = fieldVal.field;
                        Value value = fieldVal.fieldValues;

                        List<string> newStrings = new List<string>();
                        foreach (string val in fieldVal.fieldValues.values)
                        {
                            newStrings.Add(val.Trim());
                        }
                        value.values = newStrings;


                        if (srchGrp.groupIdentifier == GroupName.ENTITIES)
                        {
                            SearchUtils.BuildEntityValuesOperatorSet(fieldVal.field, value.valtype, value.values, fieldVal.intraFieldOp, ref entValOpSet);
                            valOpSet = entValOpSet;
                            curField = "ENTITY";
                        }
                        else
                        {
                            ValueOperatorSet curValOpSet = SearchUtils.BuildValuesOperatorSet(value.valtype, value.values, fieldVal.intraFieldOp);
                            valOpSet = xFormPolicyManager.TransformStringField(curField, curValOpSet);
                        }


                        // The first field that does not become a non-NOT copy group starts the
                        // main criteria. For a copy-mapped field under NOT, its copy group becomes
                        // the main criteria; for any other field, a plain criteria group is built.
                        if (criteria == null)
                        {
                            IRFilterCriteriaGroup copyGroup = CreateFilterCriteriaForCopyField(curField,
                                SearchUtils.GetGroupName(srchGrp.groupIdentifier, groupName), valOpSet);

                            // A copy group is held aside only when its operator is not NOT. Until
                            // a field falls through to the else branch, criteria stays null and
                            // later fields still take this branch.
                            if (copyGroup != null && valOpSet.ValueOperator != Pelvevel.InfoRetrieval.IRBooleanOperator.NOT)
                            {
                                copyGroups.Add(copyGroup);
                            }
                            else
                            {
                                criteria = copyGroup;
                                if (criteria == null)
                                {
                                    criteria = SearchUtils.BuildFilterCriteriaGroup(SearchUtils.GetGroupName(srchGrp.groupIdentifier, groupName), curField, valOpSet);

                                    // When the filters are joined by NOT and there is more than
                                    // one of them, the new group joins its fields and aux sets
                                    // with OR. Otherwise both operators follow interFilterOP.
                                    if ((SearchUtils.GetBooleanOperator(srchFilter.interFilterOP) == Pelvevel.InfoRetrieval.IRBooleanOperator.NOT) &&
                                            (srchFilter.filters.Count > 1))
                                    {
                                        criteria.AuxSetBooleanOperator = IRBooleanOperator.OR;
                                        criteria.IntraGroupBooleanOperator = IRBooleanOperator.OR;
                                        
                                    }
                                    else
                                    {
                                        criteria.AuxSetBooleanOperator = SearchUtils.GetBooleanOperator(srchFilter.interFilterOP);
                                        criteria.IntraGroupBooleanOperator = SearchUtils.GetBooleanOperator(srchFilter.interFilterOP);
                                    }
                                }
                                // The ID and the aux binding operator are set in both the
                                // copy-group case and the plain case.
                                criteria.ID = srchGrp.groupId.ToString();
                                criteria.AuxBindingBooleanOperator = SearchUtils.GetBooleanOperator(srchFilter.interFilterOP);

                            }
                        }
                        else
                        {
                            // Later fields follow the same split. Non-NOT copy-mapped fields go to
                            // copyGroups, and a NOT copy group is attached as aux criteria. Plain
                            // fields are merged, or attached as a new aux group when the field
                            // repeats, as in BuildCriteria.
                            IRFilterCriteriaGroup copyGroup = CreateFilterCriteriaForCopyField(curField,
                                SearchUtils.GetGroupName(srchGrp.groupIdentifier, groupName), valOpSet);

                            if (copyGroup != null && valOpSet.ValueOperator != Pelvevel.InfoRetrieval.IRBooleanOperator.NOT)
                            {
                                copyGroups.Add(copyGroup);
                            }
                            else
                            {
                                if (copyGroup == null)
                                {
                                    if ((!criteria.FieldValueMap.ContainsKey(curField)) || (criteria.FieldValueMap[curField] == null)
                                        || criteria.FieldValueMap[curField].Values == null || criteria.FieldValueMap[curField].Values.Count == 0)
                                        SearchUtils.BuildFilterCriteriaGroup(curField, valOpSet, ref criteria);
                                    else
                                    {
                                        //if field already exists, add it as auxcriteria
                                        copyGroup = SearchUtils.BuildFilterCriteriaGroup(SearchUtils.GetGroupName(srchGrp.groupIdentifier, groupName), curField, valOpSet);
                                    }
                                }

                                if (copyGroup != null)
                                {
                                    criteria.AddAuxCriteria(copyGroup);
                                }

                                
                            }
                            
                        }
                            
                         

                    }

                    if (criteria != null)
                    {
                        if (copyGroups != null && copyGroups.Count > 0)
                        {
                            foreach (IRFilterCriteriaGroup grp in copyGroups)
                            {
                                // Each held copy group gets a GUID appended to its GroupingName,
                                // which keeps the aux groups under one criteria distinct.
                                grp.GroupingName = grp.GroupingName + Guid.NewGuid().ToString();
                                criteria.AddAuxCriteria(grp);
                            }
                        }
                    }
                    else
                    {
                        // Reaching here means every field of this group became a non-NOT copy
                        // group.
                        if (copyGroups != null && copyGroups.Count > 0)
                        {
                            // When the group operator equals the filter operator, the copy groups
                            // go straight into the result list as separate entries and the loop
                            // moves on to the next group. This group then adds no combined entry.
                            if (srchGrp.interGroupOP == srchFilter.interFilterOP)
                            {
                                foreach (IRFilterCriteriaGroup grp in copyGroups)
                                {
                                    criteriaList.Add(grp);
                                }
                                continue;
                            }
                            else
                            {

                                // Otherwise a CLIENTID criteria group is built from one value: "
                                // ", or "-1" when the filters are joined by NOT. The copy groups
                                // are attached beneath it, with the filter operator as the aux
                                // binding and OR joining the aux sets under NOT.
                                ValueOperatorSet missingField = new ValueOperatorSet();

                                string value = " ";

                                IRBooleanOperator grpFieldOp = SearchUtils.GetBooleanOperator(srchFilter.interFilterOP);
                                if (srchFilter.interFilterOP == DM2ContentIndexingMsg.IRBooleanOperator.NOT)
                                {
                                    grpFieldOp = IRBooleanOperator.OR;
                                    value = "-1";
                                }
                                // The value type comes from valOpSet, which holds the value set of
                                // the last field processed in this group.
                                SearchUtils.BuildValueOperatorSet(valOpSet.Type, value, srchFilter.interFilterOP, ref missingField);
                                criteria = SearchUtils.BuildFilterCriteriaGroup(groupName, "CLIENTID", missingField);
                               

                                foreach (IRFilterCriteriaGroup grp in copyGroups)
                                {
                                    grp.GroupingName = grp.GroupingName + Guid.NewGuid().ToString();
                                    criteria.AddAuxCriteria(grp);
                                }
                                criteria.AuxBindingBooleanOperator = SearchUtils.GetBooleanOperator(srchFilter.interFilterOP);
                                criteria.AuxSetBooleanOperator = grpFieldOp;
                            }
                        }
                    }

                    if (criteria != null)
                    {
                        criteriaList.Add(criteria);
                    }
                }
            }


            return criteriaList;

        }

        /// <summary>
        /// Maps an email field to the related fields searched alongside it and builds the copy
        /// group. EMAIL_RECIPIENTLIST expands to eight sender and recipient fields, while each
        /// other listed field adds only its SMTP counterpart. Any other field name returns null,
        /// which callers treat as having no copy mapping.
        /// </summary>
        protected IRFilterCriteriaGroup CreateFilterCriteriaForCopyField(string fieldName, string groupName,
                                        ValueOperatorSet valOpSet)
        {
            IRFilterCriteriaGroup criteria = null;
            switch(fieldName)
            {
            case "EMAIL_RECIPIENTLIST":
                
                List<string> copyFields = new List<string>();
                copyFields.Add("EMAIL_FROM");
                copyFields.Add("EMAIL_SMTPFROM");
                copyFields.Add("EMAIL_TO");
                copyFields.Add("EMAIL_SMTPTO");
                copyFields.Add("EMAIL_CC");
                copyFields.Add("EMAIL_SMTPCC");
                copyFields.Add("EMAIL_BCC");
                copyFields.Add("EMAIL_SMTPBCC");

                criteria = CreateCopyGroups(groupName, valOpSet, "EMAIL_RECIPIENTLIST", copyFields);
                break;
            case "EMAIL_CC":

                List<string> copyFieldsCC = new List<string>();
                copyFieldsCC.Add("EMAIL_SMTPCC");

                criteria = CreateCopyGroups(groupName, valOpSet, "EMAIL_CC", copyFieldsCC);
                break;

            case "EMAIL_FROM":

                List<string> copyFieldsFrom = new List<string>();
                copyFieldsFrom.Add("EMAIL_SMTPFROM");

                criteria = CreateCopyGroups(groupName, valOpSet, "EMAIL_FROM", copyFieldsFrom);
                break;
            case "EMAIL_BCC":

                List<string> copyFieldsBCC = new List<string>();
                copyFieldsBCC.Add("EMAIL_SMTPBCC");

                criteria = CreateCopyGroups(groupName, valOpSet, "EMAIL_BCC", copyFieldsBCC);

                break;
            case "EMAIL_TO":

                List<string> copyFieldsTo = new List<string>();
                copyFieldsTo.Add("EMAIL_SMTPTO");

                criteria = CreateCopyGroups(groupName, valOpSet, "EMAIL_TO", copyFieldsTo);

                break;
            default:
                break;
            }
            return criteria;
        }

        /// <summary>
        /// Builds one group that matches the value set on originalField or on any of the copy
        /// fields.
        /// </summary>
        protected IRFilterCriteriaGroup CreateCopyGroups(string groupName, ValueOperatorSet valOpSet, string originalField,
            List<string> copyFields)
        {
            IRFilterCriteriaGroup criteria = null;
            
            // An AND over several values must match each value somewhere, so each value gets its
            // own OR group across all the fields, and those groups are chained with AND. For
            // EMAIL_CC with values a and b this gives (EMAIL_CC=a OR EMAIL_SMTPCC=a) AND
            // (EMAIL_CC=b OR EMAIL_SMTPCC=b).
            if (valOpSet.ValueOperator == IRBooleanOperator.AND && valOpSet.Values.Count > 1)
            {
                List<IRFilterCriteriaGroup> copyCriteria = new List<IRFilterCriteriaGroup>();
                foreach (string val in valOpSet.Values)
                {

                    IRFilterCriteriaGroup copyGroup = null;
                    ValueOperatorSet tempValOpSet = new ValueOperatorSet();
                    SearchUtils.BuildValueOperatorSet(valOpSet.Type, val, DM2ContentIndexingMsg.IRBooleanOperator.OR, ref tempValOpSet);

                    // Each per-value group is named with a GUID suffix so the groups stay
                    // distinct.
                    copyGroup = SearchUtils.BuildFilterCriteriaGroup(groupName + Guid.NewGuid(), originalField, tempValOpSet);

                    foreach (string field in copyFields)
                    {
                        SearchUtils.BuildFilterCriteriaGroup(field, tempValOpSet, ref copyGroup);
                    }
                    // Within one value's group the fields are alternatives, so the group uses OR.
                    copyGroup.IntraGroupBooleanOperator = IRBooleanOperator.OR;
                    copyCriteria.Add(copyGroup);
                }

                // The first per-value group carries the others as aux criteria joined by the
                // original operator. The returned group is constructed from it and given the plain
                // group name.
                copyCriteria[0].AuxSetBooleanOperator = valOpSet.ValueOperator;
                copyCriteria[0].AuxBindingBooleanOperator = valOpSet.ValueOperator;
                for (int i = 1; i < copyCriteria.Count; i++)
                {
                    copyCriteria[0].AddAuxCriteria(copyCriteria[i]);
                }

                criteria = new IRFilterCriteriaGroup(copyCriteria[0]);
                criteria.AuxSetBooleanOperator = valOpSet.ValueOperator;
                criteria.AuxBindingBooleanOperator = valOpSet.ValueOperator;
                criteria.GroupingName = groupName;
            }
            else
            {
                // A single value, OR or NOT builds one group that holds the same value set on
                // every field.
                criteria = SearchUtils.BuildFilterCriteriaGroup(groupName, originalField, valOpSet);


                foreach (string field in copyFields)
                {
                    SearchUtils.BuildFilterCriteriaGroup(field, valOpSet, ref criteria);
                }
                GlobalInitializer.getLogger().DebugLvl("BaseSearchCriteria::CreateCopyGroups", 1, valOpSet.ValueOperator.ToString());
                // A non-NOT value set joins the fields with OR, so it matches on any field. A NOT
                // value set joins them with AND.
                if (valOpSet.ValueOperator != IRBooleanOperator.NOT)
                {
                    criteria.IntraGroupBooleanOperator = IRBooleanOperator.OR;
                    criteria.AuxSetBooleanOperator = IRBooleanOperator.OR;
                }
                else
                {
                    criteria.IntraGroupBooleanOperator = IRBooleanOperator.AND;
                    criteria.AuxSetBooleanOperator = IRBooleanOperator.OR;
                }

            }
            return criteria;
        }



        /// <summary>
        /// Builds the criteria only when the base class flag allows, then lets the security hook
        /// replace or extend the binder. The binding is added only when a binder results, and
        /// criteriaList stays null when only the security filter applies.
        /// </summary>
        protected void BuildFileGroupFilterCriteria()
        {
            List<IRFilterCriteriaGroup> criteriaList = null;

            CriteriaGroupBinder criteriaBinder = null;

            if (canBuildFileCriteria)
            {
                criteriaList = BuildCriteria(Pelvevel.InfoRetrieval.Constants.FilterCriteriaGroup.FILESYSTEM, searchRequest.advSearchGrp.fileFilter, out criteriaBinder);


            }


            if (canBuildFileSecurityCriteria)
            {
                criteriaBinder = BuildFileSecurityFilter(criteriaBinder);
                
            }



            if (criteriaBinder != null)
            {


                searchCriteria.AddContentFilterBinding(criteriaBinder, criteriaList);
                
            }

        }

        /// <summary>
        /// Common groups have no security hook, and their binder joins groups with AND whatever
        /// operator the request's first group carried.
        /// </summary>
        protected void BuildCommonCriteria()
        {

            List<IRFilterCriteriaGroup> criteriaList = null;

            CriteriaGroupBinder criteriaBinder = null;

            if (canBuildCommonCriteria)
            {
                criteriaList = BuildCriteria(Pelvevel.InfoRetrieval.Constants.FilterCriteriaGroup.COMMON, searchRequest.advSearchGrp.commonFilter, out criteriaBinder);


            }



            if (criteriaBinder != null)
            {

                criteriaBinder.GroupsBindingOperator = IRBooleanOperator.AND; 
                searchCriteria.AddContentFilterBinding(criteriaBinder, criteriaList);
            }
        }

        /// <summary>
        /// Same pattern as BuildFileGroupFilterCriteria, applied to the email filter groups and the
        /// email security hook.
        /// </summary>
        protected void BuildEmailGroupFilterCriteria()
        {

            List<IRFilterCriteriaGroup> criteriaList = null;

            CriteriaGroupBinder criteriaBinder = null;

            if (canBuildEmailCriteria)
            {
                criteriaList = BuildCriteria(Pelvevel.InfoRetrieval.Constants.FilterCriteriaGroup.EMAIL, searchRequest.advSearchGrp.emailFilter, out criteriaBinder);


            }


            if (canBuildEmailSecurityCriteria)
            {

                criteriaBinder = BuildEmailSecurityFilter(criteriaBinder);
                
            }



            if (criteriaBinder != null)
            {


                searchCriteria.AddContentFilterBinding(criteriaBinder, criteriaList);
            }
        }


        /// <summary>
        /// Builds the security binding that limits results by COMMCELLNO and APPID values. The
        /// binder joins its groups with OR.
        /// </summary>
        protected void BuildGalaxyCriteria()
        {
            string tag = "FastSearchCriteria:BuildGalaxyCriteria";

            List<IRFilterCriteriaGroup> galaxyCriteriaGroup = new List<IRFilterCriteriaGroup>();


            CriteriaGroupBinder galaxyBinder = SearchUtils.BuildCriteriaGroupBinder(Pelvevel.InfoRetrieval.Constants.FilterCriteriaGroup.SECURITY,
                DM2ContentIndexingMsg.IRBooleanOperator.OR, DM2ContentIndexingMsg.IRBooleanOperator.OR, DM2ContentIndexingMsg.IRBooleanOperator.OR);


            // A null galaxy filter records error 3005 and adds no security binding. The rest of
            // the build and the search still run.
            if (searchRequest.advSearchGrp.galaxyFilter == null)
            {
                searchResponse.errList.Add(global::com.pelvevel.biz.common.utils.AddMsgError(3005, "Unable to proceed as appid list is null. No galaxy filter provided", tag));
                return;
            }

            // Each non-null consolidated group appends one criteria group to galaxyCriteriaGroup.
            // The same binder, with the list as it stands, is passed to AddSecurityFilterBinding
            // on every pass.
            foreach (KeyValuePair<int, CVGalaxySecurityGroup> searchGrp in ConsolidateGalaxySecurityGroup())
            {

                if (searchGrp.Value != null)
                {
                    CVGalaxySecurityGroup appIdGroup = searchGrp.Value;
                    setSecuritySet(appIdGroup, galaxyCriteriaGroup);

                    searchCriteria.AddSecurityFilterBinding(galaxyBinder, galaxyCriteriaGroup);
                }


            }

        }

        /// <summary>
        /// Builds one criteria group that requires the given COMMCELLNO and any of its APPIDs, and
        /// appends it to listofCriteria. For example, ccn 2 with appIdList [10, 11] gives
        /// COMMCELLNO=2 AND (APPID=10 OR APPID=11).
        /// </summary>
        private void setSecuritySet(CVGalaxySecurityGroup eachGalaxySecurityGroup, List<IRFilterCriteriaGroup> listofCriteria)
        {

            ValueOperatorSet valOper1 = null;
            ValueOperatorSet valOper2 = null;

            IRFilterCriteriaGroup irCriteriaFirst = null;


            //ccn
            valOper1 = SearchUtils.BuildValueOperatorSet(SearchUtils.BuildValueType(ValueDataType.NUMBER), eachGalaxySecurityGroup.ccn.ToString(), DM2ContentIndexingMsg.IRBooleanOperator.OR);

            irCriteriaFirst = SearchUtils.BuildFilterCriteriaGroup(Pelvevel.InfoRetrieval.Constants.FilterCriteriaGroup.SECURITY, "COMMCELLNO",
                    valOper1);

            //appid list
            valOper2 = SearchUtils.BuildValuesOperatorSet(SearchUtils.BuildValueType(ValueDataType.NUMBER), eachGalaxySecurityGroup.appIdList
                .ConvertAll(new Converter<int, string>(CollectionUtils.IntToString)), DM2ContentIndexingMsg.IRBooleanOperator.OR);


            SearchUtils.BuildFilterCriteriaGroup("APPID", valOper2, ref irCriteriaFirst);
            
            irCriteriaFirst.IntraGroupBooleanOperator = IRBooleanOperator.AND;

            listofCriteria.Add(irCriteriaFirst);
            


        }

         #endregion


        #region Search Execution 

        

        /// <summary>
        /// Passes the request's refinement options to the container and does nothing when there are
        /// none.
        /// </summary>
        private void ApplyFacetsToQuery()
        {
            if (searchContainer != null && searchRequest != null && searchRequest.searchRefinementOptions!=null)
            {
                if(searchRequest.listOfCIServer!=null && searchRequest.listOfCIServer.Count>0)
                {
                    // Overwrites the engineID the request carried with the first server's
                    // engineID. With no servers listed, the options keep their own engineID.
                    searchRequest.searchRefinementOptions.engineID = searchRequest.listOfCIServer[0].engineID;
                }
                QueryRefinementAndResultsXformation.ApplyQueryRefinementToSearch(searchRequest.searchRefinementOptions,
                  searchContainer);
            }
        }

        /// <summary>
        /// Function that initiates the search.
        /// </summary>
        public override void InitiateSearch()
        {
            
            try
            {
                CVInfoRetrievalModule.Recorder.Initialize(dmConf.getFocus(), "InfoRetriever", true);
                // The factory resolves one results manager per source from the container's
                // contexts.
                List<ISearchResultsManager> resultManagers = SearchResultsFactory.GetInstance(dmConf.getFocus()).GetSearchResultsManager(searchContainer);
                
                
                if (VERBOSE)
                {
                    GlobalInitializer.getLogger().DebugLvl("FastSearchCriteria:InitiateSearch", 5, "The Search Criteria :{0}", SearchUtils.Serialize<IRSearchCriteria>(searchCriteria));
                }


                // A null or empty manager list ends the search with no results and no error
                // recorded.
                if (resultManagers != null && resultManagers.Count > 0)
                {
                    // With more than one manager, the whole container goes to
                    // InitiateFederatedSearch, and the managers returned here are not used further
                    // on that path.
                    if (resultManagers.Count > 1)
                    {
                        GlobalInitializer.getLogger().DebugLvl("FastSearchCriteria:InitiateSearch", 2, "Initiating Federated Search with [{0}] Search Sources", resultManagers.Count);
                        InitiateFederatedSearch();

                    }
                    else
                    {
                        ISearchResultsManager searchManager = resultManagers[0];
                        // The single-source path always uses the first context in the container.
                        IRContextInfo searchContext = searchContainer.ContextSet[0];
                        if (searchManager != null)
                        {
                            GlobalInitializer.getLogger().DebugLvl("FastSearchCriteria:InitiateSearch", 2, "Initiating Search with the Search Source[{0}] ", searchManager.Name);

                            // The manager must initialize against the context before it can
                            // execute the criteria.
                            if (searchManager.InitializeSearchResultsManager(searchContext))
                            {
                                GlobalInitializer.getLogger().DebugLvl("FastSearchCriteria:InitiateSearch", 5, "Executing Search ..");

                                IRResultCollection resultCollection = searchManager.ExecuteSearch(searchCriteria);
                                bool searchFailed = false;
                                // An empty or missing result counts as an error only when the
                                // manager reports a non-zero LastErrorCode. With code 0 it is
                                // treated as a search with no hits.
                                if (resultCollection == null || resultCollection.IndividualResponse == null || resultCollection.IndividualResponse.resultItems == null ||
                                        resultCollection.IndividualResponse.resultItems.resultItem == null || resultCollection.IndividualResponse.resultItems.resultItem.Count == 0)
                                {

                                    if (searchManager.LastErrorCode != 0)
                                    {
                                        Error error = new Error();
                                        if (searchManager.LastErrorCode != 0)
                                        {
                                            error.errorCode = searchManager.LastErrorCode;
                                        }
                                        else
                                        {
                                            error.errorCode = 3002;
                                        }
                                        if (!string.IsNullOrEmpty(searchManager.LastErrorMessage))
                                        {
                                            error.errLogMessage = searchManager.LastErrorMessage;
                                        }
                                        else
                                        {
                                            error.errLogMessage = "Failed to execute search.";
                                        }

                                        searchResponse.errList.Add(error);
                                        GlobalInitializer.getLogger().DebugLvl("FastSearchCriteria:InitiateSearch", 1, "Failed to execute search. ");
                                        searchFailed = true;
                                    }

                                }
                                // Results are copied whenever the item list exists, even when it
                                // is empty. A zero-hit search therefore still sets
                                // proccessingInfo, and InitiateSearchEx can read totalHits from
                                // it.
                                if (!searchFailed && resultCollection != null && resultCollection.IndividualResponse != null && resultCollection.IndividualResponse.resultItems != null
                                    && resultCollection.IndividualResponse.resultItems.resultItem != null)
                                {
                                    searchResponse.searchResult = resultCollection.IndividualResponse.resultItems;


                                    searchResponse.proccessingInfo = resultCollection.IndividualResponse.proccessingInfo;

                                    // resultPerEngine is rebuilt to hold only this engine's
                                    // response. Result transformations are applied to both the
                                    // overall response and that engine's response first.
                                    searchResponse.resultPerEngine = new List<ResponsePerEngine>();

                                    QueryRefinementAndResultsXformation.ApplyResultsXformationToSearchResponse(resultCollection.resultXformation,
                                        searchResponse);

                                    QueryRefinementAndResultsXformation.ApplyResultsXformationToResponsePerEngine(resultCollection.resultXformation,
                                        resultCollection.IndividualResponse);

                                    searchResponse.resultPerEngine.Add(resultCollection.IndividualResponse);
                                }

                                GlobalInitializer.getLogger().DebugLvl("FastSearchCriteria:InitiateSearch", 5, "Search returned..{0} results", 
                                    (resultCollection != null && resultCollection.IndividualResponse != null && resultCollection.IndividualResponse.resultItems != null && resultCollection.IndividualResponse.resultItems.resultItem != null) ? resultCollection.IndividualResponse.resultItems.resultItem.Count : 0);
                            }
                            else
                            {
                                // On initialization failure, the manager's own code and message
                                // are used, falling back to 3002 and a generic message.
                                Error error = new Error();
                                if (searchManager.LastErrorCode != 0)
                                {
                                    error.errorCode = searchManager.LastErrorCode;
                                }
                                else
                                {
                                    error.errorCode = 3002;
                                }
                                if (!string.IsNullOrEmpty(searchManager.LastErrorMessage))
                                {
                                    error.errLogMessage = searchManager.LastErrorMessage;
                                }
                                else
                                {
                                    error.errLogMessage = "Failed to initalize search.";
                                }

                                searchResponse.errList.Add(error);
                                GlobalInitializer.getLogger().DebugLvl("FastSearchCriteria:InitiateSearch", 1, "Failed to intialize SearchResultsManager.. ");
                            }
                        }
                        else
                        {
                            // A null manager in the list records error 3003.
                            Error error = new Error();
                            error.errLogMessage = "Failed to get Search Results Manager";
                            error.errorCode = 3003;
                            searchResponse.errList.Add(error);
                            GlobalInitializer.getLogger().DebugLvl("FastSearchCriteria:InitiateSearch", 1, "Failed to intialize SearchManager.. ");
                        }
                    }
                    
                }

            }
            catch (Exception ex)
            {

                // Any exception records error 3004, with the stack trace as the log message.
                Error error = new Error();

                error.errLogMessage = ex.StackTrace;
                error.errorCode = 3004;
                searchResponse.errList.Add(error);

                GlobalInitializer.getLogger().DebugLvl("FastSearchCriteria:InitiateSearch", 1, "Failed to execute Search.. ");
                GlobalInitializer.getLogger().logException("FastSearchCriteria:InitiateSearch", ex);
            }
            finally
            {
                // saveSearchQuery(true) runs whether the search succeeded, failed or threw.
                saveSearchQuery(true);
            }
        
        }
        
        
       /// <summary>
       /// Runs every context in the container through a federator that mixes results round robin.
       /// The aggregate replaces searchResponse only when it has both processing info and search
       /// results; otherwise searchResponse keeps what it had. No exceptions are caught here. When
       /// this is called from InitiateSearch, the save in this finally is followed by the caller's
       /// own save.
       /// </summary>
       public override void InitiateFederatedSearch()
        {
            // The recorder here is initialized with the instance name, where InitiateSearch uses
            // getFocus.
            CVInfoRetrievalModule.Recorder.Initialize(dmConf.getInstanceName(), "InfoRetriever", true);
            try
            {
                CVSimpleFederator federator = new CVSimpleFederator();
                federator.Mixer = new RoundRobinMixer();
                // The federator queries every context in searchContainer and aggregates their
                // responses.
                IRResultAggregate aggregatedResults = federator.ExecuteSearch(searchContainer);
                if (aggregatedResults != null && aggregatedResults.AggregateResponse != null
                    && aggregatedResults.AggregateResponse.proccessingInfo != null &&
                    aggregatedResults.AggregateResponse.searchResult != null)
                {
                    // Replacing the whole object drops any errors added to the old errList during
                    // the build.
                    searchResponse = aggregatedResults.AggregateResponse;
                }


            }
            finally
            {
                saveSearchQuery(true);
            }
        }
    

        #endregion
    }



}
