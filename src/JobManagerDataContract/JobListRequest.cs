/*
 * A job list query: the category, the scope, which jobs, and which page.
 */
namespace JobManagerDataContract
{
    public class JobListRequest
    {
        public JobListCategory category;
        public JobFilter jobFilter;
        public PagingConfig pagingConfig;
        public JobListScope scope;
    }
}
