/*
 * Builds the eDiscovery browse response for email clients by narrowing backed-up data to "User
 * Mailbox" backup sets and their mailboxes. BrowseALL gets the backed-up tree from the inherited
 * BrowseBackedup and keeps only the User Mailbox sets. It attaches to each subclient the archived
 * mailboxes that GetListOfUserMB reads from an email policy-association query. It then asks the
 * data source handler which of those subclients are content indexed, and runs a facet-only search
 * through GetCiedMailboxes to collect the indexed SMTP addresses. Only subclients whose every
 * mailbox is in that set are copied into fsContentIndex. Local, UNC and local-detail browsing are
 * refused: local browsing returns an error response, and the other two throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.pelvevel.biz.search;

using DM2ContentIndexingMsg;
using databrowseMsg;
using CvEntitiesMsg;
using IdaMsg;
using DM2WebLib;
using DM2WebDB.sea;
using ListPropertyLevels = AppMsg.ListPropertyLevels;

namespace com.pelvevel.biz.Ediscovery
{
    /// <summary>
    /// Email variant of the base browse service; it overrides the browse modes and adds the mailbox
    /// lookup and content-index search used by BrowseALL.
    /// </summary>
    class EDiscoveryEmailBrowseService : EDiscoveryBaseBrowseService
    {
        public EDiscoveryEmailBrowseService(UserEntity currentLoggedInUser, int localeId) : base(currentLoggedInUser, localeId)
        {
            // Replaces the inherited application type list so that only Exchange database and
            // mailbox archiver types apply to this service.
            applicationTypeIds = new List<int> { (int)ApplTypeId.EXCHANGE_DATABASE, (int)ApplTypeId.MAILBOX_ARCHIVER };
        }

        /// <summary>
        /// The result is the backed-up tree after filtering, with userMailBoxInfo filled on each
        /// remaining subclient. It also carries fsContentIndex when at least one subclient
        /// qualifies as content indexed. It throws EDiscoveryCreationException when there are no
        /// backed-up subclients or no mailbox lists could be read.
        /// </summary>
        override protected EDiscoveryBrowseResp BrowseALL()
        {
            // First need to call main gateway to retrieve backed up subclients for this exchange client
            var backupResult = BrowseBackedup();

            // 1) Filter out only subclients to User Mailbox Backupset
            // 2) Then fetch the user mailbox for each subclient, and filter out subclients whose mailbox is empty
            if (backupResult.itemDetail?.fsBackup?.backupSets?.Count > 0 && backupResult.itemDetail.fsBackup.backupSets[0].subClients?.Count > 0)
            {
                // Drops every backup set whose name is not "User Mailbox", ignoring case. The
                // guard above only checks that the first set has subclients, before this removal.
                backupResult.itemDetail.fsBackup.backupSets.RemoveAll(b => !b.backupsetName.Equals("User Mailbox", StringComparison.OrdinalIgnoreCase));

                bool hasData = false;
                List<EUserMailbox> allMailboxes = new List<EUserMailbox>();
                backupResult.itemDetail.fsBackup.backupSets.ForEach(b => {
                    b.subClients?.ForEach(s => {
                        s.userMailBoxInfo = GetListOfUserMB(s.subclientId);
                        // A subclient counts as having data whenever the lookup returned a
                        // non-null list. GetListOfUserMB returns an empty list, not null, when the
                        // query succeeds but no mailbox has an archive time, so that case still
                        // sets the flag.
                        hasData |= s.userMailBoxInfo != null;
                        if (s.userMailBoxInfo?.Count > 0)
                        {
                            // Mailboxes from all subclients are gathered here as well as being
                            // stored on each subclient.
                            allMailboxes.AddRange(s.userMailBoxInfo);
                        }
                    });
                });

                if (!hasData)
                {
                    throw new EDiscoveryCreationException((int)DM2Errors.WARNING_EXDRIVE_BROWSE, "There are no email addresses associate to this client");
                }
            }
            else
            {
                throw new EDiscoveryCreationException((int)DM2Errors.WARNING_EXDRIVE_BROWSE, "There are no backed up subclients for this exchange client");
            }

            // Guards the later SelectMany, which reads the remaining backup sets and their
            // subclients.
            if (backupResult.itemDetail?.fsBackup?.backupSets?.Count <= 0)
            {
                throw new EDiscoveryCreationException((int)DM2Errors.FAILED_GENERAL, "There is no backed up data found from this source");
            }

            // Retrieve content indexed subclients, if we have CIed subclients, query the actual mailboxes from the index
            var backedupSubclientIds = backupResult.itemDetail.fsBackup.backupSets.SelectMany(t => t.subClients.Select(v => v.subclientId)).ToList();
            // Returns the subset of the given subclient ids that the handler reports as content
            // indexed, checked against a fixed list of two application type ids.
            List<int> ciSubclientsIds = new dbDatasourceHandler().CheckCIedSubclients(backedupSubclientIds, new List<int> { 53, 113 });
            if (ciSubclientsIds?.Count > 0)
            {
                // Null or empty when the search found no custodian facet values; only the debug
                // message below is written then, and fsContentIndex is left unset.
                List<string> ciedMailboxes = GetCiedMailboxes(ciSubclientsIds);
                if (ciedMailboxes?.Count > 0)
                {
                    HashSet<int> apIdHashset = new HashSet<int>(ciSubclientsIds);
                    HashSet<string> mailHashset = new HashSet<string>(ciedMailboxes, StringComparer.OrdinalIgnoreCase);

                    List<EDiscoveryBrowseBackupSetDetail> cibackupSet = new List<EDiscoveryBrowseBackupSetDetail>();

                    backupResult.itemDetail.fsBackup.backupSets.ForEach(b =>
                    {
                        // Keeps only this set's subclients that the handler reported as content
                        // indexed.
                        List<EDiscoveryBrowseSubClientDetail> qualifingSubclients = b.subClients.Where(s => apIdHashset.Contains(s.subclientId)).ToList();

                        if (qualifingSubclients?.Count > 0)
                        {
                            List<EDiscoveryBrowseSubClientDetail> qualifiedSubclients = new List<EDiscoveryBrowseSubClientDetail>();
                            // A subclient qualifies only if it has a mailbox list and none of its
                            // addresses is missing from the indexed set. An empty non-null list
                            // also passes, because Any finds nothing.
                            qualifingSubclients.ForEach(s =>
                            {
                                // Every mailbox of the subclient must be in the 'ciedMailboxes' mailbox list
                                if (s.userMailBoxInfo != null && !s.userMailBoxInfo.Any(u => !mailHashset.Contains(u.smtpAdrress)))
                                {
                                    qualifiedSubclients.Add(s);
                                }
                            });

                            if (qualifiedSubclients.Count > 0)
                            {
                                // A new backup set object holding just the qualifying subclients,
                                // so the backed-up tree in fsBackup keeps its full subclient
                                // lists.
                                EDiscoveryBrowseBackupSetDetail cib = new EDiscoveryBrowseBackupSetDetail
                                {
                                    backupsetId = b.backupsetId,
                                    backupsetName = b.backupsetName,
                                    instanceId = b.instanceId,
                                    subClients = qualifiedSubclients
                                };

                                cibackupSet.Add(cib);
                            }
                        }
                    });

                    if (cibackupSet?.Count > 0)
                    {
                        // Set only when some backup set kept a subclient; otherwise fsContentIndex
                        // is left unchanged.
                        backupResult.itemDetail.fsContentIndex = new EDiscoveryBrowseFSClientDetail()
                        {
                            backupSets = cibackupSet
                        };
                    }
                }
                else
                {
                    logger.DebugLvl("EDiscoveryEmailBrowseService:BrowseALL", 2, "No mailboxes found to be Content Indexed");
                }
            }

            return backupResult;
        }

        /// <summary>
        /// Unlike BrowseUNC and BrowseLocalDetail, this mode reports the refusal as an error inside
        /// the response rather than throwing.
        /// </summary>
        override protected EDiscoveryBrowseResp BrowseLocal()
        {
            return new EDiscoveryBrowseResp()
            {
                error = new Error() { 
                    errorCode = (int)DM2Errors.FAILED_GENERAL, 
                    errLogMessage = "Local browse is not supported for email"
                }
            };
        }

        /// <summary>
        /// Queries the email policy associations of one subclient at user-mailbox level, as the
        /// current user and locale. It returns only mailboxes with a positive last archive job
        /// time, sorted by display name. All exceptions are logged and swallowed. The result is
        /// null if the reply is empty or has no associations, and an empty list if none of the
        /// mailboxes has been archived.
        /// </summary>
        protected virtual List<EUserMailbox> GetListOfUserMB(int subclientId)
        {
            string location = "EDiscoveryEmailBrowseService:GetListOfUserMB";
            List<EUserMailbox> ret = null;
            try
            {
                GetEmailPolicyAssociationReq getReq = new GetEmailPolicyAssociationReq() {
                    emailAssociation = new EmailPolicyAssociation {
                        subclientEntity = new SubClientEntity { subclientId = subclientId }
                    },
                    level = ListPropertyLevels.CONFIG_LEVEL_USER_MAILBOX,
                    processinginstructioninfo = new ProcessingInstructionInfo {
                        user = CurrentLoggedInUser,
                        locale = new LocaleEntity { localeId = LocaleId }
                    }
                };

                String reply = new dbEdiscovery().GetEmailPolicyAssociation(getReq);
                logger.DebugLvl(location, 10, String.Format("Exchange browse response: [{0}]", reply));

                GetEmailAssociationsResp respMsg = new GetEmailAssociationsResp();
                // An empty reply is turned into an exception, which the catch below logs, leaving
                // ret null.
                if (string.IsNullOrEmpty(reply))
                {
                    throw new EDiscoveryCreationException((int)DM2Errors.FAILED_GENERAL, $"No usermailbox information from database for this subclient Id [{subclientId}]");
                }
                // Fills respMsg in place from the XML reply; the check below rejects a reply that
                // has no associations.
                XMLHelper.ReadXml(reply, respMsg);
                if (respMsg == null || respMsg.associations == null || respMsg.associations.Count == 0)
                {
                    throw new EDiscoveryCreationException((int)DM2Errors.FAILED_GENERAL, $"Error parsing usermailbox response. subclient Id: [{subclientId}]");
                }

                ret = new List<EUserMailbox>();
                respMsg.associations.ForEach(t => {
                    if (t.userMailBoxInfo != null)
                    {
                        // A mailbox is listed only when its last archive job time is present and
                        // greater than zero, so mailboxes never archived are left out.
                        if (t.userMailBoxInfo.lastArchiveJobRanTime?.time > 0)
                        {
                            ret.Add(new EUserMailbox
                            {
                                displayName = t.userMailBoxInfo.displayName,
                                aliasName = t.userMailBoxInfo.aliasName,
                                smtpAdrress = t.userMailBoxInfo.smtpAdrress,
                                user = t.userMailBoxInfo.user
                            });
                        }
                    }
                });

                // Sort the mailboxes by display name
                ret.Sort((el1, el2) => string.Compare(el1.displayName, el2.displayName));

                // ret has already been assigned, so this exception is only logged and the empty
                // list is still returned.
                if (ret.Count == 0)
                {
                    throw new EDiscoveryCreationException((int)DM2Errors.FAILED_GENERAL, "Empty user mailbox");
                }
            }
            catch (Exception ex)
            {
                // Logging stands in for rethrowing, so callers see failures only as a null or
                // empty result.
                logger.logException(location, ex);
            }
            return ret;
        }

        protected List<string> GetCiedMailboxes(List<int> subclientIds)
        {
            string location = "EDiscoveryEmailBrowseService:GetCiedMailboxes";
            // The request is built by the local function below, which captures subclientIds from
            // this method.
            CVSearchReq searchReq = FormSearchRequest();

            CVSearchResp ciedMailboxResp = new SearchImpl().Search(searchReq);
            logger.DebugLvl(location, 10, $"Search completed. number of hits: [{ciedMailboxResp?.proccessingInfo?.totalHits ?? 0}], " +
                $"TotalSize [{ciedMailboxResp?.proccessingInfo?.totalSize ?? 0}]");

            // Collects the display name of every value in the CUSTODIAN facet, across all facet
            // results. It is null if the response or its facet results are missing.
            var displayNameList = ciedMailboxResp?.facetResults?.facetResult?.SelectMany(t => t.stringParameter).Select(m => m.displayName).ToList();
            if (!(displayNameList?.Count > 0))
            {
                logger.DebugLvl(location, 2 , "This subclient has already been Content Indexed but found no mailboxes information");
            }

            // Returns null when no display names were found.
            return ParseSmtpAddress(displayNameList);

            /* Form seach request
             */
            CVSearchReq FormSearchRequest()
            {
                // Asks for the CUSTODIAN facet with keyword "*", limited to the given subclient
                // ids on the client of the inherited browse request. It uses a page size of zero;
                // only the facet results of the response are read.
                return new CVSearchReq()
                {
                    mode = SiteMode.EDiscovery,
                    facetRequests = new FacetRequests()
                    {
                        facetRequest = new List<FacetInfo>() { new FacetInfo() { count = -1, name = "CUSTODIAN" } }
                    },
                    advSearchGrp = new CvAdvancedSearchGroup
                    {
                        cvSearchKeyword = new CVSearchKeyword { keyword = "*" },
                        galaxyFilter = new List<CVGalaxySecurityGroup>() {
                            new CVGalaxySecurityGroup {
                                // The content-indexed subclient ids from BrowseALL limit the
                                // search to those subclients.
                                appIdList = subclientIds,
                                clients = new List<CVGalaxySecurityClient> {
                                    new CVGalaxySecurityClient { clientId = browseReq.browseItem.clientID }
                                }
                            }
                        },
                        commonFilter = new List<CVSearchGroup>() {
                            new CVSearchGroup {
                                interGroupOP = IRBooleanOperator.AND,
                                filter = new CVSearchFilter {
                                    interFilterOP = IRBooleanOperator.AND,
                                    filters = new List<FieldValue>() {
                                        new FieldValue {
                                            // A wildcard filter on the CIJOBID field, joined with
                                            // AND to the rest of the query.
                                            field = "CIJOBID", 
                                            groupType = 1,
                                            fieldValues = new Value {
                                                values = new List<string> { "*", "*" }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    },
                    userInformation = new UserInfo() { userGuid = CurrentLoggedInUser.userGUID },
                    searchProcessingInfo = new SearchProcessingInfo
                    {
                        resultOffset = 0,
                        pageSize = 0,
                        queryParams = new List<SearchParameters>
                        {
                            new SearchParameters { param = "ENABLE_DEFAULTFACETS", value = false.ToString() },
                            new SearchParameters { param = "ENABLE_MIXEDVIEWSEARCH", value = true.ToString() }
                        }
                    }
                };
            }

            /* Parse smtp addresses
             */
            List<string> ParseSmtpAddress(List<string> displayNameList)
            {
                // A null input passes straight through, so BrowseALL sees a null list and skips
                // the content-index step.
                if (displayNameList == null)
                {
                    return null;
                }
                // Empty display names are dropped before parsing, so they never reach the split.
                var qualifiedNameList = displayNameList.Where(x => !string.IsNullOrEmpty(x));
                if (qualifiedNameList == null)
                {
                    return null;
                }
                return qualifiedNameList.Select(u => u.Split('(', ')')[1]).ToList();
            }
        }

        override protected EDiscoveryBrowseResp BrowseUNC()
        {
            // Email data cannot be browsed by UNC path, so this mode always throws.
            throw new NotSupportedException("UNC browse is not supported for email");
        }
        override protected void BrowseLocalDetail()
        {
            // Always throws, as local detail browsing has no email equivalent.
            throw new NotSupportedException("Local detail browse is not supported for email");
        }
    }
}
