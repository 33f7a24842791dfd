/*
 * A per-job status record: id, status text, start and end times, why the job is pending with an
 * error code, and the total and failed file counts.
 */
namespace JobManagerDataContract
{
    public class JobSummary
    {
        public int jobId;
        public string status;
        public long jobEndTime;
        public long jobStartTime;
        public string pendingReason;
        public string pendingReasonErrorCode;
        public int totalFailedFiles;
        public int totalNumOfFiles;
    }
}
