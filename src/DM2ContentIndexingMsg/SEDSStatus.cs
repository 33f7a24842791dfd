/*
 * Gathers one job's outcome: success, partial and failure counts, added, failed and access-denied
 * counts, a total, long start and end times, a SEJobState, message and Error.
 */
namespace DM2ContentIndexingMsg
{
    public class SEDSStatus
    {
        public long eeNumFailure;
        public long eeNumPartialSuccess;
        public long eeNumSuccess;
        public long endUTCTime;
        public Error error;
        public string jobId;
        public string message;
        public long numAccessDenied;
        public long numAdded;
        public long numFailed;
        public long startUTCTime;
        public SEJobState state;
        public long totalcount;
    }
}
