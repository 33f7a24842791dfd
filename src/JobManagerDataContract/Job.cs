/*
 * Wraps one job summary, which stays null until assigned.
 */
namespace JobManagerDataContract
{
    public class Job
    {
        public JobSummary jobSummary;
    }
}
