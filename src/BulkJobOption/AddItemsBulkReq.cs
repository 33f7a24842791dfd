/*
 * Checks a bulk "add items" request and turns it into a job submission that either places items
 * under a legal hold or adds them to a review set, depending on the operation type passed to the
 * constructor. SubmitJob checks the request type and user, stores the event operation, then calls
 * submitForLH or submitForRS. Each of these fills the base-class compDir, complianceSteps and
 * options fields, then calls finalSubmission, which runs the base doSubmission. isValidSearchReq
 * parses the serialized search into searchReq and appends a time-range filter group before a path
 * copies it into options. Errors from every step gather in the base errList and are copied into
 * the single GenericResp that SubmitJob returns.
 */
using com.pelvevel.biz.common;
using com.pelvevel.biz.dataService;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.search;
using Pelvevel.Utils;
using DM2ContentIndexingDataContract;
using DM2WebLib.CustomGen;
using System;
using System.Collections.Generic;
using System.Linq;
using XmlManagedMsg;

namespace com.pelvevel.biz.BulkJobOption
{
    /// <summary>
    /// resp is created once in the constructor, so every SubmitJob call on the same instance
    /// appends to the same response object.
    /// </summary>
    public class AddItemsBulkReq : CreateRequest
    {
        /// <summary>
        /// Parsed form of addItemsReq.searchRequest, set by isValidSearchReq and then handed to
        /// options.searchRequest.searchReq90 by either submit path.
        /// </summary>
        private CVSearchReq searchReq;
        private EventOperation eventOper;
        /// <summary>
        /// Set by SubmitJob after the type check; both submit paths and isValidSearchReq read it.
        /// </summary>
        ContainerItemOpearationReq addItemsReq;
        private GenericResp resp;
        /// <summary>
        /// The operation type picks the branch in SubmitJob; any value other than AddItemsToLH or
        /// AddItemsToRS only produces error 1001 when the job is submitted.
        /// </summary>
        public AddItemsBulkReq(BulkJobCreateReqFactory.BulkOperationType operationType)
        {
            this.operationType = operationType;
            this.resp = new GenericResp();
        }

