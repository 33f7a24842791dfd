/*
 * Defines the shared crawl-job lifecycle for a datasource. Subclasses supply the task request,
 * entity, job types, job ids and property names, and this class turns them into launch, start,
 * stop and job-list calls on DataSourceJobManager. PerformJob is the entry point. StartJob and
 * StopJob both list active jobs through BuildJobListRequest and act on the first job returned, and
 * StartJob falls back to LauchJob when no active job exists. The user, datasource and locale ids
 * and the two handlers are set once by a constructor and are read-only afterwards.
 */
using com.pelvevel.biz.Ediscovery;
using com.pelvevel.biz.Ediscovery.Csdm2proc;
using CvAppManagerMsg;
using DM2WebDB;
using DM2WebDB.sea;
using DM2WebDB.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using static CvAppManagerMsg.ScheduleConstants;

namespace com.pelvevel.biz.sea
{
    /// <summary>
    /// This base class define the contract for CI crawl and job lauching
    /// </summary>
    public abstract class BaseDatasourceCrawlJobManager
    {
        /// <summary>
        /// These are set only by the constructors. With the parameterless constructor all three ids
        /// stay 0 and both handlers stay null; with the user-only constructor only userId is set.
        /// </summary>
        protected int localeId { get; private set; }
        protected int userId { get; private set; }
        protected int datasourceId { get; private set; }
        protected DatasourceHandler dsHandler { get; private set; }
        protected dbDatasourceHandler dbHandler { get; private set; }
        /// <summary>
        /// Set this before launching. FileAnalyticsJobManager turns FULL_START into reanalyze =
        /// true, and any other value leaves reanalyze false.
        /// </summary>
        public StartCrawlOption CrawlOperation { get; set; } = StartCrawlOption.INCREMENTAL_START; // crawl type to start with 
        protected DM2WebLib.EvDebugDM2Wrapper logger = DM2WebLib.Utils.LogUtil.getLogger();


        /// <summary>
        /// Building task request
        /// </summary>
        /// <returns></returns>
        protected abstract TMMsgMsg.CreateTaskReq FormCIJobTaskRequest();
        protected abstract List<Int32> GetSubClientIdsList();
        protected abstract List<JobManagerDataContract.EJobType> GetJobTypes();
        /// <summary>
        /// The jobId filter in BuildJobListRequest comes from GetJobIds, and its entity and job
        /// type filters come from GetGenericEntity and GetJobTypes.
        /// </summary>
        protected abstract List<int> GetJobIds(JobManagerDataContract.JobListCategory category);
        protected abstract CvEntitiesDataContract.GenericEntity GetGenericEntity();
        protected abstract int GetEntityId();
        protected abstract List<string> GetPropNames();

        /// <summary>
        /// Leaves every id at 0 and both handlers null, so methods that use dbHandler, such as
        /// GetAllProps, need one of the other constructors.
        /// </summary>
        protected BaseDatasourceCrawlJobManager()
        {

        }

        protected BaseDatasourceCrawlJobManager(int userId)
        {
            if (userId <= 0)
            {
                throw new DM2WebLib.CustomException(1001, "Invalid user information received");
            }
            this.userId = userId;
        }

        public BaseDatasourceCrawlJobManager(int userId, Int32 datasourceId, Int32 localeId)
        {
            // Locale 0 is accepted, but the user and datasource ids must be positive. All three
            // failures share error code 1001.
            if (userId <= 0 || datasourceId <= 0 || localeId < 0)
            {
                throw new DM2WebLib.CustomException(1001,
                    "Invalid user / datasource / locale information received");
            }
            this.userId = userId;
            this.localeId = localeId;
            this.datasourceId = datasourceId;
            dsHandler = new DatasourceHandler();
            dbHandler = new dbDatasourceHandler();
        }

        /// <summary>
        /// A null request from the subclass fails with code 10651 before anything is submitted.
        /// </summary>
        public virtual TMMsgMsg.CreateTaskResp LauchJob()
        {
            TMMsgMsg.CreateTaskReq taskReq = FormCIJobTaskRequest();

            if (taskReq == null)
            {
                throw new DM2WebLib.CustomException(10651, "Failed to create Content Indexing job requests");
            }

            return DataSourceJobManager.CreateTask(this.userId, 0, taskReq);
        }

        /// <summary>
        /// Form a task as a template if this task template will create in different place rather than start from here.
        /// </summary>
        /// <returns></returns>
        public virtual TMMsgMsg.CreateTaskReq GetTask()
        {
            return FormCIJobTaskRequest();
        }

        public virtual void PerformJob(Boolean isStop)
        {
            // When isStop is true, the first active job is stopped. Otherwise that job is resumed
            // or left running, or a new job is launched when none is active.
            if (isStop)
            {
                StopJob();
            }
            else
            {
                StartJob();
            }

            return;
        }

