/*
 * Works out the completion status of a datasource's latest crawl job. DatasourceCrawlStatus first
 * loads the datasource info, then reads its stored crawltype property, then picks an
 * IDatasourceCrawlJobFilter implementation based on the crawl type and datasource type.
 * GetDSJobResponse either asks the datasource handler directly (temporary datasources crawled
 * live) or builds a completed-jobs list request. That request uses the latest job id recorded for
 * the datasource, or the chosen filter's JobFilter when there is none, and the first returned job
 * becomes the status. The filter classes each combine some of a lookup window, a subclient entity,
 * job ids and job types into a JobFilter, and report the client id that scopes the job query;
 * JobStatusUtilities supplies the shared lookup window and paging.
 */
using com.pelvevel.biz.sea.DCubeDataContract;
using CvEntitiesDataContract;
using DM2WebDB;
using DM2WebDB.sea;
using DM2WebLib;
using DM2WebLib.Utils;
using JobManagerDataContract;
using TMMsgMsg;

using System;
using System.Collections.Generic;

namespace com.pelvevel.biz.sea
{
    /// <summary>
    /// Reads a datasource's crawl type and job filter once at construction; GetDSJobResponse reuses
    /// them on every call.
    /// </summary>
    public class DatasourceCrawlStatus 
    {
        private const string InvalidCrawltype = "Invalid crawltype: ";
        /// <summary>
        /// Name of the datasource property holding the crawl type as text; it must parse to a
        /// DCubeCrawlType value or construction fails.
        /// </summary>
        private const string CrawlTypePropName = "crawltype";
        private DatasourceHandler _dsHandler = new DatasourceHandler();
        private dbDatasourceHandler _dbHandler = new dbDatasourceHandler();
        private EvDebugDM2Wrapper logger = LogUtil.getLogger();
        /// <summary>
        /// Set only by GetDsCrawlType through Enum.TryParse, so it is valid by the time
        /// GetJobFilterInstance and GetDSJobResponse read it.
        /// </summary>
        DM2ContentIndexingMsg.DCubeCrawlType _crawlType;
        protected int LocaleId { get; }
        protected int UserId { get; }
        protected DataSourceInfo DsInfo { get; }
        protected DM2ContentIndexingMsg.DCubeCrawlType CrawlType { get { return _crawlType;} }
        /// <summary>
        /// Null for temporary datasources with a live crawl type; GetDSJobResponse never reads it
        /// on that path.
        /// </summary>
        protected IDatasourceCrawlJobFilter JobFilter { get; }        

        /// <summary>
        /// The constructor's order is required: DsInfo must be loaded before GetDsCrawlType reads
        /// its id, and the crawl type must be known before GetJobFilterInstance switches on it.
        /// </summary>
        public DatasourceCrawlStatus(int userId, int datasourceId, int localeId)
        {
            // User and datasource ids must be positive, while a locale id of zero is accepted.
            if (userId <= 0 || datasourceId <= 0 || localeId < 0)
            {
                throw new CustomException(1001, "Invalid user / datasource / locale information received");
            }
            UserId = userId;
            LocaleId = localeId;
            DsInfo = _dsHandler.GetDataSourceInfo(userId, datasourceId);
            if (DsInfo == null)
            {
                throw new CustomException(10627, $"Unable to get detail information for this datasource: {datasourceId}");
            }
            GetDsCrawlType();
            // GetJobFilterInstance is virtual and runs inside this constructor, so an override
            // executes before any derived constructor body.
            JobFilter = GetJobFilterInstance();
        }


