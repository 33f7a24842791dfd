/*
 * A job list query whose only field is a job filter.
 */
namespace JobManagerMsg
{
    public class JobListRequest
    {
        public JobFilter jobFilter;
    }
}
