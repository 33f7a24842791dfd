/*
 * Builds the discovery part of a Solr compliance query: each requested user, group or address
 * becomes a file clause, matching SIDs against owner or ACL fields, and an email clause, matching
 * GUIDs, hierarchical names and SMTP history against recipient, owner and custodian fields.
 * BuildDiscoveryCriteria walks the request's discovery filters, and each value goes through
 * BuildFileDiscoveryCriteriaForField and BuildEmailDiscoveryCriteriaForField, which first resolve
 * the value against the request's directory servers. Values without a known domain prefix go to
 * FindNameServerForInputEntity. It probes the eligible directories in parallel on worker threads
 * and caches the servers that matched. Servers that fail are recorded in a static set shared by
 * all instances, so later searches skip them. A per-user cached filter for the users and groups
 * the caller may see is also built, and values that cannot be resolved are escaped and used as
 * typed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using Pelvevel.InfoRetrieval;
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2WebDB;
using DM2WebBin;
using DM2WebLib.Security;
using com.pelvevel.biz.common;
using com.pelvevel.biz.legacy;
using QSDKApi = QSDKApiCsWrapper.QSDKApi;
using com.pelvevel.biz.sea;
using com.pelvevel.biz.com.pelvevel.biz.helper.discovery;
using CommonDataItem = DM2ContentIndexingMsg.CommonDataItem;
using DomainInfo = DM2ContentIndexingMsg.DomainInfo;
using FieldValue = DM2ContentIndexingMsg.FieldValue;
using SEDSType = DM2ContentIndexingMsg.SEDSType;
using UserInfo = DM2ContentIndexingMsg.UserInfo;
using ServiceType = DataManagementMsg.ServiceType;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Overrides the discovery-clause construction of SolrBaseSearchCriteria and relies on members
    /// it does not declare, such as searchRequest, security, dominoSecurity and qDiscoveryCriteria,
    /// which carry the request input, hold the directory lookup results and receive the built
    /// clauses.
    /// </summary>
    public class SolrComplianceSearchCriteria : SolrBaseSearchCriteria
    {
        /// <summary>
        /// Carries one directory probe between FindNameServerForInputEntity and a worker thread:
        /// the caller fills DomainInformation and SearchValue, the worker sets FoundSearchValue,
        /// AliasName and the matching authenticator, and the caller reads them only after joining
        /// the thread. Entries with FoundSearchValue set are cached and later drive the per-server
        /// loops in both field builders.
        /// </summary>
        internal class NameServerThreadInfo
        {
            private Authenticator activeDirAuth;
            private DominoDirAuthenticator dominoDirAuth;

            internal NameServerThreadInfo() { }

            /// <summary>
            /// Used for thread probes; the parameterless constructor serves domain-prefixed input,
            /// where no probe runs and AliasName and DomainInformation are set directly.
            /// </summary>
            internal NameServerThreadInfo(DomainInfo domainInfo, string userSearchValue)
            {
                this.DomainInformation = domainInfo;
                this.SearchValue = userSearchValue;
                activeDirAuth = null;
                dominoDirAuth = null;
            }

            internal DomainInfo DomainInformation { get; set; }

            internal string SearchValue { get; set; }

            /// <summary>
            /// Set only by a worker on a positive lookup; it stays false otherwise, which keeps the
            /// entry out of the found list.
            /// </summary>
            internal bool FoundSearchValue { get; set; }

            /// <summary>
            /// For ActiveDirectory this is the account name returned by the address lookup, or the
            /// user part of a domain-prefixed input; InitADAuthenticator is called with it.
            /// </summary>
            internal string AliasName { get; set; }

            internal Authenticator ADAuthenticator
            {
                get { return activeDirAuth; }
                set { activeDirAuth = value; }
            }

            /// <summary>
            /// When set, BuildEmailDiscoveryCriteriaForField reuses this authenticator and treats
            /// the value as present instead of querying the directory again.
            /// </summary>
            internal DominoDirAuthenticator DominoAuthenticator
            {
                get { return dominoDirAuth; }
                set { dominoDirAuth = value; }
            }
        }

        #region Member Variables
        /// <summary>
        /// When false, neither field builder adds the APPTYPE clause, so discovery clauses are not
        /// limited to file or email application types.
        /// </summary>
        protected bool includeAppTypeSubQuery = true;
        /// <summary>
        /// Controls whether BuildDiscoveryCriteria also builds the per-user visibility filter in
        /// qJavaGUIDiscoverySearchFilter.
        /// </summary>
        protected bool buildJavaGuiDiscoveryCriteria = true;
        /// <summary> 
        /// This list holds the threads that query the name servers for the discovery search inputs.
        /// </summary>
        private List<Thread> discoverySearchNameServerQueryThreads;

        // These threads do "contact" the "name servers" to find if "valid" user/group/email is being searched for.
        // This hashSet maintains a list of servers, which the above search-server-contacting threads did contact.
        private static HashSet<int> unreachableNameServers = new HashSet<int>();

        /// <summary>
        /// Compared by string equality in BuildEmailDiscoveryCriteriaForField: AccessOnly drops the
        /// recipient-list clause and Owner drops the owner and custodian clauses; any other value,
        /// null included, keeps both groups.
        /// </summary>
        public static string DISCOVERYOPTION_ACCESSONLY = "AccessOnly";
        public static string DISCOVERYOPTION_OWNER = "Owner";

        #endregion
        #region Query Construction
        /// <summary>
        /// Joins the clause of each discovery filter with the operator taken from the first
        /// filter's interFilterOP. Example: filters F1 and F2 with the first marked AND give
        /// clause(F1) AND clause(F2), whatever operator F2 carries. With no filters, the query is
        /// built from an empty list.
        /// </summary>
        protected override void BuildDiscoveryCriteria(string discoveryOption = null)
        {
            GlobalInitializer.getLogger().DebugLvl("SolrComplianceSearchCriteria:BuildDiscoveryCriteria", 5, "Building Discovery Criteria..");
            string tempQuery = string.Empty;
            QueryOperator compositeOperator = QueryOperator.OR;
            List<string> queryPartCollection = new List<string>();
            if (searchRequest.advSearchGrp.discoveryFilter != null && searchRequest.advSearchGrp.discoveryFilter.Count > 0)
            {
                List<string> tempCollection = new List<string>();
                compositeOperator = ConvertIROperatorToQueryOperator(searchRequest.advSearchGrp.discoveryFilter[0].interFilterOP);
                foreach (CVDiscoveryFilter eachFilter in searchRequest.advSearchGrp.discoveryFilter)
                {
                    bool expandUserGroup = false;
                    // The expand flag is read from the filter's first value and starts false for
                    // each filter, so one filter's setting never carries over to the next.
                    GetFilterParameters(eachFilter, ref expandUserGroup);
                    // this is the query for each sub-filter that's been chosen
                    queryPartCollection.Add(BuildDiscoveryCriteriaForFilter(eachFilter, expandUserGroup, discoveryOption));
                }
            }
            // qDiscoveryCriteria is replaced on each call, not appended to.
            qDiscoveryCriteria = QueryLayer.BuildQuery(queryPartCollection, compositeOperator);
            if (buildJavaGuiDiscoveryCriteria)
            {
                BuildJavaGUIDiscoveryFilterCriteria();
            }
        }

        /// <summary>
        /// For a caller accepted by SearchImpl.isJavaDiscoveryValid, builds a filter of items tied
        /// to the users and groups returned for that caller. The filter is cached under a key
        /// combining IsCloudMode with the caller's user GUID, so later searches skip the directory
        /// work. Included users and groups are ORed. Excluded users add a second part, ANDed with
        /// the first, which keeps items having a CISTATE value that match none of the excluded
        /// users' clauses.
        /// </summary>
        private void BuildJavaGUIDiscoveryFilterCriteria()
        {
            string mn = "BuildJavaGUIDiscoveryFilterCriteria";
            // Filter contents based on permissions of user/group
            // Use Case: File/Folder Security Management using JavaGUI
            if (SearchImpl.isJavaDiscoveryValid(searchRequest.userInformation))
            {
                object cachedValue = DM2WebLib.DM2Cache.CacheImpl.Get(string.Format("JAVA_GUI_DISCOVERY_SEARCH_FILTER_{0}", IsCloudMode), searchRequest.userInformation.userGuid);
                // A cached value that is null, empty or whitespace counts as a miss, so the filter
                // is rebuilt.
                if (cachedValue != null && !String.IsNullOrWhiteSpace(cachedValue.ToString()))
                {
                    qJavaGUIDiscoverySearchFilter = cachedValue.ToString();
                    GlobalInitializer.getLogger().DebugLvl(mn, 2, "JavaGUI Discovery Criteria for user [{0}] fetched from cache..", searchRequest.userInformation.userGuid);
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl(mn, 2, "Building JavaGUI Discovery Criteria..");
                    // Users and groups come from UserAndUserGroupDiscovery for the calling user;
                    // the ?. chains below give null lists when a detail list is absent, and null
                    // lists are skipped.
                    GetAllUserAndGroupListResp allUsersAndGroups = (UserAndUserGroupDiscovery.getDiscoveryComplianceUsersAndGroupsWrap(searchRequest.userInformation));
                    List<string> usersAndGroups = new List<string>();
                    List<string> includeFilterQuery = new List<string>();
                    List<string> excludeFilterQuery = new List<string>();
                    // Extract names of valid users/groups on whose filters to be applied
                    List<string> users = allUsersAndGroups.shareUserAndGroupCapabilityList.userDetailsAndCapabilities?.Where(user => !user.exclude)?.Select(user => user.userName)?.ToList();
                    // Users flagged exclude go to a separate list; groups flagged exclude are
                    // dropped, as there is no group exclusion clause.
                    List<string> excludeUsers = allUsersAndGroups.shareUserAndGroupCapabilityList.userDetailsAndCapabilities?.Where(user => user.exclude)?.Select(user => user.userName)?.ToList();
                    List<string> groups = allUsersAndGroups.shareUserAndGroupCapabilityList.externalGroupDetailsAndCapabilities?.Where(group => !group.exclude)?.Select(group => group.groupName)?.ToList();
                    // Each included user gives one email clause and one file clause, with group
                    // expansion off and filter type 0.
                    users?.ForEach(user =>
                    {
                        includeFilterQuery.Add(BuildEmailDiscoveryCriteriaForField(user, false, 0));
                        includeFilterQuery.Add(BuildFileDiscoveryCriteriaForField(user, false, 0));
                    });
                    // Group expansion for groups follows the EXPAND_GROUPS_FOR_DISCOVERY setting,
                    // with true passed as its default.
                    bool expandGroupForForceDiscovery = dmSetting.GetSettingBoolValue("EXPAND_GROUPS_FOR_DISCOVERY", true);
                    // Groups use filter type UserOrGroup, so the file clause matches OWNER and,
                    // with expansion, also the group-member SIDs.
                    groups?.ForEach(group =>
                    {
                        includeFilterQuery.Add(BuildEmailDiscoveryCriteriaForField(group, expandGroupForForceDiscovery, DiscoveryFilterTypes.UserOrGroup));
                        includeFilterQuery.Add(BuildFileDiscoveryCriteriaForField(group, expandGroupForForceDiscovery, DiscoveryFilterTypes.UserOrGroup));
                    });
                    // for include users
                    usersAndGroups.Add(QueryLayer.BuildQuery(includeFilterQuery, QueryOperator.OR));
                    // for exclude user to filter out items owned by users who do not have access to current user - BATCHTASK-85666
                    if (excludeUsers?.Count > 0)
                    {
                        // The open range on CISTATE matches any item that has that field, giving
                        // the negated clause below a set to subtract from.
                        List<string> excludeUserFilters = new List<string> { QueryLayer.BuildRangeQuery("CISTATE", "*", "*") };
                        excludeUsers?.ForEach(user =>
                        {
                            // Excluded users' email clauses use the AccessOnly option, so only the
                            // owner and custodian clauses are built for them, not the recipient
                            // list.
                            excludeFilterQuery.Add(BuildEmailDiscoveryCriteriaForField(user, false, 0, DISCOVERYOPTION_ACCESSONLY));
                            excludeFilterQuery.Add(BuildFileDiscoveryCriteriaForField(user, false, 0));
                        });
                        string query = QueryLayer.BuildQuery(excludeFilterQuery, QueryOperator.OR);
                        // The ORed exclusion clauses are negated and ANDed with the CISTATE range,
                        // so this part keeps items belonging to none of the excluded users.
                        excludeUserFilters.Add(QueryLayer.BuildQuery(query, QueryOperator.NOT));
                        usersAndGroups.Add(QueryLayer.BuildQuery(excludeUserFilters, QueryOperator.AND));
                    }
                    if (usersAndGroups.Count > 0)
                    {
                        qJavaGUIDiscoverySearchFilter = QueryLayer.BuildQuery(usersAndGroups, QueryOperator.AND);
                        // Stored under the same key as the lookup above, so the next search by
                        // this user in the same cloud mode reads it back.
                        DM2WebLib.DM2Cache.CacheImpl.AddToCustomEntity(string.Format("JAVA_GUI_DISCOVERY_SEARCH_FILTER_{0}", IsCloudMode), qJavaGUIDiscoverySearchFilter, searchRequest.userInformation.userGuid);
                        GlobalInitializer.getLogger().DebugLvl(mn, 2, "Populated JavaGUI Discovery Criteria for user [{0}] with [{1}]", searchRequest.userInformation.userGuid, qJavaGUIDiscoverySearchFilter);
                    }
                }
            }
        }

        /// <summary>
        /// Defers entirely to the base; both field builders call it once per directory server and
        /// then read the SIDs and GUIDs it leaves in security.
        /// </summary>
        protected override void InitADAuthenticator(string userName, DomainInfo item)
        {
            base.InitADAuthenticator(userName, item);
        }

        /// <summary>
        /// Always returns false without using userInformation.
        /// </summary>
        protected override bool InitLNAuthenticator(UserInfo userInformation)
        {
            return false;
        }

        /// <summary>
        /// Builds the clause for one discovery filter. Each value in each FieldValue yields a file
        /// clause, an email clause or both, depending on the filter mode and the canBuild flags,
        /// and the two are ORed. The per-value clauses are combined with the first FieldValue's
        /// intraFieldOp. Returns an empty string when the filter is null or has no FieldValues.
        /// </summary>
        private string BuildDiscoveryCriteriaForFilter(CVDiscoveryFilter eachFilter, bool expandUserGroup, string discoveryOption = null)
        {
            string mn = "SolrComplianceSearchCriteria:BuildFileDiscoveryCriteria";
            string filterQuery = string.Empty;
            if (eachFilter != null && eachFilter.filters != null && eachFilter.filters.Count > 0)
            {
                List<string> tempCollection = new List<string>();
                DiscoveryFilterTypes filterType = eachFilter.filterType;
                QueryOperator intraOperator = ConvertIROperatorToQueryOperator(eachFilter.filters[0].intraFieldOp);
                foreach (FieldValue eachFilterValue in eachFilter.filters)
                {
                    string criteria = string.Empty;
                    // Each string in a FieldValue is handled as its own input. Example: a
                    // FieldValue holding u1 and u2 adds two per-value clauses to tempCollection.
                    foreach (string value in eachFilterValue.fieldValues.values)
                    {
                        List<string> queryPartCollection = new List<string>();

                        if (canBuildFileSecurityCriteria && searchRequest.userInformation != null && searchRequest.userInformation.domain.serviceType != ServiceType.LotusNotes)// make sure we are not within Notes index as there is no access control in the index
                        {
                            // Mode FileServer or FileServerAndEmailServer selects the file clause;
                            // EmailServer alone skips it.
                            if (eachFilter.mode == DiscoveryOptions.FileServer || eachFilter.mode == DiscoveryOptions.FileServerAndEmailServer)
                            {
                                queryPartCollection.Add(BuildFileDiscoveryCriteriaForField(value, expandUserGroup, filterType));
                            }
                        }
                        else
                        {
                            GlobalInitializer.getLogger().DebugLvl(mn, 4, "Cannot build file security criteria because, canBuildFileSecurityCriteria=[{0}], userInfo is null:[{1}], serviceType==LotusNotes:[{2}]", canBuildFileSecurityCriteria, searchRequest.userInformation == null, searchRequest.userInformation?.domain.serviceType == ServiceType.LotusNotes);
                        }

                        if (canBuildEmailSecurityCriteria)
                        {
                            // Mode EmailServer or FileServerAndEmailServer selects the email
                            // clause, and discoveryOption is passed through to decide which email
                            // clauses are built.
                            if (eachFilter.mode == DiscoveryOptions.EmailServer || eachFilter.mode == DiscoveryOptions.FileServerAndEmailServer)
                            {
                                queryPartCollection.Add(BuildEmailDiscoveryCriteriaForField(value, expandUserGroup, filterType, discoveryOption));
                            }
                        }
                        else
                        {
                            GlobalInitializer.getLogger().DebugLvl(mn, 4, "Cannot Build Email security criteria");
                        }
                        // Example: mode FileServerAndEmailServer with both flags on gives
                        // (fileClause OR emailClause) for this value.
                        string discoveryCriteriaPerFieldValue = QueryLayer.BuildQuery(queryPartCollection, QueryOperator.OR);
                        GlobalInitializer.getLogger().DebugLvl(mn, 2, "Discovery filter of type [{0}] with mode [{1}] and value [{2}] yeilded query component: [{3}]", filterType.ToString(), eachFilter.mode.ToString(), value, discoveryCriteriaPerFieldValue);
                        tempCollection.Add(discoveryCriteriaPerFieldValue);
                    }
                    if (tempCollection.Count > 0)
                    {
                        filterQuery = QueryLayer.BuildQuery(tempCollection, intraOperator);
                    }
                }
            }
            return filterQuery;
        }

        /// <summary>
        /// Builds the file clause for one value. The value is resolved to SIDs through the
        /// directories, and '-' in each SID is replaced by 'X'. The terms are matched against OWNER
        /// for UserOrGroup and ForceUser filters, and against FILE_READACLS with a FILE_DENYACLS
        /// exclusion otherwise. Lookup exceptions are logged and swallowed, keeping whatever SIDs
        /// were gathered before them.
        /// </summary>
        private string BuildFileDiscoveryCriteriaForField(string value, bool expandUserGroup, DiscoveryFilterTypes filterType)
        {
            string mn = "SolrComplianceSearchCriteria:BuildFileDiscoveryCriteriaForField";
            string userSearchValue = value.Replace("\"", "");
            List<string> listSIDs = new List<string>();
            List<string> listSIDHistories = new List<string>();
            List<string> listGroupMemSIDHistories = new List<string>();
            List<SolrComplianceSearchCriteria.NameServerThreadInfo> nameServersToQuery = null;

            string validUserGroupErrorMessage = "Invalid Domain User/Group specified: {0}. Specified User/Group will be used as is in Query!";
            userSearchValue = userSearchValue.Trim();
            bool discoveryForCloudConsole = false;
            try
            {
                // A domain-prefixed value whose domain is in the request's domain list skips the
                // parallel probe: one entry is made for that domain, with the user part as
                // AliasName.
                DomainUser inputEntityWithDomain = SearchUtils.GetDomainUser(userSearchValue);
                if (SearchUtils.ValidateDomainUserCombo(inputEntityWithDomain))
                {
                    DomainInfo qualifyingDomain = SearchUtils.GetDomainItem(searchRequest.advSearchGrp.domainInfo, inputEntityWithDomain.DomainName);
                    if (qualifyingDomain != null)
                    {
                        nameServersToQuery = new List<SolrComplianceSearchCriteria.NameServerThreadInfo>();
                        SolrComplianceSearchCriteria.NameServerThreadInfo nsThreadInfo = new SolrComplianceSearchCriteria.NameServerThreadInfo();
                        nsThreadInfo.AliasName = inputEntityWithDomain.UserName;
                        nsThreadInfo.DomainInformation = qualifyingDomain;
                        nameServersToQuery.Add(nsThreadInfo);
                        discoveryForCloudConsole = true;
                    }
                }
                // Every other value, including one whose domain prefix matches no listed domain,
                // goes through the cached parallel lookup, which may return null.
                if (!discoveryForCloudConsole)
                {
                    GlobalInitializer.getLogger().DebugLvl(mn, 4, "Trying to find which Name-Server to contact for input entity:[{0}]", userSearchValue);
                    nameServersToQuery = FindNameServerForInputEntity(searchRequest.advSearchGrp.domainInfo, userSearchValue);
                }

                if (nameServersToQuery != null && nameServersToQuery.Count > 0)
                {
                    foreach (SolrComplianceSearchCriteria.NameServerThreadInfo nsItem in nameServersToQuery)
                    {
                        // Only ActiveDirectory servers yield SIDs; a LotusNotes match is logged
                        // and adds nothing to the file clause.
                        if (nsItem.DomainInformation.serviceType == ServiceType.ActiveDirectory)
                        {
                            GlobalInitializer.getLogger().DebugLvl(mn, 2, "Found Input entity:[{0}] in Name Server:[{1}]", userSearchValue, nsItem.DomainInformation.hostName);
                            // InitADAuthenticator refills security for this server, so the SIDs
                            // are copied out before the next iteration overwrites them; with
                            // several matching servers each adds its own entries.
                            InitADAuthenticator(nsItem.AliasName, nsItem.DomainInformation);
                            // An empty UserSID means the account was not resolved on this server,
                            // and nothing is added for it.
                            if (!string.IsNullOrEmpty(security.UserSID))
                            {
                                listSIDs.Add(SearchUtils.StringReplace(this.security.UserSID, '-', 'X'));
                                // The setting picks between SID lists with or without well-known
                                // SIDs, and the history list and the group-member list follow the
                                // same choice.
                                if (SearchUtils.isExcludeWellKnownSIDS())
                                {
                                    // include default group SIDs can also be eliminated
                                    listSIDHistories.Add(SearchUtils.StringReplace(security.SIDsCommaDelimitedListExclWKSids, '-', 'X'));
                                    listGroupMemSIDHistories.Add(SearchUtils.StringReplace(security.SidCommaDelimitedStringWithGrpMembersExclWKSids, '-', 'X'));
                                }
                                else
                                {
                                    listSIDHistories.Add(SearchUtils.StringReplace(security.SIDsCommaDelimitedList, '-', 'X'));
                                    listGroupMemSIDHistories.Add(SearchUtils.StringReplace(security.SidCommaDelimitedStringWithGrpMembers, '-', 'X'));
                                }
                            }
                        }
                        else if (nsItem.DomainInformation.serviceType == ServiceType.LotusNotes)
                        {
                            GlobalInitializer.getLogger().DebugLvl(mn, 1, "Inappropriate name server type (Domino) found for input entity:[{0}].", userSearchValue);
                        }
                    }
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl(mn, 2, "Could not figure out name server, input entity:[{0}] will be used as is in query", userSearchValue);
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().DebugLvl(mn, 2, validUserGroupErrorMessage, userSearchValue);
                GlobalInitializer.getLogger().logException(mn, e);
            }
            // When no SID was resolved, the escaped input itself is matched.
            // EscapeSpecialCharacters puts a backslash before special characters, so "a-b" becomes
            // "a\-b".
            if (listSIDs.Count == 0)
            {
                listSIDs.Add(EscapeSpecialCharacters(userSearchValue.Trim()));
            }
            #region File Specific Query Building

            //# Approach 1 to Search by Owner  
            //O:H1X5X21XxxxX1xxxxxxxxxxSID_of_Useri
            //O:H1X5X21XxxxX1xxxxxxxxxxSID_of_Groupi:H1X5X21XxxxX1xxxxxxxxxxSID_of_Groupi+1... and so on
            //# Approach 2 to Search by Owner  
            //FILE_READACLS:H1X5X21XxxxX1xxxxxxxxxxSID_of_Useri:H1X5X21XxxxX1xxxxxxxxxxSID_of_Groupi:H1X5X21XxxxX1xxxxxxxxxxSID_of_Groupi+1
            //FILE_WRITEACLS:H1X5X21XxxxX1xxxxxxxxxxSID_of_Useri:H1X5X21XxxxX1xxxxxxxxxxSID_of_Groupi:H1X5X21XxxxX1xxxxxxxxxxSID_of_Groupi+1

            string ownerCriteria = string.Empty;
            string acessACLCriteriaPerInputValue = string.Empty;
            string discoveryCriteriaPerInputValue = string.Empty;
            List<string> tempCollection = new List<string>();
            // The APPTYPE clause ORs every file application type from Utilities.FileAppTypesList;
            // it is built even when includeAppTypeSubQuery later leaves it out.
            List<string> fileAppTypeList = new List<string>(Utilities.FileAppTypesList.Select(x => x.ToString()));
            List<string> criteriaCollection = new List<string>();
            // Note: Removing subAppType queries as we dont index subapptype anymore
            acessACLCriteriaPerInputValue = QueryLayer.BuildQuery("APPTYPE", fileAppTypeList, QueryOperator.OR);
            //For File Discovery, if Discovery option is Access or File Discovery is based on Group
            tempCollection.AddRange(listSIDs);
            // Each history string may hold several entries. Joining the strings with
            // Constants.SEMICOLON_SEPARATOR and splitting on its characters, with empty pieces
            // dropped, gives one term per entry. Example: two strings holding two entries and one
            // entry give three terms.
            if (listSIDHistories.Count > 0)
            {
                tempCollection.AddRange(string.Join(Constants.SEMICOLON_SEPARATOR, listSIDHistories).Split(Constants.SEMICOLON_SEPARATOR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
            }
            // Group-member SIDs are added only when expansion is on and the filter is UserOrGroup;
            // ForceUser and the other types ignore the expand flag here.
            if (expandUserGroup && filterType == DiscoveryFilterTypes.UserOrGroup && listGroupMemSIDHistories.Count > 0)
            {
                tempCollection.AddRange(string.Join(Constants.SEMICOLON_SEPARATOR, listGroupMemSIDHistories).Split(Constants.SEMICOLON_SEPARATOR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
            }
            //For File Discovery, if Discovery option is Ownership
            if (filterType == DiscoveryFilterTypes.UserOrGroup || filterType == DiscoveryFilterTypes.ForceUser)
            {
                // Ownership filters match the terms on OWNER. Example: one resolved user SID plus
                // two history entries gives OWNER matching any of those three terms.
                ownerCriteria = QueryLayer.BuildQuery("OWNER", tempCollection, QueryOperator.OR);
            }
            else
            {
                // Other filter types ask for access: a match needs a term in FILE_READACLS, ANDed
                // with the FILE_DENYACLS clause built with QueryOperator.NOT over the same terms.
                List<string> aclSubQuery = new List<string>();
                aclSubQuery.Add(QueryLayer.BuildQuery("FILE_READACLS", tempCollection, QueryOperator.OR));
                aclSubQuery.Add(QueryLayer.BuildQuery("FILE_DENYACLS", tempCollection, QueryOperator.NOT));
                ownerCriteria = QueryLayer.BuildQuery(aclSubQuery, QueryOperator.AND);
            }
            criteriaCollection.Add(ownerCriteria);
            if (this.includeAppTypeSubQuery)
            {
                criteriaCollection.Add(acessACLCriteriaPerInputValue);
            }
            // With includeAppTypeSubQuery on, the result is (owner or ACL clause) AND (APPTYPE
            // clause), which confines the match to file items.
            return QueryLayer.BuildQuery(criteriaCollection, QueryOperator.AND);
            #endregion
        }

        /// <summary>
        /// Builds the email clause for one value in three stages. First the value is resolved
        /// through the directories to GUIDs, hierarchical names and SMTP history. If that fails, a
        /// mailbox GUID lookup is tried, and then the escaped input is used. Last, recipient-list,
        /// owner and custodian clauses are built as the discovery option allows, ORed, and ANDed
        /// with the email APPTYPE clause. Lookup exceptions are logged and swallowed, and an empty
        /// string is returned if no clause was added.
        /// </summary>
        private string BuildEmailDiscoveryCriteriaForField(string value, bool expandUserGroup, DiscoveryFilterTypes filterType, string discoveryOption = null)
        {
            string mn = "SolrComplianceSearchCriteria:BuildEmailDiscoveryCriteriaForField";
            string validUserGroupErrorMessage = "No valid Domain User/Group found for specified User/UserGroup:{0}. Specified User/UserGroup will be used as is in Query!";
            // Quotes are removed before any lookup; the raw value is only logged.
            string userSearchValue = value.Replace("\"", "");
            userSearchValue = userSearchValue.Trim();
            List<SolrComplianceSearchCriteria.NameServerThreadInfo> nameServersToQuery = null;
            List<string> userDNs = new List<string>();
            List<string> listFullHNs = new List<string>();
            List<string> alternateEmailMemberAddress = new List<string>();
            // Set when an ActiveDirectory lookup yields a user GUID. It also adds the
            // brace-wrapped recipient terms below and suppresses the mailbox GUID fallback.
            bool securityPrincipalFound = false;
            // Set after a positive DominoDirAuthenticator lookup when the filter type is not
            // AccessOnly; it suppresses the mailbox GUID fallback and enables the OWNER clause on
            // userDNs.
            bool securityPrincipalNotFoundInDomino = false;
            string strADHistory = string.Empty;
            string inputValidationMessage = string.Empty;
            bool discoveryForCloudConsole = false;

            string discoveryCriteriaPerInputValue = string.Empty;
            GlobalInitializer.getLogger().DebugLvl(mn, 3, "Processing input value = [{0}] with expand group flag = [{1}], filter type = [{2}]", value, expandUserGroup, filterType);
            // STEP 2: Validate User or UserGroup
            try
            {
                // Same domain-prefix shortcut as the file builder: a matching domain gives a
                // single entry and no probe.
                DomainUser inputEntityWithDomain = SearchUtils.GetDomainUser(userSearchValue);
                if (SearchUtils.ValidateDomainUserCombo(inputEntityWithDomain))
                {
                    DomainInfo qualifyingDomain = SearchUtils.GetDomainItem(searchRequest.advSearchGrp.domainInfo, inputEntityWithDomain.DomainName);
                    if (qualifyingDomain != null)
                    {
						// This is the very first scenario we want to address (we assume the search value is coming as Cloud Console compliant type, namely domain\abcdef)
                        nameServersToQuery = new List<SolrComplianceSearchCriteria.NameServerThreadInfo>();
                        SolrComplianceSearchCriteria.NameServerThreadInfo nsThreadInfo = new SolrComplianceSearchCriteria.NameServerThreadInfo();
                        nsThreadInfo.AliasName = inputEntityWithDomain.UserName;
                        nsThreadInfo.DomainInformation = qualifyingDomain;
                        nameServersToQuery.Add(nsThreadInfo);
                        discoveryForCloudConsole = true;
                    }
                }
				// BATCHTASK-86799: To address *abc*, or abc* type search and avoid returning all the users and their SIDs, we need to skip this whole section where we query for an input string (which is a wild card string)
                bool anyMatched = (userSearchValue.Contains("*") && !userSearchValue.Contains("\\*"));
				// The wildcard test applies only to values without a matching domain prefix.
				// Example: ab* skips the directory probe and goes straight to the fallbacks, while
				// ab\* is probed because its star is escaped.
				if (!discoveryForCloudConsole)
				{
					if (anyMatched)
					{
						GlobalInitializer.getLogger().DebugLvl(mn, 4, "Skip searching active directory / domino directory for wildcard input criteria: [" + userSearchValue + "]");
					}
					else
					{
						GlobalInitializer.getLogger().DebugLvl(mn, 2, "Trying to find which Name-Server(s) to contact for input entity:[{0}]", userSearchValue);
						nameServersToQuery = FindNameServerForInputEntity(searchRequest.advSearchGrp.domainInfo, userSearchValue);
					}
				}
                // A null or empty result, including the wildcard skip, leaves all lookup lists
                // empty, so only the fallbacks below supply terms.
                if (nameServersToQuery != null && nameServersToQuery.Count > 0)
                {
                    foreach (SolrComplianceSearchCriteria.NameServerThreadInfo eachServer in nameServersToQuery)
                    {
                        // For ActiveDirectory, InitADAuthenticator fills security, and the GUIDs
                        // read from it get '-' replaced by 'X' before they are used as terms.
                        if (eachServer.DomainInformation.serviceType == ServiceType.ActiveDirectory)
                        {
                            GlobalInitializer.getLogger().DebugLvl(mn, 2, "Found Input entity:[{0}] in Name Server:[{1}]", userSearchValue, eachServer.DomainInformation.hostName);
                            InitADAuthenticator(eachServer.AliasName, eachServer.DomainInformation);
                            GlobalInitializer.getLogger().DebugLvl(mn, 3, "GUID = [{0}], Group GUIDs = [{1}] SMTPHistory = [{2}]", security.ADUserGUID, security.ADUserAndGroupGUIDs, security.SMTPHistory);
                            // Terms are added only when a user GUID was found and the group GUID
                            // check passes; otherwise the value falls to the mailbox GUID fallback
                            // unless another server resolves it.
                            if (!string.IsNullOrEmpty(security.ADUserGUID) && !string.Equals(security.ADUserAndGroupGUIDs, "00000000-0000-0000-0000-000000000000"))
                            {
								// BATCHTASK-80949 - Need to search by user GUID, this is the only way Exchange maintains the mailbox owner's SID, not by the user object SID
                                alternateEmailMemberAddress.Add(SearchUtils.StringReplace(security.ADUserGUID, '-', 'X'));
                                // Group GUIDs are added only for UserOrGroup filters, and member
                                // GUIDs only when expansion is also on; the other types match the
                                // user's own GUID alone.
                                if (filterType == DiscoveryFilterTypes.UserOrGroup)
                                {
									// This is the SID of the (users and) groups to which this user belongs
                                    listFullHNs.Add(SearchUtils.StringReplace(security.ADUserAndGroupGUIDs, '-', 'X'));
                                    if (expandUserGroup && !String.IsNullOrEmpty(security.ADGroupMembersGUIDs))
                                    {
										// This is the SIDs of all members of the groups which this userSearchValue belongs to
                                        listFullHNs.Add(SearchUtils.StringReplace(security.ADGroupMembersGUIDs, '-', 'X'));
                                    }
                                }
							
                                securityPrincipalFound = true;
                                if (!String.IsNullOrEmpty(security.SMTPHistory))
                                {
                                    // Both case forms of the smtp: prefix are removed so history
                                    // entries match plain values. Example: SMTP:value becomes
                                    // value.
                                    strADHistory = security.SMTPHistory.Replace("smtp:", "").Replace("SMTP:", "");
                                }
                            }
                            else
                            {
								// Not expected to get hit in code hygiene..., notice the SID is not extracted from SID attribute.
                                GlobalInitializer.getLogger().DebugLvl(mn, 2, "User/Group:[{0}] not found in active directory of domain:[{1}].. will be used as is in query.", userSearchValue, eachServer.DomainInformation.domainName);
                            }
                        }
                        else if (eachServer.DomainInformation.serviceType == ServiceType.LotusNotes)
                        {
                            // For domino we need to query and then instantiate a security health tool.
                            bool? foundSearchValueInDomain = null;
                            
							// An authenticator left by the probe thread is reused and taken as a
							// positive match. Domain-prefixed entries have none, so the directory
							// is queried here. Either way the authenticator lands in
							// dominoSecurity, which the code below reads.
							if (eachServer.DominoAuthenticator == null)
							{
								dominoSecurity = new DominoDirAuthenticator(eachServer.DomainInformation.hostName, eachServer.DomainInformation.serviceUserName, eachServer.DomainInformation.servicePassword, eachServer.DomainInformation.port, eachServer.DomainInformation.secureLDAP);
								foundSearchValueInDomain = dominoSecurity.IsUserPresentInDirectory(userSearchValue);
							}
							else
							{
								foundSearchValueInDomain = true;
								dominoSecurity = eachServer.DominoAuthenticator;
							}

                            // A false result means the value is not in this directory and a null
                            // one only logs the generic message; neither adds terms.
                            if (foundSearchValueInDomain.HasValue && foundSearchValueInDomain.Value)//found user/group in Domino
                            {
                                GlobalInitializer.getLogger().DebugLvl(mn, 2, "Found Input entity:[{0}] in Name Server:[{1}]", userSearchValue, eachServer.DomainInformation.hostName);
                                
								// AccessOnly filters add no directory terms here and leave
								// securityPrincipalNotFoundInDomino unset, so the mailbox GUID
								// fallback can still run.
								if (filterType != DiscoveryFilterTypes.AccessOnly)
                                {

                                    // Hierarchical names of the user's groups go through
                                    // EncodeBase64Special, which lowercases, encodes, escapes and
                                    // quotes them before they become terms.
                                    if (dominoSecurity.AllUserGroupsHNs != null && dominoSecurity.AllUserGroupsHNs.Length > 0)
                                    {
                                        // Add security SIDs (user and groups)
                                        listFullHNs.AddRange(dominoSecurity.AllUserGroupsHNs.Select(x => EncodeBase64Special(x)));//we need to add special case here as well for Safeguard ("A B" --> "A B" i.e. only the single quote shield)
                                    }
                                    // UserOrGroup matches on the encoded input itself. With
                                    // expansion, member users' names arrive as one delimited
                                    // string, which is added whole and split later with the other
                                    // names. Member CNs go to userDNs for their own OWNER clause.
                                    if (filterType == DiscoveryFilterTypes.UserOrGroup)
                                    {
                                        alternateEmailMemberAddress.Add(EncodeBase64Special(userSearchValue));//we need to add special case here as well for Safeguard ("A B" --> "A B" i.e. only the single quote shield)
                                        if (expandUserGroup)
                                        {
                                            if (dominoSecurity.AllMemberUsersOfGroupHNs != null && dominoSecurity.AllMemberUsersOfGroupHNs.Length > 0)
                                            {
                                                // Get all member users (AND groups) of this user or group we are querying. Combine that with...
                                                listFullHNs.Add(dominoSecurity.AllMemberUsersOfGroupHNsExactPhraseDelimitedString);
                                                userDNs.AddRange(dominoSecurity.AllMemberUsersOfGroupCNsExactPhraseDelimitedString.Split(Constants.SEMICOLONSPLITTER));//There is no safeguard for user DN as it's a regular Query i.e. proper DN with norm data  
                                            }
                                            if (dominoSecurity.AllMemberGroupsOfGroupHNs != null && dominoSecurity.AllMemberGroupsOfGroupHNs.Length > 0)
                                            {
                                                listFullHNs.AddRange(dominoSecurity.AllMemberGroupsOfGroupHNs.Select(x => EncodeBase64Special(x)));//we need to add special case here as well for Safeguard ("A B" --> "A B" i.e. only the single quote shield)
                                            }
                                        }
                                    }
                                    else
                                    {
                                        //If filterType is not UserOrGroup we will do an exact match of the discoveryValue
                                        alternateEmailMemberAddress.Add(String.Format("\"{0}\"", userSearchValue));
                                        // Other filter types match the input and each canonical
                                        // name as exact quoted phrases, without encoding.
                                        if (dominoSecurity.UserCanonicalNames != null && dominoSecurity.UserCanonicalNames.Length > 0)
                                        {
                                            userDNs.AddRange(dominoSecurity.UserCanonicalNames.Select(x => String.Format("\"{0}\"",x)));
                                        }
                                    }
                                    securityPrincipalNotFoundInDomino = true;
                                }
                            }
                            else if (foundSearchValueInDomain.HasValue && !foundSearchValueInDomain.Value)
                            {
                                GlobalInitializer.getLogger().DebugLvl(mn, 2, "User/Group:[{0}] not found in Domain:[{1}], will be used as is in Query", userSearchValue, eachServer.DomainInformation.domainName);
                            }
                            else
                            {
                                GlobalInitializer.getLogger().DebugLvl(mn, 4, validUserGroupErrorMessage, userSearchValue);
                            }
                        }
                    }
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl(mn, 2, "Could not figure out name server, input entity:[{0}] will be used as is in query.", userSearchValue);
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().DebugLvl(mn, 1, validUserGroupErrorMessage, userSearchValue);
                GlobalInitializer.getLogger().logException(mn, e);
            }
            // Set only when neither directory path resolved the value; it later adds a
            // CUSTODIAN_NAME clause on the quoted input.
            bool securityPrincipalFoundInAd = false;
            if (!securityPrincipalFound && !securityPrincipalNotFoundInDomino)
            {
				// Note, we cannot use CAC if SL AD is switched off, we can potentially get a false positive.
                securityPrincipalFoundInAd = true;
                // The dmClient mailbox GUID lookup is the fallback, and a non-empty result becomes
                // a term as returned, without the '-' to 'X' replacement used for directory GUIDs.
                string mailboxGUID = new dmClient().GetExchangeUserGUID(userSearchValue);
                if (!string.IsNullOrEmpty(mailboxGUID))
                {
                    GlobalInitializer.getLogger().DebugLvl(mn, 2, "Could not figure out name server, Using mailboxGUID from CS DB : [" + mailboxGUID + "] for user: [" + userSearchValue + "]");
                    alternateEmailMemberAddress.Add(mailboxGUID);
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl(mn, 2, "Failed to get userGUID for user: [" + userSearchValue + "]. The name/smtp will be used as is in the query");
                }
            }



            // If nothing resolved, the input escaped with QuotesBehavior.Never is the only address
            // term. Example: a b becomes a\ b, so it stays one term.
            if (alternateEmailMemberAddress.Count <= 0)
            {
                alternateEmailMemberAddress.Add(EscapeSpecialCharactersForDiscovery(userSearchValue.Trim(), QuotesBehavior.Never));
            }


            #region File Specific Query Building

            //# Approach 1 to Search by Owner  
            //O:H1X5X21XxxxX1xxxxxxxxxxSID_of_Useri
            //O:H1X5X21XxxxX1xxxxxxxxxxSID_of_Groupi:H1X5X21XxxxX1xxxxxxxxxxSID_of_Groupi+1... and so on
            //# Approach 2 to Search by Owner  
            //FILE_READACLS:H1X5X21XxxxX1xxxxxxxxxxSID_of_Useri:H1X5X21XxxxX1xxxxxxxxxxSID_of_Groupi:H1X5X21XxxxX1xxxxxxxxxxSID_of_Groupi+1
            //FILE_WRITEACLS:H1X5X21XxxxX1xxxxxxxxxxSID_of_Useri:H1X5X21XxxxX1xxxxxxxxxxSID_of_Groupi:H1X5X21XxxxX1xxxxxxxxxxSID_of_Groupi+1

            string ownerCriteriaPerInputValue = string.Empty;
            string acessACLCriteriaPerInputValue = string.Empty;
            List<string> tempCollection = new List<string>();
            List<string> emailAppTypeList = new List<string>(Utilities.EmailAppTypesList.Select(x => x.ToString()));
            List<string> senderCriteria = new List<string>();
            // Note: Removing subAppType queries as not required any more??
            acessACLCriteriaPerInputValue = QueryLayer.BuildQuery("APPTYPE", emailAppTypeList, QueryOperator.OR, false, false);
            // tempCollection holds the address terms followed by every split name, and it feeds
            // both the recipient clause and the owner clause.
            tempCollection.AddRange(alternateEmailMemberAddress);
            if (listFullHNs.Count > 0)
            {
                tempCollection.AddRange(string.Join(Constants.SEMICOLON_SEPARATOR, listFullHNs).Split(Constants.SEMICOLON_SEPARATOR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
            }

            string mailAppTypeSubQuery = string.Empty;
            string[] splitArray = null;
            if (!String.IsNullOrEmpty(strADHistory))
            {
                // The history is split on Constants.SEMICOLONSPLITTER with empty entries dropped;
                // splitArray stays null without history, which skips both uses below.
                splitArray = strADHistory.Split(Constants.SEMICOLONSPLITTER, StringSplitOptions.RemoveEmptyEntries);
            }

            // An explicit option wins. Otherwise the DiscoveryEmailPreference_UserGroup setting is
            // used, and a null setting leaves the option null, so both clause groups are built.
            discoveryOption = discoveryOption ?? new dmSetting().GetSetting("DiscoveryEmailPreference_UserGroup")?.ToString();
            if (discoveryOption != DISCOVERYOPTION_ACCESSONLY)
            {
                #region Recipient List(senderdetails)

                // Recipient terms are taken from tempCollection before the history is appended to
                // it in the owner section, and the history is added here separately.
                List<string> recipientSearchValues = new List<string>();
                foreach (string item in tempCollection)
                {
                    if (securityPrincipalFound)
                    {
                        // For directory-resolved values a term is also emitted wrapped in escaped
                        // braces. Example: AXB gives \{AXB\}.
                        recipientSearchValues.Add(string.Format ("\\{{{0}\\}}",item));
                    }
                    {
                        recipientSearchValues.Add(item);
                    }

                }

                if (splitArray != null)
                {
                    recipientSearchValues.AddRange(splitArray);
                }

                // All recipient terms are ORed into one EMAIL_RECIPIENTLIST clause.
                senderCriteria.Add(QueryLayer.BuildQuery("EMAIL_RECIPIENTLIST", recipientSearchValues, QueryOperator.OR, false, false));

                #endregion
            }
            if (discoveryOption != DISCOVERYOPTION_OWNER)
            {
                #region Primary Admin

                // Appending the history here extends tempCollection after the recipient clause was
                // built, so OWNER matches addresses, names and history alike.
                if (splitArray != null)
                {
                    tempCollection.AddRange(splitArray);
                }
                if (tempCollection?.Count > 0)
                {
                    senderCriteria.Add(QueryLayer.BuildQuery("OWNER", tempCollection, QueryOperator.OR, false, false));
                }

                // Member CNs or canonical names gathered on the directory path get their own OWNER
                // clause.
                if (securityPrincipalNotFoundInDomino == true)
                {
                    senderCriteria.Add(QueryLayer.BuildQuery("OWNER", userDNs, QueryOperator.OR, false, false));
                }

                // For values no directory resolved, the custodian name is matched against the
                // input, always quoted. Example: a-b gives "a\-b".
                if (securityPrincipalFoundInAd)
                {
                    senderCriteria.Add(QueryLayer.BuildQuery("CUSTODIAN_NAME", EscapeSpecialCharactersForDiscovery(userSearchValue.Trim(), QuotesBehavior.AlwaysEnclose), QueryOperator.OR, true, false));
                }
                #endregion
            }
            // Clauses from both groups are ORed, so one match in recipients, owner or custodian is
            // enough. The result is then ANDed with the email APPTYPE clause when
            // includeAppTypeSubQuery is on.
            if (senderCriteria.Count > 0)
            {
                string senderQuery = QueryLayer.BuildQuery(senderCriteria, QueryOperator.OR);
                List<string> criteriaCollection = new List<string>();
                criteriaCollection.Add(senderQuery);
                if (this.includeAppTypeSubQuery)
                {
                    criteriaCollection.Add(acessACLCriteriaPerInputValue);
                }
                discoveryCriteriaPerInputValue = QueryLayer.BuildQuery(criteriaCollection, QueryOperator.AND);
            }
            #endregion

            GlobalInitializer.getLogger().DebugLvl(mn, 4, "returning criteria {0}", discoveryCriteriaPerInputValue);
            return discoveryCriteriaPerInputValue;
        }


        /// <summary>
        /// Only the first FieldValue's sub-options are read. An item with id 0 sets the flag from
        /// its name with Convert.ToBoolean, which accepts True or False in any case, gives false
        /// for null and throws FormatException for other text. A later id 0 item overrides an
        /// earlier one.
        /// </summary>
        private void GetFilterParameters(CVDiscoveryFilter discFilter, ref bool expandUserGroup)
        {
            if (discFilter.filters.Count > 0)
            {
                FieldValue eachFilterValue = discFilter.filters[0];
                if (eachFilterValue.filterSubOptions != null)
                {
                    foreach (CommonDataItem item in eachFilterValue.filterSubOptions)
                    {
                        int id = item.id;
                        if (id == 0)
                        {
                            expandUserGroup = Convert.ToBoolean(item.name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds which directories know the value, checking the ADObject cache first. On a miss it
        /// starts one thread per eligible directory, waits for all of them and keeps the entries
        /// whose probe succeeded. The matches are cached only when there is at least one, and null
        /// is returned when none matched. A directory is eligible when it is not in
        /// unreachableNameServers and is ActiveDirectory, or LotusNotes while
        /// CanQueryLNNameServersForDiscoverySearch holds.
        /// </summary>
        private List<SolrComplianceSearchCriteria.NameServerThreadInfo> FindNameServerForInputEntity(List<DomainInfo> domainInformation, String searchValue)
        {
            // At this point, we have a list of main (or extended) Domain Users and Domino address books on which actual discovery needs to be run.
            // First thing to do is find "where to look", namely, "bind to" which "name server"(name meaning it could be a NETBIOS sever in case of AD or HTTPS DAa URL for Domino)
            // Why? because the same entity (user or user group) could exist in multiple name servers.
            // "Searchvalue" is the user or group the user wants to do "discovery" on.
            searchValue = searchValue.Trim();
            string cacheKey = searchValue;
            object cachedNameServerObj = null;
            List<SolrComplianceSearchCriteria.NameServerThreadInfo> foundNameServers = null;
            DomainUser output = SearchUtils.GetDomainUser(searchValue);
            // A down-level value is keyed by a string rebuilt from its parsed DomainName and
            // UserName joined by a backslash; other values are keyed by the trimmed text.
            if (output != null && output.DownLevelName && SearchUtils.ValidateDomainUserCombo(output))
            {
                cacheKey = output.DomainName + "\\" + output.UserName;
            }
            cachedNameServerObj = DM2WebLib.DM2Cache.CacheImpl.Get(cacheKey, DM2WebLib.DM2Cache.CacheImpl.CacheEntity.ADObject);

            // Cached entries are the NameServerThreadInfo objects an earlier probe filled,
            // authenticators included; a cached object of another type is ignored and the probes
            // run again.
            if (cachedNameServerObj != null && cachedNameServerObj is List<SolrComplianceSearchCriteria.NameServerThreadInfo>)
            {
                foundNameServers = (List<SolrComplianceSearchCriteria.NameServerThreadInfo>)cachedNameServerObj;
                GlobalInitializer.getLogger().DebugLvl("SolrComplianceSearchCriteria::FindNameServerForInputUserOrGroup", 4, "Found applicable NameServer(s) in cache. Input entity:[{0}] NameServer(s) to query is:[{1}]", searchValue, string.Join(",", (foundNameServers.Select(x => x.DomainInformation != null ? x.DomainInformation.hostName : string.Empty))));
            }
            else
            {

                GlobalInitializer.getLogger().DebugLvl("SolrComplianceSearchCriteria::FindNameServerForInputUserOrGroup", 4, "Could not find applicable NameServer(s) from cache. Input entity:[{0}] Going to perform LDAP queries.", searchValue);
                // The thread list field is replaced on each uncached lookup;
                // AtleastOneNameServerThreadAlive reads it.
                discoverySearchNameServerQueryThreads = new List<Thread>();

                List<NameServerThreadInfo> nsThreadInfoCollection = new List<NameServerThreadInfo>();
                foreach (DomainInfo eachItem in domainInformation)
                {
                    // Directories recorded as unreachable by an earlier probe from any instance
                    // are skipped, and nothing in this class removes ids from that set.
                    if (!unreachableNameServers.Contains(eachItem.id))
                    {
                        ParameterizedThreadStart threadEntry = null;
                        if (eachItem.serviceType == ServiceType.ActiveDirectory)
                        {
                            threadEntry = new ParameterizedThreadStart(QueryActiveDirectoryForSMTP);
                        }
                        else if (eachItem.serviceType == ServiceType.LotusNotes && CanQueryLNNameServersForDiscoverySearch)
                        {
                            // name servers which cannot be be queried are to be skipped, bad idea to block unnecessarily??
                            threadEntry = new ParameterizedThreadStart(QueryDominoDirectoryForHierarchicalName);
                        }
                        if (threadEntry != null)
                        {
                            // The info object and its thread are added together, so index i in
                            // both lists refers to the same directory when the threads are
                            // started.
                            nsThreadInfoCollection.Add(new NameServerThreadInfo(eachItem, searchValue));
                            // Parallelism will help performance, because, for input values which are wrongly specified (or mistyped by user on the console) this will help in verifying that value against all name servers.
                            discoverySearchNameServerQueryThreads.Add(new Thread(threadEntry));
                        }
                    }
                }
                for (int i = 0; i < this.discoverySearchNameServerQueryThreads.Count; i++)
                {
                    // All threads start before any join, so the probes run in parallel and the
                    // wait lasts as long as the slowest directory.
                    discoverySearchNameServerQueryThreads[i].Start(nsThreadInfoCollection[i]);
                }
                for (int i = 0; i < this.discoverySearchNameServerQueryThreads.Count; i++)
                {
                    discoverySearchNameServerQueryThreads[i].Join();
                }
                // Results are read only after every Join has returned, so each worker's writes are
                // complete, and the matches keep the order of domainInformation.
                foreach (NameServerThreadInfo eachItem in nsThreadInfoCollection)
                {
                    if (eachItem.FoundSearchValue)
                    {
                        if (foundNameServers == null)
                        {
                            // This is lazy instantiation.
                            foundNameServers = new List<NameServerThreadInfo>();
                        }
                        foundNameServers.Add(eachItem);
                    }
                }
                // Misses are not cached, so an unknown value triggers the probes again on the next
                // search.
                if (foundNameServers != null && foundNameServers.Count > 0)
                {
                    DM2WebLib.DM2Cache.CacheImpl.Add(cacheKey, foundNameServers, DM2WebLib.DM2Cache.CacheImpl.CacheEntity.ADObject);
                }
            }
            return foundNameServers;
        }

        /// <summary>
        /// Worker for one ActiveDirectory probe. It authenticates with the domain's service account
        /// and decrypted password, then asks whether the directory holds the value as an SMTP
        /// address, and a non-empty alias marks the entry as found. Any exception other than
        /// ThreadAbortException records the domain id as unreachable.
        /// </summary>
        private void QueryActiveDirectoryForSMTP(Object info)
        {
            string aliasName = string.Empty;
            using (Authenticator authenticator = new DM2WebLib.Security.Authenticator())
            {
                SolrComplianceSearchCriteria.NameServerThreadInfo threadInfo = (SolrComplianceSearchCriteria.NameServerThreadInfo)info;
                DomainInfo qualifyingAD = threadInfo.DomainInformation;
                authenticator.ADServerName = qualifyingAD.domainName;
                try
                {
                    bool authenticated = authenticator.AuthenticateAgainstAD(qualifyingAD.serviceUserName, dmConf.GetDecryptedPassword(qualifyingAD.servicePassword), qualifyingAD.domainName, false /*check if support connectless*/, 0, string.Empty);
                    if (authenticated)
                    {
                        aliasName = authenticator.DoesADContainSmtpAddress(threadInfo.SearchValue);
                        if (!string.IsNullOrEmpty(aliasName))
                        {
                            threadInfo.FoundSearchValue = true;
                            threadInfo.AliasName = aliasName;
                            threadInfo.ADAuthenticator = authenticator;
                        }
                    }
                    GlobalInitializer.getLogger().DebugLvl("SolrComplianceSearchCriteria::QueryActiveDirectoryForSMTP", 4, "User-smtp:[{0}], AD:[{1}], Authenticated?:[{2}], FoundSmtp?:[{3}], AliasName:[{4}]", threadInfo.SearchValue, qualifyingAD.domainName, authenticated, !string.IsNullOrEmpty(aliasName), aliasName);
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception workerEx)
                {
                    // Several workers can fail at once, so the shared set is updated under a lock
                    // on the set itself.
                    lock (unreachableNameServers)
                    {
                        unreachableNameServers.Add(qualifyingAD.id);
                    }
                    GlobalInitializer.getLogger().Error("SolrComplianceSearchCriteria::QueryActiveDirectoryForSMTP", "Exception while trying to communicate with name server:[{0}]", qualifyingAD.hostName);
                    GlobalInitializer.getLogger().logException("SolrComplianceSearchCriteria::QueryActiveDirectoryForSMTP", workerEx);
                }
            }
        }

        /// <summary>
        /// Worker for one DominoDirAuthenticator probe. A true lookup stores the authenticator for
        /// reuse and a false one leaves the entry unmatched. A null lookup or an exception records
        /// the directory id in unreachableNameServers.
        /// </summary>
        private void QueryDominoDirectoryForHierarchicalName(Object info)
        {
            string foundHierarchicalName = string.Empty;
            SolrComplianceSearchCriteria.NameServerThreadInfo threadInfo = (SolrComplianceSearchCriteria.NameServerThreadInfo)info;
            DomainInfo qualifyingDominoDir = threadInfo.DomainInformation;
            DominoDirAuthenticator authenticator = null;
            bool? foundSearchValueInDomain;
            
            try
            {
                // Secure LDAP follows the domain setting, as in the check in the mail path.
                authenticator = new DominoDirAuthenticator(qualifyingDominoDir.hostName, qualifyingDominoDir.serviceUserName, qualifyingDominoDir.servicePassword, qualifyingDominoDir.port, qualifyingDominoDir.secureLDAP);
                foundSearchValueInDomain = authenticator.IsUserPresentInDirectory(threadInfo.SearchValue);
                if (foundSearchValueInDomain.HasValue && foundSearchValueInDomain.Value)
                {
                    threadInfo.FoundSearchValue = true;
                    threadInfo.DominoAuthenticator = authenticator;
                }
                else if (!foundSearchValueInDomain.HasValue)
                {
                    // A directory whose lookup gives no conclusive answer is marked unreachable,
                    // so it is skipped for later searches too.
                    HashSet<int> nameServerHash = unreachableNameServers;
                    // Locking on the same set object as the other workers keeps concurrent adds
                    // from clashing.
                    lock (nameServerHash)
                    {
                        unreachableNameServers.Add(qualifyingDominoDir.id);
                    }
                }
                GlobalInitializer.getLogger().DebugLvl("SolrComplianceSearchCriteria::QueryDominoDirectoryForHierarchicalName", 4, "InputHN:[{0}], DominoServer:[{1}], FoundUser?:[{2}]", threadInfo.SearchValue, qualifyingDominoDir.domainName, foundSearchValueInDomain);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception workerEx)
            {
                HashSet<int> nameServerHash = unreachableNameServers;
                lock (nameServerHash)
                {
                    unreachableNameServers.Add(qualifyingDominoDir.id);
                }                
                GlobalInitializer.getLogger().Error("SolrComplianceSearchCriteria::QueryDominoDirectoryForHierarchicalName", "Exception while trying to communicate with name server:[{0}]", qualifyingDominoDir.hostName);
                GlobalInitializer.getLogger().logException("SolrComplianceSearchCriteria::QueryDominoDirectoryForHierarchicalName", workerEx);
            }
        }

        /// <summary>
        /// Returns true as soon as one thread from the last probe list is still running, and false
        /// when the list is null, empty or all threads have ended.
        /// </summary>
        private bool AtleastOneNameServerThreadAlive()
        {
            if (discoverySearchNameServerQueryThreads != null)
            {
                foreach (Thread eachNSThread in discoverySearchNameServerQueryThreads)
                {
                    if (eachNSThread != null)
                    {
                        if (eachNSThread.IsAlive)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when any entry reports a found value, and false for null or empty lists.
        /// </summary>
        private bool FoundSearchValue(List<SolrComplianceSearchCriteria.NameServerThreadInfo> threads)
        {
            if (threads != null && threads.Count > 0)
            {
                foreach (SolrComplianceSearchCriteria.NameServerThreadInfo eachItem in threads)
                {
                    if (eachItem.FoundSearchValue)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion
        
        #region Utility Methods

        /// <summary>
        /// Turns a name into a quoted, escaped term. The name is lowercased with en-US rules,
        /// base64 encoded with a capacity argument of 2048, backslash-escaped with
        /// EscapeSpecialCharacters and wrapped in double quotes. Null or empty input is returned
        /// unchanged.
        /// </summary>
        private string EncodeBase64Special(string inputText)
        {
            string retText = inputText;
            if (!string.IsNullOrEmpty(inputText))
            {
                StringBuilder encodedStream = new StringBuilder();
				// Not doing this will throw exceptions in the below call to encodeBase64
                QSDKApi.QsdkApiWrapper.encodeBase64(inputText.ToLower(new System.Globalization.CultureInfo("en-US")), inputText.Length, encodedStream, 2048);
                retText = String.Format("\"{0}\"", EscapeSpecialCharacters(encodedStream.ToString()));
            }
            return retText;
        }

        /// <summary>
        /// http://lucene.apache.org/java/2_3_2/queryparsersyntax.html
        /// </summary>
        /// <param name="inputText"></param>
        /// <returns></returns>
        private string EscapeSpecialCharacters(string inputText)
        {
            // Null or empty input is returned as is.
            string retText = inputText;
            if (!string.IsNullOrEmpty(inputText))
            {
                // Unlike EscapeSpecialCharactersForDiscovery, this list includes '*', so wildcards
                // in the input are matched literally, and every backslash is escaped too.
                char[] charactersToEscape = new char[] { '+', '-', '&', '|', '!', '(', ')', '{', '}', '[', ']', '^', '"', '~', '*', '?', ':', '\\' };
                // Each listed character is prefixed with a backslash, so it is escaped. For
                // example "a:b" becomes "a\:b".
                retText = string.Concat(inputText.Select(c => charactersToEscape.Contains(c) ? "\\" + c : c.ToString()));
            }
            return retText;
        }

        /// <summary>
        /// http://lucene.apache.org/java/2_3_2/queryparsersyntax.html
        /// </summary>
        /// <param name="value"></param>
        /// <param name="quoteBehavior"></param>
        /// <returns></returns>
        private string EscapeSpecialCharactersForDiscovery(string value, QuotesBehavior quoteBehavior)
        {
            // Escapes query syntax characters except '*', so wildcards keep working, and quotes as
            // QuotesBehavior says. Never escapes spaces instead of quoting, AsNeeded quotes values
            // containing a space, and AlwaysEnclose always quotes. A value already wrapped in
            // quotes and longer than two characters is unwrapped and quoted again unless the
            // behavior is Never.
            string mn = "SolrComplianceSearchCriteria:EscapeSpecialCharactersForDiscovery";
            DM2WebLib.EvDebugDM2Wrapper logger = GlobalInitializer.getLogger();
            logger.DebugLvl(mn, 5, $"Input: [{value}]. Quotes Encosure: [{quoteBehavior}]");
            try
            {
                // Null input gives an empty string, and the finally block still logs it.
                if (value == null)
                {
                    return string.Empty;
                }

                // Example with AsNeeded: the input "x:y", quotes included, loses its quotes, gets
                // its colon escaped and is quoted again as "x\:y". A bare pair of quotes is not
                // unwrapped; each quote is escaped instead.
                if (value.StartsWith("\"") && value.EndsWith("\"") && value.Length > 2 && quoteBehavior != QuotesBehavior.Never)
                {
                    value = value.Substring(1, value.Length - 2);
                    quoteBehavior = QuotesBehavior.AlwaysEnclose;
                }

                bool isvalueHavingSpace = value.Contains(" ");
                var charactersToEscape = new char[] { '+', '-', '&', '|', '!', '(', ')', '{', '}', '[', ']', '^', '"', '~', '?', ':', '\\' }.ToList();
                // Spaces are escaped only under Never, since that mode cannot rely on quotes to
                // keep the value one term.
                if (isvalueHavingSpace && quoteBehavior == QuotesBehavior.Never)
                {
                    charactersToEscape.Add(' ');
                }

                StringBuilder modifiedValue = new StringBuilder();
                string tempString = string.Empty;
                for (int itrValue = 0; itrValue < value.Length; itrValue++)
                {
                    // Make sure, we do not escape one which are already escaped.
                    if (charactersToEscape.Contains(value[itrValue]) && (itrValue == 0 || value[itrValue - 1] != '\\'))
                    {
                        tempString = $"\\{value[itrValue]}";
                    }
                    else
                    {
                        tempString = value[itrValue].ToString();
                    }
                    modifiedValue.Append(tempString);
                }

                value = modifiedValue.ToString();

                // Example with AsNeeded: a b is quoted and ab is not.
                if (quoteBehavior == QuotesBehavior.AlwaysEnclose || (isvalueHavingSpace && quoteBehavior == QuotesBehavior.AsNeeded))
                {
                    value = $"\"{value}\"";
                }
            }
            finally
            {
                logger.DebugLvl(mn, 5, $"Output: [{value}].");
            }
            return value;
        }
        #endregion


        /// <summary>
        /// True when the current thread carries a job id other than 0, the default for UInt64;
        /// searches on threads without a job id keep pruned items in the response.
        /// </summary>
        public override bool DropPrunedItemsFromResponse
        {
            get
            {
                return ThreadSpecific.JobId != default(UInt64);
            }
        }

        protected override GroupType GetGroupType(string fieldName)
        {
            // Every other field name takes its grouping from the base class.
            if (fieldName == "EMAIL_BCC_ADMIN") //special case for Mailbox Discovery as it can be Exact & Partial match at the same time
            {
                return GroupType.MultiFieldSearch;
            }
            else
            {
                return base.GetGroupType(fieldName);
            }
        }

        /// <summary>
        /// Takes the first galaxy filter with a non-empty appIdList and treats its first id as a
        /// subclient id. That id is mapped to a data source id, whose info is fetched for the
        /// requesting user. Returns DsTypeNone when there is no such list, no user information, no
        /// info, or any exception.
        /// </summary>
        protected override SEDSType GetDatasourceTypeFromSubclientId()
        {
            string mn = "SolrComplianceSearchCriteria:GetDatasourceTypeFromSubclientId";
            SEDSType datasourceType = SEDSType.DsTypeNone;
            DM2WebLib.EvDebugDM2Wrapper logger = GlobalInitializer.getLogger();
            try
            {
                List<int> appIdList = this.searchRequest?.advSearchGrp?.galaxyFilter?.Find(s => s?.appIdList?.Count > 0)?.appIdList;
                logger.DebugLvl(mn, 10, "Found valid galaxy appId list: [" + (appIdList?.Count > 0).ToString() + "]");
                if (appIdList?.Count > 0 && this.searchRequest?.userInformation != null)
                {
                    logger.DebugLvl(mn, 10, $"Using this subclient to get datasource type: [{appIdList[0]}]");
                    int datasourceId = DataSourceImpl.GetDataSourceIdForSubClient(appIdList[0]);
                    logger.DebugLvl(mn, 10, $"Datasource Id [{datasourceId}] found for subclientId [{appIdList[0]}]");
                    // The user is looked up by GUID when one is present and by name otherwise.
                    int userId = string.IsNullOrEmpty(this.searchRequest.userInformation.userGuid) ?
                        dmSecurity.getUserIdFromUserName(this.searchRequest.userInformation.userName) : dmSecurity.getUserIdFromUserGuid(this.searchRequest.userInformation.userGuid);
                    logger.DebugLvl(mn, 10, $"User Id [{userId}]");
                    global::com.pelvevel.biz.sea.DCubeDataContract.DataSourceInfo dataSourceInfo = new DatasourceHandler().GetDataSourceInfo(userId, datasourceId);
                    logger.DebugLvl(mn, 10, $"Datasource type: [{dataSourceInfo?.dataSourceType}]");
                    // A null info result falls back to DsTypeNone rather than throwing.
                    datasourceType = dataSourceInfo != null ? dataSourceInfo.dataSourceType : SEDSType.DsTypeNone;
                }
                else
                {
                    logger.DebugLvl(mn, 10, $"Empty appId list or invalid user information");
                }
            }
            catch (Exception exceptionToLog)
            {
                logger.logException(mn, exceptionToLog);
            }

            logger.DebugLvl(mn, 10, $"Returned datasource type: [{datasourceType}]n");
            return datasourceType;
        }
    }
}
