/*
 * Builds the Solr security and search clauses for end-user searches over files and mailboxes. File
 * security matches read ACLs or ownership against the user's SIDs and excludes deny ACLs,
 * RMS-flagged items and blacklisted tags. Email security builds Domino or Exchange ownership
 * clauses, adds delegate and supplementary folder filters to the request, and then ORs them
 * together. Both filters are cached per user GUID, so a later search reuses the built query
 * string. Directory-service migration mode adds SMTP-based owner and custodian clauses. A
 * notification subclass runs the build steps in a fixed order and returns only the conversation
 * field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.dataService;
using Pelvevel.InfoRetrieval;
using IRBooleanOperator = DM2ContentIndexingMsg.IRBooleanOperator;
using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2WebDB;
using com.pelvevel.biz.common;
using System.Text;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Adds per-user security to the base criteria; the AD authenticator in security is set up
    /// lazily and shared by the file, email and SMTP lookups.
    /// </summary>
    public class SolrEndUserSearchCriteria : SolrBaseSearchCriteria
    {
        /// <summary>
        /// Lazily filled by BlacklistedTagIDList; null means the tags have not been loaded yet.
        /// </summary>
        protected List<string> blacklistedTagIDList;
        /// <summary>
        /// Read once when the instance is created, so a later change to the log level does not
        /// affect this instance.
        /// </summary>
        protected bool VERBOSE = GlobalInitializer.getLogger().GetLogLevel() >= 5;

        protected override void BuildFileSecurityCriteria()
        {
            string FUNCTION_NAME = "SolrEndUserSearchCriteria::BuildFileSecurityCriteria";

            // The cache entry is keyed by the user GUID, so every user gets their own filter; a
            // miss or an empty string leads to a fresh build below.
            this.qFileSecurityFilter = (string)GetFromCache("qFileSecurityFilter", this.searchRequest.userInformation.userGuid);
            if (string.IsNullOrEmpty(qFileSecurityFilter))
            {
                GlobalInitializer.getLogger().DebugLvl(FUNCTION_NAME, 1, "File security criteria for {0} is not found in cache, so building it fresh", searchRequest.userInformation.userGuid);
                // Sets up this.security, which supplies the SID lists and the user SID read below.
                InitADAuthenticator(this.searchRequest.userInformation.userName, null);
                List<string> sidList;
                // Dashes in each SID become 'X', so S-1-5-21 becomes SX1X5X21, and the ACL terms
                // and the owner term use the same form.
                if (SearchUtils.isExcludeWellKnownSIDS())
                {
                    sidList = SearchUtils.StringReplace(this.security.SidCommaDelimitedStringWithGrpMembersExclWKSids, '-', 'X').Split(Constants.SEMICOLON_SEPARATOR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
                }
                else
                {
                    string formattedSIDs = SearchUtils.StringReplace(this.security.SIDsCommaDelimitedList, '-', 'X');
                    GlobalInitializer.getLogger().DebugLvl(FUNCTION_NAME, 4, "formattedSIDs before appending well known SIDs : {0}", formattedSIDs);
                    // When well-known SIDs are not excluded, the constant list of them is appended
                    // before the split, so those SIDs also match read and deny ACLs.
                    formattedSIDs += SecurityConstants.WELLKNOWNSIDSTRING;
                    GlobalInitializer.getLogger().DebugLvl(FUNCTION_NAME, 4, "formattedSIDs after appending well known SIDs : {0}", formattedSIDs);
                    sidList = formattedSIDs.Split(Constants.SEMICOLON_SEPARATOR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
                }
                string userSid = SearchUtils.StringReplace(security.UserSID, '-', 'X');
                // The user's own SID is added as well, so it takes part in both the read ACL and
                // the deny ACL clauses.
                sidList.Add(userSid);
                var qFileSecurityList = new List<string>();

                string qReadAcl = QueryLayer.BuildQuery(ENUMFields.FILE_READACLS.ToString(), sidList, QueryOperator.Or, addParanthesis: false);
                string qOwner = QueryLayer.BuildQuery(ENUMFields.OWNER.ToString(), userSid, QueryOperator.Or, false);

                List<string> qAllaclList = new List<string>();
                qAllaclList.Add(qReadAcl);
                qAllaclList.Add(qOwner);

                var qReadAclOrOwner = QueryLayer.BuildQuery(qAllaclList, QueryOperator.Or);
                var qDenyAcl = QueryLayer.BuildQuery(ENUMFields.FILE_DENYACLS.ToString(), sidList, QueryOperator.Not, addParanthesis: false);
                var qRmsProtected = QueryLayer.BuildQuery(ENUMFields.DCFLAGS.ToString(), "RMS", QueryOperator.Not, false);

                // Joined with And below: read ACL or owner, the deny-ACL clause, the RMS clause
                // and, when tags are blacklisted, the tag clause.
                qFileSecurityList.Add(qReadAclOrOwner);
                qFileSecurityList.Add(qDenyAcl);
                qFileSecurityList.Add(qRmsProtected);

                if (BlacklistedTagIDList.Count > 0)
                {
                    var qTags = QueryLayer.BuildQuery(ENUMFields.TAGS.ToString(), BlacklistedTagIDList, QueryOperator.Not, false);
                    qFileSecurityList.Add(qTags);
                }
                this.qFileSecurityFilter = QueryLayer.BuildQuery(qFileSecurityList, QueryOperator.And);
                // The And-joined filter is stored under the same key that was looked up, so the
                // next search for this user skips the rebuild.
                AddToCache("qFileSecurityFilter", this.qFileSecurityFilter, searchRequest.userInformation.userGuid);
            }
        }

        protected override void BuildEmailSecurityCriteria()
        {
            string FUNCTION_NAME = "SolrEndUserSearchCriteria:BuildEndUserEmailSecurityFilter";
            // The Domino user GUID wins over the regular one; if neither is set, the cache is
            // skipped and nothing is cached at the end.
            string userGUID = string.Empty;
            if (searchRequest.dominoUserInformation != null && !string.IsNullOrEmpty(searchRequest.dominoUserInformation.userGuid))
            {
                userGUID = searchRequest.dominoUserInformation.userGuid;
            }
            else if (searchRequest.userInformation != null && !string.IsNullOrEmpty(searchRequest.userInformation.userGuid))
            {
                userGUID = searchRequest.userInformation.userGuid;
            }

            // Takes the cloud ID of the first CI server, or 0 when the list is null or empty.
            int cloudAppID = searchRequest?.listOfCIServer?.Count > 0 ? searchRequest.listOfCIServer.First().cloudID : 0;

            string securityPreference = new UserPreferences().getEndUserSecurityPreference(searchRequest.userInformation.userGuid, cloudAppID);
            bool isV2SolrSchema = IsCloudMode || IsV2Schema;
            // The key holds the schema flag and the preference, e.g.
            // "qOwnerSecurityFilter_True_MailboxOwnership", so a change of either gives a new
            // cache entry.
            string securityFilterKey = string.Format("qOwnerSecurityFilter_{0}_{1}", isV2SolrSchema, securityPreference);
            var qEmailSecurityList = new List<string>();
            if (!(string.IsNullOrEmpty(userGUID)))
            {
                string qOwnerSecurity = (string)GetFromCache(securityFilterKey, userGUID);
                if (!string.IsNullOrEmpty(qOwnerSecurity))
                {
                    qEmailSecurityList.Add(qOwnerSecurity);
                }
            }

            // An empty list here means a cache miss or no user GUID, and the owner clauses are
            // then built fresh.
            if (qEmailSecurityList.Count == 0)
            {
                List<string> ownerFilterQList = new List<string>();
                GlobalInitializer.getLogger().DebugLvl(FUNCTION_NAME, 1, "Email security criteria for {0} is not found in cache, so building it fresh", searchRequest.userInformation.userGuid);
                QueryLayer.BuildQuery(ENUMFields.DCFLAGS.ToString(), "RMS", QueryOperator.Not, false);

                // Domino mailboxes match the OWNER field against every quoted canonical name of
                // the user.
                if ((searchRequest.userInformation != null && searchRequest.userInformation.domain.serviceType == ProviderType.DominoMailbox.GetHashCode()) || (searchRequest.dominoUserInformation != null && searchRequest.dominoUserInformation.domain.serviceType == ProviderType.DominoMailbox.GetHashCode()))
                {
                    string dominoCanonicalName = DM2WebDB.dmSecurity.GetCanonicalName(searchRequest.userInformation.userGuid);
                    string message = string.Format("Building criteria for user :{0}, canonicalName:{1}", searchRequest.userInformation.userGuid, dominoCanonicalName);
                    GlobalInitializer.getLogger().DebugLvl(FUNCTION_NAME, 5, message);
                    if (!string.IsNullOrEmpty(dominoCanonicalName))
                    {
                        List<string> canonicalNamesList = new DM2WebDB.dmSecurity().GetCanonicalNames(dominoCanonicalName, true);
                        canonicalNamesList = canonicalNamesList.Select(item => string.Format("\"{0}\"", item)).ToList();
                        var qDominoRecipients = QueryLayer.BuildQuery(ENUMFields.OWNER.ToString(), canonicalNamesList, QueryOperator.Or, false);
                        ownerFilterQList.Add(qDominoRecipients);
                    }
                    else
                    {
                        // With no canonical name the error is recorded in the response when an
                        // error list exists, and the exception ends the whole email security
                        // build.
                        string message1 = "Unable to build supplementary criteria for LN Email. Canonical name is Empty";
                        GlobalInitializer.getLogger().DebugLvl(FUNCTION_NAME, 1, message1);
                        Error error = new Error();
                        error.errorCode = 8501;
                        error.errLogMessage = message1;

                        if (searchResponse != null && searchResponse.errList != null)
                        {
                            searchResponse.errList.Add(error);
                        }
                        throw new Exception(message1);
                    }
                }
                else if (searchRequest.userInformation != null && searchRequest.userInformation.domain.serviceType == ProviderType.ExchangeMailbox.GetHashCode())
                {
                    GlobalInitializer.getLogger().DebugLvl(FUNCTION_NAME, 5, "Building criteria for user :[{0}]", searchRequest.userInformation.userName);
                    InitADAuthenticator(this.searchRequest.userInformation.userName, null);
                    string userSID = this.security.ADUserGUID;
                    string groupSID = this.security.ADUserAndGroupGUIDs;
                    // When a resource domain is configured for this domain, its user and group
                    // GUIDs replace the ones from the user's own domain.
                    if (resourceDomainSecurity != null && searchRequest.userInformation.domain.resourceId > 0)
                    {
                        GlobalInitializer.getLogger().DebugLvl(FUNCTION_NAME, 2, "Building using resource domain security. ResourceId:[{0}]", searchRequest.userInformation.domain.resourceId);
                        userSID = resourceDomainSecurity.ADUserGUID;
                        groupSID = resourceDomainSecurity.ADUserAndGroupGUIDs;
                    }


                    string userGUIDWithX = SearchUtils.StringReplace(userSID, '-', 'X');
                    string groupGUIDWithX = SearchUtils.StringReplace(groupSID, '-', 'X');

                    List<string> usergroupGUIDList = new List<string>();
                    List<string> usergroupSMTPList = null;

                    // A value of 1 forces the recipient clause even under mailbox-ownership
                    // preference and also ties it to the archive folders below; the default is 0.
                    int hasUserAndGroup = GenericUtils.GetDMSetting<int>(Constants.SEARCH_RCLIST_AND_MAILBOXGUID, 0);

                    GlobalInitializer.getLogger().DebugLvl(FUNCTION_NAME, 5, "SEARCH_RCLIST_AND_MAILBOXGUID value is {0}", hasUserAndGroup);

                    string rcListQuery = string.Empty;
                    string mailboxOwnerQuery = string.Empty;

                    // The recipient clause is built unless the preference equals MailboxOwnership
                    // (case-insensitive), or whenever the setting above is 1.
                    if (string.Compare(securityPreference, UserPreferences.MailboxOwnership, true) != 0 || hasUserAndGroup == 1)
                    {
                        GlobalInitializer.getLogger().DebugLvl(FUNCTION_NAME, 5, "Search is Based on recipients.");
                        if (DM2WebLib.dmConf.IsSearchByUserAndGroupGUIDEnabled(false))
                        {
                            GlobalInitializer.getLogger().DebugLvl(FUNCTION_NAME, 5, "Search using GUIDs");
                            bool sFormattedRCLSTSearch = dmConf.GetWebSearchServerRegistrySettingAsBoolean("sFormattedRCLSTSearch", true);
                            // Each GUID is added as is, and also in escaped braces when it lacks
                            // them and formatted search is on: "abc" adds "abc" and "\{abc\}".
                            foreach (string thisUserOrGroup in groupGUIDWithX.Split(Constants.SEMICOLON_SEPARATOR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                            {
                                usergroupGUIDList.Add(thisUserOrGroup);
                                if (!(thisUserOrGroup.StartsWith("{")) && sFormattedRCLSTSearch)
                                {
                                    usergroupGUIDList.Add(string.Format("\\{{{0}\\}}", thisUserOrGroup));
                                }
                            }
                            if (DM2WebLib.dmConf.IsSearchByUserAndGroupGUIDEnabled(true))
                            {
                                // Each term also gets a form ending in a semicolon, so "abc" and
                                // "\{abc\}" become four terms: "abc", "abc;", "\{abc\}" and
                                // "\{abc\};".
                                List<string> endSemiListGUIDList = new List<string>();
                                foreach (var item in usergroupGUIDList)
                                {
                                    endSemiListGUIDList.Add(item);
                                    endSemiListGUIDList.Add(item + ";");
                                }
                                usergroupGUIDList = endSemiListGUIDList;
                            }
                            rcListQuery = QueryLayer.BuildQuery(ENUMFields.EMAIL_RECIPIENTLIST.ToString(), usergroupGUIDList, QueryOperator.Or, false);
                        }
                        else
                        {
                            GlobalInitializer.getLogger().DebugLvl(FUNCTION_NAME, 5, "Search using SMTP");
                            // Without GUID search, recipients are matched by the user's SMTP
                            // addresses; the list is kept for reuse by the custodian clause.
                            usergroupSMTPList = GetAllSMTPAddressesForUser(userSID);

                            rcListQuery = QueryLayer.BuildQuery(ENUMFields.EMAIL_RECIPIENTLIST.ToString(), usergroupSMTPList, QueryOperator.Or, false);

                            if (DM2WebLib.dmConf.IsFromFieldIncludedInMailboxOwnership())
                            {
                                // When the From field counts toward ownership, the same addresses
                                // are also matched in EMAIL_FROM and ORed with the recipient
                                // query.
                                var qFrom = QueryLayer.BuildQuery(ENUMFields.EMAIL_FROM.ToString(), usergroupSMTPList, QueryOperator.Or, false);
                                List<string> qRCAndFromList = new List<string>();
                                qRCAndFromList.Add(qFrom);
                                qRCAndFromList.Add(rcListQuery);
                                rcListQuery = QueryLayer.BuildQuery(qRCAndFromList, QueryOperator.Or);
                            }
                        }

                        if (hasUserAndGroup == 1)
                        {
                            // The result becomes: recipients AND (any permitted archive whose
                            // folder path and APPID both match).
                            List<string> rcAndMboxOwnerList = new List<string>();
                            // Append parentheses to the below RCLIST query to retain query behavior
                            rcAndMboxOwnerList.Add(QueryLayer.BuildQuery(rcListQuery, QueryOperator.Or));

                            List<int> listOfSubclientIDs = new DM2WebDB.dmClient().GetSubclientIds(67);

                            // Only subclients present in both lists get an archive clause.
                            List<int> mailboxAccessAssociation = GetPermittedSubclientIds();

                            IEnumerable<int> listOfCommonMailboxAccessClientIDs = (from i in listOfSubclientIDs
                                                                                   select i).Intersect(mailboxAccessAssociation);

                            Dictionary<int, List<string>> advSearchGroupList = GetComplianceArchiversSearchFolders(listOfCommonMailboxAccessClientIDs);

                            List<string> archiveQList = new List<string>();
                            foreach (int thisAppID in listOfCommonMailboxAccessClientIDs)
                            {
                                List<string> archiveFilterList = new List<string>();
                                // The indexer throws KeyNotFoundException unless each common
                                // subclient ID has an entry in the search-folder dictionary.
                                var thisClientsDeliverFolders = advSearchGroupList[thisAppID];
                                FieldValue thisCVSearchFilterList = new FieldValue
                                {
                                    field = ENUMFields.FOLDER_PATH.ToString(),
                                    fieldValues = new Value
                                    {
                                        values = thisClientsDeliverFolders
                                    }
                                };
                                var qAppDelFolder = this.BuildSpecialCriteria(SolrBaseSearchCriteria.GroupType.HandleFolderPath, thisCVSearchFilterList, QueryOperator.Or);
                                var qAppid = QueryLayer.BuildQuery(ENUMFields.APPID.ToString(), thisAppID.ToString(), QueryOperator.And, false);
                                archiveFilterList.Add(qAppDelFolder);
                                archiveFilterList.Add(qAppid);
                                var qArchiveAppID = QueryLayer.BuildQuery(archiveFilterList, QueryOperator.And);
                                archiveQList.Add(qArchiveAppID);
                            }

                            var qAllArchives = QueryLayer.BuildQuery(archiveQList, QueryOperator.Or);

                            // Build Archiver Query Combined with AND Across DeliverFolders and MailboxSID
                            rcAndMboxOwnerList.Add(qAllArchives);
                            // Replaces the recipient query with the And-joined form, so the
                            // special-criteria exclusion below also uses it.
                            rcListQuery = QueryLayer.BuildQuery(rcAndMboxOwnerList, QueryOperator.And);
                        }

                        ownerFilterQList.Add(rcListQuery);
                    }
                    // The ownership clause on the quoted, X-formatted user GUID is added in every
                    // Exchange case, whatever the preference.
                    mailboxOwnerQuery = QueryLayer.BuildQuery(ENUMFields.OWNER.ToString(), string.Format("\"{0}\"", userGUIDWithX), QueryOperator.Or, false);
                    ownerFilterQList.Add(mailboxOwnerQuery);
                    if (DM2WebLib.dmConf.IsDirSvcMigrationModeEnabledForMailbox())
                    {
                        // Reuses the SMTP list from the recipient step when it was fetched, so the
                        // lookup runs only once.
                        if (usergroupSMTPList == null)
                        {
                            usergroupSMTPList = GetAllSMTPAddressesForUser(userSID);
                        }
                        ownerFilterQList.Add(QueryLayer.BuildQuery(ENUMFields.CUSTODIAN.ToString(), usergroupSMTPList, QueryOperator.Or, false));
                    }
                    // Added even when empty; the helper returns an empty string when special
                    // criteria are disabled or not set.
                    ownerFilterQList.Add(this.BuildEndUserSpecialCriteriaQuery(searchRequest.userInformation.userGuid, new List<string> { rcListQuery, mailboxOwnerQuery }));
                }

                // The Or-joined owner filter is cached only when there is a user GUID and at least
                // one clause was built.
                if (!string.IsNullOrEmpty(userGUID) && ownerFilterQList.Count > 0)
                {
                    string qOwnerSecurity = QueryLayer.BuildQuery(ownerFilterQList, QueryOperator.Or);
                    AddToCache(securityFilterKey, qOwnerSecurity, userGUID);
                    qEmailSecurityList.Add(qOwnerSecurity);
                }

            }

            // When delegates are found, emailSupplementaryGroup.filters is replaced by one filter
            // per delegate, and any filters already there are dropped.
            if (enableAllDelegateSearch)
            {
                MBUserDelegateMapImpl mbUserDelMapImpl = new MBUserDelegateMapImpl();
                DataServiceResp response = new DataServiceResp();
                if (searchRequest.userInformation != null && !string.IsNullOrEmpty(searchRequest.userInformation.userGuid))
                {
                    string securities = string.Empty;
                    // The group GUIDs are passed only when the user-group delegation setting is 1;
                    // otherwise an empty string is passed.
                    if (SearchUtils.GetUserGroupMailboxDelegationSetting() == 1)
                    {
                        securities = SearchUtils.GetUserAndGroupGUIDS(string.Empty, searchRequest.userInformation.userGuid);
                    }
                    mbUserDelMapImpl.execute(ref response, 0, searchRequest.userInformation.userGuid, securities);
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl(FUNCTION_NAME, 1, "User information is Empty! Cannot proceed with delegate search");
                }
                if (response != null && response.listOfDelegates != null && response.listOfDelegates.Count > 0)
                {
                    if (searchRequest.advSearchGrp == null)
                    {
                        searchRequest.advSearchGrp = new CvAdvancedSearchGroup();
                    }
                    if (searchRequest.advSearchGrp.emailSupplementaryGroup == null)
                    {
                        searchRequest.advSearchGrp.emailSupplementaryGroup = new CVSearchGroup();
                    }
                    searchRequest.advSearchGrp.emailSupplementaryGroup.filters = new List<CVSearchFilter>();
                    foreach (MBUserDelegateMap map in response.listOfDelegates)
                    {
                        if (map.delegateInfo != null)
                        {
                            // Each delegate filter requires, with AND, a CVOWNER equal to the
                            // delegate's GUID and a FOLDER_PATH matching one of that delegate's
                            // folders.
                            CVSearchFilter searchFilter = new CVSearchFilter();
                            searchFilter.interFilterOP = IRBooleanOperator.AND;
                            searchFilter.filters = new List<FieldValue>();
                            FieldValue field = new FieldValue();
                            field.field = ENUMFields.CVOWNER.ToString();
                            Value value = new Value();
                            value.values = new List<string>();
                            value.values.Add(map.delegateInfo.userGUID);
                            field.fieldValues = value;
                            searchFilter.filters.Add(field);

                            field = new FieldValue();
                            field.field = ENUMFields.FOLDER_PATH.ToString();
                            value = new Value();
                            value.values = new List<string>();
                            foreach (string folderName in map.delegateInfo.folderNames)
                            {
                                value.values.Add(folderName);
                            }
                            field.fieldValues = value;
                            searchFilter.filters.Add(field);
                            searchRequest.advSearchGrp.emailSupplementaryGroup.filters.Add(searchFilter);
                        }
                    }
                }
                if (VERBOSE)
                {
                    GlobalInitializer.getLogger().DebugLvl(FUNCTION_NAME, 5, "Request after processing delegate : [{0}]", global::com.pelvevel.biz.common.utils.EncodeWrapper(searchRequest));
                }
            }
            //Handle Special Folder Chars
            if (DM2WebLib.dmConf.GetWebSearchServerRegistrySettingAsBoolean("sHandleSpecialFolderChar", false) && searchRequest.advSearchGrp != null && searchRequest.advSearchGrp.emailSupplementaryGroup != null && searchRequest.advSearchGrp.emailSupplementaryGroup.filters != null)
            {
                foreach (CVSearchFilter filter in searchRequest.advSearchGrp.emailSupplementaryGroup.filters)
                {
                    if (filter != null && filter.filters != null)
                    {
                        foreach (FieldValue fieldValue in filter.filters)
                        {
                            if (fieldValue.field == ENUMFields.FOLDER_PATH.ToString() || fieldValue.field == "FOLDER")
                            {
                                if (fieldValue.fieldValues != null && fieldValue.fieldValues.values != null)
                                {
                                    // New values are collected first and added after the loop,
                                    // because adding to the list while enumerating it would throw.
                                    List<string> valuesToBeAppended = new List<string>();
                                    foreach (string thisFieldValue in fieldValue.fieldValues.values)
                                    {
                                        // A value with a slash gets an extra form with
                                        // underscores: "Inbox/Projects" adds "Inbox_Projects", and
                                        // the original value stays.
                                        if (thisFieldValue.Contains('/'))
                                        {
                                            valuesToBeAppended.Add(thisFieldValue.Replace('/','_'));
                                        }
                                    }
                                    if (valuesToBeAppended.Count > 0)
                                    {
                                        fieldValue.fieldValues.values.AddRange(valuesToBeAppended);
                                    }
                                }
                            }
                        }
                    }
                }
                if (GlobalInitializer.getLogger().GetLogLevel() >= 5)
                {
                    GlobalInitializer.getLogger().DebugLvl(FUNCTION_NAME, 5, "Request after processing delegate : [{0}]", global::com.pelvevel.biz.common.utils.EncodeWrapper(searchRequest));
                }
            }

            // Supplementary filters, including the delegate ones, are ORed with the owner
            // security.
            var emailSupplementaryCriteria = BuildCriteriaForGroups(searchRequest.advSearchGrp?.emailSupplementaryGroup);
            if (!string.IsNullOrEmpty(emailSupplementaryCriteria))
            {
                // With both flags set, the owner clause is dropped, so only the supplementary
                // filters limit the results.
                if (enableAllDelegateSearch && removeOwnerInDelegateSearch)
                {
                    qEmailSecurityList.Clear();
                }
                qEmailSecurityList.Add(emailSupplementaryCriteria);
            }

            // When nothing was built, qEmailSecurityFilter keeps whatever value it already had.
            if (qEmailSecurityList.Count > 0)
            {
                this.qEmailSecurityFilter = QueryLayer.BuildQuery(qEmailSecurityList, QueryOperator.Or);
            }

            // Blacklisted tags are excluded with And on top of all the email security above.
            if (BlacklistedTagIDList.Count > 0)
            {
                List<string> qAllSecurityFilterList = new List<string>();
                qAllSecurityFilterList.Add(qEmailSecurityFilter);
                qAllSecurityFilterList.Add(QueryLayer.BuildQuery(ENUMFields.TAGS.ToString(), BlacklistedTagIDList, QueryOperator.Not, false));
                qEmailSecurityFilter = QueryLayer.BuildQuery(qAllSecurityFilterList, QueryOperator.And);
            }
        }

        /// <summary>
        /// Returns an empty string unless the setting is on and the user has a stored special
        /// criteria string.
        /// </summary>
        private string BuildEndUserSpecialCriteriaQuery(string userGuid, List<string> excludeQueries)
        {
            string endUserSpecialQuery = string.Empty;
            UserPreferences userPreferences = new UserPreferences();
            string endUserSpecialCriteria = userPreferences.getPreference(userGuid, SiteMode.SearchOptions.ToString(), DM2WebDB.EDMUserPreference.EndUserSpecialCriteria.ToString());
            if (dmSetting.GetSettingBoolValue(DM2WebDB.EDMSetting.Enable_Endusersp_Criteria.ToString(), false) && !string.IsNullOrEmpty(endUserSpecialCriteria))
            {
                List<string> specialQueryList = new List<string>();
                // The stored criteria are inserted raw, in parentheses, so their own operators
                // stay grouped.
                specialQueryList.Add("(" + endUserSpecialCriteria + ")");

                if (excludeQueries != null && excludeQueries.Count > 0)
                {
                    // The passed queries are joined with Not and then ANDed with the special
                    // criteria.
                    specialQueryList.Add(QueryLayer.BuildQuery(excludeQueries, QueryOperator.Not));
                }
                endUserSpecialQuery = QueryLayer.BuildQuery(specialQueryList, QueryOperator.And);
                GlobalInitializer.getLogger().DebugLvl("SolrEndUserSearchCriteria:BuildEndUserSpecialCriteriaQuery", 1, "EndUser Special search Criteria is enabled and configured. Query [{0}] will be used as specialQuery", endUserSpecialQuery);
            }
            return endUserSpecialQuery;
        }

        /// <summary>
        /// Returns the user's primary SMTP addresses from the database, with the Active Directory
        /// address as a fallback and alternate addresses added when enabled.
        /// </summary>
        private List<string> GetAllSMTPAddressesForUser(string userGUID)
        {
            var usergroupSMTPList = new DM2WebDB.dmSecurity().getPrimarySMTPAddresses(userGUID);
            // Security must be ready before this.security.SMTPAddress and SMTPHistory are read
            // below.
            if (this.security == null)
            {
                InitADAuthenticator(this.searchRequest.userInformation.userName, null);
            }
            if (usergroupSMTPList == null || usergroupSMTPList.Count == 0)
            {
                GlobalInitializer.getLogger().DebugLvl("SolrEndUserSearchCriteria::GetAllSMTPAddressesForUser", 1, "Searching using primary SMTP from active directory [{0}] because no data found for this user [{1}] in DB.", this.security.SMTPAddress.ToLower(), userGUID);
                // The fallback is the lower-cased AD address, added to a new list if the database
                // returned null.
                usergroupSMTPList = usergroupSMTPList ?? new List<string>();
                usergroupSMTPList.Add(this.security.SMTPAddress.ToLower());
            }
            if (DM2WebLib.dmConf.IsSearchWithAlternateSMTP() && !string.IsNullOrEmpty(this.security.SMTPHistory))
            {
                GlobalInitializer.getLogger().DebugLvl("SolrEndUserSearchCriteria::GetAllSMTPAddressesForUser", 1, "Search with SMTP history enabled");
                foreach (string thisSMTP in this.security.SMTPHistory.Split(Constants.SEMICOLON_SEPARATOR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                {
                    if (!string.IsNullOrEmpty(thisSMTP) && thisSMTP.Contains("@"))
                    {
                        string thisSMTPValue = thisSMTP.ToLower();
                        int x500IdentifierIndex = thisSMTP.IndexOf(":");
                        if (x500IdentifierIndex >= 0)
                        {
                            thisSMTPValue = thisSMTP.Remove(0, x500IdentifierIndex + 1);
                        }
                        // Contains is case-sensitive, so duplicates are skipped only when they
                        // match exactly.
                        if (!usergroupSMTPList.Contains(thisSMTPValue))
                        {
                            usergroupSMTPList.Add(thisSMTPValue);
                        }
                    }
                }
            }

            return usergroupSMTPList;
        }

        protected override void InitADAuthenticator(string userName, DomainInfo item)
        {
            // Builds a new authenticator only when none exists or its qualified name differs from
            // the request's user name, ignoring case; the passed domain is replaced by the
            // request's domain.
            if (this.security == null || !this.security.FullyQualifiedSearchUserName.Equals(searchRequest.userInformation.userName, StringComparison.CurrentCultureIgnoreCase))
            {
                item = searchRequest.userInformation.domain;
                base.InitADAuthenticator(userName, item);
            }
        }

        protected override bool InitLNAuthenticator(UserInfo userInformation)
        {
            string FUNCTION_NAME = "EndUserSearchCriteria:InitLNAuthenticator";
            bool result = false;
            // Only Domino mailbox users are logged in; anything else returns false after a log
            // line.
            if (userInformation != null && userInformation.domain.serviceType == ProviderType.DominoMailbox.GetHashCode())
            {
                try
                {
                    dominoAuth = new DM2WebLib.Security.domino.DominoAuthenticator();
                    result = dominoAuth.DominoLogin(userInformation.userName, userInformation.password, userInformation.domain.hostName, userInformation.domain.domainName, userInformation.domain.port);
                }
                catch (Exception ex)
                {
                    GlobalInitializer.getLogger().logException(FUNCTION_NAME, ex);
                    // The login failure is recorded as error 8502 in the response's error list and
                    // then thrown again to the caller.
                    Error error = new Error();
                    error.errorCode = 8502;
                    error.errLogMessage = ex.Message;
                    searchResponse.errList.Add(error);
                    throw ex;
                }
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl(FUNCTION_NAME, 1, "Unable to get LN information. Possible reasons:[User Information:{0} or ProviderType:[{1}]", userInformation, userInformation == null ? string.Empty : System.Enum.GetName(typeof(ProviderType), userInformation.domain.serviceType));
            }

            return result;
        }

        protected override string BuildCriteriaForUserGuid(FieldValue field)
        {
            string query = string.Empty;
            if (field != null && field.fieldValues != null && field.fieldValues.values != null)
            {
                // In migration mode, OWNER and CVOWNER values match either the quoted X-formatted
                // GUID or any of that user's SMTP addresses in CVOWNER.
                if (dmConf.IsDirSvcMigrationModeEnabledForMailbox())
                {
                    if (string.Equals(ENUMFields.OWNER.ToString(), field.field) || string.Equals(ENUMFields.CVOWNER.ToString(), field.field))
                    {
                        var ownerQueryList = new List<string>();
                        foreach (string thisUserGuid in field.fieldValues.values)
                        {
                            if (!string.IsNullOrEmpty(thisUserGuid))
                            {
                                List<string> qSMTP = new List<string>();
                                var userGuidWithX = string.Format("\"{0}\"", SearchUtils.StringReplace(thisUserGuid, '-', 'X').Trim());
                                qSMTP.Add(QueryLayer.BuildQuery(field.field, userGuidWithX, QueryOperator.Or, false));
                                // Only the searching user gets the full address list with AD
                                // fallback and history; other users get just their database
                                // primary addresses.
                                var smtpList = string.Equals(thisUserGuid, searchRequest.userInformation?.userGuid, StringComparison.OrdinalIgnoreCase)
                                    ? this.GetAllSMTPAddressesForUser(thisUserGuid) : new DM2WebDB.dmSecurity().getPrimarySMTPAddresses(thisUserGuid);
                                qSMTP.Add(QueryLayer.BuildQuery(ENUMFields.CVOWNER.ToString(), smtpList, QueryOperator.Or, false));
                                ownerQueryList.Add(QueryLayer.BuildQuery(qSMTP, QueryOperator.Or));
                            }
                        }
                        if (ownerQueryList.Count > 0)
                        {
                            // The per-user clauses are joined with the field's own intra-field
                            // operator.
                            query = QueryLayer.BuildQuery(ownerQueryList, this.ConvertIROperatorToQueryOperator(field.intraFieldOp));
                        }
                        // Returns here even when no clause was built, so the base handling is not
                        // used for these fields in migration mode.
                        return query;
                    }
                }   
                query = base.BuildCriteriaForUserGuid(field);
            }
            return query;
        }

        /// <summary>
        /// Loads the blacklisted tag IDs once per instance, keeping only non-empty entries; an
        /// empty list means no tag exclusion.
        /// </summary>
        public List<string> BlacklistedTagIDList
        {
            get
            {
                if (blacklistedTagIDList == null)
                {
                    blacklistedTagIDList = new List<string>();
                    List<string> nonBlacklistedTagsList = new dmTagging().getBlacklistedTagIDList();
                    if (nonBlacklistedTagsList != null && nonBlacklistedTagsList.Count > 0)
                    {
                        foreach (string item in nonBlacklistedTagsList)
                        {
                            if (item != null && !string.IsNullOrEmpty(item))
                            {
                                blacklistedTagIDList.Add(item);
                            }
                        }
                    }
                }
                return blacklistedTagIDList;
            }
        }

        protected override StringBuilder GetCloudRoutingKeyForSearch()
        {
            StringBuilder routingKey = null;
            // A routing key is produced only in cloud or multi-node mode for email-only requests
            // with a non-empty tenant ID; otherwise null is returned.
            if (IsCloudMode || IsMultiNode)
            {
                if (SearchUtils.IsEmailsOnlyReq(searchRequest))
                {
                    string tenantId = ExchangeIndexServerImpl.GetRoutingKey(searchRequest);
                    if (!string.IsNullOrEmpty(tenantId))
                    {
                        routingKey = new StringBuilder(tenantId);
                    }
                }
            }
            return routingKey;
        }
        /// <summary>
        /// Pruned items are dropped only when the current thread carries a non-zero job ID.
        /// </summary>
        public override bool DropPrunedItemsFromResponse => ThreadSpecific.JobId != 0;
    }

    /// <summary>
    /// Builds notification searches, which return only the conversation field.
    /// </summary>
    public class SolrNotificationBaseSearchCriteria : SolrBaseSearchCriteria
    {
        protected override string InitiateSearchQuery()
        {
            // Security comes first, and the final query is built last after all the clauses have
            // been set.
            BuildSecurityCriteria();
            // With similarity search on, the regular search criteria are skipped.
            if (QueryLayer.EnableSimilaritySearch == false)
            {
                BuildSearchCriteria();
            }
            if (enableArchivingRule)
            {
                BuildArchiveCriteria();
            }
            BuildSearchFilterCriteria();
            AddResultFieldNames();
            return BuildFinalQuery();
        }

        protected override void AddResultFieldNames()
        {
            // When the field list is restricted, the existing fields are left unchanged.
            if (restrictedFieldList)
                return;
            if (QueryLayer.Fields == null)
            {
                QueryLayer.Fields = new List<string>();
            }
            else
            {
                // Any fields set earlier are cleared, so "conv" ends up as the only result field.
                QueryLayer.Fields.Clear();
            }
            QueryLayer.Fields.Add("conv");
        }
               
    }
}
