/*
 * Pairs a list of job summaries with the single operation to apply to them.
 */
using System.Collections.Generic;

namespace JobManagerDataContract
{
    public class PerformJobOperationReq
    {
        public List<JobSummary> jobs;
        public JobOperation operationType;
    }
}