        public DM2ContentIndexingMsg.SEJobResp GetDSJobResponse()
        {
            DM2ContentIndexingMsg.SEJobResp jobResponse = null;
            // Only a temporary datasource with a live crawl type takes this branch; a temporary
            // datasource with any other crawl type goes through the job list query below.
            if (DsInfo.dataSourceType == DM2ContentIndexingMsg.SEDSType.cvTemporary 
                && _crawlType == DM2ContentIndexingMsg.DCubeCrawlType.CrawlLive)
            {
                // bypass job response for live browse crawl
                jobResponse = _dsHandler.GetDataSourceJobInfo(UserId, DsInfo.dataSourceId, JobListCategory.COMPLETED_JOBS);
            }
            else
            {
                // When this returns a positive id, the request is pinned to that single job;
                // otherwise the crawl-type-specific filter decides which jobs match.
                int latestJobId = new dbEdiscovery().GetLatestJobIdForDatasource(DsInfo.dataSourceId);
                logger.DebugLvl("DatasourceCrawlStatus:GetDSJobResponse", 4, $"Latest job id: {latestJobId}, " +
                   $"datasource: [{DsInfo.dataSourceId}]");
                // Paging sorts by jobId descending with limit 10, so jobs[0] below is the entry
                // with the highest job id in the returned page.
                JobListRequest jobRequest = new JobListRequest()
                {
                    category = JobManagerDataContract.JobListCategory.COMPLETED_JOBS,   // to get only completed jobs
                    scope = JobListScope.REQUEST_GROUP_JOBS,                            // should not include dependant jobs like group members
                    jobFilter =  latestJobId > 0 ? new JobFilter() { jobId = new List<int>() { latestJobId } } :
                        JobFilter.GetJobFilter(),
                    pagingConfig = JobStatusUtilities.GetPaginationConfig()
                };
                // The client id comes from the selected filter, so it may be a client, entity or
                // pseudo client id depending on the filter class.
                JobListResponse jobListResponse = DataSourceJobManager.GetJobListResponse(jobRequest, 
                    JobFilter.GetDatasourceClientId(), UserId);
                // The null-conditional comparison is false for a null response, a null jobs list
                // or an empty one, and all three raise the same error.
                if (!(jobListResponse?.jobs?.Count > 0))
                {
                    throw new CustomException(10640,
                        $"There are no crawl jobs found for this datasource: {DsInfo.dataSourceId}");
                }
                // Only the status field is filled; no other job details are copied into the
                // response.
                jobResponse = new DM2ContentIndexingMsg.SEJobResp()
                {
                    status = _dsHandler.GetDSStatus(jobListResponse.jobs[0]),
                };
            }
            return jobResponse;
        }

        /// <summary>
        /// Maps crawl type and datasource type to a filter; any combination not listed throws
        /// instead of returning a default filter.
        /// </summary>
        protected virtual IDatasourceCrawlJobFilter GetJobFilterInstance()
        {
            IDatasourceCrawlJobFilter jobFilter = null;
            // Example: crawl type CrawlFull with datasource type cvDB falls into the CrawlFull
            // group's default and gets a BackedupCrawlJobFilter, whereas CrawlLive with cvDB gets
            // a DBCrawlJobFilter.
            switch (_crawlType)
            {
                case DM2ContentIndexingMsg.DCubeCrawlType.CrawlLive:
                    switch (DsInfo.dataSourceType)
                    {
                        case DM2ContentIndexingMsg.SEDSType.cvTemporary:
                            // bypass job response for live browse crawl
                            jobFilter = null;
                            break;
                        case DM2ContentIndexingMsg.SEDSType.cvCloud:
                            jobFilter = new CloudAppsCrawlJobFilter(UserId, DsInfo.dataSourceId, LocaleId);
                            break;
                        case DM2ContentIndexingMsg.SEDSType.cvCloudFolder:
                            jobFilter = new OnedriveCrawlJobFilter(UserId, DsInfo.dataSourceId, LocaleId);
                            break;
                        case DM2ContentIndexingMsg.SEDSType.cvCloudSync:
                            jobFilter = new CloudStorageCrawlJobFilter(UserId, DsInfo.dataSourceId, LocaleId);
                            break;
                        case DM2ContentIndexingMsg.SEDSType.cvDB:
                            jobFilter = new DBCrawlJobFilter(UserId, DsInfo.dataSourceId, LocaleId);
                            break;
                        default:
                            throw new CustomException(10640,
                                $"{InvalidCrawltype}{_crawlType.ToString()}, datasource: " +
                                $"[{DsInfo.displayName}], datasourcetype: [{DsInfo.dataSourceType.ToString()}]");

                    }
                    break;
                // Both backed-up crawl types share one mapping: the two email datasource types get
                // the email filter and every other type gets the backed-up filter.
                case DM2ContentIndexingMsg.DCubeCrawlType.CrawlFull:
                case DM2ContentIndexingMsg.DCubeCrawlType.CrawlFullBackup:
                    switch (DsInfo.dataSourceType)
                    {
                        case DM2ContentIndexingMsg.SEDSType.cvExchange:
                        case DM2ContentIndexingMsg.SEDSType.cvO365Exchange:
                            jobFilter = new EmailCrawlJobFilter(UserId, DsInfo.dataSourceId, LocaleId);
                            break;
                        default:
                            jobFilter = new BackedupCrawlJobFilter(UserId, DsInfo.dataSourceId, LocaleId);
                            break;
                    }
                    break;
                // Import filters need only the datasource id because they read their settings from
                // datasource properties, not from user or locale.
                case DM2ContentIndexingMsg.DCubeCrawlType.ImportFromIndex:
                    jobFilter = new ImportingIndexCrawlJobFilter(DsInfo.dataSourceId);
                    break;
                // This catches any crawl type the switch does not list, including numeric strings
                // that Enum.TryParse accepted but that match no named value.
                default:
                    throw new CustomException(10640,
                                $"{InvalidCrawltype}{_crawlType.ToString()}, datasource: "+
                                $"[{DsInfo.displayName}]");
            }
            return jobFilter;
        }

