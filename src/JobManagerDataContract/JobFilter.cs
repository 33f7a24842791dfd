/*
 * Job filter: lookup time, one entity, a job id list and a job type list; the lists stay null
 * until set.
 */
using System.Collections.Generic;

namespace JobManagerDataContract
{
    public class JobFilter
    {
        public int completedJobLookupTime;
        public CvEntitiesDataContract.GenericEntity entity;
        public List<int> jobId;
        public List<EJobType> jobTypeList;
    }
}
