/*
 * Turns search result items that a user has selected into restore, download and mailbox-recovery
 * work, and then starts the scheduler jobs that carry it out. The main addRestoreItems overload
 * groups the items per commcell number through GetCommCellSetData. It may add them to a review set
 * and creates download, zip or PST entries through RestoreUtilities. It then submits each group
 * and returns one commcell entry per group. restoreByGResultItem feeds items to addRestoreItems in
 * batches and passes the collected entries to startRestoreProcess, which builds each scheduler
 * request with fillPowerRestoreData and then ConvertCvGuiObjectToDMSchedule. Every error is
 * appended to the instance-wide errInfoList, which each public method merges into its response,
 * while fields such as extendedOption, externalSearchId and the running totals carry state from
 * one call to the next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using AppDataContract;
using CVGuiDataContract;
using CVJobServiceCompMsg;
using CVQAPI;
using CvEntitiesMsg;
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebDB.CommServ;
using DM2WebLib;
using DM2WebLib.CustomGen;
using DM2WebLib.DM2Cache;
using DM2WebLib.Utils;
using TMMsgMsg;
using XmlManagedMsg;
using com.pelvevel.biz.common;
using com.pelvevel.biz.container.type;
using com.pelvevel.biz.DM2Audit;
using eOpenFileParams = DM2ContentIndexingDataContract.eOpenFileParams;
using GenericResp = CVGuiMsg.GenericResp;
using AddRetrieveItemsResp = CVGuiDataContract.AddRetrieveItemsResp;
using InsertPowerRstCommCellInfo = CVGuiDataContract.InsertPowerRstCommCellInfo;
using ErrorInfo = CVGuiDataContract.ErrorInfo;
using Error = DM2ContentIndexingDataContract.Error;
using UserInfo = DM2ContentIndexingDataContract.UserInfo;
using CVSearchResp = DM2ContentIndexingMsg.CVSearchResp;
using CommonDataItem = DM2ContentIndexingDataContract.CommonDataItem;
using Container = DM2ContentIndexingDataContract.Container;
using GResultItem = DM2ContentIndexingDataContract.GResultItem;
using GResultItems = DM2ContentIndexingDataContract.GResultItems;
using NameValueMap = DM2ContentIndexingDataContract.NameValueMap;
using NameValueMaps = DM2ContentIndexingDataContract.NameValueMaps;

namespace com.pelvevel.biz.restore
{
    /// <summary>
    ///     This file contains methods related to dm2 restore operations
    /// </summary>
    public class Restore
    {
        /// <summary>
        /// Running total of paths handed on for submission, summed over every group and every
        /// addRestoreItems call on this instance; nothing in the class resets it.
        /// </summary>
        public long totalItemsSubmitted;
        /// <summary>
        /// Incremented in GetCommCellSetData once for each item whose archive file id is in the
        /// configured skip list; addRestoreItems logs it before returning when it is above zero.
        /// </summary>
        public long totalNumberOfItemsSkipped;
        /// <summary>
        /// Incremented in GetCommCellSetData for each item that counts as already restored, meaning
        /// restoreStatus is 4 or 2 and its metadata destination file still exists, when restore
        /// type and forceAll allow that check.
        /// </summary>
        public long totalNumberOfRestoredItems;
        /// <summary>
        /// Shared error accumulator: every AddErrorInfo call appends here, and each public method
        /// copies the whole list into its response's errList at the end. It is not readonly because
        /// startRestoreProcess and restoreByReviewSetID re-create it when null, and since nothing
        /// clears it, a response reflects every error recorded on this instance so far.
        /// </summary>
        private List<ErrorInfo> errInfoList = new List<ErrorInfo>();
        private readonly List<Error> errList = new List<Error>();
        /// <summary>
        /// Evaluated once per instance; at log level 5 or higher the full request and response
        /// objects are serialized into the log instead of a short "Response sent" line.
        /// </summary>
        private readonly bool VERBOSE = global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().GetLogLevel() >= 5;
        /// <summary>
        /// Set by fillPowerRestoreData and copied into the scheduler request by
        /// ConvertCvGuiObjectToDMSchedule, so for each request the fill step must run before the
        /// conversion, as startRestoreProcess does by calling them in that order.
        /// </summary>
        private string extendedOption;
        /// <summary>
        /// Copy of the event passed to the main addRestoreItems; that method adds container guid
        /// and name parameters to it when it falls back to the default review set, and
        /// addItemsToReviewSet passes it on to the container operation.
        /// </summary>
        private EventOperation eventOperation;

        /// <summary>
        /// Copied into the RestoreUtilities instance that addRestoreItems creates for its download
        /// entries.
        /// </summary>
        public uint localeId;

        /// <summary>
        ///     Since this API is used by both downloads and restore from search,
        ///     all related external download entry alone needs to be used. Else
        ///     from a restore to PST operation, the first external download entry
        ///     will be used! As a result there will be two PST and also the PST
        ///     will not have the contents in zip as the corresponding entry is
        ///     not used.
        /// </summary>
        public string externaldownloadId = string.Empty;

        /// <summary>
        /// Used as the searchId of any group whose own searchId is not positive. After the first
        /// successful scheduler submission in addRestoreItems with no jobId argument, it is set to
        /// that job id, so later groups and later calls join the same search.
        /// </summary>
        public int externalSearchId = 0;

        /// <summary>
        /// Thin static wrapper so callers can check an archive file id, with the tape-only flag
        /// passed straight through, without creating a dmArchiveFile themselves.
        /// </summary>
        public static bool IsArchiveFileValid(int id, bool considerTapeOnlyCopyAsValid)
        {
            return new dmArchiveFile().isArchiveFileIdValid(id, considerTapeOnlyCopyAsValid);
        }

        /// <summary>
        /// True only for a request holding exactly one item that carries the extent-backup flag;
        /// any null along the request chain makes the count null, and the comparison with 1 is then
        /// false.
        /// </summary>
        public static bool IsSingleExtentBackupDownload(AddRetrieveItemsReq req)
        {
            return req?.listOfItems?.resultItem?.Count == 1 
                   && CustomPropertyHelper.isExtentBackupFlagSet(req.listOfItems.resultItem[0]);
        }

        /// <summary>
        /// Builds a response that marks the request for recall-based restore and holds a single
        /// commcell entry with searchId 0 and allItemRestored false, so no scheduler job is
        /// referenced; the input items are not read.
        /// </summary>
        public static AddRetrieveItemsResp CreateSingleExtentBackupDownloadResp(GResultItems inputItems)
        {
            return new AddRetrieveItemsResp
            {
                useRecallBasedRestore = true,
                commCellInfo = new List<InsertPowerRstCommCellInfo>(1)
                {
                    new InsertPowerRstCommCellInfo()
                    {
                        searchId = 0,
                        allItemRestored = false
                    }
                }
            };
        }

        /// <summary>
        /// Maps one result item onto a preview request; the archive file id is narrowed to int, and
        /// ShareId falls back to 0 when the item has no share folder.
        /// </summary>
        public static global::com.pelvevel.biz.search.PreviewRequest BuildPreviewRequest(GResultItem gResultItem)
        {
             return new search.PreviewRequest()
             {
                 commcellNumber = gResultItem.commcellNo,
                 ArchiveFileId = (int)gResultItem.aFileId,
                 ArchiveFileOffSet = gResultItem.aFileOffset,
                 itemPath = gResultItem.filePath,
                 documentId = gResultItem.turboGuid,
                 SubClientId = gResultItem.appId,
                 ShareId = (int?)gResultItem.shareFolder?.syncWebFolderId ?? 0,
                 IsExtentBackupItem = CustomPropertyHelper.isExtentBackupFlagSet(gResultItem)
             };
        }

        /// <summary>
        ///  Method to get the results from DPS and add restore items for them.
        /// </summary>
        /// <param name="addRetrieveItemsReq"></param>
        /// <returns></returns>
        public AddRetrieveItemsResp addRestoreItems(AddRetrieveItemsReq addRetrieveItemsReq, EventOperation eventOper, bool addToIndex)
        {
            // This overload first refreshes item metadata and then delegates to the full overload
            // with default arguments: restore type 0, no description or download set, no forced
            // overwrite, no compliance policy, job id 0 and default grouping.
            string functionName = "Restore:addRestoreItems(Org)";
            AddRetrieveItemsResp addItemResponse = new AddRetrieveItemsResp();

            // Get all the metadata for the selected items and then submit restore request.

            try
            {
                // Any null or empty level of the request skips all work and yields error 9509 in a
                // response whose errList is built locally rather than from errInfoList.
                if (addRetrieveItemsReq != null && addRetrieveItemsReq.listOfItems != null
                      && addRetrieveItemsReq.listOfItems.resultItem != null && addRetrieveItemsReq.listOfItems.resultItem.Count > 0)
                {
                    // get the metadata info for the items selected using information from both the solr indexes.
                    global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 3, "Total items : [{0}], will retrieve the metadatainfo", addRetrieveItemsReq.listOfItems.resultItem.Count);
                    // The metadata lookup replaces listOfItems on the caller's request object, so
                    // the caller sees the enriched items after this call.
                    GetResultItemsMetaDataReq getResultItemsMetaData = new GetResultItemsMetaDataReq();
                    getResultItemsMetaData.input = addRetrieveItemsReq.listOfItems;
                    addRetrieveItemsReq.listOfItems = new search.SearchUtils().GetDataContractResultItemsMetaData(getResultItemsMetaData, true);
                    // Sync offsets in Solr with Db to avoid issues when metadata index syncs the data at later point in time.
                    search.IndexUtil.SyncRestoreOffsets(new ItemIndexSyncRequest(addRetrieveItemsReq.listOfItems));
                    // The returned response replaces the empty one created above, so the 9509 and
                    // 1003 handling below applies only when this call is not reached or throws.
                    addItemResponse = addRestoreItems(addRetrieveItemsReq, 0, null, null, false, false, 0, 0, eventOper, addToIndex);
                }
                else
                {
                    var errorInfo = utils.AddErrorInfo(9509, "There are no item to proceed for restore", functionName);
                    if (addItemResponse.errList == null)
                    {
                        addItemResponse.errList = new List<ErrorInfo>();
                    }
                    addItemResponse.errList.Add(errorInfo);
                }
            }
            catch (Exception e)
            {
                // An exception from metadata lookup, offset sync or the delegated call is logged
                // and returned as error 1003 with the exception message.
                global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().logException(functionName, e);
                var errorInfo = utils.AddErrorInfo(1003, e.Message, functionName);
                if (addItemResponse.errList == null)
                {
                    addItemResponse.errList = new List<ErrorInfo>();
                }
                addItemResponse.errList.Add(errorInfo);
            }

            return addItemResponse;
        }

        /// <summary>
        /// Builds a create-task request that restores the given paths into the logged-in user's
        /// Recovered Items folder. It returns null after recording error 9503 in errInfoList when
        /// the subclient details are missing or incomplete, or when no display name can be found.
        /// The caller only calls it with at least one path, because the subclient is taken from the
        /// first path's appId.
        /// </summary>
        private CreateTaskReq BuildRestoreToMyMailboxTask(CVGuiMsg.InsertPowerRstSearchPathReq prsItem)
        {
            UserEntity loggedInUserInfo = new UserEntity();
            security.LogInInfo.GetLoggedInUserInfo(out loggedInUserInfo);
            CreateTaskReq taskRequest = null;
            EvDebugDM2Wrapper logger = global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger();
            string userExchFormatGuid = Utilities.GetExchangeFormatGuid(loggedInUserInfo.userGUID, true);
            int commCellId = 0;
            var subClientId = prsItem.paths.First().appId;
            // getSubClientDetails also fills commCellId by reference; that value becomes the
            // browse option's commcell id below.
            var subClientData = new dmClient().getSubClientDetails(subClientId, ref commCellId);
            UserEntity loggedInUser = null;
            global::com.pelvevel.biz.security.LogInInfo.GetLoggedInUserInfo(out loggedInUser);
            // With no logged-in user the display name is empty, which takes the second error
            // branch below.
            var userDisplayName = loggedInUser != null ? dmSecurity.GetUserDisplayNameFromUserId(loggedInUser.userId) : string.Empty;
            // A backupset id or client id of 0 counts as missing data, because both are copied
            // into the task's association and destination.
            if (subClientData == null || subClientData.backupsetId == 0 || subClientData.clientId == 0)
            {
                string errorMessage = string.Format("Unable to get details of sub client id {0}", subClientId);
                AddErrorInfo(9503, errorMessage, "Restore:BuildRestoreToMyMailboxTask");
                logger.Error("Restore:BuildRestoreToMyMailboxTask", errorMessage);
            }
            else if (string.IsNullOrEmpty(userDisplayName))
            {
                string errorMessage = string.Format("Unable to figure out display name for logged-in user due to which operation cannot continue");
                AddErrorInfo(9503, errorMessage, "Restore:BuildRestoreToMyMailboxTask");
                logger.Error("Restore:BuildRestoreToMyMailboxTask", errorMessage);
            }
            else
            {
                // For a guid value g the interpolated string yields \MB\{g}\\Recovered Items: the
                // doubled braces give literal braces and the four backslashes give two.
                var destPath = $"\\MB\\{{{userExchFormatGuid}}}\\\\Recovered Items";
              
                // One restore subtask with unconditional overwrite, data instead of stubs and an
                // out-of-place destination on the subclient's own client; sourceItem lists the
                // exchLinkName of every path.
                var subTaskInfo = new SubTaskInfo
                {
                    subTask = new SubTask
                    {
                        subTaskType = SubTaskType.RESTORE,
                        operationType = TaskOperationType.RESTORE
                    },
                    options = new JobOption
                    {
                        restoreOptions = new RestoreOption
                        {
                            exchangeOption = new ExchangeRstOption
                            {
                                targetMailBox = $"{userDisplayName}\\Recovered Items",
                                exchangeRestoreChoice = ExchangeRestoreChoice.MAILBOX,
                                exchangeRestoreDrive = ExchangeRestoreDrive.PRIMARY
                            },
                            browseOption = new BrowseOption
                            {
                                commCellId = (uint)commCellId,
                                backupset = new BackupSetEntity
                                {
                                    backupsetId = subClientData.backupsetId,
                                    clientId = subClientData.clientId
                                }
                            },
                            commonOptions = new RestoreCommonOptions
                            {
                                recoverToRecoveredItemsFolder = true,
                                restoreDataInsteadOfStub = true,
                                unconditionalOverwrite = true
                            },
                            destination = new RestoreDestination
                            {
                                inPlace = false,
                                destClient = new ClientEntity
                                {
                                    clientId = subClientData.clientId
                                },
                                destPath = new List<string> { destPath }
                            },
                            fileOption = new FileRstOption
                            {
                                sourceItem = prsItem.paths.Select(e => e.exchLinkName).ToList()
                            }
                        }
                    }

                };

                // The request is processed with locale id 0 and the logged-in user as both
                // requesting user and task owner; the single association is the subclient resolved
                // above.
                taskRequest = new CreateTaskReq
                {
                    processinginstructioninfo = new ProcessingInstructionInfo
                    {
                        locale = new LocaleEntity { _type_ = EntityType.LOCALE_E, localeId = 0 },

                        user = new UserEntity
                        {
                            userId = loggedInUserInfo.userId,
                            userGUID = loggedInUserInfo.userGUID,
                            userName = loggedInUserInfo.userName,
                            _type_ = EntityType.USER_E
                        },
                    },

                    taskInfo = new TaskInfo
                    {
                        associations = new List<GenericEntity>
                        {
                            new GenericEntity
                            {
                               subclientId = subClientId,
                               backupsetId = subClientData.backupsetId,
                               applicationId = subClientData.applicationId,
                               instanceId = subClientData.instanceId,
                               clientId = subClientData.clientId,
                               _type_ = EntityType.SUBCLIENT_E
                            }
                        },

                        task = new Task
                        {
                            isEZOperation = false,
                            ownerId = (uint)loggedInUserInfo.userId,
                            ownerName = loggedInUserInfo.userName,
                            initiatedFrom = InitFromType.COMMSERV,
                            taskFlags = new TaskFlags
                            {
                                isEZOperation = false,
                                disabled = false
                            }
                        },

                        subTasks = new List<SubTaskInfo> { subTaskInfo }
                    }
                };
            }

            return taskRequest;
        }

        /// <summary>
        ///     Method to create restore entry in the DB for the user requested items.
        /// </summary>
        /// <param name="resItemList">Items to be restored to web server</param>
        /// <returns>If there are any error while doing restore</returns>
        public AddRetrieveItemsResp addRestoreItems(AddRetrieveItemsReq resItemList, int restoreType,
          string downLoadDesc, string downLoadSetId, bool forceAll, bool isCompliancePolicy, int jobId, eGroupingField groupingField, EventOperation eventOper, bool addToIndex)
        {
           // Validates the request, resolves the target review set and groups the items by
           // commcell through GetCommCellSetData. For each group it creates the download records
           // the restore type needs and submits the group to the scheduler, or for appType 137 to
           // the task manager. It returns one InsertPowerRstCommCellInfo per handled group and
           // merges errInfoList into the response. restoreType must be between 0 and 18; the code
           // tests 1, 2 and 3 as recovery types, 4 as restore to mailbox, and 8 and 9 as live
           // download.
           string functionName = "Restore:addRestoreItems";
           AddRetrieveItemsResp addItemResponse = new AddRetrieveItemsResp();
           // Logged before the try block so that even a request that later fails validation leaves
           // a trace.
           global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 4, "Request received...");

           try
           {
              global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 4, string.Format(@"=======Input params ...=======
		restoreType : [{0}]  downloadDesc : [{1}]  downloadSetId : [{2}] JobId : [{3}]
		forceAll : [{4}] isCompliancePolicy : [{5}]
		AddRetrieveItemsReq resultItem Count  : [{6}],userGuid : [{7}], groupingField : [{8}]", restoreType, downLoadDesc, downLoadSetId, jobId, forceAll,
                  isCompliancePolicy,
                  (resItemList != null && resItemList.listOfItems != null && resItemList.listOfItems.resultItem != null)
                        ? resItemList.listOfItems.resultItem.Count : 0, ((resItemList != null) && !string.IsNullOrEmpty(resItemList.userguid)) ? resItemList.userguid : "N/A", groupingField.ToString()));

              // invalid parameters passed. Return immediately.
              if (resItemList == null || resItemList.listOfItems == null || resItemList.listOfItems.resultItem == null ||
                  resItemList.listOfItems.resultItem.Count == 0 || restoreType < 0 || restoreType > 18)
              {
                  // Error 1001 also covers an out-of-range restore type, for example 19 or -1.
                  AddErrorInfo(1001, "Invalid Inputs.", functionName);
                  addItemResponse.errList = errInfoList;
                  return LogAddRestoreItemsResponse(functionName, addItemResponse);
              }

              // User guid is null. Return immediately. All our checks are dependent on user guid.
              if (string.IsNullOrEmpty(resItemList.userguid))
              {
                  // The user guid is needed for the access check, the review set lookup, the
                  // download entries and the audit below.
                  AddErrorInfo(1006, "UserGuid is null", functionName);
                  addItemResponse.errList = errInfoList;
                  return LogAddRestoreItemsResponse(functionName, addItemResponse);
              }

              // Assign the local copy to pass it to ResultSetScheduler
              eventOperation = eventOper;

              // if all items are already in the reviewset table no need to insert them again.
              bool insertSelectedItemsToBrowse = true;
              // Captured before the container may be replaced by the default review set below, so
              // the original container, possibly null, is what addItemsToReviewSet later receives
              // as the source container.
              Container srcContainer = resItemList.container;
              int reviewSetID = 0;
              var urlAttribute = EDMDownloadAttribute.none;

              // Recovery types 1, 2 and 3 mark the download with hide_in_index whenever the items
              // are also added to an index; that attribute is written after the loop.
              bool isRecovery = restoreType == 2 || restoreType == 1 || restoreType == 3;

              // Read once and used below as the upper bound on item count for every restore type
              // except 4.
              int batch_limit = global::pelvevel.utils.WebUtilities.getBatchLimit();

              // No container means the request came without a review set, so the user's default
              // review set is used, and every item must then be added to it.
              if (resItemList.container == null || string.IsNullOrEmpty(resItemList.container.containerGuid))
              {
                  //Handling for No review set Scenario - Currently this is being used only for webserver based restore from search.
                  if (addToIndex)
                  {
                      // addToIndex can only be switched off here, depending on the setting and on
                      // whether the items are cloud-mode data; when it stays on for a recovery
                      // type, the download is hidden in the index.
                      addToIndex = !dmSetting.IsAddToIndexDisabledForPowerRestores(IsCloudModeData(resItemList.listOfItems));
                      if (isRecovery && addToIndex)
                      {
                          urlAttribute = EDMDownloadAttribute.hide_in_index;
                      }
                  }

                  global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 3, "Container details is null");
                  // The default review set becomes both the request's reviewSetId and its
                  // container, so the access check and the zip entries below use it.
                  Container cContainer = utils.GetDefaultReviewSet(resItemList.userguid, -1, addToIndex);
                  resItemList.reviewSetId = cContainer.containerGuid;
                  reviewSetID = cContainer.containerId;
                  resItemList.container = cContainer;
                  // False here means "items still have to be added to the review set"; the check
                  // inside the loop adds them when this flag is false.
                  insertSelectedItemsToBrowse = false;
                  global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 4, "Default RS Container Id : [{0}]", reviewSetID);
                  // An event is optional; when one was passed it records which container the items
                  // went to.
                  if (eventOperation != null)
                  {
                      eventOperation.containerGuid = cContainer.containerGuid;
                      eventOperation.paramList = ItemUtils.AddParam(eventOperation.paramList, ParamName.CONTAINER_GUID, cContainer.containerGuid);
                      eventOperation.paramList = ItemUtils.AddParam(eventOperation.paramList, ParamName.CONTAINER_NAME, (!string.IsNullOrEmpty(cContainer.containerFullName) ? cContainer.containerFullName : cContainer.containerName));
                  }
              }
              else
              {
                  if (isRecovery)
                  {
                      urlAttribute = EDMDownloadAttribute.hide_in_index;
                  }
                  // Items restored from an existing review set are never added to an index again.
                  addToIndex = false;
                  global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 2, "AddToIndex set to False as restore is requested from review set");
                  reviewSetID = resItemList.container.containerId;
                  global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 4, "Container Id of source ReviewSet: [{0}].",
                    reviewSetID);
                  // When every item already has a ResultItemID the items are already stored and
                  // are not added again; a single item without one makes the whole request add its
                  // items.
                  insertSelectedItemsToBrowse = resItemList.listOfItems.resultItem.All(item => !string.IsNullOrEmpty(item.ResultItemID));
                  global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 4, "All selected items have result entries in current DB : [{0}]",
                            insertSelectedItemsToBrowse);
              }

              // A compliance policy request always adds its items to the review set, whichever
              // branch set the flag.
              if (isCompliancePolicy)
              {
                  insertSelectedItemsToBrowse = false;
              }

              // reviewSetId and userGuid are null then no need to go further. Avoid crash later.
              if (string.IsNullOrEmpty(resItemList.reviewSetId) && resItemList.userguid == null)
              {
                  AddErrorInfo(1006, "UserGuid is null", functionName);
                  addItemResponse.errList = errInfoList;
                  return LogAddRestoreItemsResponse(functionName, addItemResponse);
              }

              // If this is restore to inbox, dont perform  the below checks as we are adding the result Items to review set.
              if (restoreType != 4)
              {
                  // Check whether the user has access to the container where items are to be inserted.
                  if (!utils.CheckForContainerAccess(resItemList.userguid, reviewSetID, 9501, dmContainer.Container_Access.RESTORE,
                    resItemList.container.containerOwnerType))
                  {
                      // Error 9500 returns with commCellInfo cleared, so the caller sees no groups
                      // at all.
                      AddErrorInfo(9500, "User doesn't have restore access.", functionName);
                      addItemResponse.commCellInfo = null;
                      addItemResponse.errList = errInfoList;
                      return LogAddRestoreItemsResponse(functionName, addItemResponse);
                  }

                  // For example with a batch limit of 500, a request of 501 items fails with 9508
                  // without any item being grouped.
                  if (resItemList.listOfItems.resultItem.Count > batch_limit)
                  {
                      AddErrorInfo(9508, "You have exceeded restore item limits of" + batch_limit, functionName);
                      addItemResponse.commCellInfo = null;
                      addItemResponse.errList = errInfoList;
                      return LogAddRestoreItemsResponse(functionName, addItemResponse);
                  }
              }

              // Groups the items by commcell number, with "_WBA" appended for WBA app types. Each
              // group separates items still to restore from items already restored and carries any
              // known searchId.
              Dictionary<string, ResultItemData> commCellItemList = GetCommCellSetData(resItemList, restoreType, forceAll, jobId);
              RestoreUtilities restoreUtilities = new RestoreUtilities();
              restoreUtilities.localeId = localeId;
              addItemResponse.commCellInfo = new List<InsertPowerRstCommCellInfo>();

              // An external download id, when set, is used for every group so that all groups
              // share one download entry.
              var downloadId = externaldownloadId;

              if (!string.IsNullOrWhiteSpace(externaldownloadId))
              {
                  global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 2, "External DownloadId is provided, it will be used. Id [{0}] ", externaldownloadId);
              }

              // Live downloads always get a fresh download id per call, replacing any external id.
              if (restoreType == 8 || restoreType == 9)
              {
                  downloadId = Guid.NewGuid().ToString();
              }

              // Each key is one commcell, or one commcell's WBA items; each key normally adds
              // exactly one entry to commCellInfo.
              foreach (string key in commCellItemList.Keys)
              {
                  ResultItemData itemList = commCellItemList[key];

                  if (itemList != null)
                  {
                      global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 4,
                                          string.Format(
                                              " ==== ResultItemData details [key:{2}] ====\n\t\tTotal Restored Item : [{0}]\n\t\tTotal Items to be restored : [{1}]",
                                              (itemList.PowerRestoredItemPathRequest != null && itemList.PowerRestoredItemPathRequest.paths != null) ? itemList.PowerRestoredItemPathRequest.paths.Count : 0,
                                              (itemList.PowerResultItemPathRequest != null && itemList.PowerResultItemPathRequest.paths != null) ? itemList.PowerResultItemPathRequest.paths.Count : 0, key));
                  }
                  else
                  {
                      // A null group aborts the whole request and drops any entries that earlier
                      // groups had produced.
                      AddErrorInfo(1002, "ResultItemData is null. Could not proceed.", functionName);
                      addItemResponse.commCellInfo = null;
                      addItemResponse.errList = errInfoList;
                      return LogAddRestoreItemsResponse(functionName, addItemResponse);
                  }

                  // The commcell number is parsed from the key: for "12_WBA" the substring of
                  // length 6 - 4 = 2 gives "12", and for "12" the key is used as is.
                  int ccn = 0;
                  bool isWBAApp = false;
                  if (key.Contains("_WBA"))
                  {
                      isWBAApp = true;
                      ccn = Convert.ToInt32(key.Substring(0, (key.Length - 4)));
                      global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 4, "CCN for WBA restore:[{0}]", ccn.ToString());
                  }
                  else
                  {
                      ccn = Convert.ToInt32(key);
                      global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 4, "CCN for NONWBA restore:[{0}]", ccn.ToString());
                  }

                  // The to-restore paths of this group; they feed the zip, PST and multi-file
                  // entries and the scheduler submission.
                  CVGuiMsg.InsertPowerRstSearchPathReq restoredPrsItem = itemList.PowerResultItemPathRequest;

                  InsertPowerRstCommCellInfo restoredCommCellInfo = new InsertPowerRstCommCellInfo();

                  // With no download id yet, the group's stored download id is adopted, and it
                  // then also applies to all later groups in this call.
                  if (string.IsNullOrWhiteSpace(downloadId))
                  {
                      if (itemList.CommCellInfo != null && !string.IsNullOrEmpty(itemList.CommCellInfo.downLoadId))
                      {
                          downloadId = itemList.CommCellInfo.downLoadId.ToString();
                          global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 4, "Dowmload Id already exits : [{0}]", downloadId);
                      }
                  }

                  bool isLiveDownload = restoreType == 8 || restoreType == 9;
                  bool isRestoreToMyMailbox = restoreType == 4;
                  bool isRestoreType = isLiveDownload || isRestoreToMyMailbox;

                  // if the result item is already in browsing table, then no need to insert the result item to browsing table.
                  if (itemList.ResultItems.resultItem.Count > 0 && !insertSelectedItemsToBrowse && !isRestoreType)
                  {
                      DM2ContentIndexingDataContract.GenericResp addResultItemResp = addItemsToReviewSet(resItemList.userguid, resItemList.reviewSetId,
                        itemList.ResultItems, srcContainer, resItemList.container, isCompliancePolicy, addToIndex, jobId);

                      // Every error from the container operation is copied into errInfoList, but
                      // only codes above zero stop the request.
                      bool isError = false;
                      if (addResultItemResp.errList != null)
                      {
                          foreach (Error error in addResultItemResp.errList)
                          {
                              AddErrorInfo(error.errorCode, error.errLogMessage, functionName);
                              if (error.errorCode > 0)
                              {
                                  isError = true;
                              }
                          }
                      }
                      if (isError)
                      {
                          addItemResponse.errList = errInfoList;
                          return LogAddRestoreItemsResponse(functionName, addItemResponse);
                      }
                  }
                  else if (itemList.ResultItems.resultItem.Count == 0)
                  {
                      global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 1, "No items found in input");
                  }
                  else if (isLiveDownload)
                  {
                      global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 2,
                          "This is live download, add to Review set step skipped.");
                  }
                  else if (isRestoreToMyMailbox)
                  {
                      global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 2,
                          "This is restore to my mailbox, so add items to review set step skipped.");
                  }
                  else
                  {
                      global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 2,
                                          "All items in current batch already exist in web server DB and hence add to review set step skipped.");
                  }

                  // a zip file has to be created for this batch.
                  if (restoreType == 2 || RestoreUtilities.IsRestoreToCustomLocationCategory(restoreType))
                  {
                      restoreUtilities.RestoreToZip(ref downloadId, restoredPrsItem, itemList.PowerRestoredItemPathRequest,
                                                    resItemList.container.containerGuid, downLoadDesc, resItemList.userguid, downLoadSetId, groupingField, (restoreType == 2 ? EDMDownloadFileType.zip : EDMDownloadFileType.folder));
                  }

                  // Types 6, 10 and 11 create a multi-file entry that can also assign downloadId;
                  // type 10 then adds a share entry for that same id.
                  if (restoreType == 6
                      || restoreType == 10 
                      || restoreType == 11)
                  {
                      restoreUtilities.CreateMultiFileEntry(ref downloadId, restoredPrsItem, itemList.PowerRestoredItemPathRequest, resItemList.container.containerGuid, resItemList.userguid, groupingField);
                      global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 4, "Using dowmload Id : [{0}]", downloadId);
                  }

                  if (restoreType == 10)
                  {
                      restoreUtilities.createShareEntry(downloadId, resItemList);
                  }

                  // A group whose items are all already restored or skipped submits nothing and
                  // goes to the else branch below with searchId 0.
                  if (restoredPrsItem.paths.Count > 0)
                  {
                      // Types 1 and 3 create a PST download entry that can assign downloadId
                      // before submission.
                      if (restoreType == 1 || restoreType == 3)
                      {
                          restoreUtilities.createPSTDownloadEntry(ref downloadId, restoredPrsItem, resItemList.container.containerGuid, downLoadDesc, resItemList.userguid, downLoadSetId);
                      }

                      //perform download audit only if jobId is 0 which means it is coming from client. 
                      if (jobId == 0)
                      {
                          new global::com.pelvevel.biz.DM2Audit.Audit().performRestoreAudit(resItemList.userguid, restoredPrsItem.paths.Count, restoreType);
                      }

                      // The running total includes live download paths even though those are not
                      // submitted to the scheduler below.
                      totalItemsSubmitted = totalItemsSubmitted + restoredPrsItem.paths.Count;
                      global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 2, "Number of items to be submitted : [{0}]", restoredPrsItem.paths.Count);
                      // A group without a positive searchId of its own joins the search saved from
                      // an earlier submission.
                      if (externalSearchId > 0 && restoredPrsItem.searchId <= 0)
                      {
                          restoredPrsItem.searchId = externalSearchId;
                          global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 2, "Current searchId for ccn[{0}] is not available. So using external/available SearchId [{1}]", key, externalSearchId);
                      }
                      // The value -1 means "not submitted"; it stays -1 for live downloads, which
                      // skip scheduler submission.
                      int jobid = -1;
                      if ((restoreType == 4) && restoredPrsItem != null && restoredPrsItem.paths != null)
                      {
                          // appType 137 items go through the task manager instead of the
                          // scheduler, and mixing them with other app types in one group is
                          // rejected with 9529.
                          var newExchangeData = restoredPrsItem.paths.FirstOrDefault(p => p.appType == 137);
                          if (newExchangeData != null)
                          {
                              var nonNewExchangeData = restoredPrsItem.paths.FirstOrDefault(p => p.appType != 137);
                              if (nonNewExchangeData != null)
                              {
                                  global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger()
                                        .Error(functionName,
                                               "Server cannot support restore of new exchange agent items along with items of other data types");
                                  AddErrorInfo(9529,
                                               "Server cannot support restore of new exchange agent items along with items of other data types",
                                               functionName);
                                  addItemResponse.errList = errInfoList;
                              }
                              else
                              {
                                  // On success this group's entry is added here and the continue
                                  // below skips the common entry handling, so the group is not
                                  // added twice.
                                  CreateTaskReq createTaskReq = BuildRestoreToMyMailboxTask(restoredPrsItem);
                                  if (createTaskReq == null)
                                  {
                                        addItemResponse.errList = errInfoList;
                                  }
                                  else
                                  {
                                      // createTask returns 0 when no job was created, which
                                      // becomes error 9520.
                                      restoredCommCellInfo.searchId = createTask(createTaskReq);
                                      if (restoredCommCellInfo.searchId == 0)
                                      {
                                          errInfoList.Add(new ErrorInfo
                                          {
                                                errorCode = 9520,
                                                errorString = "See web server logs to find why restore request failed"
                                          });
                                          addItemResponse.errList = errInfoList;
                                      }
                                      else
                                      {
                                          restoredCommCellInfo.allItemRestored = true;
                                          addItemResponse.commCellInfo.Add(restoredCommCellInfo);
                                          // The download entry for a mailbox restore is keyed by
                                          // the task's job id.
                                          restoreUtilities.createDownloadEntry(resItemList.userguid, restoredCommCellInfo.searchId, EDMDownloadFileType.restore_to_mbx);
                                      }
                                  }
                                  // Moves on to the next group once this group is handled this
                                  // way.
                                  continue;
                              }
                          }
                      }

                      // Only non-live types reach the scheduler; the returned job id becomes this
                      // group's searchId.
                      if (restoreType != 8 && restoreType != 9)
                      {
                          jobid = SubmitRestoreItemsToScheduler(ccn, restoredPrsItem, resItemList.userguid, restoreType);
                      }

                      if (jobid != -1)
                      {
                          // For every type that created a download entry above, the download set
                          // is linked to the new job so that the download can be tracked.
                          if (restoreType == 1 || restoreType == 2 || restoreType == 3 || restoreType == 6 || restoreType == 10 || restoreType == 11 || restoreType == 12
                              || RestoreUtilities.IsRestoreToCustomLocationCategory(restoreType))
                          {
                              DownLoadSet downLoadSet = new DownLoadSet(resItemList.userguid);
                              downLoadSet.UpdateRestoreJobID(downloadId, jobid);
                          }
                          else if (restoreType == 4)
                          {
                              restoreUtilities.createDownloadEntry(resItemList.userguid, jobid, EDMDownloadFileType.restore_to_mbx);
                          }

                          // Only a call without a jobId argument saves the first positive job id
                          // for reuse by groups without a searchId.
                          if (jobId <= 0 && jobid > 0 && externalSearchId == 0)
                          {
                              externalSearchId = jobid;
                              global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 2, "Saving the searchId [{0}] to be used for next/consecutive request submission", externalSearchId);
                          }
                      }
                    
                      // A live download still holds -1 here; the allItemRestored step below
                      // replaces it with 0 unless the group carried a positive searchId.
                      restoredCommCellInfo.searchId = jobid;
                      restoredCommCellInfo.commcellNo = ccn;
                      restoredCommCellInfo.downLoadId = downloadId;

                      if (isWBAApp)
                      {
                          restoredCommCellInfo.restoreAppType = CVGuiDataContract.RestoreAppType.WBA;
                      }
                      else
                      {
                          restoredCommCellInfo.restoreAppType = CVGuiDataContract.RestoreAppType.NON_WBA;
                      }
                  }
                  else
                  {
                      // Nothing was left to restore in this group, so the entry reports searchId 0
                      // with the current download id.
                      restoredCommCellInfo.searchId = 0;
                      restoredCommCellInfo.commcellNo = ccn;
                      restoredCommCellInfo.downLoadId = downloadId;
                      // log a rudimentary error for debugging
                      if (restoreType <= 0)
                      {
                          AddErrorInfo(9502, "All selected items are already restored for the commcell number:" + key,
                            functionName);
                      }
                      global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 2,
                                          "All the selected items are restored for the commcell {0}", key);
                  }

                  // allItemRestored is true only when some paths are already restored and none
                  // remain to restore. For example, 3 restored paths and 0 to-restore paths give
                  // true, and 3 and 1 give false; live downloads without a positive stored
                  // searchId are always marked restored with searchId 0.
                  if (itemList.CommCellInfo != null && itemList.CommCellInfo.searchId > 0)
                  {
                      if (itemList.PowerRestoredItemPathRequest != null && itemList.PowerRestoredItemPathRequest.paths != null &&
                        itemList.PowerRestoredItemPathRequest.paths.Count > 0 && itemList.PowerResultItemPathRequest.paths.Count == 0)
                      {
                          restoredCommCellInfo.allItemRestored = true;
                      }
                      else
                      {
                          restoredCommCellInfo.allItemRestored = false;
                      }
                  }
                  else if (restoreType == 8 || restoreType == 9)
                  {
                      restoredCommCellInfo.allItemRestored = true;
                      restoredCommCellInfo.searchId = 0;
                  }
                  else if (itemList.CommCellInfo == null)
                  {
                      if (itemList.PowerRestoredItemPathRequest != null && itemList.PowerRestoredItemPathRequest.paths != null &&
                        itemList.PowerRestoredItemPathRequest.paths.Count > 0 && itemList.PowerResultItemPathRequest.paths.Count == 0)
                      {
                          restoredCommCellInfo.allItemRestored = true;
                      }
                      else
                      {
                          restoredCommCellInfo.allItemRestored = false;
                      }
                  }
                  else if (itemList.CommCellInfo != null && itemList.CommCellInfo.allItemRestored && itemList.PowerRestoredItemPathRequest != null && itemList.PowerRestoredItemPathRequest.paths != null
                        && itemList.PowerRestoredItemPathRequest.paths.Count > 0 && itemList.PowerResultItemPathRequest.paths.Count == 0)
                  {
                      restoredCommCellInfo.allItemRestored = true;
                  }
                  else
                  {
                      restoredCommCellInfo.allItemRestored = false;
                  }
                  // One entry per group. restoreByGResultItem relies on these entries'
                  // searchIds.
                  addItemResponse.commCellInfo.Add(restoredCommCellInfo);
              }

              // The download attribute is written once per download id; the cache key
              // "DownloadAttrUpdated_<id>" stops repeated calls from writing it again.
              if (!string.IsNullOrEmpty(downloadId) && (urlAttribute != EDMDownloadAttribute.none))
              {
                  string DownloadAttrUpdated = string.Format("DownloadAttrUpdated_{0}", downloadId);
                  if (CacheImpl.Get(DownloadAttrUpdated) == null)
                  {
                      bool isAddedOrUpdated = new dmDownload().UpdateDownloadAttribute(downloadId, urlAttribute);
                      CacheImpl.Add(DownloadAttrUpdated, isAddedOrUpdated.ToString());
                  }
              }
          }
          catch (Exception caught)
          {
              // log an error and return
              global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 1, caught.Message);
              // Any exception yields the generic error 9503; its message goes only to the log.
              AddErrorInfo(9503, "Unknown Error: Job Failed", functionName);
          }

          // Errors the response already holds are appended to errInfoList unless an equal
          // ErrorInfo is present, and the response then carries the combined list.
          if (errInfoList != null && errInfoList.Count > 0)
          {
              if (addItemResponse == null)
              {
                  addItemResponse = new AddRetrieveItemsResp();
              }

              if (addItemResponse.errList != null && addItemResponse.errList.Count > 0)
              {
                  foreach (var respErr in addItemResponse.errList)
                  {
                      if (!errInfoList.Contains(respErr))
                      {
                          errInfoList.Add(respErr);
                      }
                  }
              }
              addItemResponse.errList = errInfoList;
          }

          if (totalNumberOfItemsSkipped > 0)
          {
              global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 2, " Total number of items skipped(due to skip list) [{0}]", totalNumberOfItemsSkipped);
          }

           return LogAddRestoreItemsResponse(functionName, addItemResponse);
        }

        /// <summary>
        /// Returns the same response object, so callers can log and return in one statement; only
        /// at verbose level is the response serialized.
        /// </summary>
        private AddRetrieveItemsResp LogAddRestoreItemsResponse(string functionName, AddRetrieveItemsResp addItemResponse)
        {
           if (VERBOSE)
           {
              global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 5, "Response sent: [{0}]", utils.EncodeWrapper(addItemResponse));
           }
           else
           {
              global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 5, "Response sent");
           }

           return addItemResponse;
        }

        /// <summary>
        /// The first item with a positive cloudId decides for the whole list, and the other items
        /// are not inspected.
        /// </summary>
        public static bool IsCloudModeData(GResultItems listOfItems)
        {
            string functionName = "";
            bool isCloudMode = false;

            if (listOfItems?.resultItem != null)
            {
                GResultItem cloudItem = listOfItems.resultItem.FirstOrDefault(i => i.cloudId > 0);
                isCloudMode = cloudItem != null && cloudItem.cloudId > 0 && AnalyticsEngineImpl.IsCloudMode(cloudItem.cloudId);

                if (isCloudMode) 
                {
                    global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 4, "Solr-Cloud data found in current request.");
                }
            }

            return isCloudMode;
        }
        /// <summary>
        ///     Sends the task for creation to Task manager. If it succeeds, task manager returns 
        ///     a job id which will be returned back. 
        /// </summary>
        /// <param name="taskRequest">Object representing a create task</param>
        /// <returns></returns>
        public int createTask(CreateTaskReq taskRequest)
        {
            string functionName = "Restore:createTask";
            EvDebugDM2Wrapper logger = global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger();
            var genericResp = new GenericResp();
            var request = XMLHelper.encode(taskRequest);
            CreateTaskResp createTaskResp = null;
            int jobId = 0;
            if (VERBOSE)
            {
                global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 5, "Submitting task creation request: [{0}]", request);
            }
            UserEntity user = null;
            string error = string.Empty;
            uint cookieId = 0;
            security.LogInInfo.GetLoggedInUserInfo(out user);
            // A nonzero handler code counts as an error and skips decoding; the handler's error
            // text is kept for the failure log below.
            genericResp.errorCode = XMLHandler.HandleXMLReq((uint)user.userId, cookieId, 216380445u, ref request, ref error);
            genericResp.errorMessage = error;
            string response = request;
            bool isError = (genericResp.errorCode > 0);

            if (!isError)
            {
                object msg = string.IsNullOrWhiteSpace(response) ? null : XMLDecoder.ReadXml(response);
                // A GenericResp of the CVGui message type in place of a CreateTaskResp is treated
                // as a failure, and its code and message are logged below.
                if (msg is GenericResp)
                {
                    genericResp = (GenericResp)msg;
                    isError = true;
                }
                else if (msg is TMMsgMsg.GenericResp)
                {
                    // The task-manager GenericResp is only logged; jobId stays 0, so the caller
                    // treats it as a failure anyway.
                    TMMsgMsg.GenericResp resp = (TMMsgMsg.GenericResp)msg;
                    logger.DebugLvl(functionName, 1, "Task creation failed and server returned error [{0}] and message [{1}]", resp.errorCode, resp.errorMessage);
                }
                else if ((createTaskResp = msg as CreateTaskResp) != null && createTaskResp.taskId > 0)
                {
                    logger.DebugLvl(functionName, 2, "Task created successfully. Task Id: [{0}]", createTaskResp.taskId);
                    if (createTaskResp.jobIds != null && createTaskResp.jobIds.Count > 0)
                    {
                        // Only the first job id is used, even when the task reports several.
                        if (int.TryParse(createTaskResp.jobIds[0], out jobId) && jobId > 0)
                        {
                            logger.DebugLvl(functionName, 2, "Restore job submitted successfully. Job Id: [{0}]", createTaskResp.jobIds[0]);
                        }
                        else
                        {
                            logger.DebugLvl(functionName, 1, "Task manager did not return any jobId for task [{0}]", createTaskResp.taskId);
                        }
                    }
                }
                else
                {
                    logger.DebugLvl(functionName, 1, "Unexpected response received from server for task creation: [{0}]", response);
                }
            }
            if (isError)
            {
                logger.DebugLvl(functionName, 1, "Sending task creation request faied with error [{0}] and message [{1}]", genericResp.errorCode, genericResp.errorMessage);
            }

            return jobId;
        }

        /// <summary>
        ///   This function retrieves the inserted data from the database and
        ///   uses the values to submit a request to the scheduler.
        /// </summary>
        /// <param name="restoreStartInfo">Required information to start the restore process</param>
        /// <returns></returns>
        public StartPowerRestoreResp startRestoreProcess(StartPowerRestoreReq restoreStartInfo)
        {
            string functionName = "Restore:startRestoreProcess";

            global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 3, "Request received...");

            StartPowerRestoreResp response = new StartPowerRestoreResp();

            try
            {
                if (VERBOSE)
                {
                    global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 5, "Request : [{0}]", utils.EncodeWrapper(restoreStartInfo));
                }

                // A null request or an empty entry list yields error 1001 and an empty response.
                if (restoreStartInfo == null || restoreStartInfo.startPowerRestoreReqData == null || restoreStartInfo.startPowerRestoreReqData.Count <= 0)
                {
                    global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 2, "StartPowerRestoreReq is null or list of StartPowerRestoreReqData is null");
                    AddErrorInfo(1001, "StartPowerRestoreReq is null or list of StartPowerRestoreReqData is null", functionName);
                }
                else
                {
                    // count is to track whether there are any commcells for which all the items are already restored.
                    int restoredCount = 0;
                    // Incremented on every submission attempt, successful or not, so any
                    // submission prevents the direct zip start below.
                    int badJobSubmissionCount = 0;
                    string allRestoredDownloadId = string.Empty;
                    string userGuid = string.Empty;
                    bool useNameValueMapForDownload = false;

                    // Maps searchId to job id so that entries sharing a searchId get one job. For
                    // example, two entries with searchId 7 produce one submission, and the second
                    // reuses the job id; a failed submission is not stored, so a later entry with
                    // the same searchId tries again.
                    Dictionary<int, int> searchIdAndJobIdMap = new Dictionary<int, int>();
                    response.startPowerRestoreRespData = new List<StartPowerRestoreRespData>();
                    global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 2, "Total count of startpower restore data [{0}]", restoreStartInfo.startPowerRestoreReqData.Count);

                    foreach (StartPowerRestoreReqData startPowerRestoreReqData in restoreStartInfo.startPowerRestoreReqData)
                    {
                        StartPowerRestoreRespData startPowerRestoreRespData = new StartPowerRestoreRespData();

                        if (startPowerRestoreReqData.startPowerRequest != null)
                        {
                            // searchId 0 qualifies because the test is greater than -1;
                            // all-restored entries and recall-based requests are not submitted and
                            // echo their searchId below.
                            if (startPowerRestoreReqData.startPowerRequest.searchId > -1 && !startPowerRestoreReqData.allItemsRestored && !restoreStartInfo.useRecallBasedRestore)
                            {
                                if (!searchIdAndJobIdMap.ContainsKey(startPowerRestoreReqData.startPowerRequest.searchId))
                                {
                                    Mode siteMode = restoreStartInfo.siteMode;
                                    // fillPowerRestoreData must run first because it sets
                                    // extendedOption, which the conversion inside the submit call
                                    // reads.
                                    CVGuiDataContract.StartPowerRstSearchReq request = fillPowerRestoreData(startPowerRestoreReqData, utils.GetSiteModeFromMode(siteMode));
                                    if (request != null)
                                    {
                                        ComplianceDirectorResp resp = utils.GetDMSchedule(startPowerRestoreReqData.commCellNo).SubmitRestoreToScheduler(ConvertCvGuiObjectToDMSchedule(request, startPowerRestoreReqData.folderRestore, restoreStartInfo.additionalInput)
                                                                                                              , null, false, startPowerRestoreReqData.userGUID, startPowerRestoreReqData.folderRestore, startPowerRestoreReqData.restoreType);
                                        startPowerRestoreRespData.commCellNo = startPowerRestoreReqData.commCellNo;
                                        badJobSubmissionCount++;
                                        if (resp != null)
                                        {
                                            // A scheduler error code is copied into errInfoList
                                            // while its job id, possibly 0, is still reported.
                                            startPowerRestoreRespData.jobId = (int)resp.jobId;
                                            if (resp.errorCode > 0)
                                            {
                                                ErrorInfo err = new ErrorInfo();
                                                if (errInfoList == null)
                                                {
                                                    errInfoList = new List<ErrorInfo>();
                                                }
                                                err.errorCode = resp.errorCode;
                                                err.errorString = resp.errorString;
                                                errInfoList.Add(err);
                                            }
                                        }
                                        else
                                        {
                                            startPowerRestoreRespData.jobId = 0;
                                        }

                                        if (startPowerRestoreRespData.jobId > 0)
                                        {
                                            searchIdAndJobIdMap.Add(startPowerRestoreReqData.startPowerRequest.searchId, startPowerRestoreRespData.jobId);
                                            global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 2, "Added searchId [{0}] with jobId [{1}] to list", startPowerRestoreReqData.startPowerRequest.searchId, startPowerRestoreRespData.jobId);
                                        }

                                    }
                                    else
                                    {
                                        // send negative value as job Id to indicate validation has failed
                                        startPowerRestoreRespData.jobId = -1;
                                        startPowerRestoreRespData.commCellNo = startPowerRestoreReqData.commCellNo;
                                    }

                                    // When no job was created, the restore status and job id
                                    // stored for the searchId are reset so the items can be
                                    // submitted again; a failed reset is only logged.
                                    if (startPowerRestoreRespData.jobId <= 0)
                                    {
                                        AddErrorInfo(9503, string.Format("JobId could not be created.So resetting the status and restoreJobId to 0 for searchId [{0}]", startPowerRestoreReqData.startPowerRequest.searchId), functionName);
                                        // this should not fail even if status is not set or job id is not set. This is best effort failure which can be ignored.
                                        if (new dmRestoreBinItem().ResetRestoreJobIDAndRestoreStatus(startPowerRestoreReqData.startPowerRequest.searchId))
                                        {
                                            global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 5, "Reset of status and restoreJobId in database successful.");
                                        }
                                        else
                                        {
                                            global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 2, "Failed to reset the status and restoreJobId in database for searchId: [{0}]", startPowerRestoreReqData.startPowerRequest.searchId);
                                        }

                                    }
                                }
                                else
                                {
                                    global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 2, "SearchId [{0}] already submitted to schedular", startPowerRestoreReqData.startPowerRequest.searchId);
                                    startPowerRestoreRespData.commCellNo = startPowerRestoreReqData.commCellNo;
                                    startPowerRestoreRespData.jobId = searchIdAndJobIdMap[startPowerRestoreReqData.startPowerRequest.searchId];
                                }
                            }
                            else
                            {
                                // Entries that are not submitted report their searchId as the job
                                // id, so an all-restored entry points at its earlier search.
                                startPowerRestoreRespData.jobId = startPowerRestoreReqData.startPowerRequest.searchId;
                                startPowerRestoreRespData.commCellNo = startPowerRestoreReqData.commCellNo;
                            }
                        }
                        else
                        {
                            global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 2, "startPowerRequest object is empty/null");
                        }

                        // Live download entries block the direct zip start, because their download
                        // is handled elsewhere.
                        if (startPowerRestoreReqData.restoreType == 8 || startPowerRestoreReqData.restoreType == 9)
                        {
                            useNameValueMapForDownload = true;
                        }

                        // This part of the code is for ZIP file creation. ONLY For RESTORE TO ZIP.
                        if (startPowerRestoreReqData.restoreType == 2 || startPowerRestoreReqData.restoreType == 6
                                                                     || startPowerRestoreReqData.restoreType == 10
                                                                     || startPowerRestoreReqData.restoreType == 8
                                                                     || startPowerRestoreReqData.restoreType == 9
                                                                     || startPowerRestoreReqData.restoreType == 11
                                                                     || startPowerRestoreReqData.restoreType == 12)
                        {
                            if (startPowerRestoreReqData.allItemsRestored)
                            {
                                restoredCount++;
                                global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 4, "All items are restored for ccn [{0}], allRestored list count [{1}]", startPowerRestoreReqData.commCellNo, restoredCount);

                                // The first all-restored entry supplies the download id and user
                                // guid that the zip start below uses.
                                if (string.IsNullOrWhiteSpace(allRestoredDownloadId) && string.IsNullOrWhiteSpace(userGuid))
                                {
                                    allRestoredDownloadId = startPowerRestoreReqData.downLoadId;
                                    userGuid = startPowerRestoreReqData.userGUID;
                                    global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 1, "Assigned downloadId [{0}] userGuid [{1}], which will be used to spawn ZIP if all items are restored", allRestoredDownloadId, userGuid);
                                }
                            }
                        }

                        response.startPowerRestoreRespData.Add(startPowerRestoreRespData);
                    }

                    if (restoreStartInfo.useRecallBasedRestore)
                    {
                        global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 2, "Web server will employ recall module for restoring the requested item.");
                    }
                    else if (restoredCount == restoreStartInfo.startPowerRestoreReqData.Count && badJobSubmissionCount == 0 && (!useNameValueMapForDownload))
                    {
                        RestoreUtilities utilities = new RestoreUtilities();
                        DM2ContentIndexingDataContract.DownloadOptions opts = new DM2ContentIndexingDataContract.DownloadOptions
                        {
                            zipEML = IsMacintoshPlatformDownloadReq(restoreStartInfo.additionalInput),
                        };
                        utilities.StartRestoreToZIP(allRestoredDownloadId, DM2ContentIndexingDataContract.SiteMode.CLOUD, userGuid, opts, false);
                        // Code 9507 reports that the zip creation started; it travels in errList
                        // like an error.
                        AddErrorInfo(9507, "Restore to Zip started successfully..", functionName);
                    }
                }
            }
            catch (Exception caught)
            {
                global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().logException(functionName, caught);
                AddErrorInfo(1003, caught.Message, functionName);
            }

            // Same merge as in addRestoreItems: the response ends up with errInfoList, including
            // any response errors not already in it.
            if (errInfoList != null && errInfoList.Count > 0)
            {
                if (response == null)
                {
                    response = new StartPowerRestoreResp();
                }
                if (response.errList != null && response.errList.Count > 0)
                {
                    foreach (var respErr in response.errList)
                    {
                        if (!errInfoList.Contains(respErr))
                        {
                            errInfoList.Add(respErr);
                        }
                    }
                }
                response.errList = errInfoList;
            }

            if (VERBOSE)
            {
                global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 5, "Response : [{0}]", utils.EncodeWrapper(response));
            }
            else
            {
                global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 3, "Response Sent...");
            }
            return response;
        }

        /// <summary>
        ///     This method takes the restore items object and submits a job to the DMSchedular.
        ///     On submission it returns back a job ID.
        /// </summary>
        /// <param name="restoreItems">List of restore items</param>
        /// <param name="container">Review set for which this operation will be performed</param>
        /// <param name="userGuid">User guid that triggered this operation</param>
        public StartPowerRestoreResp restoreByGResultItem(GResultItems restoreItems, Container container, string userGuid)
        {
            string functionName = "Restore:restoreByGResultItem";

            global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 3, "Request received...");
            StartPowerRestoreResp startPowerRestoreResp = new StartPowerRestoreResp();

            try
            {

                AddRetrieveItemsReq itemsReq = new AddRetrieveItemsReq();
                AddRetrieveItemsResp itemsResp = null;
                // The commcell entries of all batches, each commcell, application kind and searchId once.
                List<InsertPowerRstCommCellInfo> commCellInfos = new List<InsertPowerRstCommCellInfo>();

                GResultItems itemList = new GResultItems();
                itemList.resultItem = new List<GResultItem>();

                // Position inside the current batch; the for-loop increments it together with i.
                int itemCount = 0;
                int batchLimit = 0;
                bool isInputInvalid = false;

                // get the max. number of items can be added at one time
                batchLimit = global::pelvevel.utils.WebUtilities.getBatchLimit();

                for (int i = 0; i < restoreItems.resultItem.Count; i++, itemCount++)
                {
                    // if the limit is reached break and start addrestoreitems.
                    // NOTE: index starts with 0 so use batchlimit -1
                    itemList.resultItem.Add(restoreItems.resultItem[i]);
                    // A batch is sent when itemCount reaches batchLimit - 1 or at the last item.
                    // For example, with batchLimit 3 the first batch is sent at i = 2 after three
                    // items, and with two items and a limit of 500 a single batch is sent at i =
                    // 1.
                    if (i == restoreItems.resultItem.Count - 1 && itemCount <= batchLimit || itemCount == batchLimit - 1)
                    {
                        itemsReq.listOfItems = itemList;
                        itemsReq.reviewSetId = container.containerGuid;
                        itemsReq.userguid = userGuid;
                        itemsReq.container = container;
                        // The first batch has no earlier searchIds; later batches get theirs
                        // through the request rebuilt below.
                        itemsReq.commCellInfoList = null;
                        // Restore type 0 with addToIndex true; the container passed in makes
                        // addRestoreItems take the review-set branch, which turns addToIndex off
                        // again.
                        itemsResp = addRestoreItems(itemsReq, 0, null, null, false, false, 0, 0, null, true);
                        if (itemsResp != null)
                        {
                            // An error list holding only the all-restored code does not stop
                            // batching; any other error ends the loop as invalid input.
                            if (itemsResp.errList != null && itemsResp.errList.Count > 0
                              && !RestoreAll.isRestoredAllErrorCode(itemsResp.errList))
                            {
                                global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 2,
                                  "Response from addRestoreItems() has some error. Cant proceed  further...");
                                isInputInvalid = true;
                                break;
                            }
                            // Batching continues when any commcell entry has a valid searchId.
                            if (itemsResp.commCellInfo != null
                                && itemsResp.commCellInfo.Count > 0)
                            {
                                // An entry is added only when no collected entry has the same
                                // commcell number, app type and searchId, so repeated batches of
                                // the same search add nothing new.
                                commCellInfos.AddRange(itemsResp.commCellInfo.Where(c => !commCellInfos.Exists(k => k.commcellNo == c.commcellNo
                                    && k.restoreAppType == c.restoreAppType && k.searchId == c.searchId)).ToList());
                                if (itemsResp.commCellInfo.Any(c => c.searchId > 0))
                                {
                                    global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 5,
                                      "CommCellInfo has valid SearchId : [{0}]", itemsResp.commCellInfo.First(c => c.searchId > 0).searchId);
                                    itemList = new GResultItems();
                                    itemList.resultItem = new List<GResultItem>();
                                    itemsReq = new AddRetrieveItemsReq();
                                    // The next batch's request carries the returned entries,
                                    // converted to the database contract, so GetCommCellSetData
                                    // gives its groups the same searchIds.
                                    itemsReq.commCellInfoList = new DM2ContentIndexingDataContract.AddRetrieveItemsResp();
                                    itemsReq.commCellInfoList.commCellInfo = ConvertCVGuiToDBCommCellInfo(itemsResp.commCellInfo);
                                    itemCount = 0;
                                    continue;

                                }
                                global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 5, "SearchId is 0");
                                // A batch that returns commcell info but no searchId ends the loop
                                // with itemList set to null. The code after the loop then checks
                                // the last itemsResp's errors and starts the entries of all batches.
                                itemList = null;
                                break;
                            }
                            global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 5,
                              "Response from addRestoreItems() doesnt contain commCellInfo or count = 0");
                            // A response without commcell entries ends the loop and prevents any
                            // restore from starting.
                            isInputInvalid = true;
                            break;
                        }
                        // A null response is recorded as error 9510 and also prevents the start.
                        AddErrorInfo(9510, "Response from addRestoreItems() returned null", functionName);
                        isInputInvalid = true;
                        break;
                    }
                }

                if (!isInputInvalid)
                {
                    // if ack is sent as everything is already restored. Log debug info and exit.
                    if (RestoreAll.isRestoredAllErrorCode(itemsResp.errList))
                    {
                        global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 2,
                          "All items are restored. No Items to restore..");
                    }
                    else  // start the restore process
                    {
                        // The session supplies the user name placed in every start request.
                        UserSession uSession = utils.GetUserSession(userGuid);
                        StartPowerRestoreReq req = new StartPowerRestoreReq();
                        List<StartPowerRestoreReqData> data = new List<StartPowerRestoreReqData>();

                        // The commcell infos of all batches are sent to startRestoreProcess, so a
                        // commcell that only earlier batches held is started too.
                        foreach (InsertPowerRstCommCellInfo item in commCellInfos)
                        {
                            // allItemsRestored and restoreType keep their defaults, so every
                            // collected entry whose searchId is at least 0 is submitted by
                            // startRestoreProcess.
                            StartPowerRestoreReqData srr = new StartPowerRestoreReqData();
                            srr.userGUID = userGuid;
                            srr.commCellNo = item.commcellNo;
                            srr.restoreByRvwSet = false;
                            srr.reviewSetId = container.containerGuid;
                            CVGuiDataContract.StartPowerRstSearchReq power = RestoreUtilities.InitializePowerRstSearchReq(uSession.UserName, item.searchId);
                            srr.startPowerRequest = power;
                            data.Add(srr);

                        }
                        req.startPowerRestoreReqData = data;
                        // make the restore request.
                        startPowerRestoreResp = startRestoreProcess(req);
                    }

                }
                else
                {
                    global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 2,
                        "Add restoreItems failed. RestoreProcess will not be initiated.");
                }
            }
            catch (Exception caught)
            {
                global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().logException(functionName, caught);
                AddErrorInfo(1003, caught.Message, functionName);
            }

            if (errInfoList != null && errInfoList.Count > 0)
            {
                if (startPowerRestoreResp == null)
                {
                    startPowerRestoreResp = new StartPowerRestoreResp();
                }
                if (startPowerRestoreResp.errList != null && startPowerRestoreResp.errList.Count > 0)
                {
                    foreach (ErrorInfo respErr in startPowerRestoreResp.errList)
                    {
                        if (!errInfoList.Contains(respErr))
                        {
                            errInfoList.Add(respErr);
                        }
                    }
                }
                startPowerRestoreResp.errList = errInfoList;
            }

            if (VERBOSE)
            {
                global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 5, "Response : [{0}]", utils.EncodeWrapper(startPowerRestoreResp));
            }
            else
            {
                global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 3, "Response Sent...");
            }
            return startPowerRestoreResp;
        }

        /// <summary>
        /// used to get the database equivalent value for InsertPowerRstCommCellInfo
        /// </summary>
        /// <param name="request">CVGui object of InsertPowerRstCommCellInfo object</param>
        /// <returns>returns a list of db equivalent objects</returns>
        public List<DM2ContentIndexingDataContract.InsertPowerRstCommCellInfo> ConvertCVGuiToDBCommCellInfo(List<CVGuiDataContract.InsertPowerRstCommCellInfo> request)
        {
            List<DM2ContentIndexingDataContract.InsertPowerRstCommCellInfo> commcell = new List<DM2ContentIndexingDataContract.InsertPowerRstCommCellInfo>();
            foreach (CVGuiDataContract.InsertPowerRstCommCellInfo req in request)
            {
                DM2ContentIndexingDataContract.InsertPowerRstCommCellInfo dbCommInfo = new DM2ContentIndexingDataContract.InsertPowerRstCommCellInfo();
                dbCommInfo.commcellNo = req.commcellNo;
                dbCommInfo.searchId = req.searchId;
                commcell.Add(dbCommInfo);
            }
            return commcell;
        }

        /// <summary>
        /// This method inserts the failed docs from Legal Holds into 
        /// resultset Solr.
        /// </summary>
        /// <param name="compPolicyGuid">Guid of the Compliance Policy</param>
        /// <param name="backupState">State of the backup, cc_filestobackup:fileState</param>
        private bool InsertDocsToRSolrFromLH(string compPolicyGuid, string reviewsetGuid, string backupState, string operatingUserGuid)
        {
           string functionName = "InsertDocsToRSolrFromLH";
           EvDebugDM2Wrapper logger = global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger();
           dmInterface.IdmLegalHoldItemsToBackup legalHoldItemsDataStore = dmLegalHoldItemsToBackup.instance();
           int count = legalHoldItemsDataStore.GetLegalHoldItemsCount(compPolicyGuid , backupState, true, true); 

           logger.DebugLvl(functionName, 2, "Failed Legal Hold count {0}", count);

           int batchLimit = global::pelvevel.utils.WebUtilities.getBatchLimit();
           int startIndex = 0;
           bool isInsert = true;

           ContainerItemOpearationReq containerItemOperationReq = new ContainerItemOpearationReq();
           containerItemOperationReq.userInfo = new UserInfo();
           containerItemOperationReq.userInfo.userGuid = operatingUserGuid;
           containerItemOperationReq.operationType = ContainerItemOpType.CONTAINER_ITEM_ADD;
           containerItemOperationReq.container = new Container();
           containerItemOperationReq.container.containerId = new dmContainer().GetContainerId(reviewsetGuid);
           containerItemOperationReq.orgContainer = null;

              do
              {
                    DataTable legalHoldItems = legalHoldItemsDataStore.GetLegalHoldItemsList(compPolicyGuid, startIndex + 1, batchLimit, null,
                  backupState, true, true);

                    if (legalHoldItems != null && legalHoldItems.Rows != null && legalHoldItems.Rows.Count > 0)
                    {
                        startIndex = startIndex + legalHoldItems.Rows.Count;
                        containerItemOperationReq.resultItems = new GResultItems();
                        containerItemOperationReq.resultItems.resultItem = new List<GResultItem>();

                        foreach (DataRow row in legalHoldItems.Rows)
                        {
                            LegalHoldItemMetaData metaData;

                            metaData = (LegalHoldItemMetaData)XMLDecoder.ReadXml(row[dmLegalHoldItemsToBackup.GetLegalHoldItemsList_Columns.metaData.ToString()].ToString(), null, "DM2ContentIndexingDataContract", XmlUtil.GetDataContractAssemblyName());
                            if ((metaData == null) || (metaData.containerItems == null)
                                    || (metaData.containerItems.contItem == null)
                                    || (metaData.containerItems.contItem.Count == 0))
                            {
                                logger.DebugLvl(functionName, 3, "Skipping add item to RSOLR as LegalHold XML doesnt contain GResultItem details...");
                                continue;
                            }

                            for(int resultItemsIndex = 0; resultItemsIndex < metaData.containerItems.contItem.Count; resultItemsIndex++)
                            {
                                if ((metaData.containerItems.contItem[resultItemsIndex] == null) || (metaData.containerItems.contItem[resultItemsIndex].resultItem == null))
                                {
                                    logger.DebugLvl(functionName, 3, "Skipping add item to RSOLR as LegalHold XML doesnt contain GResultItem details...");
                                    continue;
                                }
                                containerItemOperationReq.resultItems.resultItem.Add(metaData.containerItems.contItem[resultItemsIndex].resultItem);
                            }

                        }

                        search.ReviewSetIndexStore reviewSetIndexStore = new global::com.pelvevel.biz.search.ReviewSetIndexStore();
                     CVSearchResp resp = reviewSetIndexStore.InsertItems(containerItemOperationReq);

                        if (resp.errList != null && resp.errList.Count > 0)
                        {
                            logger.DebugLvl(functionName, 1, "Failed to insert Legal Hold Items  to RSolr");

                            foreach (DM2ContentIndexingMsg.Error error in resp.errList)
                            {
                                logger.DebugLvl(functionName, 1, "Error from IndexStore: {0}", error.errLogMessage);
                                AddErrorInfo(error.errorCode, error.errLogMessage, functionName);
                            }
                            isInsert = false;
                            break;
                        }
                     logger.DebugLvl(functionName, 2, "Inserted {0} failed LHItems to RSOlr out of {1}.. continuing next batch", startIndex, count);
                    }
                    else
                    {
                        AddErrorInfo(1002, "Datatable returned null ", functionName);
                        isInsert = false;
                    }
              } while (startIndex < count && isInsert);

           logger.DebugLvl(functionName, 2, "returns {0}", isInsert);
           return isInsert;
        }

        /// <summary>
        /// This method identifies all the failed items for a legalHold (compliance policy) and inserts into the corresponding review set.
        /// </summary>
        /// <param name="compPolicyGuid">Compliance policy whichs failed items shd be inserted to review set</param>
        /// <param name="reviewsetGuid">Review set in which the failed items are to be added.</param>
        /// <param name="userguid">userguid</param>
        private void MoveFailedLHItemsToRS(string compPolicyGuid, string reviewsetGuid, string userguid)
        {
            string functionName = "MoveFailedLHItemsToRS";
            EvDebugDM2Wrapper logger = global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger();
            logger.DebugLvl(functionName, 1, "Proceeding to perform copy legalhold items from [{0}] to reviewset [{1}] by user [{2}]...", compPolicyGuid, reviewsetGuid, userguid);
           DataTable datatable = dmLegalHoldItemsToBackup.instance().MoveFailedLegalHoldItems(compPolicyGuid, reviewsetGuid,
                  userguid);
            if (datatable != null && datatable.Rows.Count > 0)
            {

                var dataRow = datatable.Rows[0];
                // A missing status counts as success (0); a positive status is a failure code
                // reported with the message the database returned.
                var apiStatus = dataRow.Field<int?>(dmLegalHoldItemsToBackup.MoveFailedLegalHoldItems_Output.apiStatus.ToString()) ?? 0; // AS_SUCCESS
                var apiMessage = dataRow.Field<string>(dmLegalHoldItemsToBackup.MoveFailedLegalHoldItems_Output.apiMessage.ToString());
                //log the data.
                StringBuilder strDataBuilder = new StringBuilder();
                // Every output column of the first row is collected for the single log line
                // written at the end.
                foreach (DataColumn column in datatable.Columns)
                {
                    strDataBuilder.AppendFormat(" [{0}]- [{1}];; ", column.ColumnName, dataRow[column]);
                }

                if (apiStatus > 0)
                {
                    // Status 9524 is passed through as is; any other positive status becomes the
                    // general error 9525.
                    if (apiStatus == 9524)
                    {  // AS_UNABLE_TO_FIND_BACKUPROOT_STAGING_CG_NAME
                        AddErrorInfo(9524, apiMessage, functionName);
                    }
                    else
                    {
                        AddErrorInfo(9525, apiMessage, functionName);
                    }
                }
                else
                {
                    bool bSuccess = false;
                    try
                    {
                        Container container = new dmContainer().GetContainer(0, reviewsetGuid);
                        search.ReviewSetIndexStore reviewSetIndexStore = new global::com.pelvevel.biz.search.ReviewSetIndexStore();
                        // Success requires that the copy returns more than zero; only then is the
                        // index committed.
                        bSuccess = (reviewSetIndexStore.CopyItemsFromDb(dmSecurity.getUserIdFromUserGuid(userguid), reviewsetGuid, string.Empty
                         , 200, 100) > 0);
                        if (bSuccess)
                        {
                            reviewSetIndexStore.Commit(container);
                        }
                    }
                    catch(Exception e)
                    {
                        // A failed copy or commit is only logged here and then becomes error 4513
                        // below.
                        logger.DebugLvl(functionName, 1, "Operation failed with exception:[" + e.ToString() + "]");
                    }

                    if (bSuccess)
                    {
                        // Code 0 marks success, so the caller's response holds an entry even when
                        // nothing failed.
                        AddErrorInfo(0, "Copied successfully", functionName);
                    }
                    else
                    {
                        AddErrorInfo(4513, "Failed to copy items to review set due to unexpected error.", functionName);
                    }
                }
                logger.DebugLvl(functionName, 1, "Output - {0}", strDataBuilder.ToString());
            }
            else
                AddErrorInfo(1002, "Datatable returned null ", functionName);
        }

        /// <summary>
        /// This method restores the non-restored items in a container.
        /// Limits as per the maxitems supported and inserts into the database before
        /// spawning the restore process in the DMSchedular.
        /// </summary>
        /// <param name="restoreByReviewSetIDReq">Restore object which contains information about the review set.</param>
        /// <returns></returns>
        public StartPowerRestoreResp restoreByReviewSetID(RestoreByReviewSetIDReq restoreByReviewSetIDReq)
        {
            string functionName = "Restore:restoreByReviewSetID";

            global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 3, "Request received...");
            StartPowerRestoreResp startPowerRestoreResp = new StartPowerRestoreResp();

            try
            {
                if (VERBOSE)
                {
                    global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 5, "Request : [{0}]", utils.EncodeWrapper(restoreByReviewSetIDReq));
                }

                // The container type is passed as the access type, so an access failure stops the
                // request with 9500 before any other check.
                if (!utils.CheckForContainerAccess(restoreByReviewSetIDReq.userGuid,
                  restoreByReviewSetIDReq.container.containerId, (int)restoreByReviewSetIDReq.container.containerType,
                  dmContainer.Container_Access.RESTORE, restoreByReviewSetIDReq.container.containerOwnerType))
                {
                    AddErrorInfo(9500, "User doesn't have restore access.", functionName);
                    startPowerRestoreResp.errList = errInfoList;
                }
                else if ((int)restoreByReviewSetIDReq.container.containerType == 9501)
                {
                    // This list is replaced by errInfoList at the end, so only AddErrorInfo
                    // entries reach the caller.
                    startPowerRestoreResp.errList = new List<ErrorInfo>();
                    global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 1,
                      "Request was made on Wrong Protocol to restore resultSet items...");
                    AddErrorInfo(1002, "Protocal NoT FOUND", functionName);
                }
                else
                {
                    global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 5, "Legal Hold operation...");

                    if (restoreByReviewSetIDReq.restoreType == -1)
                    {
                        global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 3, "Performing copy items to reviewset...");
                        Container destContainer = restoreByReviewSetIDReq.destContainer;

                        // The copy path needs a destination review set guid (9505) and a user guid
                        // (1006) before MoveFailedLHItemsToRS runs.
                        if ((destContainer == null) || (string.IsNullOrEmpty(destContainer.containerGuid)))
                        {
                            AddErrorInfo(9505, "container object doesn't have container id to perform copy to reviewset from legal hold .", functionName);
                        }
                        else if (string.IsNullOrWhiteSpace(restoreByReviewSetIDReq.userGuid))
                        {
                            AddErrorInfo(1006, "UserGuid is null", functionName);
                        }
                        else
                        {
                            string compPolicyGuid = restoreByReviewSetIDReq.container.containerGuid;
                            string reviewsetId = destContainer.containerGuid;
                            string userguid = restoreByReviewSetIDReq.userGuid;
                            MoveFailedLHItemsToRS(compPolicyGuid, reviewsetId, userguid);
                        }
                    }
                    else
                    {
                        // start legal hold (compliance policy) restore for the failed items and do download.
                        StartLegalHoldRestoreReq req = new StartLegalHoldRestoreReq();
                        req.backupsetId = restoreByReviewSetIDReq.container.legalHold.backupsetId;
                        Container destination = null;
                        // A destination with a name but no guid is created as a new review set;
                        // otherwise the destination given in the request is used as is.
                        if (string.IsNullOrEmpty(restoreByReviewSetIDReq.destContainer.containerGuid) &&
                            !string.IsNullOrEmpty(restoreByReviewSetIDReq.destContainer.containerName))
                        {
                            destination = utils.CreateReviewSet(restoreByReviewSetIDReq.destContainer.containerName, "", -1,
                                restoreByReviewSetIDReq.userGuid);
                        }
                        else
                        {
                            destination = restoreByReviewSetIDReq.destContainer;
                        }

                        // Without a usable destination guid nothing is submitted, and error 9505
                        // is returned.
                        if (destination != null && !string.IsNullOrEmpty(destination.containerGuid))
                        {
                            req.containerId = destination.containerGuid;
                            req.destClientId = (uint)global::pelvevel.utils.WebUtilities.getDestinationClientID(false);
                            req.extendedOpts = Convert.ToInt64("0000000000000000000000000000000000000000000000000001");
                            bool isDownloadError = false; // to know if download operation failed.
                            string downloadId = null;
                            // A zip download is set up only when the request names a download
                            // container; createDownloadEntry assigns downloadId through the ref
                            // argument.
                            if (restoreByReviewSetIDReq.downloadContainer != null && !string.IsNullOrEmpty(restoreByReviewSetIDReq.downloadContainer.containerGuid))
                            {
                                global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 5, "Download operation will be performed");
                                RestoreUtilities utilities = new RestoreUtilities();

                                utilities.createDownloadEntry(
                                    ref downloadId
                                    , null                          // Not required for legal hold restore
                                    , null                          // Not required for legal hold restore
                                    , destination.containerGuid     // Review set Guid from where this operation will be performed.
                                    , restoreByReviewSetIDReq.downloadFileName
                                    , restoreByReviewSetIDReq.userGuid
                                    , restoreByReviewSetIDReq.downloadContainer.containerGuid
                                    , restoreByReviewSetIDReq.grouping
                                    , EDMDownloadFileType.zip);

                                // A download id that stays null means the download entry failed;
                                // error 9506 is recorded and the job is not submitted.
                                if (downloadId != null)
                                {
                                    req.downloadId = downloadId;
                                    global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 4, "Download Id : [{0}] ", downloadId);
                                }
                                else
                                {
                                    startPowerRestoreResp.errList = new List<ErrorInfo>();
                                    AddErrorInfo(9506, "Create download failed for restore to zip from Legal hold.", functionName);
                                    isDownloadError = true;
                                }
                            }
                            if (!isDownloadError) // download operation is a success
                            {
                                req.userId = restoreByReviewSetIDReq.userGuid;

                                string path = dmConf.getRestoreFolderPath();
                                // The job writes under the restore folder in a subfolder named
                                // after the user guid, or under "CV_" plus a new guid when the
                                // user guid holds characters a folder name cannot contain.
                                if (dmConf.containsInvalidCharacterForFolderCreation(restoreByReviewSetIDReq.userGuid))
                                {
                                    string guid = Guid.NewGuid().ToString();
                                    path = path + Path.DirectorySeparatorChar + "CV_" + guid;
                                    global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 1, "Replacing the destination path for User:[{0}] with {1} as it contains invalid characters", restoreByReviewSetIDReq.userGuid, guid);
                                }
                                else
                                {
                                    path = path + Path.DirectorySeparatorChar + restoreByReviewSetIDReq.userGuid;
                                }

                                path = Utilities.FormatXMLString(path);
                                req.destPath = path;

                                DM2WebDB.StartPowerRstSearchReq remoteRestoreUserInfo = null;
                                string username, password;
                                // Network credentials for the restore folder are attached only
                                // when they are available; otherwise the request object stays
                                // null.
                                if (RestoreUtilities.GetRemoteFolderAccessInfo(out username, out password))
                                {
                                    remoteRestoreUserInfo = new DM2WebDB.StartPowerRstSearchReq();
                                    remoteRestoreUserInfo.netUserName = username;
                                    remoteRestoreUserInfo.netUserPswd = password;
                                }

                                int jobId = 0;
                                // Legal-hold jobs are submitted through the schedule obtained for
                                // commcell -1 rather than a specific commcell number.
                                ComplianceDirectorResp resp = utils.GetDMSchedule(-1).SubmitRestoreToScheduler(remoteRestoreUserInfo,
                                            req, true, restoreByReviewSetIDReq.userGuid, false);
                                if (resp != null)
                                {
                                    jobId = (int)resp.jobId;
                                    if (resp.errorCode > 0)
                                    {
                                        ErrorInfo err = new ErrorInfo();
                                        if (errInfoList == null)
                                        {
                                            errInfoList = new List<ErrorInfo>();
                                        }
                                        err.errorCode = resp.errorCode;
                                        err.errorString = resp.errorString;
                                        errInfoList.Add(err);
                                    }
                                }
                                global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 4, "Job Id : [{0}] ", jobId);

                                // The download set is linked to the job only when both a job and a
                                // download exist.
                                if (jobId > 0 && downloadId != null)
                                {
                                    DownLoadSet downLoadSet = new DownLoadSet(restoreByReviewSetIDReq.userGuid);
                                    downLoadSet.UpdateRestoreJobID(downloadId, jobId);
                                }

                                // The response holds one entry whose jobId is 0 when the scheduler
                                // returned nothing.
                                startPowerRestoreResp.startPowerRestoreRespData = new List<StartPowerRestoreRespData>();
                                StartPowerRestoreRespData startPowerRestoreRespData = new StartPowerRestoreRespData();
                                startPowerRestoreRespData.jobId = jobId;

                                startPowerRestoreResp.startPowerRestoreRespData.Add(startPowerRestoreRespData);
                            }
                            else
                            {
                                // Download Operation is already failed. So no need to proceed further.
                                global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 2, "Download Operation failed. Willl not perform any operation");
                            }
                        }
                        else
                        {
                            startPowerRestoreResp.errList = new List<ErrorInfo>();
                            AddErrorInfo(9505, "container object doesn't have container id to do legal hold restore.", functionName);
                        }
                    }
                }
            }
            catch (Exception caught)
            {
                global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().logException(functionName, caught);
                AddErrorInfo(1003, caught.Message, functionName);
            }

            if (errInfoList != null && errInfoList.Count > 0)
            {
                if (startPowerRestoreResp == null)
                {
                    startPowerRestoreResp = new StartPowerRestoreResp();
                }
                if (startPowerRestoreResp.errList != null && startPowerRestoreResp.errList.Count > 0)
                {
                    foreach (ErrorInfo respErr in startPowerRestoreResp.errList)
                    {
                        if (!errInfoList.Contains(respErr))
                        {
                            errInfoList.Add(respErr);
                        }
                    }
                }
                startPowerRestoreResp.errList = errInfoList;
            }

            if (VERBOSE)
            {
                global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 5, "Response : [{0}]", utils.EncodeWrapper(startPowerRestoreResp));
            }
            else
            {
                global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 3, "Response Sent...");
            }
            return startPowerRestoreResp;
        }

        /// <summary>
        ///     Downloads a single item through the recall API.
        /// </summary>
        /// <param name="request">Request containing details about file to download and the corresponding
        ///  file ID, response will contain the status of the API</param>
        /// <returns></returns>
        public OpenFileResp RetrieveIem(OpenFileReq request)
        {
            string functionName = "Restore:RetrieveIem";
            global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 1, "Request received for downloading item through recall API...");
            OpenFileResp response = new OpenFileResp();
            try
            {
                RetrieveItemThroughAPI retrieveHandler = new RetrieveItemThroughAPI(request, false);

                response.fileContent = retrieveHandler.StartRetrieve();
            }
            catch (Exception caught)
            {
                global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().logException(functionName, caught);
                Error error = new Error();
                error.errLogMessage = caught.Message;
                response.errList = new List<Error>();
                response.errList.Add(error);
            }

            return response;
        }

         /// <summary>
         ///     Creates restore job for a single file. It will use the list of APIs provided by the
         ///     MediaCatalogSessionOperations client - this will ultimately trigger a restore job from 
         ///     the media agent configured for the file. 
         /// </summary>
         /// <param name="request">Contains information about the link/file-name of the file to be restored</param>
         /// <returns>Error structure representing status of the operation</returns> 
        public OpenFileResp RestoreItem(OpenFileReq request)
        {
            string functionName = "Restore:RestoreItem";
            global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 3, "Request received...");
            OpenFileResp response = new OpenFileResp();

            try
            {
                RestoreItemThroughAPI restoreHandler = new RestoreItemThroughAPI(GetEncodedURL(request));
                Error status = restoreHandler.StartRestore();
                response.errList = new List<Error>();
                response.errList.Add(status);
            }
            catch (Exception caught)
            {
                Error error = new Error();
                error.errLogMessage = caught.Message;
                response.errList = new List<Error>();
                response.errList.Add(error);
            }
            return response;
        }

        /// <summary>
        ///     Gets the encoded URL from the request - since the .NET runtime automatically changes the 
        ///     contents of the links that are used to make HTTP calls, the client will encode all the URL
        ///     parameters and send. Once the URL reaches the server the content will have to be decoded and
        ///     the original URL has to picked from it. 
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public static string GetEncodedURL(OpenFileReq request)
        {
            string encodedURL = string.Empty;
            if (request != null)
            {
                if (request.fileParams != null)
                {
                    foreach (CommonDataItem dataItem in request.fileParams)
                    {
                        // Get Enum Name from Id
                        var itemName = "";
                        itemName = Enum.GetName(typeof (eOpenFileParams), dataItem.id);
                        if (!string.IsNullOrEmpty(itemName))
                        {
                            if (eOpenFileParams.FileURL.ToString().Equals(itemName))
                            {
                                encodedURL = dataItem.name;
                            }
                        }
                    }
                }
            }

            return encodedURL;
        }

        /// <summary>
        ///     Gets a connection to the schedular and handles the submitting of the items
        ///     for the restore.
        /// </summary>
        /// <param name="commCellNo">CommCell to which these items belong</param>
        /// <param name="prsItem">Items to be restored</param>
        /// <param name="userGUID">User that is initiating the restore</param>
        /// <returns>job Id of the submitted restore job</returns>
        private int SubmitRestoreItemsToScheduler(int commCellNo, CVGuiMsg.InsertPowerRstSearchPathReq prsItem, string userGUID, int restoreType)
        {
            return utils.GetDMSchedule(commCellNo).SubmitRestoreToScheduler(prsItem, userGUID, global::pelvevel.utils.WebUtilities.getBatchLimit(), restoreType);
        }

        /// <summary>
        ///     API to convert CVGui contract to DM2Web contract.
        /// </summary>
        /// <param name="request">start restore request object</param>
        private DM2WebDB.StartPowerRstSearchReq ConvertCvGuiObjectToDMSchedule(CVGuiDataContract.StartPowerRstSearchReq request)
        {
            return ConvertCvGuiObjectToDMSchedule(request, false, null);
        }

        /// <summary>
        ///     API to convert CVGui contract to DM2Web contract.
        /// </summary>
        /// <param name="request">start restore request object</param>
        private DM2WebDB.StartPowerRstSearchReq ConvertCvGuiObjectToDMSchedule(CVGuiDataContract.StartPowerRstSearchReq request,
          bool isFolderDownload, NameValueMaps additionalInput)
        {
            uint copyPrecedence = 0;
            DM2WebDB.StartPowerRstSearchReq dbObject = new DM2WebDB.StartPowerRstSearchReq();
            dbObject.appType = request.appType;
            dbObject.backupSetId = request.backupSetId;
            dbObject.destClientId = (uint)request.destClientId;
            dbObject.destPath = request.destPath;
            dbObject.extendedOpts = extendedOption;
            dbObject.netUserName = request.netUserName;
            dbObject.netUserPswd = request.netUserPswd;
            dbObject.searchId = (uint)request.searchId;
            dbObject.srcClientId = (uint)request.srcClientId;
            dbObject.userName = request.userName;

            if (isFolderDownload)
            {
                if (dbObject.restoreReq == null)
                {
                    dbObject.restoreReq = new DM2WebDB.StartRestoreReq();
                }
                dbObject.restoreReq.restoreDeletedFiles = request.restoreDeletedFiles;
            }
            if (106 == request.appType && (request.timeRange != null))
            {
                if (dbObject.restoreReq == null)
                {
                    dbObject.restoreReq = new DM2WebDB.StartRestoreReq();
                }
                dbObject.restoreReq.fromTime = request.timeRange.fromTime;
                dbObject.restoreReq.toTime = request.timeRange.toTime;
            }
            
            dbObject.DownloadOptions = new DM2ContentIndexingDataContract.DownloadOptions
            {
                zipEML = IsMacintoshPlatformDownloadReq(additionalInput),
            };

            if(IsCopyPrecedenceSet(additionalInput, ref copyPrecedence))
            {
                dbObject.CopyPrecedence = copyPrecedence;
            }

            return dbObject;
        }

        /// <summary>
        /// True when the first "DownloadOSType" entry has the value "Mac" in any letter case; a
        /// null map, an empty list or no such entry gives false.
        /// </summary>
        protected bool IsMacintoshPlatformDownloadReq(NameValueMaps additionalInput)
        {
            bool result = false;
            if (additionalInput?.nameValues?.Count > 0)
            {
                NameValueMap nv;
                if ((nv = additionalInput.nameValues.FirstOrDefault(nv2 => nv2.name.Equals(eOpenFileParams.DownloadOSType.ToString())))?.value.Equals("Mac", StringComparison.OrdinalIgnoreCase) ?? false)
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Looks for a "copyPrecedence" entry in any letter case that is marked as set and parses
        /// as uint. For example "2" gives true and 2, while "-1" or "abc" gives false. Any
        /// exception is logged and treated as not set.
        /// </summary>
        protected bool IsCopyPrecedenceSet(NameValueMaps additionalInput, ref uint copyPrecedence)
        {
            try
            {
                if (additionalInput?.nameValues?.Count > 0)
                {
                    NameValueMap copyPrecedenceNameValue = additionalInput.nameValues.FirstOrDefault(nv => String.Equals(nv.name, "copyPrecedence", StringComparison.CurrentCultureIgnoreCase));

                    if ((copyPrecedenceNameValue != null) && copyPrecedenceNameValue.isvalueSet && uint.TryParse(copyPrecedenceNameValue.value, out copyPrecedence))
                    {
                        return true;
                    }
                }
            }
            catch (Exception caught)
            {
                global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("IsCopyPrecedenceSet", 1, "Error in checking whether copy precedence is set in request.");
                global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().logException("IsCopyPrecedenceSet", caught);
            }

            return false;
        }

        /// <summary>
        /// Function to generate dictionary with the key as commcell and
        /// value as result items which belongs to that commcell.
        /// </summary>
        /// <param name="resItemList">List of items to be grouped.</param>
        /// <param name="restoreType"></param>
        /// <param name="forceAll">Flag to indicate whether restore should force overwrite. If true, then overwrite happens. If false, restore partially happens.</param>
        /// <returns></returns>
        private Dictionary<string, ResultItemData> GetCommCellSetData(AddRetrieveItemsReq resItemList, int restoreType, bool forceAll, int jobId)
        {
            string functionName = "Restore:GetCommCellSetData";
            Dictionary<string, ResultItemData> commCellSet = new Dictionary<string, ResultItemData>();

            CVGuiMsg.PowerRstSearchItem powerRestorePath = new CVGuiMsg.PowerRstSearchItem();

            // Archive file ids to skip, compared as strings against each item's aFileId.
            ArrayList skipRestoreArchFiles = global::pelvevel.utils.
                                WebUtilities.getListofArcFilesTobeSkipped();

            for (int i = 0; i < resItemList.listOfItems.resultItem.Count; i++)
            {
                bool addedToList = false;
                bool isCompletedRestore = false;
                bool isWBAApp = false;

                GResultItem input = resItemList.listOfItems.resultItem[i];
                isWBAApp = Utilities.isWBAAppType(input.appType);
                powerRestorePath = new CVGuiMsg.PowerRstSearchItem();
                // while restoring skip the files which has not been backed up.
                if (skipRestoreArchFiles != null)
                {
                    if (skipRestoreArchFiles.Contains(input.aFileId.ToString()))
                    {
                        isCompletedRestore = true;
                        global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 2, " Item Skipped. aFileId - [{0}], aFileOffset - [{1}], resultsetId - [{2}]", input.aFileId, input.aFileOffset, input.ResultItemID);
                        totalNumberOfItemsSkipped = totalNumberOfItemsSkipped + 1;
                    }
                }
                // Items without an archive file id are skipped too, except for live downloads,
                // appType 106 and edge drive folders.
                if (input.aFileId <= 0 && restoreType != 8 && restoreType != 9
                    && input.appType != 106 
                    && !utils.isEdgeDriveFolder(input))
                {
                    isCompletedRestore = true;
                }
                if (!isCompletedRestore)
                {
                    powerRestorePath.appId = input.appId;
                    powerRestorePath.appType = input.appType;
                    powerRestorePath.archiveFileId = (int)input.aFileId;
                    powerRestorePath.archiveFileOffset = input.aFileOffset;
                    powerRestorePath.ccId = 0;
                    powerRestorePath.ccNumber = input.commcellNo;
                    powerRestorePath.exchLinkName = "";
                    powerRestorePath.fileName = input.fileName;
                    powerRestorePath.searchPathId = 0;
                    powerRestorePath.documentId = input.documentId;
                    powerRestorePath.turboguid = input.turboGuid;

                    // Email items are identified by their link, while file system items use the
                    // full path as file name, except for type 1.
                    if (Utilities.isEmailTypeIDA(input.appType, input.dataType))
                    {
                        global::DM2ContentIndexingDataContract.GAppSpecificResult specific = input.appSpecific;
                        if ((specific != null) && (specific.eMail != null) && (specific.eMail.links != null))
                        {
                            powerRestorePath.exchLinkName = specific.eMail.links;
                        }
                    }
                    else if ((restoreType != 1) && Utilities.isFileSystemTypeIDA(input.appType))
                    {
                        powerRestorePath.fileName = input.filePath;
                    }

                    // The already-restored check applies only to types other than 1, 3, 4 and the
                    // custom-location category, and only for status 4 or 2 with the destination
                    // file still on disk.
                    switch (restoreType)
                    {
                        case 1:
                        case 4:
                            break;
                        default:
                            if ((restoreType != 3) && !RestoreUtilities.IsRestoreToCustomLocationCategory(restoreType))
                            {
                                if ((input.restoreStatus == 4) || (input.restoreStatus == 2))
                                {
                                    addedToList = ((input.metaData != null) && CVFile.Exists(input.metaData.destinationPath));
                                    if (addedToList)
                                    {
                                        totalNumberOfRestoredItems = totalNumberOfRestoredItems + 1;
                                    }
                                }
                            }
                            break;
                    }

                    // forceAll sends every item to the to-restore list again, even when its
                    // restored file exists.
                    if (forceAll)
                    {
                        addedToList = false;
                    }

                    // The key has the same form that addRestoreItems parses, "12" or "12_WBA".
                    string keyForDictionary = powerRestorePath.ccNumber.ToString();
                    if (isWBAApp)
                    {
                        keyForDictionary += "_WBA";
                    }

                    if (commCellSet.ContainsKey(keyForDictionary))
                    {
                        if (!addedToList)
                        {
                            commCellSet[keyForDictionary].PowerResultItemPathRequest.paths.Add(powerRestorePath);
                            commCellSet[keyForDictionary].ResultItems.resultItem.Add(input);
                        }
                        else
                        {
                            // A group created by a to-restore item has no restored list yet, so
                            // one is created the first time a restored item arrives.
                            if (commCellSet[keyForDictionary].PowerRestoredItemPathRequest == null)
                            {
                                CVGuiMsg.InsertPowerRstSearchPathReq restoredItems = new CVGuiMsg.InsertPowerRstSearchPathReq();
                                List<CVGuiMsg.PowerRstSearchItem> restoredPaths = new List<CVGuiMsg.PowerRstSearchItem>();
                                restoredItems.paths = restoredPaths;
                                commCellSet[keyForDictionary].PowerRestoredItemPathRequest = restoredItems;
                            }

                            commCellSet[keyForDictionary].PowerRestoredItemPathRequest.paths.Add(powerRestorePath);
                            if(commCellSet[keyForDictionary].ResultItems == null)
                            {
                                GResultItems completedItems = new GResultItems();
                                completedItems.resultItem = new List<GResultItem>();
                                commCellSet[keyForDictionary].ResultItems = completedItems;
                            }
                            commCellSet[keyForDictionary].ResultItems.resultItem.Add(input);
                        }
                    }
                    else
                    {
                        ResultItemData itemData = new ResultItemData();
                        GResultItems resultItems = new GResultItems();
                        resultItems.resultItem = new List<GResultItem>();
                        CVGuiMsg.InsertPowerRstSearchPathReq completeRestoreItems = null;

                        CVGuiMsg.InsertPowerRstSearchPathReq waitRestoreItems = new CVGuiMsg.InsertPowerRstSearchPathReq();
                        waitRestoreItems.paths = new List<CVGuiMsg.PowerRstSearchItem>();

                        if (addedToList)
                        {
                            completeRestoreItems = new CVGuiMsg.InsertPowerRstSearchPathReq();
                            completeRestoreItems.paths = new List<CVGuiMsg.PowerRstSearchItem>();
                        }

                        // The stored entry is looked up only when the group is created, so all
                        // later items of the group share the searchId chosen here.
                        DM2ContentIndexingDataContract.InsertPowerRstCommCellInfo InsertPowerRstCommCellInfo = GetCommCellInfo(resItemList.commCellInfoList,
                          powerRestorePath.ccNumber, powerRestorePath.appType);

                        // A positive jobId argument overrides any stored searchId; without one,
                        // the stored entry's searchId is used, or 0 when no entry matches.
                        if (jobId > 0)
                        {
                            waitRestoreItems.searchId = jobId;
                            if (completeRestoreItems != null)
                            {
                                if (addedToList)
                                {
                                    completeRestoreItems.searchId = jobId;
                                }
                            }

                            global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 2, "This is the info management job having jobid passed with value {0}", jobId.ToString());
                        }
                        else if ((InsertPowerRstCommCellInfo == null) || (InsertPowerRstCommCellInfo.searchId == 0))
                        {
                            waitRestoreItems.searchId = 0;
                            if (completeRestoreItems != null)
                            {
                                if (addedToList)
                                {
                                    completeRestoreItems.searchId = 0;
                                }
                            }
                            global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 2,
                               "CommCellInfoList doesn't contain search id for commcellno [{0}]. Assigning searchid as 0.",
                              powerRestorePath.ccNumber.ToString());
                        }
                        else
                        {
                            waitRestoreItems.searchId = InsertPowerRstCommCellInfo.searchId;
                            if (completeRestoreItems != null)
                            {
                                if (addedToList)
                                {
                                    completeRestoreItems.searchId = InsertPowerRstCommCellInfo.searchId;
                                }
                            }
                        }

                        if (!addedToList)
                        {
                            waitRestoreItems.paths.Add(powerRestorePath);
                        }
                        else
                        {
                            completeRestoreItems.paths.Add(powerRestorePath);
                            itemData.PowerRestoredItemPathRequest = completeRestoreItems;
                        }

                        resultItems.resultItem.Add(input);

                        // The to-restore list always exists, even empty, because addRestoreItems
                        // reads its paths count for every group.
                        itemData.PowerResultItemPathRequest = waitRestoreItems;
                        itemData.CommCellInfo = InsertPowerRstCommCellInfo;
                        itemData.ResultItems = resultItems;
                        if (isWBAApp)
                        {
                            commCellSet.Add(powerRestorePath.ccNumber.ToString() + "_WBA", itemData);
                        }
                        else
                        {
                            commCellSet.Add(powerRestorePath.ccNumber.ToString(), itemData);
                        }
                    }
                }
            }

            return commCellSet;
        }

        /// <summary>
        /// Returns the first entry whose commcell number matches and whose WBA or non-WBA kind
        /// matches the app type, or null when the list or its entries are absent or nothing
        /// matches.
        /// </summary>
        private DM2ContentIndexingDataContract.InsertPowerRstCommCellInfo GetCommCellInfo(DM2ContentIndexingDataContract.AddRetrieveItemsResp commCellInfoList, int commCellNo, int appType)
        {
            DM2ContentIndexingDataContract.InsertPowerRstCommCellInfo info = null;
            if (commCellInfoList == null || commCellInfoList.commCellInfo == null)
            {
                return info;
            }
            DM2ContentIndexingDataContract.RestoreAppType restoreAppType;
            if (Utilities.isWBAAppType(appType))
            {
                restoreAppType = DM2ContentIndexingDataContract.RestoreAppType.WBA;
            }
            else
            {
                restoreAppType = DM2ContentIndexingDataContract.RestoreAppType.NON_WBA;
            }

            foreach (DM2ContentIndexingDataContract.InsertPowerRstCommCellInfo item in commCellInfoList.commCellInfo)
            {
                if (item.commcellNo.Equals(commCellNo) && item.restoreAppType == restoreAppType)
                {
                    info = item;
                    break;
                }
            }
            return info;
        }

        /// <summary>
        ///     Fills the Power Restore information for direct submission
        ///     to the power restore module(SubmitToScheduler)
        /// </summary>
        /// <param name="startRstRequestData">Restore request data for a commcell</param>
        /// <param name="siteMode">Mode of the site from which the request was made</param>
        /// <returns>Submittable Structure</returns>
        private CVGuiDataContract.StartPowerRstSearchReq fillPowerRestoreData(StartPowerRestoreReqData startRstRequestData, DM2ContentIndexingDataContract.SiteMode siteMode)
        {
            DateTime dt;
            int destClientId = global::pelvevel.utils.WebUtilities.getDestinationClientID(false);
            if (destClientId <= 0)
            {
                global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("Restore:fillPowerRestoreData", 1, "ERROR=============RESTORE CANNOT PROCEED. DESTINATION CLIENT ID:[{0}] ", destClientId);
                return null;
            }
            // Restore to mailbox needs a positive inbox client id, which replaces the global
            // client as source and destination below.
            if (startRstRequestData.restoreType == 4 && startRstRequestData.restoreToInbox.clientId <= 0)
                {
                    global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("Restore:fillPowerRestoreData", 1, "ERROR=============RESTORE TO INBOX CANNOT PROCEED. DESTINATION CLIENT ID:[{0}] ", destClientId);
                    return null;
                }

            startRstRequestData.startPowerRequest.srcClientId = destClientId;
            startRstRequestData.startPowerRequest.destClientId = destClientId;
            // The default option value; the restore types listed below, cloud mode and type 5 each
            // replace it with their own fixed value.
            extendedOption = "0000000000000000000000000000000000000010010000000000";

            if ((startRstRequestData.restoreType == 2) || (startRstRequestData.restoreType == 1) ||
                (startRstRequestData.restoreType == 3) || (startRstRequestData.restoreType == 6) || (startRstRequestData.restoreType == 10) || (startRstRequestData.restoreType == 8) || (startRstRequestData.restoreType == 9) || (startRstRequestData.restoreType == 11))
            {
                extendedOption = "0000000000000000000000000000000000000010010100000000";
            }

            if (siteMode == DM2ContentIndexingDataContract.SiteMode.CLOUD)
            {
                extendedOption = "0000000000000000000000000000000000000010010000100000";

                if ((startRstRequestData.restoreType == 2) || (startRstRequestData.restoreType == 1) ||
                    (startRstRequestData.restoreType == 3) || (startRstRequestData.restoreType == 6) || (startRstRequestData.restoreType == 8) || (startRstRequestData.restoreType == 9) || (startRstRequestData.restoreType == 10) || (startRstRequestData.restoreType == 11))
                {

                    extendedOption = "0000000000000000000000000000000000000010010100100000";
                }

                // For type 5 in cloud mode, the field is set only when items remain to restore;
                // otherwise the request's own extendedOpts is set instead. Either way a parsable
                // expiration date is reduced to its date part in en-US format.
                if (!startRstRequestData.allItemsRestored && startRstRequestData.restoreType == 5)
                {
                    extendedOption = "0000000000000000000000000000000000000010010000110000";
                    if (!string.IsNullOrEmpty(startRstRequestData.startPowerRequest.LHJobExpirationDate) && DateTime.TryParse(startRstRequestData.startPowerRequest.LHJobExpirationDate, out dt))
                    {
                        // donot send the actual input. Prepare a modifier based on the input submitted
                        startRstRequestData.startPowerRequest.JobExpirationDate = dt.Date.ToString(
                          new CultureInfo("en-US"));
                    }
                }
                else if (startRstRequestData.restoreType == 5)
                {
                    startRstRequestData.startPowerRequest.extendedOpts = Convert.ToInt64("0000000000000000000000000000000000000010010000101000");
                    if (!string.IsNullOrEmpty(startRstRequestData.startPowerRequest.LHJobExpirationDate) && DateTime.TryParse(startRstRequestData.startPowerRequest.LHJobExpirationDate, out dt))
                    {
                        // donot send the actual input. Prepare a modifier based on the input submitted
                        startRstRequestData.startPowerRequest.JobExpirationDate = dt.Date.ToString(
                          new CultureInfo("en-US"));
                    }
                }
            }

            string username, password;
            if (RestoreUtilities.GetRemoteFolderAccessInfo(out username, out password))
            {
                startRstRequestData.startPowerRequest.netUserName = username;
                startRstRequestData.startPowerRequest.netUserPswd = password;
            }
            else
            {
                global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("Restore:fillPowerRestoreData", 2, "Network username and password are not available.");
            }

            // Any appType other than 90 and 106 is sent as 33.
            if (90 != startRstRequestData.startPowerRequest.appType &&
              106 != startRstRequestData.startPowerRequest.appType)
            {
                startRstRequestData.startPowerRequest.appType = 33;
            }

            if (startRstRequestData.restoreType == 4)
            {
                global::com.pelvevel.biz.legacy
                  .GlobalInitializer.getLogger().DebugLvl("Restore:fillPowerRestoreData", 5,
                        "RestoreToEmail appType from client is [{0}].",
                        startRstRequestData.startPowerRequest.appType.ToString());
                startRstRequestData.startPowerRequest.srcClientId = startRstRequestData.restoreToInbox.clientId;
                startRstRequestData.startPowerRequest.destClientId = startRstRequestData.restoreToInbox.clientId;
                if (startRstRequestData.restoreToInbox != null && startRstRequestData.startPowerRequest != null)
                {
                    dmInterface.IdmSecurity objUserDBWrapper = dmSecurity.instance();
                    GetBrowseIndexingPathResp browseIndexPathRestoreToEmailResp = null;

                    // For appType 90 the mailbox path comes from an EMAIL browse lookup and is
                    // prefixed with "\MB"; a missing alias gives 9513, and an empty path gives
                    // 9514.
                    if (90 == startRstRequestData.startPowerRequest.appType)
                    {
                        GetBrowseIndexingPathReq browseIndexPathRestoreToEmailReq = createBrowseIndexingPathReq(startRstRequestData, CIBrowseReqType.EMAIL);
                        if ((browseIndexPathRestoreToEmailReq != null) && (!string.IsNullOrEmpty(browseIndexPathRestoreToEmailReq.nsfFileOrGUID)))
                        {
                            browseIndexPathRestoreToEmailResp = objUserDBWrapper.getBrowseIndexingPath(browseIndexPathRestoreToEmailReq, string.Empty);

                            if ((browseIndexPathRestoreToEmailResp != null) && (!string.IsNullOrEmpty(browseIndexPathRestoreToEmailResp.contentIndexingPath)))
                            {
                                // Each "CV0X12" token in the returned path is replaced with the
                                // U+0012 character.
                                startRstRequestData.startPowerRequest.destPath = (browseIndexPathRestoreToEmailResp.contentIndexingPath).Replace("CV0X12", "\u0012");
                                // The below concatenated data is mandatory to get into references of EMAIL DB. 
                                startRstRequestData.startPowerRequest.destPath = string.Format(@"{0}{1}", "\\MB", startRstRequestData.startPowerRequest.destPath);
                                startRstRequestData.startPowerRequest.destClientId = browseIndexPathRestoreToEmailResp.ClientID;
                            }
                        }
                        else
                        {
                            AddErrorInfo(9513, "User cant not be found", "Restore:fillPowerRestoreData");
                            return null;
                        }

                        if (string.IsNullOrEmpty(startRstRequestData.startPowerRequest.destPath))
                        {
                            AddErrorInfo(9514, string.Format("Could not retrive info for the user [{0}] to perform LN restore to Mailbox operation", browseIndexPathRestoreToEmailReq.nsfFileOrGUID), "Restore:fillPowerRestoreData");
                            return null;
                        }
                    }
                    else
                    {
                        // Other mailbox items are sent as appType 54 and looked up by the user's
                        // octet-format guid; the path gets "\Recovered Items" appended, and an
                        // empty path gives 9515.
                        startRstRequestData.startPowerRequest.appType = 54;
                        GetBrowseIndexingPathReq browseIndexPathRestoreToEmailReq = createBrowseIndexingPathReq(startRstRequestData, CIBrowseReqType.NON_LN);

                        if ((browseIndexPathRestoreToEmailReq != null) && (!string.IsNullOrEmpty(browseIndexPathRestoreToEmailReq.nsfFileOrGUID)))
                        {
                            string userExchFormatGuid = Utilities.GetExchangeFormatGuid(startRstRequestData.userGUID);
                            browseIndexPathRestoreToEmailResp = objUserDBWrapper.getBrowseIndexingPath(browseIndexPathRestoreToEmailReq, userExchFormatGuid);

                            if ((browseIndexPathRestoreToEmailResp != null) && (!string.IsNullOrEmpty(browseIndexPathRestoreToEmailResp.contentIndexingPath)))
                            {
                                startRstRequestData.startPowerRequest.destPath = (browseIndexPathRestoreToEmailResp.contentIndexingPath).Replace("CV0X12", "\u0012");
                                // The below concatenated data is mandatory to get into references of CVEMAIL folder first. 
                                startRstRequestData.startPowerRequest.destPath = string.Format(@"{0}{1}", startRstRequestData.startPowerRequest.destPath, "\\Recovered Items");
                                startRstRequestData.startPowerRequest.destClientId = browseIndexPathRestoreToEmailResp.ClientID;
                            }
                        }
                        else
                        {
                            AddErrorInfo(9513, "User cant not be found", "Restore:fillPowerRestoreData");
                            return null;
                        }

                        if (string.IsNullOrEmpty(startRstRequestData.startPowerRequest.destPath))
                        {
                            AddErrorInfo(9515, string.Format("Could not retrive info for the user [{0}] to perform Exchange restore to Mailbox operation", browseIndexPathRestoreToEmailReq.nsfFileOrGUID), "Restore:fillPowerRestoreData");
                            return null;
                        }
                    }
                    global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("Restore:fillPowerRestoreData", 5, "Email restore Path:[{0}]", startRstRequestData.startPowerRequest.destPath);
                }
                else
                {
                    global::com.pelvevel.biz.legacy
                      .GlobalInitializer.getLogger().DebugLvl("Restore:fillPowerRestoreData", 1,
                            "ERROR=============RestoreToEmail Object is null. ");
                    return null;
                }
            }
            else
            {
                // The folder is the configured restore folder plus the user guid, or "CV_" plus a
                // new guid when the user guid holds characters a folder name cannot contain, or
                // the bare folder when the guid is null.
                string path = dmConf.getRestoreFolderPath();
                // The directory path is dependent on the user guid. If the operating user is not null, concantenate the information
                if (!string.IsNullOrEmpty(path))
                {
                    if (startRstRequestData.userGUID != null)
                    {
                        if (dmConf.containsInvalidCharacterForFolderCreation(startRstRequestData.userGUID))
                        {
                            string guid = Guid.NewGuid().ToString();
                            startRstRequestData.startPowerRequest.destPath = path + Path.DirectorySeparatorChar + "CV_" + guid;
                            global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl("Restore:fillPowerRestoreData", 1, "Replacing the destination path for User:[{0}] with {1} as it contains invalid characters", startRstRequestData.userGUID, guid);
                        }
                        else
                        {
                            startRstRequestData.startPowerRequest.destPath = path + Path.DirectorySeparatorChar + startRstRequestData.userGUID;
                        }
                    }
                    else
                    {
                        startRstRequestData.startPowerRequest.destPath = path;
                    }
                }
                else
                {
                    global::com.pelvevel.biz.legacy
                      .GlobalInitializer.getLogger().DebugLvl("Restore:fillPowerRestoreData", 1,
                            "DM2Cache dir is null in the registry. Cannot continue restore.");
                    return null;
                }
                global::com.pelvevel.biz.legacy
                  .GlobalInitializer.getLogger().DebugLvl("Restore:fillPowerRestoreData", 5, "The destination path set to:[{0}]", startRstRequestData.startPowerRequest.destPath);
            }

            // Type 1 paths get the "PST:" prefix and type 3 paths "NSF:", after the folder has
            // been resolved.
            if (startRstRequestData.restoreType == 1)
            {
                startRstRequestData.startPowerRequest.destPath = "PST:" + startRstRequestData.startPowerRequest.destPath;
            }
            else if (startRstRequestData.restoreType == 3)
            {
                startRstRequestData.startPowerRequest.destPath = "NSF:" + startRstRequestData.startPowerRequest.destPath;
            }

            return startRstRequestData.startPowerRequest;
        }

        /// <summary>
        /// Returns null for the LN type or when there is no user guid. For EMAIL it resolves the
        /// inbox client's name and reads the user's alias from the cache; when the client is not
        /// found, the request returns with an empty nsfFileOrGUID, which the caller reports as
        /// 9513. For NON_LN it uses the octet-format guid.
        /// </summary>
        private GetBrowseIndexingPathReq createBrowseIndexingPathReq(StartPowerRestoreReqData startRstRequestData, CIBrowseReqType browseReqType)
        {
            string functionName = "Restore:createBrowseIndexingPathReq";

            GetBrowseIndexingPathReq searchIndex = null;
            
            if ((browseReqType != CIBrowseReqType.LN) &&  (startRstRequestData != null) && (!string.IsNullOrEmpty(startRstRequestData.userGUID)))
            {
                searchIndex = new GetBrowseIndexingPathReq();
                if ((browseReqType == CIBrowseReqType.EMAIL) && (startRstRequestData.restoreToInbox != null))
                {
                    
                    searchIndex.BrowseReqType = CIBrowseReqType.EMAIL;
                    string clientName = string.Empty;
                    int clientId = startRstRequestData.restoreToInbox.clientId;
                    dmClient DMclientDataStoreWrapper = new dmClient();
                    if (DMclientDataStoreWrapper.GetClient(ref clientName, ref clientId))
                    {
                        searchIndex.clientName = clientName;
                    }
                    else
                    {
                        global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 2, "Client Id Could not be found");
                        return searchIndex;
                    }

                    DM2ContentIndexingMsg.UserInfo userInfo = (DM2ContentIndexingMsg.UserInfo)CacheImpl.Get(string.Format("USERINFO_OBJECT_FOR_{0}", startRstRequestData.userGUID), CacheImpl.CacheEntity.USERINFO);
                    searchIndex.nsfFileOrGUID = (userInfo != null) ? userInfo.aliasName : string.Empty;
                }
                else if (browseReqType == CIBrowseReqType.NON_LN)
                {
                    searchIndex.BrowseReqType = CIBrowseReqType.NON_LN;
                    searchIndex.nsfFileOrGUID = ((!string.IsNullOrEmpty(startRstRequestData.userGUID)) ? Utilities.GetOctetFormatGuid(startRstRequestData.userGUID) : string.Empty);
                }
            }

            return searchIndex;
        }

        /// <summary>
        ///     Gets the non restored items by container id.
        /// </summary>
        /// <param name="containerId">The container id.</param>
        /// <returns></returns>
        private GResultItems GetNonRestoredItemsByContainerID(string containerId)
        {
            DataTable dataTable = dmRestoreBinItem.instance().SelectNonRestoredItemsByContainerId(containerId);
            GResultItems resultItems = null;
            if (dataTable.Rows.Count > 0)
            {
                resultItems = new GResultItems();
                resultItems.resultItem = new List<GResultItem>();

                foreach (DataRow row in dataTable.Rows)
                {
                    GResultItem item =
                      (GResultItem)
                      XMLDecoder.ReadXml(row[dmResultSet.Columns.resultItem.ToString()].ToString(), null,
                                          "DM2ContentIndexingDataContract", XmlUtil.GetDataContractAssemblyName());

                    if (item != null)
                    {
                        resultItems.resultItem.Add(item);
                    }
                }
            }

            return resultItems;
        }

        /// <summary>
        ///     This method adds the given result items to a specified review set. If review set is not specified
        ///     this method creates a default review set for the user and uses it.
        /// </summary>
        /// <param name="userGUID">Guid of the user that is trying to perform this operation</param>
        /// <param name="reviewSetID">ID of the target review set</param>
        /// <param name="items">List of items to be added to the target review set</param>
        /// <returns>Error structure representing status</returns>
        internal DM2ContentIndexingDataContract.GenericResp addItemsToReviewSet(string userGUID, string reviewSetID, GResultItems items, Container orgContainer, Container container, bool isCompliancePolicy, bool addToIndex, int jobid)
        {
            global::com.pelvevel.biz.container.ContainerManagement mgmtDocs = new global::com.pelvevel.biz.container.ContainerManagement();
            ContainerItemOpearationReq containerItemOperationReq = new ContainerItemOpearationReq();
            containerItemOperationReq.jobId = jobid;

            // If user didnt specify review set, then create a default one
            if (string.IsNullOrEmpty(reviewSetID) && userGUID != null)
            {
                container = utils.GetDefaultReviewSet(userGUID, -1, addToIndex);
            }

            containerItemOperationReq.resultItems = new GResultItems();
            containerItemOperationReq.resultItems.resultItem = new List<GResultItem>();

            containerItemOperationReq.resultItems = items;
            containerItemOperationReq.userInfo = new UserInfo();
            containerItemOperationReq.userInfo.userGuid = userGUID;
            containerItemOperationReq.container = container;
            containerItemOperationReq.orgContainer = orgContainer;
            containerItemOperationReq.operationType = ContainerItemOpType.CONTAINER_ITEM_ADD;
            containerItemOperationReq.isCompliancePolicy = isCompliancePolicy;
            return mgmtDocs.PerformContainerItemOperation(containerItemOperationReq, eventOperation, addToIndex);
        }

        /// <summary>
        ///     This method adds the error message to the errInfolist and prints the same in DEBUG mode
        /// </summary>
        /// <param name="errCode">Code for the error</param>
        /// <param name="errMessage">Error message to be added</param>
        private void AddErrorInfo(int errCode, string errMessage, string functionName)
        {
            ErrorInfo err = new ErrorInfo();
            err.errorCode = (uint)errCode;
            err.errorString = errMessage;
            errInfoList.Add(err);
            global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 1, errMessage);
        }

        private void AddError(int errCode, string errMessage, string functionName)
        {
            Error err = new Error();
            err.errorCode = errCode;
            err.errLogMessage = errMessage;
            errList.Add(err);
            global::com.pelvevel.biz.legacy.GlobalInitializer.getLogger().DebugLvl(functionName, 1, errMessage);
        }

        /// <summary>
        /// Status values 4 and 2 are the same ones GetCommCellSetData checks before it treats an
        /// item as already restored.
        /// </summary>
        public static bool isRestored(int restoreStatus)
        {
            return (restoreStatus == 4) || (restoreStatus == 2);
        }
    }
}