        /// <summary>
        /// Fails when the property is missing or cannot be parsed; for example, a stored value of
        /// "CrawlFull" sets _crawlType to CrawlFull.
        /// </summary>
        private void GetDsCrawlType()
        {
            Dictionary<string, string> propDic = _dbHandler.GetDatasourceProperty(DsInfo.dataSourceId, 
                new List<string> { CrawlTypePropName });
            // These checks short-circuit, so the dictionary is indexed only after the key is
            // confirmed, and a null dictionary is handled by the null-conditional count.
            if (!(propDic?.Count > 0) || !propDic.ContainsKey(CrawlTypePropName) ||
                !Enum.TryParse(propDic[CrawlTypePropName], out _crawlType))
            {
                throw new CustomException(10640, 
                    $"Unable to get crawl type of this datasource: [{DsInfo.displayName}]");
            }
            logger.DebugLvl("DatasourceCrawlStatus:GetDsCrawlType", 10, $"Crawltype value: {_crawlType.ToString()}, " +
                $"datasource: [{DsInfo.dataSourceId}]");
        }

    }

    /// <summary>
    /// Job filter for backed-up crawls: it restricts the query to one content indexing job id
    /// within the default lookup window.
    /// </summary>
    class BackedupCrawlJobFilter : BackedUpDatasourceCrawlJobManager, IDatasourceCrawlJobFilter
    {
        public BackedupCrawlJobFilter(int userId, int datasourceId, int localeId) : base(userId, datasourceId, localeId, PlanConfig.IgnoreCheck)
        {
        }

        public int GetDatasourceClientId()
        {
            return GetEntityId();
        }

        /// <summary>
        /// Both properties come from overridable methods, so subclasses can change the window or
        /// the job id without rebuilding the filter.
        /// </summary>
        public virtual JobFilter GetJobFilter()
        {
            return new JobFilter()
            {
                completedJobLookupTime = GetLookupTime(),
                jobId = new List<int>() { GetJobId() }
            };
        }

        protected virtual int GetLookupTime()
        {
            return JobStatusUtilities.GetDefaultLookupTime();
        }

        /// <summary>
        /// Uses the first id in the list the database handler returns; a null or empty list is an
        /// error instead of an unfiltered query.
        /// </summary>
        protected virtual int GetJobId()
        {
            List<int> jobIdList = dbHandler.GetCIJobListForDatasource(datasourceId);
            if (!(jobIdList?.Count > 0))
            {
                throw new CustomException(10920,
                    $"There are no crawling jobs found for this datasource: [{datasourceId}]");
            }
            return jobIdList[0];
        }