        /// <summary>
        /// Returns resp on every path, never null. The bool results of the submit paths are not
        /// read here, so failures reach the caller only as entries in resp.errList.
        /// </summary>
        public override object SubmitJob(object request, EventOperation eventOper)
        {
            string modName = "AddItemsBulkReq:SubmitJob";
            try
            {
                if (VERBOSE)
                {
                    GlobalInitializer.getLogger().DebugLvl(modName, 5, "Request --> ContainerItemOpearationReq [{0}], EventOperation [{1}]", utils.EncodeWrapper(request), utils.EncodeWrapper(eventOper));
                }
                // A null or differently typed request adds error 1001, and nothing is submitted.
                if (request != null && request is ContainerItemOpearationReq)
                {
                    addItemsReq = request as ContainerItemOpearationReq;
                }
                else
                {
                    errList.Add(utils.AddError(1001, " Expected object is RestoreAllReq but received different object", modName));
                    // Jumps straight to the block below the catch, which copies the error into
                    // resp.errList.
                    goto exit;
                }

                // A missing userInfo, or a blank or whitespace-only userGuid, stops the request
                // before dispatch. The same GUID later becomes compDir.userId through
                // Helper.getUserGuid.
                if (addItemsReq.userInfo == null || String.IsNullOrWhiteSpace(addItemsReq.userInfo.userGuid))
                {
                    errList.Add(utils.AddError(1006, "User Details is not provided..", modName));
                    goto exit;
                }

                // Stored before dispatch because both submit paths copy it into compDir.eventOper.
                this.eventOper = eventOper;

                if (this.operationType == BulkJobCreateReqFactory.BulkOperationType.AddItemsToLH)
                {
                    GlobalInitializer.getLogger().DebugLvl(modName, 4, " Request is from Add items to Legalhold");
                    submitForLH();
                }
                else if (this.operationType == BulkJobCreateReqFactory.BulkOperationType.AddItemsToRS)
                {
                    GlobalInitializer.getLogger().DebugLvl(modName, 4, " Request is from Add items to Review set");
                    submitForRS();
                }
                else
                {
                    errList.Add(utils.AddError(1001, "Invalid operation type : [{0}]", this.operationType.ToString()));
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(modName, e);
                errList.Add(utils.AddError(1003, e.Message, modName));
            }
            exit:
            // Collects errors from validation, submission and the catch into the response. This
            // runs on every path, including those that jump to exit.
            if (isErrorListExists())
            {
                // finalSubmission may already have created resp.errList with its success entry, so
                // errors are appended rather than replacing the list.
                if (resp.errList == null)
                {
                    resp.errList = new List<Error>();
                }
                resp.errList.AddRange(errList);
            }
            if (VERBOSE)
            {
                GlobalInitializer.getLogger().DebugLvl(modName, 5, "Response : [{0}]", utils.EncodeWrapper(resp));
            }
            return resp;
        }

        /// <summary>
        /// Create Bulk jobCreateRequest to add items to Legal hold
        /// </summary>
        private bool submitForLH()
        {
            // Returns true once finalSubmission has run, whatever that call returned. Returns
            // false on a validation failure or a caught exception, with the reason already in
            // errList.
            string modName = "AddItemsBulkReq:submitForLH()";
            try
            {
                // Requires a container whose legalHold has a non-blank name, plus either a
                // non-blank searchRequest or both an orgContainer and a non-blank
                // container.containerGuid. For example, a blank searchRequest with orgContainer
                // set but container.containerGuid blank is rejected.
                if (addItemsReq == null //empty request
                    || addItemsReq.container == null //Container to specify LH name
                    || addItemsReq.container.legalHold == null //LH creation object
                    || string.IsNullOrWhiteSpace(addItemsReq.container.legalHold.name)  //LH name
                    || (
                        string.IsNullOrWhiteSpace(addItemsReq.searchRequest) //review set doesn't contain items
                        && (
                            addItemsReq.orgContainer == null //source RS missing
                            || string.IsNullOrWhiteSpace(addItemsReq.container.containerGuid)) // missing guid
                        ) // RS-RS
                    )
                {
                    errList.Add(utils.AddError(1001, "Create request failed.Due to invalid/insufficient input", modName));
                    goto exit;
                }

                // The flag is None (0) here, unlike the review-set path, which sets
                // OnlyAddItemsToRS (1).
                compDir.restoreFlags = Helper.RestoreFlag.None;
                compDir.userId = Helper.getUserGuid(addItemsReq.userInfo);
                compDir.eventOper = this.eventOper;

                // Set before the optional search step, so legalHold and search can both be true.
                complianceSteps.legalHold = true;

                Container cont = addItemsReq.container;
                // Copies the hold name, storage policy and retention period from the request's
                // legalHold into the job options.
                this.options.legalHold = new LegalHoldAction();
                this.options.legalHold.legalHoldName = cont.legalHold.name;
                this.options.legalHold.legalHoldSPId = cont.legalHold.storagePolicy;
                this.options.legalHold.extendedRetentionDate = cont.legalHold.retentionPeriod;

                // Search is optional on this path. When it is present but cannot be parsed,
                // isValidSearchReq has already recorded the error and submission stops.
                if (!String.IsNullOrWhiteSpace(addItemsReq.searchRequest))
                {
                    complianceSteps.search = true;

                    if (!isValidSearchReq())
                    {
                        goto exit;
                    }

                    this.options.searchRequest = new SearchRequest();
                    this.options.searchRequest.searchReq90 = this.searchReq;
                }

                // When a source review set with a guid is given, its guid and name plus the
                // request filter go into restoreToResultSet.
                if (addItemsReq.orgContainer != null && !string.IsNullOrWhiteSpace(addItemsReq.orgContainer.containerGuid))
                {
                    this.options.restoreToResultSet = new RestoreToResultSet();
                    this.options.restoreToResultSet.containerGuid = addItemsReq.orgContainer.containerGuid;
                    this.options.restoreToResultSet.resultsetName = addItemsReq.orgContainer.containerName;
                    this.options.restoreToResultSet.filter = addItemsReq.filter;
                }

                // The hold name is passed so the success entry in the response names it.
                this.finalSubmission(addItemsReq.container.legalHold.name);

                return true;
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(modName, e);
                errList.Add(utils.AddError(1003, e.Message, modName));
            }
            // Reached by the validation jumps and after a caught exception; the method logs and
            // returns false.
            exit:
            GlobalInitializer.getLogger().DebugLvl(modName, 5, " Error happened in the middle");
            return false;
        }

        /// <summary>
        /// Create Bulk jobCreateRequest to add items to Review set.
        /// </summary>
        private bool submitForRS()
        {
            // Unlike the legal-hold path, the search request and the target container guid are
            // both mandatory here, and the method returns finalSubmission's result.
            string modName = "AddItemsBulkReq:submitForRS()";
            bool bStatus = false;
            try
            {
                if (this.addItemsReq == null
                   || string.IsNullOrWhiteSpace(this.addItemsReq.searchRequest) ////This will never be null. Defensive programming
                   || this.addItemsReq.container == null ////This will never be null. Defensive programming
                   || string.IsNullOrWhiteSpace(this.addItemsReq.container.containerGuid) ////This will never be null. Defensive programming
                   )
                {
                    errList.Add(utils.AddError(1001, "Create request failed.Due to invalid/insufficient input", modName));
                    goto exit;
                }

                if (!isValidSearchReq())
                {
                    goto exit;
                }

                // getRestoreFlags(0, true) yields OnlyAddItemsToRS (1), because a true second
                // argument wins over any restore type.
                compDir.restoreFlags = Helper.getRestoreFlags(0, true);
                compDir.userId = Helper.getUserGuid(addItemsReq.userInfo);
                compDir.eventOper = this.eventOper;

                this.options.searchRequest = new SearchRequest();
                this.options.searchRequest.searchReq90 = this.searchReq;
                // Both steps are enabled: the search selects the items, and restoreToResultSet
                // adds them to the target container.
                complianceSteps.search = true;
                complianceSteps.restoreToResultSet = true;
                this.options.restoreToResultSet = new RestoreToResultSet();

                // The target is the request's container itself, not orgContainer as on the
                // legal-hold path.
                this.options.restoreToResultSet.containerGuid = this.addItemsReq.container.containerGuid;
                this.options.restoreToResultSet.containerId = this.addItemsReq.container.containerId;
                this.options.restoreToResultSet.resultsetName = this.addItemsReq.container.containerName;

                bStatus = this.finalSubmission(this.addItemsReq.container.containerName);

                GlobalInitializer.getLogger().DebugLvl(modName, 4, "Return value from final submission: [{0}]", bStatus);

                return bStatus;
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(modName, e);
                errList.Add(utils.AddError(1003, e.Message, modName));
            }
            exit:
            GlobalInitializer.getLogger().DebugLvl(modName, 5, " Error happened in the middle");
            return false;
        }

        /// <summary>
        /// Complete final submission 
        /// </summary>
        /// <param name="containerName"></param>
        /// <returns></returns>
        private bool finalSubmission(string containerName)
        {
            // doSubmission runs first, so errors it records suppress the success entry below.
            bool status = doSubmission();
            string modName = "AddItemsBulkReq:finalSubmission";
            GlobalInitializer.getLogger().DebugLvl(modName, 1, " Submission returned [{0}]. {1}", status, isErrorListExists() ? " error list exists " : String.Empty);
            if (!isErrorListExists())
            {
                // The success entry is added only when resp has no entries yet, so a response
                // carries at most one.
                if (resp.errList == null || resp.errList.Count == 0)
                {
                    if (resp.errList == null)
                    {
                        resp.errList = new List<Error>();
                    }

                   
                    // Success is reported through errList with errorCode 9999. For jobId 42 and
                    // container "Hold A", the message is "9901CV0X1242CV0X12Hold A".
                    Error info = new Error();
                    info.errorCode = 9999;
                    info.errLogMessage = String.Format("{0}{1}{2}{1}{3}", 9901, "CV0X12", this.jobId, containerName);
                    resp.errList.Add(info);
                }
            }

            return status;
        }

        /// <summary>
        /// Check whether the search request passed is valid
        /// </summary>
        /// <returns></returns>
        private bool isValidSearchReq()
        {
            // Returns true whenever searchRequest parses, even if no CI server is found. Unless
            // the skip option is set, it also changes searchReq by appending a time filter group.
            bool bStatus = false;
            string modName = "isValidSearchReq()";
            if (this.addItemsReq != null && !String.IsNullOrWhiteSpace(this.addItemsReq.searchRequest))
            {

                this.searchReq = Helper.getSearchReq(this.addItemsReq.searchRequest);
                // Helper.getSearchReq returns null for unparsable XML and logs any exception
                // itself.
                if (this.searchReq == null)
                {
                    GlobalInitializer.getLogger().DebugLvl(modName, 1, "Could not serialize the search request");
                    errList.Add(utils.AddError(9212, "Error while unserializing the search request", modName));
                }
                else
                {
                    DM2ContentIndexingMsg.CIServer ciServer = null;

                    if (GlobalInitializer.IsVerbose)
                    {
                        GlobalInitializer.getLogger().DebugLvl(modName, 5, "SearchReq : {0}", XMLEncoder.encode(this.searchReq));
                    }

                    // When the request lists CI servers, the first one is converted to the message
                    // type. Otherwise the first default server for the user, search mode and
                    // compliance mode is used. First() throws on an empty list, and that exception
                    // lands in the calling submit path's catch.
                    if (this.searchReq.listOfCIServer != null && this.searchReq.listOfCIServer.Count > 0)
                    {
                        object oCiServer = GenericConverter.Convert(this.searchReq.listOfCIServer[0], typeof(DM2ContentIndexingDataContract.CIServer), typeof(DM2ContentIndexingMsg.CIServer));
                        if (oCiServer != null && oCiServer is DM2ContentIndexingMsg.CIServer)
                        {
                            ciServer = oCiServer as DM2ContentIndexingMsg.CIServer;
                        }
                    }
                    else
                    {
                        ciServer = CIServerImpl.getDefaultCIServers(Helper.getUserGuid(this.addItemsReq.userInfo), this.searchReq.mode, this.searchReq.GetComplianceSearchMode())?.First();
                        if (ciServer != null)
                        {
                            GlobalInitializer.getLogger().DebugLvl(modName, 2, "CIServer not passed in input. Default CI server: {0}", XMLEncoder.encode(ciServer));
                        }
                    }

                    // Each null-conditional step yields null when a part is missing, so a request
                    // with no such parameter passes null to ConvertParamValueToBool.
                    var skipTimeRange = this.searchReq?.searchProcessingInfo?.queryParams?.Find(p => p?.param?.Equals("SkipAutoPopulateTimeRangeLimit") == true);
                    if (SearchUtils.ConvertParamValueToBool(skipTimeRange?.value))
                    {
                        GlobalInitializer.getLogger().DebugLvl(modName, 3, "Automatic population of time range limit skipped as per search option");
                    }
                    else
                    {
                        // The range runs from Helpers.MinimumUnixTime to the current local time,
                        // and both ends are converted to Unix-time strings.
                        var unixMinTime = Helpers.MinimumUnixTime();
                        var currentTime = DateTime.Now;
                        var minTime = Helpers.DateTimeToUnixTime(unixMinTime).ToString();
                        var maxTime = Helpers.DateTimeToUnixTime(currentTime).ToString();

                        //facet search doesn't respect search filters passed in time range limit search. This is implemented to filter search as per time limit search filters
                        FieldValue extractedAtTime = new FieldValue
                        {
                            field = "EXTRACTING_AT",
                            fieldValues = new Value
                            {
                                values = new List<String> { minTime, maxTime }
                            }
                        };
                        // The same min and max bounds apply to each of the three date fields.
                        FieldValue indexedAtTime = new FieldValue
                        {
                            field = "INDEXED_AT",
                            fieldValues = new Value
                            {
                                values = new List<String> { minTime, maxTime }
                            }
                        };
                        FieldValue addedDateTime = new FieldValue
                        {
                            field = "DATE_ADDED",
                            fieldValues = new Value
                            {
                                values = new List<String> { minTime, maxTime }
                            }
                        };
                        // All three field filters sit in one group.
                        CVSearchGroup timeGroup = new CVSearchGroup
                        {
                            filter = new CVSearchFilter { filters = new List<FieldValue> { extractedAtTime, indexedAtTime, addedDateTime } }
                        };

                        // Creates the advanced group and commonFilter list when missing, so the
                        // time group can be appended; any existing groups stay ahead of it.
                        this.searchReq.advSearchGrp = this.searchReq.advSearchGrp ?? new CvAdvancedSearchGroup();
                        this.searchReq.advSearchGrp.commonFilter = this.searchReq.advSearchGrp.commonFilter ?? new List<CVSearchGroup>();
                        this.searchReq.advSearchGrp.commonFilter.Add(timeGroup);
                        // Sets OR on the added time group only; the caller's groups keep their operators.
                        timeGroup.interGroupOP = IRBooleanOperator.IR_BOOLEAN_OPERATOR_OR;
                        GlobalInitializer.getLogger().DebugLvl(modName, 2, "Added time limit facet to search request");
                    }

                    // Reached only when parsing succeeded, whether or not a time group was added.
                    bStatus = true;
                }
            }
            else
            {
                errList.Add(utils.AddError(1001, "Search request is null/empty", modName));
            }
            return bStatus;
        }

    }
}
