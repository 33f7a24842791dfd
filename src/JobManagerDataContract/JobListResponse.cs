/*
 * The answer to a job list query: the jobs found plus any errors.
 */
using System.Collections.Generic;

namespace JobManagerDataContract
{
    public class JobListResponse
    {
        public List<GenericResp> errors;
        public List<Job> jobs;
    }
}