        /// <summary>
        /// Hides the base class member, so a call through this type returns the task info from
        /// GetTaskInfo.
        /// </summary>
        new public TaskInfo GetLaunchJobParamsDetail()
        {
            return GetTaskInfo();
        }
    }

    /// <summary>
    /// Job filter for email datasources: it scopes the query to the first subclient and to new
    /// email indexing jobs.
    /// </summary>
    class EmailCrawlJobFilter : EmailDatasourceCrawlJobManager, IDatasourceCrawlJobFilter
    {
        public EmailCrawlJobFilter(int userId, int datasourceId, int localeId) : base(userId, datasourceId, 0, localeId, null)
        {
        }

        public int GetDatasourceClientId()
        {
            return GetEntityId();
        }                

        new public TaskInfo GetLaunchJobParamsDetail()
        {
            return GetTaskInfo();
        }

        /// <summary>
        /// GetSubClientIdsList must return at least one id, because indexing [0] on an empty list
        /// throws.
        /// </summary>
        public JobFilter GetJobFilter()
        {
            return new JobFilter()
            {
                completedJobLookupTime = JobStatusUtilities.GetDefaultLookupTime(),
                entity = new GenericEntity()
                {
                    _type_ = EntityType.SUBCLIENT,
                    subclientId = GetSubClientIdsList()[0]
                },
                jobTypeList = new List<JobManagerDataContract.EJobType> { EJobType.Email_Index_New }                
            };
        }
    }

    /// <summary>
    /// Job filter for cloud app live crawls: it scopes the query to the first subclient and cloud
    /// backup jobs, and also to job ids from admin job stats when any exist.
    /// </summary>
    class CloudAppsCrawlJobFilter : CloudAppDatasourceCrawlJobManager, IDatasourceCrawlJobFilter
    {
        public CloudAppsCrawlJobFilter(int userId, int datasourceId, int localeId) : base(userId, 
            datasourceId, localeId, null)
        {

        }

        public int GetDatasourceClientId()
        {
            return GetEntityId();
        }

        new public TaskInfo GetLaunchJobParamsDetail()
        {
            return GetTaskInfo();
        }

        public virtual JobFilter GetJobFilter()
        {            
            List<int> jobIdList = GetJobId();
            // An empty or missing id list becomes a null jobId instead of an empty list, so
            // subclient and job type alone restrict the query.
            return new JobFilter()
            {
                completedJobLookupTime = JobStatusUtilities.GetDefaultLookupTime(),
                entity = new GenericEntity()
                {
                    _type_ = EntityType.SUBCLIENT,
                    subclientId = GetSubClientIdsList()[0]
                },
                jobId = jobIdList?.Count > 0 ? jobIdList : null,
                jobTypeList = new List<JobManagerDataContract.EJobType> { EJobType.CloudBackup }
            };
        }

        /// <summary>
        /// Unlike the backed-up filter, finding no jobs here is only logged, and the null or empty
        /// list is passed back to the caller.
        /// </summary>
        protected virtual List<int> GetJobId()
        {            
            List<int> jobIdList = dbHandler.GetJobIdFromAdminJobStats(GetSubClientIdsList()[0]);
            if (!(jobIdList?.Count > 0))
            {
                logger.DebugLvl("CloudAppsCrawlJobFilter:GetJobId", 2, "No jobs found from JMAdminJobStats");
            }
            return jobIdList;

        }
    }

    /// <summary>
    /// Reuses the cloud app filter's client and task info, but its own JobFilter skips the admin
    /// job stats lookup and matches browse jobs as well as backup jobs.
    /// </summary>
    class OnedriveCrawlJobFilter : CloudAppsCrawlJobFilter
    {
        public OnedriveCrawlJobFilter(int userId, int datasourceId, int localeId) : base(userId, datasourceId, localeId)
        {
        }

        public override JobFilter GetJobFilter()
        {
            return new JobFilter()
            {
                completedJobLookupTime = JobStatusUtilities.GetDefaultLookupTime(),
                entity = new GenericEntity()
                {
                    _type_ = EntityType.SUBCLIENT,
                    subclientId = GetSubClientIdsList()[0]
                },
                jobTypeList = new List<JobManagerDataContract.EJobType> 
                { EJobType.CloudBackup, EJobType.CloudBrowse}
            };
        }
    }

