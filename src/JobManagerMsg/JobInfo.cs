/*
 * One entry of a job list answer, holding the summary of that job.
 */
namespace JobManagerMsg
{
    public class JobInfo
    {
        public JobSummary jobSummary;
    }
}
