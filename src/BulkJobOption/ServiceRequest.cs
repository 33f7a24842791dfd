/*
 * Runs one bulk compliance job step. SubmitOperation takes a ComplianceDirector request and a job
 * id, and Validate checks the mandatory inputs and copies the selected steps and options into
 * fields. The chosen step then does one of three things: it adds search or review set items to a
 * legal hold, adds search results to a review set, or submits a restore of the items. Each worker
 * created along the way (RestoreAll, ReviewSet or LegalHold) has its EnableQuitFlag stored in
 * delgSetQuitFlag, so an outside caller can ask the running work to stop. Results come back
 * through the boolean return and through public state read afterwards: Errors, searchHits,
 * considerStatusAsJob, RetryPreferred and errorString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using DM2WebLib;
using DM2WebLib.Utils;

using DM2WebDB;

using com.pelvevel.biz.common;
using com.pelvevel.biz.restore;
using com.pelvevel.biz.container.type;
using com.pelvevel.biz.legalhold;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.restore.type;
using service = com.pelvevel.biz.model.request.service;


namespace com.pelvevel.biz.BulkJobOption
{
    /// <summary>
    /// Holds the state of one submission. The private operation methods read fields set by
    /// SubmitOperation and Validate, so they rely on SubmitOperation having run Validate first.
    /// </summary>
    public class ServiceRequest
    {
        //input parameters
        private DM2ContentIndexingDataContract.ComplianceDirector compDir;

        //instance parameters specific to operation
        private DM2ContentIndexingDataContract.ComplianceOptions options;

        /// <summary>
        /// Set only by Validate from compDir.complianceSteps; which flags are true decides the
        /// branch SubmitOperation takes.
        /// </summary>
        private DM2ContentIndexingDataContract.ComplianceSelection complianceSteps;

        /// <summary>
        /// Passed on to the workers and their requests, and used as the log context.
        /// </summary>
        private int jobId;

        /// <summary>
        /// Set to true only when adding items to a review set returns the single error code 4516;
        /// this class never resets it.
        /// </summary>
        public bool RetryPreferred { get; set; }

        private List<DM2ContentIndexingDataContract.Error> errList;

        /// <summary>
        /// Starts as the empty list from the constructor and is replaced only by the error list of
        /// the add-to-review-set response, so for other operations it stays empty.
        /// </summary>
        public List<DM2ContentIndexingDataContract.Error> Errors
        {
            get
            {
                return errList;
            }
        }

        /// <summary>
        /// When any of these codes appears in a failed restore response, considerStatusAsJob
        /// becomes true and the whole job is reported as failed.
        /// </summary>
        private List<int> errorCodeToMakeCompleteJobFailed;

        private bool VERBOSE = GlobalInitializer.getLogger().GetLogLevel() >= 5;

        //backStop references
        public DelegateSetQuitFlag delgSetQuitFlag;

        /// <summary>
        /// When true, the job manager is to treat this outcome as the completion or failure of the
        /// whole job rather than of the phase. It is set after any add-to-review-set attempt, on
        /// restore error 9502, or when a restore error matches errorCodeToMakeCompleteJobFailed.
        /// </summary>
        public bool considerStatusAsJob;

        /// <summary>
        /// Hit count copied from the worker after a successful run, and after review set error
        /// 4516; it stays 0 when the operation stops earlier.
        /// </summary>
        public long searchHits;
        /// <summary>
        /// Signature of the workers' EnableQuitFlag methods that are stored in delgSetQuitFlag.
        /// </summary>
        public delegate void DelegateSetQuitFlag();

        /// <summary>
        /// Holds the message of an exception caught by SubmitOperation; exceptions caught inside
        /// the operation methods are only logged and leave it empty.
        /// </summary>
        public string errorString = string.Empty;

        /// <summary>
        /// Starts with an empty error list, so Errors is not null before any operation runs.
        /// </summary>
        public ServiceRequest() {
            errList = new List<DM2ContentIndexingDataContract.Error>();
            errorCodeToMakeCompleteJobFailed = new List<int>()
            {
                9512,
                9511,
                9509,
                9516,
                9535,
            };
        }

        /// <summary>
        /// Returns true only when the selected operation reports success; validation failures and
        /// exceptions yield false, and an exception's message is kept in errorString.
        /// </summary>
        public bool  SubmitOperation(DM2ContentIndexingDataContract.ComplianceDirector compDirReq, int jobId)
        {
            bool retVal = false;
            string methodName = "ServiceRequest:SubmitOperation";
            try
            {
                GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)this.jobId,
                    "Request --> ComplianceDirector Request [{0}], jobId  [{1}]", utils.EncodeWrapper(compDirReq), jobId);

                // compDir and jobId must be set before Validate, which reads both.
                compDir = compDirReq;
                
                this.jobId = jobId;
                

                if (Validate())
                {
                    // Legal hold and reference copy are checked first, so a restoreToResultSet
                    // selection alongside them is not acted on. Both hold flags share
                    // doOperAddItemsToLH.
                    if (complianceSteps.legalHold || complianceSteps.referenceCopy)
                    {
                        GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)this.jobId, " {0} option is selected", (!complianceSteps.legalHold ? " Reference Copy " : " Legalhold "));
                        retVal = doOperAddItemsToLH();
                    }
                    else if (complianceSteps.restoreToResultSet)
                    {
                        GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)this.jobId, " restoreToResultSet option is selected");
                        retVal = doOperRestoreToResultSet();
                    }
                    else if (complianceSteps.moss)
                    {
                        GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)this.jobId, " Submit to ERM option is selected");
                    }
                    else if (complianceSteps.tag)
                    {
                        GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)this.jobId, " Tag option is selected");
                    }
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)this.jobId, " Validation failed..");
                }
            }
            catch (System.Exception ex)
            {
                this.errorString = ex.Message;
                GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)this.jobId, ex.Message);
                GlobalInitializer.getLogger().logException(methodName, ex);
            }

            GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)this.jobId, " Submit operation returned [{0}] ", retVal);

            return retVal;
        }

        /// <summary>
        /// Fails when the director, its steps or its options are missing, when the user id is
        /// blank, or when none of the five operation flags is set; the search flag alone does not
        /// count. On success it stores steps and options in the fields the operation methods read.
        /// </summary>
        private bool Validate()
        {
            string methodName = "ServiceRequest:Validate";

            if (compDir == null || compDir.complianceSteps == null || compDir.options == null || string.IsNullOrWhiteSpace(compDir.userId))
            {
                GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)jobId, "Mandatory inputs are not provided.");
                return false;
            }

            // These assignments happen only after the null checks, so later methods can
            // dereference complianceSteps and options.
            complianceSteps = compDir.complianceSteps;
            options= compDir.options;

            if (!complianceSteps.legalHold && !complianceSteps.moss && !complianceSteps.tag && !complianceSteps.restoreToResultSet && !complianceSteps.referenceCopy)
            {
                GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)jobId, " No compliance steps are selected for the operation..");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Takes one of two paths. When the restore flags enable adding items to a review set it
        /// calls invokeAddItemsToRS; otherwise it submits a restore through invokeRestoreAllCall.
        /// Both paths first need valid restore flags and, when a download type is enabled, a valid
        /// download container the user can edit.
        /// </summary>
        private bool doOperRestoreToResultSet()
        {
            string methodName = "ServiceRequest:doOperRestoreToResultSet";

            bool retVal = false;
            try
            {
                
                DM2ContentIndexingDataContract.RestoreToResultSet restoreToResultSet = options.restoreToResultSet;
                if (!complianceSteps.restoreToResultSet)
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)jobId, " restoreToResultSet operation is not enabled "); // error
                }
                else if (!Helper.isValidRestoreFlags(compDir.restoreFlags))
                {
                    // Restore flags must pass Helper.isValidRestoreFlags before any container or
                    // service work is done.
                    GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)jobId, " Invalid Restore Flag. RestoreFlag : [{0}] ", compDir.restoreFlags);
                }
                else if(!isValidDownloadContainer())
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)jobId, " Download Container validation failed.");
                }
                else if (Helper.isAddItemsToRSEnabled(compDir.restoreFlags))
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)jobId, " Add items to review set is set.");
                    // Passed by ref so the callee can replace it with the service's response; that
                    // response's error list then becomes Errors.
                    DM2ContentIndexingDataContract.GenericResp genResp = new DM2ContentIndexingDataContract.GenericResp();
                    if (invokeAddItemsToRS(ref genResp))
                    {
                        retVal = true;
                        GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)jobId, " Add items to Review Set completed...");
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)jobId, " Failed to Add items to Review Set...");
                    }
                    this.errList = genResp.errList;
                    // Set whether the add succeeded or failed, so this path always reports a
                    // job-level status.
                    this.considerStatusAsJob = true;
                    GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)jobId, " Setting Consider status as Job is enabled, Jobmanager will be intimated as job completed instead of phase complete");
                }
                else
                {
                    // A null response means no request context could be chosen or restoreAll
                    // returned null; either way it is treated as a failed submission.
                    CVGuiDataContract.StartPowerRestoreResp startPowerRestoreResp = invokeRestoreAllCall();
                    bool isSubmissionFailed = true;
                    if (startPowerRestoreResp != null)
                    {
                        isSubmissionFailed = false;
                        // restore job not submitted.. and no errors also found in the response.
                        if (startPowerRestoreResp.errList != null && startPowerRestoreResp.errList.Count > 0)
                        {
                            // Only the first error is compared with 9502. When it matches, the
                            // restore counts as submitted even though errors were returned.
                            if (startPowerRestoreResp.errList[0].errorCode == 9502u)
                            {
                                isSubmissionFailed = false;
                                this.considerStatusAsJob = true;
                                GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)jobId, " Setting Consider status as Job is enabled, Jobmanager will be intimated as job completed instead of phase complete");
                            }
                            else
                            {
                                isSubmissionFailed = true;
                                // For example, an error list holding 9511 sets considerStatusAsJob
                                // so the job is reported as failed. A list whose codes are all
                                // outside errorCodeToMakeCompleteJobFailed leaves it false, and
                                // only the phase fails.
                                this.considerStatusAsJob = startPowerRestoreResp.errList.Exists(item => errorCodeToMakeCompleteJobFailed.Contains((int)item.errorCode));
                                if (this.considerStatusAsJob)
                                {
                                    GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)jobId, " Jobmanager will be intimated as job failed instead of phase failed");
                                }
                            }
                        }
                    }
                    // A non-null response with a null or empty error list arrives here as a
                    // success.
                    if (isSubmissionFailed)
                    {
                        GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)jobId, " Restore submission failed");
                    }
                    else 
                    {
                        GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)jobId, " Restore submission succeeded. ");
                        retVal = true;
                    }
                }

            }
            catch (System.Exception ex)
            {
                // Exceptions are only logged; retVal stays false and errorString is not set.
                GlobalInitializer.getLogger().logException(methodName, ex);
            }
            GlobalInitializer.getLogger().DebugLvl(methodName, 1, " Restore/Add to ReviewSet operation returned [{0}] ", retVal);
            return retVal;
        }

        /// <summary>
        /// Requires restoreToResultSet with a non-blank containerGuid. With
        /// checkDownloadContDetails it also requires isValidDownloadContainer to pass.
        /// </summary>
        private bool ValidateContainer(bool checkDownloadContDetails)
        {
            bool retVal = false;
            string methodName = "ValidateContainer()";

            if (options == null|| options.restoreToResultSet == null || string.IsNullOrWhiteSpace(options.restoreToResultSet.containerGuid))
            {
                GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)jobId, " Container details not provided");
            }
            else
            {
                retVal = true;
                if (checkDownloadContDetails)
                {
                    retVal = isValidDownloadContainer();
                }
            }
            return retVal;
        }
        /// <summary>
        /// Returns true without checks when the restore flags do not enable a download type.
        /// Otherwise it needs a positive downloadContainerId, a non-blank download container guid
        /// or description, and Edit access for the user on that download set. For example, id 7
        /// with only a description goes on to the access check, while id 0 fails at once.
        /// </summary>
        private bool isValidDownloadContainer()
        {
            bool retVal = true;
            string methodName = "isValidDownloadContainer";
            if (Helper.isDownloadTypeEnabled(compDir.restoreFlags))
            {
                DownLoadSet downloadSet = new DownLoadSet();
                retVal = false;
                if (options.restoreToResultSet.downloadContainerId <= 0 || (string.IsNullOrWhiteSpace(options.restoreToResultSet.downloadContainerGuid) && string.IsNullOrWhiteSpace(options.restoreToResultSet.downLoadDesc)))
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)jobId, " No valid download container details provided");
                }
                else if (!downloadSet.CheckForDownLoadAccess(compDir.userId, options.restoreToResultSet.downloadContainerId, DM2WebDB.dmContainer.Container_Access.C_FP_CONTAINER_EDIT))
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)jobId, "User does not have Edit privilege on the download set");
                }
                else
                {
                    retVal = true;
                }
            }
            return retVal;
        }

        
        /// <summary>
        /// Builds a RestoreAllReq and runs RestoreAll. The context is chosen in priority order: the
        /// search tab when the search step is set and a search request is present, then the
        /// download set when the export page flag is set, then the review set container when its
        /// guid is present. If none applies, it returns null without calling the service.
        /// </summary>
        private CVGuiDataContract.StartPowerRestoreResp invokeRestoreAllCall()
        {
            string methodName = "invokeRestoreAllCall";
            CVGuiDataContract.StartPowerRestoreResp retVal = null;
            DM2ContentIndexingDataContract.RestoreAllReq restoreReq = new DM2ContentIndexingDataContract.RestoreAllReq();

            DM2ContentIndexingDataContract.RestoreToResultSet resReq = options.restoreToResultSet;
            


            // populating search request 
            DM2ContentIndexingDataContract.CVSearchReq searchReq = (options.searchRequest == null || options.searchRequest.searchReq90 == null) ? null : options.searchRequest.searchReq90;
            // A search request is ignored unless complianceSteps.search is also set.
            if (complianceSteps.search && searchReq != null)
            {
                GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)jobId, " Request is from search page "); 
                // The search request is converted to a string; the review set and legal hold paths
                // use the same conversion.
                restoreReq.searchRequest = Helper.getSearchReqStr(searchReq);
                restoreReq.eContext = DM2ContentIndexingDataContract.ERetrieveAllContext.C_SEARCH_TAB;
            }
            // populating search request  END
            else if (Helper.isExportPageContext(compDir.restoreFlags))
            {
                //Export: Download set
                GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)jobId, " Request is from export set page ");
                restoreReq.eContext = DM2ContentIndexingDataContract.ERetrieveAllContext.C_DOWNLOAD_SET;
            }
            else if (ValidateContainer(false))  // Add container page context only when search request is unavailable
            {
                GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)jobId, " Request is from review set page ");
                restoreReq.eContext = DM2ContentIndexingDataContract.ERetrieveAllContext.C_CONTAINER;
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)jobId, " Invalid request. Since it dint satisfy both search page and review set page");
                return retVal;
            }
            restoreReq.userInfo = new DM2ContentIndexingDataContract.UserInfo();
            restoreReq.userInfo.userGuid = compDir.userId;
            // The restore type and the user come from the director in every context, while the
            // container details below depend on restoreToResultSet being present.
            restoreReq.restoreType = Helper.getRestoreType(compDir.restoreFlags);
            if (resReq != null)
            {
                restoreReq.downLoadDesc = resReq.downLoadDesc;
                restoreReq.container = new DM2ContentIndexingDataContract.Container();
                restoreReq.container.containerName = resReq.resultsetName;
                restoreReq.container.containerGuid = resReq.containerGuid;
                // The numeric container id is looked up from the guid rather than taken from the
                // request.
                restoreReq.container.containerId = new dmContainer().GetContainerId(resReq.containerGuid);
                restoreReq.container.containerType = DM2ContentIndexingDataContract.DM2EntityType.Webconsole_SP_FC_ContainerCompliance;
                // For an export set, the request carries the source download id and an empty
                // container name instead of the review set name.
                if (restoreReq.eContext == DM2ContentIndexingDataContract.ERetrieveAllContext.C_DOWNLOAD_SET)
                {
                    restoreReq.srcDownLoadID = resReq.sourceDownloadId;
                    restoreReq.container.containerName = string.Empty;
                }
                restoreReq.downloadContainer = new DM2ContentIndexingDataContract.Container();
                restoreReq.downloadContainer.containerGuid = resReq.downloadContainerGuid;
                restoreReq.downloadContainer.containerId = resReq.downloadContainerId;
                restoreReq.downloadContainer.containerType = DM2ContentIndexingDataContract.DM2EntityType.DownLoadSet_file;
                restoreReq.filter = resReq.filter;
                restoreReq.options = compDir.options.downloadOptions;
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)jobId, " RestoreToResultSet object is null. so not populating the container details.");
            }
            RestoreAll restoreAll = new RestoreAll();
            // Stored before restoreAll runs, so a quit request issued during the call reaches this
            // RestoreAll instance.
            this.delgSetQuitFlag = restoreAll.EnableQuitFlag;
            
            restoreAll.isBulkJobOperation = true;
            // Jira:EBR-2819: isAlwaysRetrieveAll flag is set to false
            // For Bulkjobs, don't allow client & fetchcount checks

            retVal = restoreAll.restoreAll(restoreReq,false, false, this.jobId, compDir.eventOper);
            // Read after the call returns, whatever the response was.
            this.searchHits = restoreAll.GetSearchHits();

            return retVal;
        }
       
        /// <summary>
        /// Adds the items matched by the search request to the review set named in
        /// restoreToResultSet. Returns false when the search request or container guid is missing,
        /// when the cached container is not found, or on an exception. After the service call, resp
        /// is never null, because a null reply is replaced with an empty response the caller can
        /// read.
        /// </summary>
        private bool invokeAddItemsToRS(ref DM2ContentIndexingDataContract.GenericResp resp)
        {
            bool retVal = false;

            string methodName = "invokeAddItemsToRS";

            try
            {
                DM2ContentIndexingDataContract.CVSearchReq searchReq = (options.searchRequest == null || options.searchRequest.searchReq90 == null) ? null : options.searchRequest.searchReq90;
                if (searchReq == null)
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)jobId, " Search request is not provided.");
                    return retVal;
                }

                if (!ValidateContainer(false))
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)jobId, " Container details not provided. ");
                    return retVal;
                }
                ReviewSet set = new ReviewSet();
                DM2ContentIndexingDataContract.ContainerItemOpearationReq req = new DM2ContentIndexingDataContract.ContainerItemOpearationReq();

                set.eventOperation = compDir.eventOper;

                req.container = new DM2ContentIndexingDataContract.Container();
                // A null from the container cache is taken to mean the review set no longer
                // exists, and the method stops before calling the service.
                DM2ContentIndexingMsg.Container container = new dmContainer().GetCachedContainer(options.restoreToResultSet.containerGuid);
                req.container.containerName = options.restoreToResultSet.resultsetName;
                req.container.containerGuid = options.restoreToResultSet.containerGuid;
                // Here containerId comes straight from the request, unlike the restore path, which
                // looks it up from the guid.
                req.container.containerId = options.restoreToResultSet.containerId;
                if (container == null)
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)jobId,
                            "Cannot continue because review Set [{0}] seems to be deleted for which job is running.", options.restoreToResultSet.resultsetName);
                    return retVal;
                }
                req.container.attribute = container.attribute;
                req.searchRequest = Helper.getSearchReqStr(searchReq);
                req.jobId = jobId;
                req.operationType = DM2ContentIndexingDataContract.ContainerItemOpType.AddItem;
                // Stored before AddITems, so a quit request during the add reaches this ReviewSet.
                this.delgSetQuitFlag = set.EnableQuitFlag;
                req.userInfo = new DM2ContentIndexingDataContract.UserInfo();
                req.userInfo.userGuid = compDir.userId;
                resp = set.AddITems(req);
                if (resp == null)
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)jobId, " Received response is null, expecting any error. Returning false");
                    resp = new DM2ContentIndexingDataContract.GenericResp();
                }
                else if (resp.errList != null && resp.errList.Count > 0)
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)jobId, " Received response with error. Response : [{0}] ", utils.EncodeWrapper(resp));
                    // Only a single error is interpreted: 4515 counts as success, and 4516 as
                    // failure with RetryPreferred set. Any other single code, or two or more
                    // errors, gives false.
                    if (resp.errList.Count == 1)
                    {
                        if (resp.errList[0].errorCode == 4515)
                        {
                            retVal = true;
                            this.searchHits = set.GetSearchHits();
                        }
                        if (resp.errList[0].errorCode == 4516)
                        {
                            retVal = false;
                            this.RetryPreferred = true;
                            this.searchHits = set.GetSearchHits();
                        }
                    }
                }
                else
                {
                    // A response with no errors at all is a success.
                    retVal = true;
                    this.searchHits = set.GetSearchHits();
                }
            }
            catch (System.Exception ex)
            {
                GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)jobId, ex.Message);
                GlobalInitializer.getLogger().logException(methodName, ex);
            }

            return retVal;
        }
       
        private bool isErrorListExists()
        {
            if (errList != null && errList.Count > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Adds items to the legal hold named in options.legalHold; both legal hold and reference
        /// copy use this method. The hold, looked up by its name and the user, must resolve to a
        /// container whose hold has a non-blank name and id. The items come from the review set in
        /// restoreToResultSet, from the search request, or from both.
        /// </summary>
        private bool doOperAddItemsToLH()
        {
            bool retVal = false;
            string methodName = "ServiceRequest:doOperAddItemsToLH";

            try
            {
                if (!complianceSteps.legalHold && !complianceSteps.referenceCopy)
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)jobId, " Legalhold operation is not enabled "); // error
                }
                else
                {
                    LegalHoldImpl lh = new LegalHoldImpl();
                   

                    // A missing options.legalHold or a blank name gives an empty name, which skips
                    // the lookup and fails the check below.
                    string legalHoldName = options == null || options.legalHold == null || string.IsNullOrWhiteSpace(options.legalHold.legalHoldName) ? string.Empty : options.legalHold.legalHoldName;

                    DM2ContentIndexingDataContract.Container legalholdObj = null;
                    DM2ContentIndexingDataContract.RestoreToResultSet resultSet = options.restoreToResultSet;
                    // A review set source is recognised only by a non-blank containerGuid.
                    bool isFromReviewSetContext = resultSet != null &&  !string.IsNullOrWhiteSpace(resultSet.containerGuid);

                    if (!string.IsNullOrWhiteSpace(legalHoldName))
                    {
                        legalholdObj = lh.getLegalHold(legalHoldName, compDir.userId);
                    }

                    if (legalholdObj == null || legalholdObj.legalHold == null || string.IsNullOrWhiteSpace(legalholdObj.legalHold.name) || string.IsNullOrWhiteSpace(legalholdObj.legalHold.id))
                    {
                        GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)jobId, " Input legalhold doesnot exists or  couldnot be retrieved. Input legalholdName :[{0}], userGuid : [{1}]", legalHoldName, compDir.userId);
                    }
                    else if (!isFromReviewSetContext && options.searchRequest == null)
                    {
                        GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)jobId, " Request doesnt have valid source, both search request and reviewset id are empty");
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)jobId, " Legalhold name : [{0}]", legalHoldName);

                        LegalHold legalHold = new LegalHold();
                        DM2ContentIndexingDataContract.ContainerItemOpearationReq req = new DM2ContentIndexingDataContract.ContainerItemOpearationReq();
                        legalHold.IsWebUIBulkOperation = true;


                        // populating search request 
                        if (complianceSteps.search && options.searchRequest != null)
                        {
                            // The search string is built only when the search step is selected and
                            // searchReq90 is present; otherwise req.searchRequest stays unset.
                            DM2ContentIndexingDataContract.CVSearchReq searchReq = null;
                            searchReq = (options.searchRequest == null || options.searchRequest.searchReq90 == null) ? null : options.searchRequest.searchReq90;
                            
                            if (searchReq != null)
                            {
                                req.searchRequest = Helper.getSearchReqStr(searchReq);
                            }
                        }
                        // populating search request  END
                        
                        if (!isFromReviewSetContext && string.IsNullOrWhiteSpace(req.searchRequest))
                        {
                            // Reached when there is no review set and the conversion produced no
                            // search string, for example when the search step is not selected.
                            GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)jobId, " Unserialize of search request failed.");
                        }
                        else
                        {
                            if (isFromReviewSetContext)
                            {
                                // With a review set source, the request also names it as the
                                // original container and carries its filter; a search string, if
                                // one was built, is sent as well.
                                req.orgContainer = new DM2ContentIndexingDataContract.Container();
                                req.orgContainer.containerGuid = resultSet.containerGuid;
                                req.orgContainer.containerName = resultSet.resultsetName;
                                req.filter = resultSet.filter;
                            }

                            legalHold.eventOperation = compDir.eventOper;
                            req.userInfo = new DM2ContentIndexingDataContract.UserInfo();
                            req.userInfo.userGuid = compDir.userId;
                            req.jobId = jobId;
                            // The resolved legal hold container is the target of the add.
                            req.container = legalholdObj;

                            // Stored before AddITems, so a quit request during the add reaches
                            // this LegalHold.
                            this.delgSetQuitFlag = legalHold.EnableQuitFlag;
                            DM2ContentIndexingDataContract.GenericResp resp = legalHold.AddITems(req);

                            // Unlike the review set path, any error in the response makes the
                            // result false; no error code is treated as success.
                            if (resp == null)
                            {
                                GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)jobId, " Received response is null, expecting any error. Returning false");
                            }
                            else if (resp.errList != null && resp.errList.Count > 0)
                            {
                                GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)jobId, " Received response with error. Response : [{0}] ", utils.EncodeWrapper(resp));
                            }
                            else
                            {
                                GlobalInitializer.getLogger().DebugLvl(methodName, 1, (ulong)jobId, " Received response with no error");
                                this.searchHits = legalHold.GetSearchHits();
                                retVal = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(methodName, ex);
            }

            GlobalInitializer.getLogger().DebugLvl(methodName, 1, " Add to Legalhold operation returned [{0}] ", retVal);
            return retVal;
        }
    }
}