    /// <summary>
    /// Adds nothing to its base, so cloud sync datasources are filtered exactly like the class
    /// above.
    /// </summary>
    class CloudStorageCrawlJobFilter : OnedriveCrawlJobFilter
    {
        public CloudStorageCrawlJobFilter(int userId, int datasourceId, int localeId) : 
            base(userId, datasourceId, localeId)
        {
            
        }
    }

    /// <summary>
    /// Job filter for database datasources: it scopes the query to the first subclient and to the
    /// database browse, data aging and backup job types.
    /// </summary>
    class DBCrawlJobFilter : DBAnalyticsDatasourceCrawlJobManager, IDatasourceCrawlJobFilter
    {
        public DBCrawlJobFilter(int userId, int datasourceId, int localeId = 0) : base(userId, datasourceId, localeId)
        {

        }

        public int GetDatasourceClientId()
        {
            return GetEntityId();
        }

        new public TaskInfo GetLaunchJobParamsDetail()
        {
            return GetTaskInfo();
        }

        public JobFilter GetJobFilter()
        {
            return new JobFilter()
            {
                completedJobLookupTime = JobStatusUtilities.GetDefaultLookupTime(),
                entity = new GenericEntity()
                {
                    _type_ = EntityType.SUBCLIENT,
                    subclientId = GetSubClientIdsList()[0]
                },
                jobTypeList = new List<JobManagerDataContract.EJobType> 
                { EJobType.DbBrowseJob, EJobType.DbDataAgingJob, EJobType.DbBackupJob }
            };
        }
    }

    partial class ImportingIndexCrawlJobFilter : IDatasourceCrawlJobFilter
    {
        private dbDatasourceHandler _dbHandler = new dbDatasourceHandler();
        private EvDebugDM2Wrapper _logger = LogUtil.getLogger();
        private int _clientId;
        private int _dsId;
        private Dictionary<string, string> _importProps;
        /// <summary>
        /// Parsed from the pseudoclientid property on first read and cached once positive; while
        /// the value is missing or not positive it stays 0, and every read parses and logs again.
        /// </summary>
        public int ClientId
        {
            get
            {
                // derive it from datasource properties
                if (_clientId <=0 && _clientId <= 0)
                {                    
                    // Example: pseudoclientid "42" caches 42, while "0", "-5" or "abc" leave the
                    // id at 0.
                    if (_importProps?.ContainsKey("pseudoclientid") == true &&
                        int.TryParse(_importProps["pseudoclientid"], out int clientId) && clientId > 0)
                    {
                        _clientId = clientId;
                        _logger.DebugLvl("ImportingIndexCrawlJobFilter:ClientId", 10, $"Client Id: {_clientId}");
                    }
                    else
                    {
                        _logger.DebugLvl("ImportingIndexCrawlJobFilter:ClientId", 1, "Invalid clientId in datasource properties");
                    }                                        
                }
                return _clientId;
            }
        }
        

        /// <summary>
        /// Reads both import properties up front and fails if neither was returned; either property
        /// may still be absent, so ClientId and GetJobId check for their own key.
        /// </summary>
        public ImportingIndexCrawlJobFilter(int datasourceId)
        {
            _dsId = datasourceId;
            _importProps = _dbHandler.GetDatasourceProperty(datasourceId, 
                GetPropNames());
            if (!(_importProps?.Count > 0))
            {
                throw new CustomException(10640, 
                    $"Unable to get importing information for this datasource: [{datasourceId}]");
            }
        }

        public int GetDatasourceClientId()
        {
            return ClientId;    // we need to return client id as import dscore's properties refers to source dscore as client
        }

        /// <summary>
        /// Pins the query to the single job id taken from importSettings; GetJobId throws if that
        /// id is unusable, so no unpinned filter is built.
        /// </summary>
        public JobFilter GetJobFilter()
        {
            return new JobFilter() { completedJobLookupTime = JobStatusUtilities.GetDefaultLookupTime(),
            jobId = new List<int>() { GetJobId()} };
        }

