/*
 * Extends the central index search criteria with behavior for Exchange mailbox indexes: folder
 * deletes, end-user and admin erase, retention deletes, source pruning jobs, index server lookup
 * and mailbox listing. Many paths branch on IsUserMailbox, which looks up the mailbox type of the
 * subclient apid on each read. User mailboxes keep the base folder-delete and cloud routing
 * behavior, while other mailbox types get owner-scoped folder queries and skip source cleanup.
 * Delete requests flow through the base class, which calls the overridden query builders here and
 * then PostDeleteActions. The static batch size is loaded once and then shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DM2ContentIndexingMsg;
using DM2WebLib.CustomGen;
using DM2WebLib;
using DM2WebDB;
using AppMsg;
using DM2WebLib.Utils;
using CvEntitiesMsg;
using IdaMsg;
using TMMsgMsg;
using com.pelvevel.biz.search;
using Pelvevel.InfoRetrieval;
using IndexConstants = Pelvevel.InfoRetrieval.Constants;


namespace com.pelvevel.biz.search
{
    public class ExchangeIdxSearchCriteria : CentralIndexSearchCriteria
    {
        /// <summary>
        /// Fallback batch size passed to the registry lookup when ExchangeAtomicUpdateCount is not
        /// configured.
        /// </summary>
        private int EXCH_ATOMICUPDATE_COUNT = 5000;

        /// <summary>
        /// Shared by all instances; -1 means not loaded yet, so only a constructor that still sees
        /// -1 reads the registry, and later instances reuse that value as FETCH_SIZE and as the
        /// loop limit in SubmitUpdateQueryInBatches.
        /// </summary>
        private static int atomicUpdateRows = -1;

        public ExchangeIdxSearchCriteria() {}

        public ExchangeIdxSearchCriteria(int apid, List<CIServer> listOfCIServer, bool isPartialResultsAllowed = false) : base(apid, listOfCIServer, isPartialResultsAllowed)
        {
            if (atomicUpdateRows == -1)
            {
                atomicUpdateRows = (int) dmConf.GetWebSearchServerRegistrySettingAsNumber("ExchangeAtomicUpdateCount", EXCH_ATOMICUPDATE_COUNT);
            }
            SetCloudMode(listOfCIServer);
        }

        /// <summary>
        /// A folder delete needs at least one LINKS filter value, since
        /// BuildJournalMbxFoldeDeleteQuery and PostDeleteActions both read the folders and items
        /// from LINKS; a null or empty list fails with error 10362.
        /// </summary>
        protected override void ValidateFolderDeleteRequest()
        {
            var linksInSearch = CustomExtensionCommon.GetFilterValues(searchRequest, "LINKS");
            if (linksInSearch == null || linksInSearch.Count == 0)
            {
                throw new CustomException(10362, "Missing lnks for folder delete request");
            }
        }

        /// <summary>
        /// Creates a new dmClient and queries the mailbox type on each access, so code that reads
        /// this several times makes several lookups. A null type counts as not a user mailbox.
        /// </summary>
        protected bool IsUserMailbox
        {
            get
            {
                var dmClient = new dmClient();
                var mbxType = dmClient.GetVirtualExchangeMailBoxType(apid);
                return (mbxType != null && mbxType == IdaMsg.MailboxType.Tm_Cv_User);
            }
        }

        /// <summary>
        /// Groups the LINKS values by the owner that ExchangeUtil extracts from each path, then
        /// builds one clause per owner: OWNER matches, and either FOLDER is one of that owner's
        /// folders with DATA_TYPE 2 or 4, or EMAIL_SUBJECT is one of those folders with DATA_TYPE
        /// 4. Owner clauses are ORed, so links resolving to owners A, A and B give two clauses, A
        /// with two folders and B with one. LINKS must be present; see ValidateFolderDeleteRequest.
        /// </summary>
        protected string BuildJournalMbxFoldeDeleteQuery()
        {
            var linksInSearch = CustomExtensionCommon.GetFilterValues(searchRequest, "LINKS");
            var mailboxFolders = new Dictionary<string, List<string>>();
            linksInSearch.ForEach(lnk => {
                string owner = null, folder = null;
                ExchangeUtil.GetOwnerFolderFromPath(lnk, out owner, out folder);
                // The first link for an owner creates its folder list; later links append to it,
                // and duplicate folders are kept as given.
                if (!mailboxFolders.ContainsKey(owner))
                {
                    mailboxFolders[owner] = new List<string>();
                }
                mailboxFolders[owner].Add(folder);
            });

            var ownerFilters = new List<string>();
            foreach(var item in mailboxFolders)
            {
                var fieldWiseFilters = new List<string>()
                {
                    QueryLayer.BuildQuery("OWNER", item.Key)
                };

                var inCaseOfFileSystem = new List<string>()
                {
                    QueryLayer.BuildQuery("FOLDER", item.Value, QueryOperator.OR),
                    QueryLayer.BuildQuery("DATA_TYPE" , new List<string>(){
                        "2",
                        "4"
                    }, QueryOperator.OR)
                };
                var inCaseOfJournalMbx = new List<string>()
                {
                    QueryLayer.BuildQuery("EMAIL_SUBJECT", item.Value, QueryOperator.OR),
                    QueryLayer.BuildQuery("DATA_TYPE" , "4", QueryOperator.OR)
                };

                // The two alternatives are ORed into one group and joined with the OWNER clause,
                // so a folder match never crosses owners.
                fieldWiseFilters.Add(QueryLayer.BuildQuery(new List<string>() { QueryLayer.BuildQuery(inCaseOfFileSystem), QueryLayer.BuildQuery(inCaseOfJournalMbx)}, QueryOperator.OR));
                ownerFilters.Add(QueryLayer.BuildQuery(fieldWiseFilters));
            }

            return QueryLayer.BuildQuery(ownerFilters, QueryOperator.OR);
        }

        /// <summary>
        /// For mailboxes other than user mailboxes, builds one soft-delete update whose match query
        /// is the owner/folder query joined with the base deletion match queries. The owner/folder
        /// query must be built before LINKS is removed, because it reads LINKS. Removing LINKS
        /// keeps the raw links out of the base match queries. The base GetDeletionMatchQueries is
        /// called directly, so the end-user OWNER clause from this class's override is not added
        /// here.
        /// </summary>
        protected override List<string> BuildFolderDeletionUpdateQueries()
        {
            if (!IsUserMailbox)
            {
                var userQueries = new List<string>() { BuildJournalMbxFoldeDeleteQuery() };
                if (searchRequest != null)
                {
                    CustomExtensionCommon.RemoveFilterValues(searchRequest, "LINKS");
                }
                userQueries.AddRange(base.GetDeletionMatchQueries());
                var userQuery = QueryLayer.BuildQuery(userQueries);
                return new List<string>() { BuildDeletionUpdateQuery(userQuery, Constants.CI_STATE_SOFT_DELETED) };
            }
            return base.BuildFolderDeletionUpdateQueries();
        }

        /// <summary>
        /// Runs only when the delete asked to prune from source. Non-user mailboxes return without
        /// a job. For user mailboxes, when skipBackupDelete is false and the index updated zero
        /// rows, no job is launched. Otherwise a cleanup job is submitted for the LINKS items, and
        /// a job id is appended to opResp.jobIds.
        /// </summary>
        protected override void PostDeleteActions(CVIndexOperationReq opReq, CVIndexOperationResp opResp)
        {
            if (opReq.deleteOption?.pruneFromSource == true)
            {
                if (!IsUserMailbox)
                {
                    ExchangeIndexLogger.Logger.DebugLvl("ExchangeIdxSearchCriteria:PostDeleteActions", 1, this.jobId,
                        "Items are deleted from journal/contentstore mailbox. Not launching source cleanup job for this request");
                    return;
                }
                else if(opReq.deleteOption?.skipBackupDelete == false && opResp != null)
                {
                    if (opResp.processingInfo?.updatedRows == 0)
                    {
                        ExchangeIndexLogger.Logger.DebugLvl("ExchangeIdxSearchCriteria:PostDeleteActions", 1, this.jobId,
                        "No items are deleted from index. So not launching the source cleanup job");
                        return;
                    }
                }

                TMMsgMsg.CreateTaskResp createCleanupJobResp = null;
                ExchangeIndexLogger.Logger.DebugLvl("ExchangeIdxSearchCriteria:PostDeleteActions", 1, this.jobId,
                    String.Format("Source pruning is enabled for this delete request. We are going to launch cleanup job to delete [{0}] items from source",
                    opResp?.processingInfo?.updatedRows));

                var linksInSearch = CustomExtensionCommon.GetFilterValues(searchRequest, "LINKS");
                
                // The user id resolved from the request's user GUID becomes the owner of the
                // cleanup task after being cast to uint.
                var userId = dmSecurity.getUserIdFromUserGuid(searchRequest.userInformation?.userGuid);
                var cleanupOption = new TMMsgMsg.ExchangeOnePassBkpOption();
                if (linksInSearch?.Count > 0)
                {
                    ExchangeIndexLogger.Logger.DebugLvl("ExchangeIdxSearchCriteria:PostDeleteActions", 1,
                        String.Format("Source pruning will be done for [{0}] mails/folders [{1}]", linksInSearch.Count, StringUtil.JoinValues(",", linksInSearch)));

                    // ToList forces the lazy sequence from GetListOfItemsToDelete; folderDelete
                    // decides whether every link is sent as a folder or as a message.
                    cleanupOption.listOfItemsToDeleteFromMbx = GetListOfItemsToDelete(opReq.deleteOption?.folderDelete ?? false, linksInSearch).ToList();
                    createCleanupJobResp = SubmitCleanupJob((uint)userId, cleanupOption);
                }
                else
                {
                    // Deletes driven only by search filters, without LINKS, submit no job and
                    // leave createCleanupJobResp null.
                    ExchangeIndexLogger.Logger.DebugLvl("ExchangeIdxSearchCriteria:PostDeleteActions", 1, "Source pruning is not yet supported for deletes based on search criteria");
                }

                // With no job created, jobId is null, and Convert.ToInt64 on a null object returns
                // 0, so a 0 is appended to jobIds.
                var jobId = createCleanupJobResp?.jobIds?.Count > 0 ? createCleanupJobResp?.jobIds[0] : null;
                opResp.jobIds = (opResp.jobIds == null) ? new List<long>() : opResp.jobIds;
                opResp.jobIds.Add(Convert.ToInt64(jobId));

                ExchangeIndexLogger.Logger.DebugLvl("ExchangeIdxSearchCriteria:PostDeleteActions", 1,
                    "Clean up job [" + jobId + "] is submitted to perform source pruning");
             }
        }

        /// <summary>
        /// Yields one item per link, all of the same object type, and keeps each path unchanged; it
        /// runs only when enumerated.
        /// </summary>
        protected IEnumerable<ItemToDeleteFromMbx> GetListOfItemsToDelete(bool folderDelete, List<string> links)
        {
            foreach(var link in links)
            {
                yield return new ItemToDeleteFromMbx()
                {
                    objectType = folderDelete ? databrowseMsg.ObjectType.eFolder : databrowseMsg.ObjectType.eMessage,
                    itemPath = link
                };
            }
        }

        /// <summary>
        /// Builds an immediate data task associated with the subclient apid. The task has one
        /// backup subtask named SourcePruning at the OnePass backup level, which carries the items
        /// to delete from the mailbox, and it is submitted under userId.
        /// </summary>
        protected TMMsgMsg.CreateTaskResp SubmitCleanupJob(uint userId, TMMsgMsg.ExchangeOnePassBkpOption cleanupOption)
        {
            var createCleanupJobReq = new TMMsgMsg.CreateTaskReq()
            {
                taskInfo = new TMMsgMsg.TaskInfo()
                {
                    associations = new List<CvEntitiesMsg.GenericEntity>()
                    {
                        new GenericEntity() { _type_ = EntityType.Tm_Subclient, subclientId = this.apid }
                    },
                    subTasks = new List<TMMsgMsg.SubTaskInfo>()
                    {
                        new TMMsgMsg.SubTaskInfo()
                        {
                            subTask = new TMMsgMsg.SubTask()
                            {
                                operationType = TaskOperationType.Tm_Backup,
                                subTaskName = "SourcePruning",
                                subTaskType = SubTaskType.Tm_Immediate
                            },
                            options = new TMMsgMsg.JobOption()
                            {
                                backupOpts = new TMMsgMsg.BackupOption()
                                {
                                    backupLevel = TMMsgMsg.BackupLevel.Tm_OnePass,
                                    exchOnePassOptions = cleanupOption
                                }
                            }
                        }
                    },
                    task = new TMMsgMsg.Task()
                    {
                        ownerId = userId,
                        taskType = TaskType.Tm_IMMEDIATE,
                        policyType = PolicyType.Tm_Data
                    }
                }
            };
            return global::com.pelvevel.biz.common.utils.SubmitJob(userId, createCleanupJobReq, "SearchIml:SubmitCleanupJob");
        }

        /// <summary>
        /// A caller-supplied option wins. Otherwise GetDiscoveryOption picks owner-based discovery
        /// for non-user mailboxes and access-only discovery for user mailboxes.
        /// </summary>
        protected override void BuildDiscoveryCriteria(string discoveryOption = null)
        {
            base.BuildDiscoveryCriteria(discoveryOption ?? GetDiscoveryOption());
        }

        protected string GetDiscoveryOption()
        {
            if (!IsUserMailbox)
            {
                return SolrComplianceSearchCriteria.DISCOVERYOPTION_OWNER;
            }
            return SolrComplianceSearchCriteria.DISCOVERYOPTION_ACCESSONLY;
        }
            
        protected internal override QueryLayerType GetQueryLayerType()
        {
            return QueryLayerType.Exchange;
        }

        protected override string LoggerAppName
        {
            get{ return "ExchangeIndexOps"; }
        }

        /// <summary>
        /// Index field name the base class uses for the backup job id.
        /// </summary>
        protected override string BackupJobIdField
        {
            get{ return "BKPJOBID"; }
        }

        /// <summary>
        /// Sends an atomic update with only the COMMIT flag and discards the response; the
        /// one-argument overload does not commit.
        /// </summary>
        protected void SubmitUpdateQuery(string updateString, bool commit)
        {
            var updateDocParams = new Dictionary<string, string>() { {IndexConstants.EdgeExtendedParams.COMMIT.ToString(), commit.ToString()}};
            QueryLayer.UpdateDocuments(updateString, updateDocParams);
        }

        protected void SubmitUpdateQuery(string updateString) => SubmitUpdateQuery(updateString, false);

        /// <summary>
        /// Makes one update call and returns the updated row count from its processing info. Unlike
        /// the batched version, it does not check for a null response.
        /// </summary>
        protected long SubmitRetentionUpdateQuery(string updateString, bool commit)
        {
            var funcName = "ExchIdxRetention:SubmitUpdateQuery";

            var updateDocParams = new Dictionary<string, string>() { { IndexConstants.EdgeExtendedParams.COMMIT.ToString(), commit.ToString() } };

            var resp = QueryLayer.UpdateDocuments(updateString, updateDocParams);

            ExchangeIndexLogger.Logger.DebugLvl(funcName, 5, "Retention atomic update query{0}", updateString);
            ExchangeIndexLogger.Logger.DebugLvl(funcName, 5, "Atomic update Total Hits: {0}, UpdatedRows: {1}", resp.proccessingInfo.totalHits, resp.proccessingInfo.updatedRows);

            return resp.proccessingInfo.updatedRows;
        }

        /// <summary>
        /// Repeats the same update, passing atomicUpdateRows as FETCH_SIZE, until a pass updates
        /// fewer rows than that or returns no processing info. Only positive counts are summed. If
        /// each call updates at most one batch, 12000 matching rows with a batch size of 5000 give
        /// passes of 5000, 5000 and 2000, return 12000, and stop after the third pass.
        /// </summary>
        protected long SubmitUpdateQueryInBatches(string updateString, bool commit)
        {
            const string funcName = "ExchIdxRetention:SubmitUpdateQueryInBatches";
            Int64 batchesTotalNoOfRecordsUpdated = 0;
            CVSearchResp resp = null;
            var updateDocParams = new Dictionary<string, string>() 
            {
                { IndexConstants.EdgeExtendedParams.COMMIT.ToString(), commit.ToString() },
                { IndexConstants.EdgeExtendedParams.FETCH_SIZE.ToString(), atomicUpdateRows.ToString() }
            };

            do
            {
                resp = QueryLayer.UpdateDocuments(updateString, updateDocParams);
                if (resp == null || resp.proccessingInfo == null) break;

                ExchangeIndexLogger.Logger.DebugLvl(funcName, 5, "Retention atomic update query{0}", updateString);
                ExchangeIndexLogger.Logger.DebugLvl(funcName, 5, "Atomic update Total Hits: {0}, UpdatedRows: {1}", resp.proccessingInfo.totalHits, resp.proccessingInfo.updatedRows);
                
                if (resp.proccessingInfo.updatedRows > 0)
                {
                    batchesTotalNoOfRecordsUpdated = batchesTotalNoOfRecordsUpdated + resp.proccessingInfo.updatedRows;
                }
            } while (resp.proccessingInfo.updatedRows >= atomicUpdateRows);

            return batchesTotalNoOfRecordsUpdated;
        }

        protected long SubmitUpdateQueryInBatches(string updateString) => SubmitUpdateQueryInBatches(updateString, false);

        /// <summary>
        /// allCores chooses between deleting from every core and deleting through the normal path.
        /// The other flags become the COMMIT and ADD_VERSION parameters, and null result fields are
        /// logged as 0.
        /// </summary>
        protected void SubmitDeleteQuery(string deleteQuery, bool commit, bool addVersion, bool allCores)
        {
            var funcName = "ExchangeIdxSearchCriteria:SubmitDeleteQuery";
            var deleteDocParams = new Dictionary<string, string>() { 
                { IndexConstants.EdgeExtendedParams.COMMIT.ToString(), commit.ToString() },
                { IndexConstants.EdgeExtendedParams.ADD_VERSION.ToString(), addVersion.ToString() },
                { IndexConstants.EdgeExtendedParams.IDS_TO_FETCH.ToString(), "3" }
            };

            CVSearchResp result = null;

            if (allCores)
            {
                result = QueryLayer.DeleteDocumentsFromAllCores(deleteQuery, deleteDocParams);
            }
            else
            {
                result = QueryLayer.DeleteDocuments(deleteQuery, deleteDocParams);
            }

            AppLogger.DebugLvl(funcName, 1, string.Format("Successfully deleted [{0}] out of [{1}] ",
                result?.proccessingInfo?.updatedRows ?? 0, result?.proccessingInfo?.totalHits ?? 0));
        }

        /// <summary>
        /// For MSG_INDEX_DELETE, each index item's custom properties become an AND of name:value
        /// clauses. The items are ORed and deleted from all cores with commit and without a
        /// version. An item with no properties throws before anything is submitted, and an empty
        /// item list submits nothing. Other operation types go to the base class.
        /// </summary>
        public override void ProcessRetentionRules(CVCentralIndexItemReq req)
        {
            var funcName = "ExchangeIdxSearchCriteriaProcessRetentionRules";

            ExchangeIndexLogger.Logger.DebugLvl(funcName, 1, "Exchange Index archFile deletion request recieved.");

            if (req.opType == IndexOperationType.MSG_INDEX_DELETE)
            {
                var orQueryList = new List<string>();

                foreach (var item in req.indexItems)
                {
                    if (item.customProperties == null || item.customProperties.nameValues.Count == 0)
                    {
                        throw new ArgumentException("No rules specified");
                    }

                    var fieldConditionQueries = new List<string>();

                    foreach (var customProperty in item.customProperties.nameValues)
                    {
                        fieldConditionQueries.Add(QueryLayer.BuildQuery(customProperty.name, customProperty.value));
                    }

                    orQueryList.Add(QueryLayer.BuildQuery(fieldConditionQueries));
                }

                if (orQueryList.Count > 0)
                {
                    var query = QueryLayer.BuildQuery(orQueryList, QueryOperator.OR);
                    SubmitDeleteQuery(query, true, false, true);
                    ExchangeIndexLogger.Logger.DebugLvl(funcName, 1, "Exchange index archFiles deletion submitted for query{0}", query);
                }
            }
            else
            {
                base.ProcessRetentionRules(req);
            }
        }

        /// <summary>
        /// Every index operation is accepted for Exchange indexes.
        /// </summary>
        protected override bool IsIndexOperationSupported(CVIndexOperationReq indexOperationReq)
        {
            return true;
        }

        protected override bool AuditIndexOperation(CVIndexOperationReq opReq)
        {
            // An end-user soft delete by query is always audited when the end-user erase setting
            // is hard delete. Every other case is left to the base rule.
            if (opReq.opType == CVIndexOpType.OP_SOFT_DELETE_ITEM_BY_QUERY && IsEndUserErase(opReq.searchReq.mode) && EndUserHardDelete)
            {
                return true;
            }

            return base.AuditIndexOperation(opReq);
        }

        /// <summary>
        /// Prefers the GUID of the logged-in session user and falls back to the request's user
        /// GUID. If both are empty, it throws error 1001. The result keeps its case and replaces
        /// '-' with 'X', so "ab-cd" becomes "abXcd".
        /// </summary>
        protected string GetCurrentLoggedInUser()
        {
            CvEntitiesMsg.UserEntity userEntity = null;
            global::com.pelvevel.biz.security.LogInInfo.GetLoggedInUserInfo(out userEntity);
            string userGuid = !string.IsNullOrEmpty(userEntity?.userGUID) ? userEntity?.userGUID : searchRequest?.userInformation?.userGuid;
            if (string.IsNullOrEmpty(userGuid))
            {
                throw new CustomException(1001, "User info is not provided for delete request");
            }
            return SearchUtils.StringReplace(userGuid, '-', 'X');
        }

        protected override List<string> GetDeletionMatchQueries()
        {
            List<string> deletionQueries = base.GetDeletionMatchQueries();

            // In end-user erase mode the match is limited to documents whose OWNER is the caller's
            // quoted GUID, so users erase only their own items.
            if (IsEndUserErase(searchRequest.mode))
            {
                var userGuid = GetCurrentLoggedInUser();
                deletionQueries.Add(QueryLayer.BuildQuery("OWNER", String.Format("\"{0}\"", userGuid), QueryOperator.OR));
            }
            return deletionQueries;
        }

        /// <summary>
        /// Adds DELETED_BY with the request GUID lowercased and '-' replaced by 'x' ("AB-CD"
        /// becomes "abxcd"), which differs from the OWNER form in GetCurrentLoggedInUser. Admin
        /// erase, and end-user erase under the hard delete setting, also set IS_VISIBLE to false
        /// and EXCH_RETENTION_TYPE to 5 for admin or 6 for end user.
        /// </summary>
        protected override List<string> BuildDeletionUpdateQueries(string ciState)
        {
            List<string> updateQueries = base.BuildDeletionUpdateQueries(ciState);
            string userGuid = searchRequest.userInformation.userGuid;
            updateQueries.Add(QueryLayer.BuildAtomicUpdateQuery("DELETED_BY", userGuid.ToLower().Replace('-', 'x'), string.Empty, false));
            if (IsAdminErase(searchRequest.mode) || (IsEndUserErase(searchRequest.mode) && EndUserHardDelete))
            {
                LogUtil.getLogger().DebugLvl("BuildDeletionUpdateQueries", 1, String.Format("Request received to hard delete the items from index for mode [{0}]", searchRequest?.mode));
                updateQueries.Add(QueryLayer.BuildAtomicUpdateQuery("IS_VISIBLE", false.ToString().ToLower(), string.Empty, false));
                var retentionType = (IsAdminErase(searchRequest.mode) ? 5 : 6);
                updateQueries.Add(QueryLayer.BuildAtomicUpdateQuery("EXCH_RETENTION_TYPE", retentionType.ToString(), string.Empty, false));
            }
            return updateQueries;
        }

        /// <summary>
        /// Reads the global parameter on every access. It is true only when the parameter exists
        /// and converts to END_USER_ERASE_HARD_DELETE.
        /// </summary>
        protected bool EndUserHardDelete
        {
            get 
            {
                var value = new dmGlobalParam().GetGlobalParam(Constants.EMAIL_END_USER_ERASE_TYPE);
                return value != null && Convert.ToInt32(value) == Constants.END_USER_ERASE_HARD_DELETE; 
            }
        }

        /// <summary>
        /// Routes folder fields to special-character handling, the GUID and BCC fields to
        /// multi-field search, and EXCH_VALID_AFID to the valid-AFID filter. All other fields use
        /// the base grouping.
        /// </summary>
        protected override GroupType GetGroupType(string fieldName)
        {
            switch (fieldName)
            {
                case "FOLDER":
                case "FOLDER_PATH":
                    return GroupType.HandleSpecialCharEx;
                case "CV_TURBO_GUID":
                case "EMAIL_BCC_ADMIN":
                    return GroupType.MultiFieldSearch;
                case "EXCH_VALID_AFID":
                    return GroupType.ValidAfidFilter;
                default:
                    return base.GetGroupType(fieldName);
            }
        }

        /// <summary>
        /// Only a first value of "true", ignoring case, produces a filter: DATA_TYPE 5 or 4, or
        /// DATA_TYPE 2 with AFILEID present and not 0. Any other value, or no values, returns null.
        /// </summary>
        protected string BuildValidAfidFilter(FieldValue field)
        {
            string filter = null;
            if (field.fieldValues!=null && field.fieldValues.values?.Count > 0 && string.Equals(field.fieldValues.values[0], "true", StringComparison.InvariantCultureIgnoreCase))
            {
                var q1 = new List<string>();
                q1.Add(QueryLayer.BuildQuery("DATA_TYPE", "2"));
                q1.Add(QueryLayer.BuildRangeQuery("AFILEID", "*", "*"));
                q1.Add(QueryLayer.BuildQuery("AFILEID", "0", QueryOperator.NOT));

                var facetQueryList = new List<string>();
                facetQueryList.Add(QueryLayer.BuildQuery("DATA_TYPE", new List<string>()
                { 
                    "5", 
                    "4" 
                }, QueryOperator.OR));
                facetQueryList.Add(QueryLayer.BuildQuery(q1));

                filter = QueryLayer.BuildQuery(facetQueryList, QueryOperator.OR);
            }

            return filter;
        }

        /// <summary>
        /// Only the ValidAfidFilter group is handled here; every other group type goes to the base
        /// builder.
        /// </summary>
        protected override string BuildSpecialCriteria(GroupType type, FieldValue field, QueryOperator interFieldOp = QueryOperator.AND)
        {
            if (type == GroupType.ValidAfidFilter)
            {
                return BuildValidAfidFilter(field);
            }
            return base.BuildSpecialCriteria(type, field, interFieldOp);
        }

        /// <summary>
        /// A routing key is returned only in cloud mode, for user mailboxes, and when
        /// indexRoutingKey is non-empty; otherwise it returns null. The mailbox type check repeats
        /// IsUserMailbox inline.
        /// </summary>
        protected override StringBuilder GetCloudRoutingKeyForSearch()
        {
            StringBuilder cloudRoutingKey = null;
            if (IsCloudMode)
            {
                var dmClient = new dmClient();
                var mbxType = dmClient.GetVirtualExchangeMailBoxType(apid);
                if (mbxType != null && mbxType == IdaMsg.MailboxType.Tm_Cv_User)
                {
                    cloudRoutingKey = string.IsNullOrEmpty(indexRoutingKey) ? null : new StringBuilder(indexRoutingKey);
                } 
            }

            return cloudRoutingKey;
        }

        protected override ImportIndexHandler CreateImportIndexHandler(CVImportIndexReq importReq, bool cloudMode, bool multiNode)
        {
            return new ExchangeImportIndexHandler(importReq, cloudMode, multiNode);
        }

        /// <summary>
        /// When the subclient is no longer valid, the data aging safety check is turned off before
        /// BuildDataAgingQuery runs. The delete is then submitted with commit and without a
        /// version.
        /// </summary>
        public override void DropSubclientItemsFromIndex(CVCentralIndexItemReq req)
        {
            var dmClient = new dmClient();
            if (!dmClient.IsSubclientValid(apid))
            {

                Logger.DebugLvl("ExchangeIdx:DropSubclientItemsFromIndex", 1, String.Format("SubclientID [{0}] is not valid. So no safety check needed to delete items from index", apid));
                this.needSafetyCheckForDataAging = false;
            }

            var query = this.BuildDataAgingQuery(req);
            SubmitDeleteQuery(query, true, false);
        }

        /// <summary>
        /// Copies only INDEX_ROUTING_KEY, which GetCloudRoutingKeyForSearch later uses. A null
        /// dictionary or a missing key leaves the current routing key unchanged.
        /// </summary>
        protected override void SetAdditionalParams(Dictionary<string, string> additionalParams)
        {
            if (additionalParams?.ContainsKey("INDEX_ROUTING_KEY") == true)
            {
                this.indexRoutingKey = additionalParams["INDEX_ROUTING_KEY"];
            }
        }

        /// <summary>
        /// Resolves Solr index servers for the subclient, using its role name as the location type
        /// and 0 for the second GetCIServer argument.
        /// </summary>
        public static List<CIServer> getIndexServers(int subclientId)
        {
            var locationType = SearchUtils.GetRoleName(subclientId);
               
            return SearchImpl.GetCIServer(subclientId, 0, locationType, AppMsg.IndexCoreType.eSolrType);

        }

        /// <summary>
        /// A non-blank userGuid is passed as a single public-mailbox entity to narrow the lookup. A
        /// blank or null GUID passes null servers, the same as the one-argument overload.
        /// </summary>
        public static List<CIServer> getIndexServers(int subclientId, string userGuid)
        {
            var locationType = SearchUtils.GetRoleName(subclientId);
            CIServers servers = null;
            if (!String.IsNullOrWhiteSpace(userGuid))
            {
                servers = new CIServers()
                    { listOfCIServer = new List<CIServer>()
                        { new CIServer() { entityGUID = userGuid, entityType = EntityType.Ida_App_PublicMailbox } }
                    };
            }
            return SearchImpl.GetCIServer(subclientId, 0, locationType, AppMsg.IndexCoreType.eSolrType, servers);
        }

        /// <summary>
        /// One mailbox entry read from the index: owner GUID, display name and modified time.
        /// </summary>
        public struct MbxDocInfo
        {
            public string mailboxGUID;
            public string mailboxDisplayName;
            public int modifiedTime;
        };

        /// <summary>
        /// Appends one entry per visible DATA_TYPE 5 document of this apid to the caller's list,
        /// reading results through BatchQuery. It changes highlighting, default facets and the
        /// field list on the shared QueryLayer, and those settings stay in place after it returns.
        /// Missing email data gives null strings and a modified time of 0.
        /// </summary>
        public void GetMailboxDetails(List<MbxDocInfo> mbxInfoLst)
        {
            var apidQuery = new List<string>();
            apidQuery.Add(QueryLayer.BuildQuery("APPID", apid.ToString()));
            apidQuery.Add(QueryLayer.BuildQuery("DATA_TYPE", "5"));
            apidQuery.Add(QueryLayer.BuildQuery("IS_VISIBLE", true.ToString().ToUpper()));

            QueryLayer.EnableHighlighting = false;
            QueryLayer.EnableDefaultFacets = false;
            QueryLayer.Fields = new List<string>();
            QueryLayer.Fields.Add("OWNER");
            QueryLayer.Fields.Add("EMAIL_MODIFIED_TIME");
            QueryLayer.Fields.Add("CUSTODIAN");

            GResultItem doc = null;

            var batchQuery = new BatchQuery(QueryLayer, QueryLayer.BuildQuery(apidQuery));
            while ((doc = batchQuery.Next()) != null)
            {
                MbxDocInfo mbxInfo = new MbxDocInfo();
                mbxInfo.mailboxDisplayName = doc?.appSpecific?.eMail?.mailBox;
                mbxInfo.mailboxGUID = doc?.appSpecific?.eMail?.owner;
                mbxInfo.modifiedTime = doc?.appSpecific?.eMail?.msgModifiedTime ?? 0;
                mbxInfoLst.Add(mbxInfo);
            }
        }

        /// <summary>
        /// Failures never escape: a CustomException keeps its error code, any other exception is
        /// reported as 1003, and the response is marked TERMINATED with the exception message.
        /// </summary>
        public override GenericAsyncResp ProcessCIPreviewRetention(CVCentralIndexItemReq req)
        {
            const string funcName = "ExhcangeIdxSearchCriteria:ProcessCIPreviewRetention";
            GenericAsyncResp resp = new GenericAsyncResp();

            try
            {
                var retentionProcessor = CreateCIPreviewRetention(req);
                if (retentionProcessor == null)
                {
                    throw new CustomException(1001, "Cannot create instance to perform ci pruning");
                }

                resp = retentionProcessor?.ApplyRetention(req);
            }
            catch (Exception ex)
            {
                ExchangeIndexLogger.Logger.logException(funcName, ex);
                resp.errorCode = ex is CustomException ? (ex as CustomException).ErrorCode : 1003;
                resp.errorMessage = ex.Message;
                resp.status = ProcessingStatus.TERMINATED;
            }
            return resp;
        }

        /// <summary>
        /// Only the first index item's CI_RETENTION_TYPE is read. If the property is absent, error
        /// 1001 is thrown. Null custom properties skip the throw and leave the type at -1. Type 0
        /// creates the data retention processor and type 2 the disabled one. Any other type, or an
        /// empty item list, returns null, which makes ProcessCIPreviewRetention fail with 1001.
        /// </summary>
        protected CIPreviewRetention CreateCIPreviewRetention(CVCentralIndexItemReq req)
        {
            CIPreviewRetention retention = null;
            if (req.indexItems?.Count > 0)
            {
                var retentionType = -1;
                if (req.indexItems[0]?.customProperties?.TryGetValue<int>("CI_RETENTION_TYPE", ref retentionType) == false)
                {
                    throw new CustomException(1001, "CI_RETENTION_TYPE is missing in input");
                }

                switch (retentionType)
                {
                    case 0:
                        retention = new DataCIPreviewRetention(this.apid, this.servers);
                        break;
                    case 2:
                        retention = new DisabledCIPreviewRetention(this.apid, this.servers);
                        break;
                    default :
                        ExchangeIndexLogger.Logger.DebugLvl("CreateCIPreviewRetention", 1, String.Format("Unsupported CIPreview retentionType [{0}]", retentionType));
                        break;
                }
            }
            return retention;
        }
        /// <summary>
        /// Exchange inserts never have their custom properties adjusted.
        /// </summary>
        protected override bool ShouldAdjustCustomPropertiesForInsert(CVCentralIndexItemReq req)
        {
            return false;
        }
    }
}
