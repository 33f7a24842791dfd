/*
 * Turns a RestoreAllReq into one compliance director job and reports the outcome as a
 * StartPowerRestoreResp. The request is checked first for its type, then for a user; each failed
 * check adds one error and skips submission. Otherwise the director inherited from CreateRequest
 * is filled with the user, restore flags and result-set target, and a search step is added in
 * search context. doSubmission then runs it, and every error gathered on the way is copied into
 * the response.
 */
using System.Collections.Generic;
using com.pelvevel.biz.common;
using DM2ContentIndexingDataContract;

namespace com.pelvevel.biz.BulkJobOption
{
    // Submits a restore of all items of a search, review set or export set as one compliance request (RestoreAll.restoreAll front door).
    public class RestoreBulkReq : CreateRequest
    {
        public RestoreBulkReq(BulkJobCreateReqFactory.BulkOperationType operationType)
        {
            this.operationType = operationType;
        }

        public override object SubmitJob(object request, EventOperation eventOper = default(EventOperation))
        {
            string modName = "RestoreBulkReq:SubmitJob";
            RestoreAllReq req = request as RestoreAllReq;
            // Any object of another type, or null, records error 1001.
            if (req == null)
            {
                errList.Add(utils.AddError(1001, "Expected object is RestoreAllReq but received different object", modName));
            }
            else if (string.IsNullOrWhiteSpace(Helper.getUserGuid(req.userInfo)))
            {
                errList.Add(utils.AddError(1006, "User Details is not provided..", modName));
            }
            else
            {
                compDir.userId = Helper.getUserGuid(req.userInfo);
                compDir.eventOper = eventOper;
                compDir.restoreFlags = Helper.getRestoreFlags(req.restoreType, false, req.eContext);
                // The result-set step is always on; the search step is added only in Search
                // context with non-blank search text.
                complianceSteps.restoreToResultSet = true;
                if (req.eContext == ERetrieveAllContext.Search && !string.IsNullOrWhiteSpace(req.searchRequest))
                {
                    complianceSteps.search = true;
                    options.searchRequest = new SearchRequest { searchReq90 = Helper.getSearchReq(req.searchRequest) };
                }
                options.downloadOptions = req.options;
                // A missing container or download container leaves its guid and name null and its
                // id 0.
                options.restoreToResultSet = new RestoreToResultSet
                {
                    containerGuid = req.container?.containerGuid,
                    containerId = req.container?.containerId ?? 0,
                    resultsetName = req.container?.containerName,
                    downLoadDesc = req.downLoadDesc,
                    downloadContainerGuid = req.downloadContainer?.containerGuid,
                    downloadContainerId = req.downloadContainer?.containerId ?? 0,
                    filter = req.filter,
                    sourceDownloadId = req.srcDownLoadID
                };
                // The returned flag is not used here; a failed submission shows only through the
                // errors it adds to errList.
                doSubmission();
            }
            CVGuiDataContract.StartPowerRestoreResp resp = new CVGuiDataContract.StartPowerRestoreResp { errList = new List<CVGuiDataContract.ErrorInfo>() };
            // The response's error list is empty exactly when errList is, so callers read success
            // from an empty list.
            errList.ForEach(e => resp.errList.Add(utils.AddErrorInfo((uint)e.errorCode, e.errLogMessage, modName)));
            return resp;
        }
    }
}