        public TaskInfo GetLaunchJobParamsDetail()
        {
            // The import request launches its own job, so no crawl task is formed here.
            return null;
        }

        protected List<string> GetPropNames()
        {
            return new List<string> { "pseudoclientid", "importSettings" };
        }

        protected virtual int GetJobId()
        {
            // jobid is importSettings property value for advanced import
            int jobId = _importProps.ContainsKey("importSettings") &&
                int.TryParse(_importProps["importSettings"],
                out int id) && id > 0 ? id : 0;
            // Example: importSettings "1234" gives job 1234, while a missing key, "0" or
            // non-numeric text gives 0 and throws here.
            if (jobId <= 0)
            {
                throw new CustomException(10920,
                    $"There are no jobs found for this datasource: [{_dsId}]");
            }
            _logger.DebugLvl("ImportingIndexCrawlJobFilter:GetJobId", 10, $"JobId: [{jobId}]");
            return jobId;
        }
    }

    partial class ImportIndexBaseJobFilter : ImportIndexJobManager, IDatasourceCrawlJobFilter
    {
        public ImportIndexBaseJobFilter(int userId, int datasourceId, int localeId) : base(userId, datasourceId, localeId)
        {
        }

        /// <summary>
        /// Returns the clientId field set up by the ImportIndexJobManager base class, not an id
        /// read by this class.
        /// </summary>
        public int GetDatasourceClientId()
        {
            return clientId;
        }

        public TaskInfo GetLaunchJobParamsDetail()
        {
            return GetTaskInfo();
        }

        public JobFilter GetJobFilter()
        {
            return new JobFilter()
            {
                completedJobLookupTime = JobStatusUtilities.GetDefaultLookupTime(),
                entity = GetGenericEntity(),
                jobTypeList = GetJobTypes()
            };
        }
    }

    partial class ImportIndexExchangeJobFilter : ImportIndexExchangeJobManager, IDatasourceCrawlJobFilter
    {
        public ImportIndexExchangeJobFilter(int userId, int datasourceId, int localeId) : base(userId, datasourceId, localeId)
        {
        }

        public int GetDatasourceClientId()
        {
            return GetEntityId();
        }

        public TaskInfo GetLaunchJobParamsDetail()
        {
            return GetTaskInfo();
        }

        /// <summary>
        /// Takes the first subclient for the entity, but the job types come from GetJobTypes,
        /// unlike the fixed lists in the other subclient filters.
        /// </summary>
        public JobFilter GetJobFilter()
        {
            return new JobFilter()
            {
                completedJobLookupTime = JobStatusUtilities.GetDefaultLookupTime(),
                entity = new GenericEntity()
                {
                    _type_ = EntityType.SUBCLIENT,
                    subclientId = GetSubClientIdsList()[0]
                },
                jobTypeList = GetJobTypes()
            };
        }
    }

    partial class FileSystemLiveJobFilter : BaseDatasourceCrawlJobManager, IDatasourceCrawlJobFilter
    {
        /// <summary>
        /// These values are filled once by the constructor from datasource properties; a missing or
        /// invalid id is stored as 0.
        /// </summary>
        int _indexServerClientId, _clientId, _subclientId;
        string _clientName;
        bool _isIncrementalCrawl = true;
        Dictionary<string, string> _propDic;  