        protected virtual void StopJob()
        {
            string funcname = "BaseDatasourceCrawlJobManager: StopJob";
            // Only active jobs are listed, at most ten, sorted by ascending jobId. The job stopped
            // is therefore the one with the lowest id among those returned.
            JobManagerDataContract.JobListResponse resp = DataSourceJobManager.GetJobListResponse(
                BuildJobListRequest(JobManagerDataContract.JobListCategory.ACTIVE),
                GetEntityId(),
                userId);

            if (resp == null)
            {
                throw new Exception("No active job found");
            }

            // Only the first error entry and its first message are examined. An error entry whose
            // errList is null or empty is not treated as a failure, and processing moves on to the
            // job list.
            if (resp.errors?.Count > 0)
            {
                if (resp.errors[0].errList?.Count > 0)
                {
                    logger.DebugLvl(funcname, 1,
                        String.Format("Failed to get job. Errorcode: [{0}]", resp.errors[0].errList[0].errorCode) +
                        (", errorMessage: [" + resp.errors[0].errList[0].errLogMessage + "]"));

                    throw new Exception("Failed to get job, errorMessage: [" + resp.errors[0].errList[0].errLogMessage + "]");
                }
            }

            if (resp.jobs?.Count > 0)
            {
                if (resp.jobs[0].jobSummary?.jobId > 0)
                {
                    DataSourceJobManager.PerformJobOperation(userId, resp.jobs[0].jobSummary.jobId,
                        JobManagerDataContract.JobOperation.STOP);
                    return;
                }
            }

            // Reached when the list is empty or the first job has no positive id, so stopping with
            // nothing running raises an error instead of doing nothing.
            throw new Exception("No active jobs found");
        }

        protected virtual void StartJob()
        {
            string funcname = "BaseDatasourceCrawlJobManager: StopJob";
            JobManagerDataContract.JobListResponse resp = DataSourceJobManager.GetJobListResponse(
                BuildJobListRequest(JobManagerDataContract.JobListCategory.ACTIVE),
                GetEntityId(),
                userId);

            if (resp == null)
            {
                throw new Exception("Unable to check existing jobs");
            }

            if (resp.errors?.Count > 0)
            {
                if (resp.errors[0].errList?.Count > 0)
                {
                    logger.DebugLvl(funcname, 1,
                        String.Format("Failed to get job. Errorcode: [{0}]", resp.errors[0].errList[0].errorCode) +
                        (", errorMessage: [" + resp.errors[0].errList[0].errLogMessage + "]"));

                    throw new Exception("Failed to get job, errorMessage: [" + resp.errors[0].errList[0].errLogMessage + "]");
                }
            }

            if (resp.jobs?.Count > 0)
            {
                if (resp.jobs[0].jobSummary?.jobId > 0)
                {

                    // The status string is parsed case-insensitively. If it matches no JobSubState
                    // name, TryParse leaves state at the enum's default value, and that value
                    // decides the branch below.
                    Enum.TryParse<JobManagerDataContract.JobSubState>(resp.jobs[0].jobSummary.status, true, out JobManagerDataContract.JobSubState state);

                    logger.DebugLvl(funcname, (int)DM2WebLib.EvDebug1Levels.EV_DEBUG_1_LEVEL10,
                        String.Format("JobId [{0}]", resp.jobs[0].jobSummary?.jobId) + ", state: [" + state.ToString() + "]");

                    // A paused job, or one whose node is down, is resumed. Any other active state
                    // is left alone and no new job is launched.
                    if (state == JobManagerDataContract.JobSubState.PAUSED || state == JobManagerDataContract.JobSubState.CVD_ON_NODE_IS_DOWN)
                    {
                        DataSourceJobManager.PerformJobOperation(userId, resp.jobs[0].jobSummary.jobId,
                            JobManagerDataContract.JobOperation.RESUME);
                        return;
                    }

                    return;
                }
            }
            // Reached only when no active job with a positive id came back.
            this.LauchJob();
        }

        protected virtual JobManagerDataContract.JobListRequest BuildJobListRequest(JobManagerDataContract.JobListCategory category)
        {
            // This lookup only decides whether to log that the datasource has no recorded CI jobs;
            // the job ids in the request come from GetJobIds.
            List<int> jobIds = new dbDatasourceHandler().GetCIJobListForDatasource(datasourceId);  // all jobs from JMMisc from rundatasourceci
            if (jobIds == null || jobIds.Count == 0)
            {
                logger.DebugLvl("BuildJobListRequest", (int)DM2WebLib.EvDebug1Levels.EV_DEBUG_1_LEVEL10,
                    "There is no job listed in JMMisc table");
            }
            // The setting is in days and is converted to seconds. The default of 90 gives 90 * 24
            // * 60 * 60 = 7,776,000.
            int jobsInLastXDays = dmSetting.GetSettingIntValue("JobsInLastXDays", 90) * 24 * 60 * 60;

            // ACTIVE listings use a lookup time of 0, while other categories look back
            // jobsInLastXDays seconds. Paging returns the first 10 jobs in ascending jobId order.
            JobManagerDataContract.JobListRequest req = new JobManagerDataContract.JobListRequest()
            {
                category = category,
                scope = JobManagerDataContract.JobListScope.OWNED,
                jobFilter = new JobManagerDataContract.JobFilter()
                {
                    completedJobLookupTime = (category == JobManagerDataContract.JobListCategory.ACTIVE)? 0 : jobsInLastXDays,
                    entity = GetGenericEntity(),
                    jobTypeList = GetJobTypes(),
                    jobId = GetJobIds(category)
                },
                pagingConfig = new JobManagerDataContract.PagingConfig()
                {
                    offset = 0,
                    limit = 10,
                    sortField = "jobId",
                    sortDirection = JobManagerDataContract.SortDir.ASCENDING
                },
            };

            return req;
        }

        protected virtual Dictionary<string, string> GetAllProps()
        {
            // Fetches only the properties whose names the subclass returns, and needs the
            // dbHandler created by the three-argument constructor.
            return dbHandler.GetDatasourceProperty(datasourceId, GetPropNames());
        }

        protected virtual TMMsgMsg.TaskInfo GetTaskInfo()
        {
            // Builds the whole request, including any side effects the subclass has while forming
            // it. Returns only taskInfo, or null when the request is null.
            return FormCIJobTaskRequest()?.taskInfo;
        }
    }
}
