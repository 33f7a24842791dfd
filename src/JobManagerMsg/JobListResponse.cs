/*
 * A job list answer: the list of job entries, each holding a summary.
 */
using System.Collections.Generic;

namespace JobManagerMsg
{
    public class JobListResponse
    {
        public List<JobInfo> jobs;
    }
}