        /// <summary>
        /// Only the index server client id is checked here; missing client or subclient properties
        /// quietly become 0 and are logged, not rejected.
        /// </summary>
        public FileSystemLiveJobFilter(int userId, int datasourceId, int localeId,
            int indexServerClientId) : base(userId, datasourceId, localeId)
        {
            // This validation raises a plain Exception, unlike the CustomException errors used by
            // the other classes.
            if (indexServerClientId <= 0)
            {
                throw new Exception($"Invalid indexserver client Id: [{indexServerClientId}]");
            }
            _indexServerClientId = indexServerClientId;
            _propDic = GetAllProps();            
            _clientId = _propDic?.ContainsKey("pseudoclientid") == true &&
                int.TryParse(_propDic["pseudoclientid"], 
                out int clientId) && clientId > 0 ? clientId : 0;            
            // With no valid pseudo client id, the client name is left empty and no client lookup
            // is made.
            _clientName = _clientId > 0 ? new dmClient().GetClientName(_clientId) : string.Empty;
            _subclientId = _propDic?.ContainsKey("subclientid") == true &&
                int.TryParse(_propDic["subclientid"],
                out int subclientId) && subclientId > 0 ? subclientId : 0;
            // bool.TryParse writes into the field and sets it false on failure, so the ternary
            // restores true: "False" gives false, while "yes" or a missing key gives true.
            _isIncrementalCrawl = _propDic?.ContainsKey("doincrementalscan") == true &&
                bool.TryParse(_propDic["doincrementalscan"],
                out _isIncrementalCrawl) ? _isIncrementalCrawl : true;
            logger.DebugLvl("FileSystemLiveJobFilter", 10, "Received request to get task info for FS live crawl datasource. " +
                $"Details: datasourceId: [{datasourceId}], indexServerClientId: [{indexServerClientId}], "+
                $"clientId: [{_clientId}], subclientId: [{_subclientId}], do incremental: [{_isIncrementalCrawl}]");
        }

        public int GetDatasourceClientId()
        {
            return _clientId;
        }

        /// <summary>
        /// Returns null when FormCIJobTaskRequest yields no request, rather than failing.
        /// </summary>
        public TaskInfo GetLaunchJobParamsDetail()
        {
            return FormCIJobTaskRequest()?.taskInfo;
        }

        /// <summary>
        /// Builds the task request only from values cached by the constructor, so a later property
        /// change needs a new instance.
        /// </summary>
        protected override CreateTaskReq FormCIJobTaskRequest()
        {
            return DataSourceJobManager.GetJobConfigDetails(userId, _clientId,
                _clientName, _indexServerClientId, _subclientId, _isIncrementalCrawl);
        }

        /// <summary>
        /// Lists the three properties the constructor reads from its property dictionary.
        /// </summary>
        protected override List<string> GetPropNames()
        {
            return new List<string> { "pseudoclientid", "subclientid", "doincrementalscan" };
        }

        public JobFilter GetJobFilter()
        {
            return new JobFilter()
            {
                completedJobLookupTime = JobStatusUtilities.GetDefaultLookupTime(),
                entity = GetGenericEntity(),
                jobTypeList = GetJobTypes()
            };
        }

        protected override List<int> GetSubClientIdsList()
        {
            return new List<int> { _subclientId };
        }

        protected override List<EJobType> GetJobTypes()
        {
            return new List<EJobType> { EJobType.CONTENT_INDEXING };
        }

        /// <summary>
        /// Returns no fixed job ids, so this filter never pins specific jobs.
        /// </summary>
        protected override List<int> GetJobIds(JobListCategory category)
        {
            return null;
        }

        protected override GenericEntity GetGenericEntity()
        {
            return new GenericEntity() { _type_ = EntityType.SUBCLIENT, subclientId = _subclientId };
        }

        protected override int GetEntityId()
        {
            return _clientId;
        }
    }

    /// <summary>
    /// Shared defaults for the job list queries built above.
    /// </summary>
    class JobStatusUtilities
    {
        /// <summary>
        /// Converts a day count to seconds; with the default of 90 days this is 90 × 24 × 60 × 60 =
        /// 7,776,000.
        /// </summary>
        public static int GetDefaultLookupTime()
        {
            return dmSetting.GetSettingIntValue("JobsInLastXDays", 90) * 24 * 60 * 60;
        }

        /// <summary>
        /// Returns the first 10 jobs, newest job id first, which is why GetDSJobResponse reads
        /// jobs[0].
        /// </summary>
        public static PagingConfig GetPaginationConfig()
        {
            return new PagingConfig()
            {
                offset = 0,
                limit = 10,
                sortField = "jobId",
                sortDirection = SortDir.DESC
            };
        }
    }
}
