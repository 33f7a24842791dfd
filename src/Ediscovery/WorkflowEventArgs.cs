using System;


namespace com.pelvevel.biz.Ediscovery
{
    /// <summary>
    /// Carries a workflow run request. The handler writes back the error, result and job id.
    /// </summary>
    public class WorkflowEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Workflow Name
        /// </summary>
        public String WorkflowName { get; private set; }
        /// <summary>
		/// UserId of the entity logged into the CommServe
		/// </summary>
        public int UserId { get; private set; }

        /// <summary>
        /// Passed as given to the workflow; it is not checked or parsed here.
        /// </summary>
        public String WorkflowInput { get; private set; }
        /// <summary>
        /// True if the initiator of workflow execution needs to wait for a response
        /// </summary>
        public bool WaitForResponse { get; private set; }

        /// <summary>
        /// If there is any error in executing the workflow, the error message can be set here
        /// ErrorCode set by the workflow
        /// Added the error code
        /// </summary>
        public int ErrorCode { get; set; }
        /// <summary>
        /// Starts empty rather than null, so it can be read without a null check.
        /// </summary>
        public String ErrorMessage { get; set; } = String.Empty;

        /// <summary>
        /// Result for the execution of the callback. This will be the return value of the callback
        /// returns true for Success and false for Error
        /// </summary>
        public bool EventResult { get; set; } = true;


        /// <summary>
        /// JobId of the Job created in the executing trhe workflow
        /// This is required for WaitForResponse
        /// </summary>
        public long JobId { get; set; }
        #endregion

        /// <summary>
        /// Event used to execute workflow
        /// </summary>
        public WorkflowEventArgs(String workflowName, int userId, String workflowInput, bool waitforResponse)
        {
            WorkflowName = workflowName;
            UserId = userId;
            WorkflowInput = workflowInput;
            WaitForResponse = waitforResponse;
        }
    }
}
