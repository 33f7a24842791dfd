using System.Collections.Generic;
using com.pelvevel.biz.common;
using com.pelvevel.biz.legacy;
using DM2ContentIndexingDataContract;

namespace com.pelvevel.biz.BulkJobOption
{
    // Base of the bulk requests: they fill the steps and options of one compliance director request, which doSubmission carries out.
    public abstract class CreateRequest : IBulkJobCreateReq
    {
        protected BulkJobCreateReqFactory.BulkOperationType operationType;
        protected ComplianceSelection complianceSteps = new ComplianceSelection();
        protected ComplianceOptions options = new ComplianceOptions();
        protected ComplianceDirector compDir;
        protected List<Error> errList = new List<Error>();
        protected int jobId;
        protected bool VERBOSE = GlobalInitializer.getLogger().GetLogLevel() >= 5;

        protected CreateRequest()
        {
            compDir = new ComplianceDirector { complianceSteps = complianceSteps, options = options };
        }

        public abstract object SubmitJob(object request, EventOperation eventOper = default(EventOperation));

        protected bool isErrorListExists()
        {
            return errList.Count > 0;
        }

        // A bulk request is a job: the job manager hands out its id for a task of the request's user, and ServiceRequest, the runner of
        // compliance director jobs, carries the request out under that id.
        protected bool doSubmission()
        {
            uint userId = (uint)DM2WebDB.dmSecurity.getUserIdFromUserGuid(compDir.userId);
            TMMsgMsg.CreateTaskReq task = new TMMsgMsg.CreateTaskReq
            {
                taskInfo = new TMMsgMsg.TaskInfo { task = new TMMsgMsg.Task { ownerId = userId, taskType = TMMsgMsg.TaskType.IMMEDIATE } }
            };
            jobId = int.Parse(utils.SubmitJob(userId, task, "CreateRequest:doSubmission").jobIds[0]);
            ServiceRequest service = new ServiceRequest();
            bool submitted = service.SubmitOperation(compDir, jobId);
            errList.AddRange(service.Errors ?? new List<Error>());
            if (!submitted && (service.Errors?.Count ?? 0) == 0)
            {
                errList.Add(utils.AddError(1003, string.IsNullOrEmpty(service.errorString) ? "Compliance operation failed" : service.errorString, "CreateRequest:doSubmission"));
            }
            DM2WebDB.dmJob.Complete(jobId, isErrorListExists());
            return submitted;
        }
    }
}
