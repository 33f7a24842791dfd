using CvEntitiesDataContract;
using JobManagerDataContract;
using TMMsgMsg;

using System.Collections.Generic;

namespace com.pelvevel.biz.sea
{
    partial class ImportingIndexCrawlJobFilter
    {
        /// <summary>
        /// The import job is started from the source index's import settings, so there is no launch request to rebuild.
        /// </summary>
        public TaskInfo GetLaunchJobParamsDetail()
        {
            return null;
        }
    }

    partial class ImportIndexBaseJobFilter
    {
        public JobFilter GetJobFilter()
        {
            return BuildJobListRequest(JobListCategory.COMPLETED_JOBS).jobFilter;
        }
    }

    partial class ImportIndexExchangeJobFilter
    {
        public JobFilter GetJobFilter()
        {
            return BuildJobListRequest(JobListCategory.COMPLETED_JOBS).jobFilter;
        }
    }

    partial class FileSystemLiveJobFilter
    {
        public JobFilter GetJobFilter()
        {
            return BuildJobListRequest(JobListCategory.COMPLETED_JOBS).jobFilter;
        }

        protected override List<int> GetSubClientIdsList()
        {
            return new List<int>() { _subclientId };
        }

        protected override List<EJobType> GetJobTypes()
        {
            return new List<EJobType>() { EJobType.RESTORE, EJobType.sdrDataReadJob };
        }

        protected override List<int> GetJobIds(JobListCategory category)
        {
            return null;
        }

        protected override GenericEntity GetGenericEntity()
        {
            return new GenericEntity() { _type_ = EntityType.SUBCLIENT_ENTITY, subclientId = _subclientId };
        }

        protected override int GetEntityId()
        {
            return _clientId;
        }
    }
}
