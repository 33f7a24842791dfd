/*
 * Describes one job: integer id, type, destination client, start and end times as longs, status,
 * percent complete as a string and a pending reason.
 */
namespace DM2ContentIndexingDataContract
{
    public class JobDetails
    {
        public string destClientName;
        public long jobEndTime;
        public int jobId;
        public long jobStartTime;
        public string jobType;
        public string pendingReason;
        public string percentComplete;
        public EJobStatus status;
    }
}
