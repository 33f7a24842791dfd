/*
 * Collects, filters and returns job status for a web front end, and can kill jobs on the same
 * request. getJobStatusList is the entry point. It either refreshes status for explicit job ids
 * taken from the request, or builds a merged list from restore, download, legal-hold and
 * information-management sources, trims it, pages it and turns the rows into JobDetails. Every
 * private step reports failures by appending to the shared errList and messages lists instead of
 * throwing, and getJobStatusList attaches both lists to the response it returns. The static
 * helpers at the end send XML requests to the job manager and classify a job's suspend or kill
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DM2ContentIndexingDataContract;
using DM2WebDB;
using DM2WebDB.CommServ;
using DM2WebLib.Utils;
using DM2WebLib;
using com.pelvevel.biz.common;
using com.pelvevel.biz.legacy;
using pelvevel.utils;
using QSDKApiCsWrapper.QSDKApi;
using System.Data;

using XmlManagedMsg;
using TMMsgMsg;
using TMMsgDataContract;
using CVGuiMsg;
using JobManagerMsg;
using JobManagerDataContract;
using Error = DM2ContentIndexingDataContract.Error;

namespace com.pelvevel.biz.jobStatus
{
    /// <summary>
    /// Instances hold per-request error and message lists, so a fresh JobStatus keeps one
    /// response's errors separate from another's; entries accumulate for as long as an instance is
    /// reused.
    /// </summary>
    public class JobStatus
    {
        /// <summary>
        /// Both log flags are read once, when the instance is built, so a log level changed later
        /// takes effect only for new instances.
        /// </summary>
        bool VERBOSE = GlobalInitializer.getLogger().GetLogLevel() >= 5;
        bool LOG_DIAGNOSE = GlobalInitializer.getLogger().GetLogLevel() >= 10;

        /// <summary>
        /// Maps numeric pending-reason codes 0 to 12 to the keywords sent to the UI; getErrorStatus
        /// is its only reader and turns 0 and unknown codes into an empty string.
        /// </summary>
        private static Dictionary<int, String> errorStatusHashList;
        /// <summary>
        /// Translates the sort field names used by the UI paging config into the matching column
        /// names of the merged job table; getJobDetailsList rewrites the request's sortField
        /// through it.
        /// </summary>
        private static Dictionary<String, String> pageSortOrder;

        /// <summary>
        /// Shared sinks for errors and user-facing messages; every method that catches an exception
        /// appends here, and getJobStatusList copies these references into the response.
        /// </summary>
        List<Error> errList;
        List<String> messages;

        /// <summary>
        /// The static constructor fills both lookup tables before first use; Dictionary.Add would
        /// throw on a duplicate key, so each code or UI field name may appear only once.
        /// </summary>
        static JobStatus()
        {
            errorStatusHashList = new Dictionary<int, string>();
            errorStatusHashList.Add(0, "NOERROR");
            errorStatusHashList.Add(1, "OPERATIONWINDOW");
            errorStatusHashList.Add(2, "NORESOURCES");
            errorStatusHashList.Add(3, "NETWORKFAILURE");
            errorStatusHashList.Add(4, "APPFAILURE");
            errorStatusHashList.Add(5, "NOCAUSE");
            errorStatusHashList.Add(6, "STOPCAUSE");
            errorStatusHashList.Add(7, "INTERRUPTCAUSE");
            errorStatusHashList.Add(8, "ACTIVITYCAUSE");
            errorStatusHashList.Add(9, "DEPENDANTJOBCAUSE");
            errorStatusHashList.Add(10, "DORMANTJOBCAUSE");
            errorStatusHashList.Add(11, "NORESOURCESCHECKSTREAMS");
            errorStatusHashList.Add(12, "JMPHASETOBERETRIED");

            pageSortOrder = new Dictionary<string, string>();
            pageSortOrder.Add("jobId", dmRestoreJob.Columns.job_id.ToString());
            pageSortOrder.Add("jobType", dmRestoreJob.Columns.job_type.ToString());
            pageSortOrder.Add("destClientName", dmRestoreJob.Columns.dest_client_name.ToString());            
            pageSortOrder.Add("percentComplete", dmRestoreJob.Columns.percent_complete.ToString());
            pageSortOrder.Add("pendingReason", dmRestoreJob.Columns.pending_reason.ToString());
            pageSortOrder.Add("jobStartTime", dmRestoreJob.Columns.job_start_time.ToString());
            pageSortOrder.Add("jobEndTime", dmRestoreJob.Columns.job_end_time.ToString());
            pageSortOrder.Add("status", dmRestoreJob.Columns.status.ToString());
        }

        public JobStatus()
        {
            errList = new List<Error>();
            messages = new List<string>();
        }

        /// <summary>
        /// Entry point that always returns a non-null response. A null request, or a missing
        /// userInfo outside ComplianceSearch mode, only adds an error. Otherwise an optional kill
        /// runs first, and then either the child-id refresh or the full list fetch fills the
        /// response.
        /// </summary>
        public JobStatusResponse getJobStatusList(JobStatusRequest jobRequest)
        {
            string TAG = string.Empty;

            JobStatusResponse jobResponse = null;
            try
            {
                TAG = "JobStatus:getJobStatusList";
                GlobalInitializer.getLogger().DebugLvl(TAG, 5, "Request received.. ");
                if (VERBOSE)
                {
                    GlobalInitializer.getLogger().DebugLvl(TAG, 5, " Job Status Request  : [{0}]", global::com.pelvevel.biz.common.utils.EncodeWrapper(jobRequest));
                }

                jobResponse = new JobStatusResponse();

                // The request checks only add errors and fall through, so the response still comes
                // back with an empty job list and the error attached.
                if (null == jobRequest)
                {
                    GlobalInitializer.getLogger().DebugLvl(TAG, 1, "Request Object is null");
                    errList.Add(global::com.pelvevel.biz.common.utils.createErrorObj((int)EJobStatusErrorCode.JOB_STATUS_SP_REQUEST_NULL, "Request Object is null"));
                }
                else if (null == jobRequest.userInfo && jobRequest.siteMode != SiteMode.ComplianceSearch)
                {
                    GlobalInitializer.getLogger().DebugLvl(TAG, 1, "UserDetails is null.Also Sitemode is not compliance. No Job Details can be fetched");
                    errList.Add(global::com.pelvevel.biz.common.utils.createErrorObj((int)EJobStatusErrorCode.JOB_STATUS_SP_REQUEST_NULL, "UserDetails is null.Also Sitemode is not compliance. No Job Details can be fetched"));
                }                
                else
                {
                    // A kill request still goes on to fetch the list afterwards, so the same
                    // response carries the kill outcome in messages or errList together with
                    // refreshed job data.
                    GlobalInitializer.getLogger().DebugLvl(TAG, 2, "Request operation : [{0}]", jobRequest.isKillRequest == true ? "Kill " : "Fetch/Refresh");

                    //Handle Kill Job Request                   
                    if (jobRequest.isKillRequest == true)
                    {
                        // The boolean result is ignored here; success or failure reaches the
                        // caller only through messages and errList.
                        killJobWrapper(jobRequest);
                    }

                    List<int> childJobIds = null;

                    // pendingReason in the request is read as a comma-separated list of job ids;
                    // for example "101,102" yields [101, 102] and switches to the status refresh
                    // path.
                    if (jobRequest.jobDetails != null && !string.IsNullOrEmpty(jobRequest.jobDetails.pendingReason))
                    {
                        childJobIds = getJobIDListFromString(jobRequest.jobDetails.pendingReason);
                    }                        

                    // An empty parse result, such as when no part of pendingReason is an integer,
                    // falls back to the normal job details listing.
                    if (childJobIds != null && childJobIds.Count > 0)
                    {
                        // Handle status refresh for the DM2_JobTable entries
                        jobResponse = GetStatusForJobs(childJobIds);

                    }
                    else
                    {
                        // Handle the Job Details request 
                        getJobDetailsList(jobRequest, ref jobResponse);
                    }
                }
                }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(TAG, e);
                errList.Add(global::com.pelvevel.biz.common.utils.createErrorObj((int)EJobStatusErrorCode.JOB_STATUS_SP_UNKNOWN_ERROR, e.Message));
            }

            // An exception from the response constructor or an early step could leave the response
            // null, so a fresh one is made here to keep the non-null guarantee.
            if (null == jobResponse)
            {
                jobResponse = new JobStatusResponse();
            }

            // Lists are attached even when empty, so the caller always gets collections and never
            // has to tell missing from empty.
            if (errList != null)
            {
                jobResponse.errList = errList;
            }

            if (messages != null)
            {
                jobResponse.messages = messages;
            }
            
            if (LOG_DIAGNOSE)
            {
                GlobalInitializer.getLogger().DebugLvl(TAG, 10, "Job Status Response : [{0}]", global::com.pelvevel.biz.common.utils.EncodeWrapper(jobResponse));
            }
            GlobalInitializer.getLogger().DebugLvl(TAG, 5, "Response sent.. ");

            return jobResponse;
        }

        /// <summary>
        /// Builds the merged job table in a fixed order: restore jobs, then download jobs, then
        /// legal-hold jobs, then information-management jobs. Each later source replaces rows of
        /// earlier ones with the same job_id. The merged rows are then trimmed, sorted, paged and
        /// converted into the response. It returns true only when at least one row was found.
        /// getJobStatusList passes it a non-null request.
        /// </summary>
        private bool getJobDetailsList(JobStatusRequest jobRequest, ref JobStatusResponse jobResponse)
        {
            string TAG = "JobStatus::getJobDetailsList";
            bool retVal = false;

            DataTable jobDetailsTable = null;

            try
            {

                jobDetailsTable = new DataTable();

                int recordCount = 0;
                // The schema is created before any merge, so the first
                // removeDuplicateEntriesAndMerge call finds matching column names and types.
                makeDataTableSchema(ref jobDetailsTable);

                // Restore, download and legal-hold lookups all dereference userInfo, so they run
                // only when it is present; ComplianceSearch requests without a user skip straight
                // to the information-management step.
                if(jobRequest != null && jobRequest.userInfo != null)
                {

                string childRestoreJobIds = string.Empty;

                // Restore jobs are limited to the 168-hour query range; the empty string means no
                // result-set filter.
                DataTable restoreJobStatusTable = getRestoreJobStatus(jobRequest.userInfo, (int)EJobStatusQueryRange.EJSQR_168HOURS, string.Empty);

                if (restoreJobStatusTable != null && restoreJobStatusTable.Rows.Count > 0)
                {
                    // The restore job ids are collected before merging so the download query can
                    // exclude jobs that are already listed as restore jobs.
                    childRestoreJobIds = getJobIdList(restoreJobStatusTable);
                    jobDetailsTable = removeDuplicateEntriesAndMerge(jobDetailsTable, restoreJobStatusTable);
                    recordCount = restoreJobStatusTable.Rows.Count;
                }
                else 
                {
                    recordCount = 0;
                }

                GlobalInitializer.getLogger().DebugLvl(TAG, 4, "Records For RestoreJobs : [{0}]", recordCount);
                
                
                // recordCount is overwritten per source and only feeds the log lines; it never
                // holds a running total.
                DataTable downloadJobStatusTable = getDMDownloadJobStatus(jobRequest, childRestoreJobIds);

                if (downloadJobStatusTable != null && downloadJobStatusTable.Rows.Count > 0)
                {
                    jobDetailsTable = removeDuplicateEntriesAndMerge(jobDetailsTable, downloadJobStatusTable);
                    recordCount = downloadJobStatusTable.Rows.Count;
                }
                else 
                {
                    recordCount = 0;
                }

                GlobalInitializer.getLogger().DebugLvl(TAG, 4, "Records For dmdownloadJobStatus : [{0}]", recordCount);

                DataTable legalHoldDataTable = getLegalHoldJobStatus(jobRequest);

                if (legalHoldDataTable != null && legalHoldDataTable.Rows.Count > 0)
                {
                    jobDetailsTable = removeDuplicateEntriesAndMerge(jobDetailsTable, legalHoldDataTable);
                            recordCount = legalHoldDataTable.Rows.Count;
                }
                else 
                {
                    recordCount = 0;
                }
                            
                GlobalInitializer.getLogger().DebugLvl(TAG, 4, "Records For legalHoldJobStatus : [{0}]", recordCount);

            }
                 
                DataTable infoMgmtDataTable = null;
                // userGuid becomes empty when userInfo or its guid is missing or blank, so the
                // check below depends only on the guid and the site mode.
                string userGuid = (jobRequest != null && jobRequest.userInfo != null && !string.IsNullOrWhiteSpace(jobRequest.userInfo.userGuid)) ? jobRequest.userInfo.userGuid : string.Empty;

                GlobalInitializer.getLogger().DebugLvl(TAG, 2, "Requested Site mode : [{0}] and userguid : [{1}] ", jobRequest.siteMode.ToString(), userGuid);

                // Fetch from Infomgmjobstatus only when a user guid is known or SiteMode is ComplianceSearch.
                if (!string.IsNullOrWhiteSpace(userGuid) || jobRequest.siteMode == SiteMode.ComplianceSearch)
                {
                infoMgmtDataTable = (new dmInfoManagementJobs()).GetInfoManagementJobStatus(userGuid);

                    if (infoMgmtDataTable != null && infoMgmtDataTable.Rows.Count > 0)
                    {
                        jobDetailsTable = removeDuplicateEntriesAndMerge(jobDetailsTable, infoMgmtDataTable);
                        recordCount = infoMgmtDataTable.Rows.Count;
                    }
                    else 
                    {
                        recordCount = 0;
                    }

                    GlobalInitializer.getLogger().DebugLvl(TAG, 4, "Records For infoMgmtJobStatus : [{0}]", infoMgmtDataTable == null? 0 : infoMgmtDataTable.Rows.Count == 0 ? 0 : infoMgmtDataTable.Rows.Count);
                }

                // With no rows from any source the method returns false and leaves jobStatusList
                // and totalRecordsWithoutPaging untouched.
                if (jobDetailsTable != null && jobDetailsTable.Rows.Count > 0)
                {
                    int totalRecords = 0;

                    // This rewrites the caller's pagingConfig in place; for example "jobId"
                    // becomes the job_id column name, while an unknown field such as "owner"
                    // becomes empty.
                    if (jobRequest.pagingConfig != null && !string.IsNullOrEmpty(jobRequest.pagingConfig.sortField))
                    {
                        //convert the pagesortField to databasetable column name
                        if (pageSortOrder.ContainsKey(jobRequest.pagingConfig.sortField))
                        {
                            jobRequest.pagingConfig.sortField = pageSortOrder[jobRequest.pagingConfig.sortField];
                        }
                        else
                        {
                            jobRequest.pagingConfig.sortField = string.Empty;
                        }
                    }

                    // Rows are first cut to the page size with the highest job ids by
                    // reduceDataTableSize, then paged, and then converted to JobDetails, so paging
                    // only ever sees that reduced set.
                    jobResponse.jobStatusList = createJobDetailsObject(global::com.pelvevel.biz.common.utils.performPagingForDataTable(reduceDataTableSize(jobDetailsTable), jobRequest.pagingConfig, "", ref totalRecords).ToArray<DataRow>());
                    // totalRecords comes back through the ref parameter of the paging helper and
                    // is counted over the already reduced table.
                    jobResponse.totalRecordsWithoutPaging = totalRecords;
                    
                    GlobalInitializer.getLogger().DebugLvl(TAG, 2, "Total number of records  : [{0}]", totalRecords);

                    retVal = true;
                }



                }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(TAG, e);
                errList.Add(global::com.pelvevel.biz.common.utils.createErrorObj((int)EJobStatusErrorCode.JOB_STATUS_SP_UNKNOWN_ERROR, e.Message));
                retVal = false;
            }

            GlobalInitializer.getLogger().DebugLvl(TAG, 3, "ReturnValue :[{0}]", retVal);
            return retVal;
        }

        /// <summary>
        /// Fetches download jobs for the user's guid, skipping the comma-separated restore job ids,
        /// and then lets SyncJobStatus update the table through its ref parameter. Any exception is
        /// recorded in errList and null or the partial table is returned.
        /// </summary>
        private DataTable getDMDownloadJobStatus(JobStatusRequest jobRequest, string excludeRestoreJobIdList)
        {
            string TAG = "JobStatus:getDMDownloadJobStatus";

            DataTable downloadJobStatusTable = null;

            try
            {

                string userGuid = jobRequest.userInfo.userGuid;
       
                downloadJobStatusTable = (new DM2WebDB.dmDownload()).GetRestoreJobId(userGuid, 0, excludeRestoreJobIdList);

                (new dmRestoreJob()).SyncJobStatus(ref downloadJobStatusTable, true);    
            

            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(TAG, e);
                errList.Add(global::com.pelvevel.biz.common.utils.createErrorObj((int)EJobStatusErrorCode.JOB_STATUS_SP_UNKNOWN_ERROR, e.Message));
            }


            return downloadJobStatusTable;
        }

        /// <summary>
        /// Turns the job_id column into a comma-joined string, skipping null and non-positive
        /// values; for example rows 7, null, 0 and 12 give "7,12", and an empty or null table gives
        /// an empty string.
        /// </summary>
        private string getJobIdList(DataTable dt)
        {
            string jobIdString = string.Empty;

            if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
            {
                // The query is lazy and is run again by Count() and again by ToArray(), so the
                // rows are enumerated twice.
                var jobIds = from DataRow row in dt.Rows
                             let value = row.Field<int?>(dmRestoreJob.Columns.job_id.ToString())
                             where value != null && value > 0
                             select value.ToString();
                if (jobIds != null && jobIds.Count() > 0)
                {
                    jobIdString = String.Join(",", jobIds.ToArray());
                }
            }


            return jobIdString;
        }

        /// <summary>
        /// Loads legal-hold backup jobs for the requesting user. It returns null when the user
        /// check fails, the domain is missing or an exception is logged. The CS-domain branch
        /// queries by user name only, while other domains also pass the domain name and group list.
        /// </summary>
        private DataTable getLegalHoldJobStatus(JobStatusRequest jobRequest)
        {
            string TAG = "JobStatus::getLegalHoldJobStatus";
            DataTable legalHoldJobStatus = null;

            try
            {
                string username = jobRequest.userInfo.userName;
                string userguid = jobRequest.userInfo.userGuid;
                int userId = 0;
        
        // By C# precedence && binds tighter than ||, so a non-empty userName passes on its own,
        // and GetUserInfo runs only when userName is empty and userGuid is set.
        if (!string.IsNullOrEmpty(username) || !string.IsNullOrEmpty(userguid) && DM2WebDB.dmSecurity.GetUserInfo(ref userId, ref userguid, ref username))
        {
            if (jobRequest.userInfo.domain != null)
            {
                if (jobRequest.userInfo.domain.isCS)
                {
                            legalHoldJobStatus = new dmLegalHoldJobs().getLegalHoldBackupJobStatus(username, (WebUtilities.getDestinationClientID(false)));
                        }
                        else
                        {
                            legalHoldJobStatus = new dmLegalHoldJobs().getLegalHoldBackupJobStatus(username, jobRequest.userInfo.domain.domainName, jobRequest.userInfo.groupList, (WebUtilities.getDestinationClientID(false)));
                        }
                    }
                }

            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(TAG, e);
                errList.Add(global::com.pelvevel.biz.common.utils.createErrorObj((int)EJobStatusErrorCode.JOB_STATUS_SP_UNKNOWN_ERROR, e.Message));
            }

            return legalHoldJobStatus;
        }

        /// <summary>
        /// Runs the restore status query for one user over the 1-hour range only for its effect on
        /// the job records; the returned table is discarded.
        /// </summary>
        public void SyncDM2JobStatus(String userGUID)
        {
            UserInfo ui = new UserInfo();
            ui.userGuid = userGUID;
            getRestoreJobStatus(ui, (int)EJobStatusQueryRange.EJSQR_1HOUR, string.Empty);
        }

        /// <summary>
        /// Result set ids are joined with ';', for example ["a","b"] becomes "a;b", and a null or
        /// empty list skips the call entirely.
        /// </summary>
        public void SyncDM2JobStatus(List<String> resultSetIds)
        {
            if (resultSetIds != null && resultSetIds.Count > 0)
            {
                // A null UserInfo makes getRestoreJobStatus pass an empty user id, so only the
                // result set ids narrow the query.
                getRestoreJobStatus(null, (int)EJobStatusQueryRange.EJSQR_1HOUR, string.Join(";",resultSetIds.ToArray()));
            }
        }

        /// <summary>
        /// Public wrapper over dmRestoreJob.GetStatus that turns a missing user or guid into an
        /// empty id. It also turns exceptions into errList entries and a null return, so callers
        /// must check for null.
        /// </summary>
        public DataTable getRestoreJobStatus(UserInfo oUserInfo, int withinHours, string resultSetIds)
        {
            string TAG = "JobStatus::getRestoreJobStatus";

            DataTable jobStatusTable = null;

            try
            {

                // The guid is what the query receives as its user id; the numeric 0 and the empty
                // string are passed as fixed arguments.
                string userId = oUserInfo != null && !string.IsNullOrEmpty(oUserInfo.userGuid) ? oUserInfo.userGuid : string.Empty; 

                jobStatusTable = (new dmRestoreJob()).GetStatus(userId, string.Empty, 0, withinHours, resultSetIds);
                GlobalInitializer.getLogger().DebugLvl(TAG, 2, " Total number of record retrieve : [{0}]", jobStatusTable == null? 0 : jobStatusTable.Rows.Count == 0? 0: jobStatusTable.Rows.Count);


            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(TAG, e);
                errList.Add(global::com.pelvevel.biz.common.utils.createErrorObj((int)EJobStatusErrorCode.JOB_STATUS_SP_UNKNOWN_ERROR, e.Message));
            }


            return jobStatusTable;
        }


        /// <summary>
        /// Converts raw rows into JobDetails. It returns null for null or empty input and skips
        /// rows whose job_id is not a positive integer. A failure on one row is logged and that row
        /// is dropped, without stopping the others.
        /// </summary>
        private List<JobDetails> createJobDetailsObject(DataRow[] dataRowList)
        {
            List<JobDetails> jobDetailsList = null;
            string TAG = "JobStatus::createJobDetailsObject";
            try
            {
                
                // Callers get null rather than an empty list when there are no rows, so
                // jobStatusList stays null in that case.
                if(dataRowList == null || dataRowList.Count() == 0)
                {
                    GlobalInitializer.getLogger().DebugLvl(TAG, 1, "Input list is null or count is < 0. CAn't proceed further");
                    return null;
                }

                jobDetailsList = new List<JobDetails>();

                foreach (DataRow row in dataRowList)
                {
                    JobDetails jobBid = null;
                    try
                    {
                        int jobId = 0;
                        // job_id goes through ToString and TryParse, so a DBNull value parses to 0
                        // and the row is skipped by the check below.
                        int.TryParse(row[dmRestoreJob.Columns.job_id.ToString()].ToString(), out jobId);
                        if (jobId <= 0)
                        {
                            continue;
                        }
                        jobBid = new JobDetails();
                        jobBid.jobId = jobId;
                        jobBid.jobType = row[dmRestoreJob.Columns.job_type.ToString()].ToString();
                        jobBid.status = getJobStatus(row[dmRestoreJob.Columns.status.ToString()].ToString());
                        jobBid.percentComplete = row[dmRestoreJob.Columns.percent_complete.ToString()].ToString();
                        // The numeric pending-reason code becomes a keyword through
                        // getErrorStatus; for example "3" becomes "NETWORKFAILURE" and "0" becomes
                        // an empty string.
                        jobBid.pendingReason = getErrorStatus(row[dmRestoreJob.Columns.pending_reason.ToString()].ToString());
                        jobBid.destClientName = row[dmRestoreJob.Columns.dest_client_name.ToString()].ToString();
                        long temp = 0;
                        long.TryParse(row[dmRestoreJob.Columns.job_start_time.ToString()].ToString(), out temp);
                        // Start and end times are stored as strings and scaled by 1000 after
                        // parsing; for example "1500" becomes 1500000, and an unparsable or empty
                        // value becomes 0.
                        jobBid.jobStartTime = temp * 1000;
                        temp = 0;
                        long.TryParse(row[dmRestoreJob.Columns.job_end_time.ToString()].ToString(), out temp);
                        jobBid.jobEndTime = temp * 1000;
                        jobDetailsList.Add(jobBid);
                    }
                    catch (Exception e)
                    {
                        GlobalInitializer.getLogger().logException(TAG, e);
                    }
                }

            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(TAG, e);
            }

            return jobDetailsList;

        }
                
        // Serve the kill job request
        private bool killJobWrapper(JobStatusRequest jobRequest)
        {
            // Kills the requested job only when the request reports it as submitted, ready,
            // running or waiting. The state comes from the request and is not queried again. Any
            // other state counts as success, with only an info message. The user's guid must
            // resolve to a positive user id. Every outcome is reported through messages and
            // errList.
            string TAG = "JobStatus::killJobWrapper";

            bool retVal = false;

            try
            {


                if (jobRequest.jobDetails != null && jobRequest.jobDetails.jobId > 0)
                {
                
                    // The status check uses the client-supplied jobDetails.status, so a job the
                    // client reports as completed is never sent a kill command, whatever its real
                    // state is.
                    if ((jobRequest.jobDetails.status == EJobStatus.EJOB_STATUS_SUBMITTED
                        || jobRequest.jobDetails.status == EJobStatus.EJOB_STATUS_READY
                        || jobRequest.jobDetails.status == EJobStatus.EJOB_STATUS_RUNNING
                        || jobRequest.jobDetails.status == EJobStatus.EJOB_STATUS_WAITING))
                    {

                        string userGuid = jobRequest.userInfo.userGuid;
                        string userName = string.Empty;
                        int userId = 0;

                        // GetUserInfo fills userId from the guid through its ref parameters; a
                        // false result or a non-positive id yields the user-unknown error and no
                        // kill.
                        if (DM2WebDB.dmSecurity.GetUserInfo(ref userId, ref userGuid, ref userName) && userId > 0)
                        {
                            // killJob also adds an errList entry if it throws, so an exception
                            // there can produce two error entries: its own and the kill-failed one
                            // below.
                            if (killJob(jobRequest.jobDetails.jobId, userId))
                            {
                                messages.Add("Requested job is successfully killed");
                                GlobalInitializer.getLogger().DebugLvl(TAG, 2, string.Format("Requested job is killed with JobId : [{0}]", jobRequest.jobDetails.jobId));
                                retVal = true;
                            }
                            else
                            {
                                // add error message.
                                messages.Add("Kill Job Request Failed");
                                errList.Add(global::com.pelvevel.biz.common.utils.createErrorObj((int)EJobStatusErrorCode.JOB_STATUS_SP_KILL_FAILED, "Kill Job Request Failed"));
                                GlobalInitializer.getLogger().DebugLvl(TAG, 1, string.Format("Requested job cannot be killed with JobId : [{0}]", jobRequest.jobDetails.jobId));
                            }
                        }
                        else
                        {
                            errList.Add(global::com.pelvevel.biz.common.utils.AddError((int)EJobStatusErrorCode.JOB_STATUS_SP_USER_UNKNOWN, string.Format("User Unknown. Job :[{0}] camnot be killed",jobRequest.jobDetails.jobId), TAG));
                        }

                    }
                    else
                    {
                        // there is no point in killing Jobs which are not in running state.
                        retVal = true;
                        // add info message.
                        messages.Add(string.Format("Requested job cann't be killed with JobId : [{0}] ", jobRequest.jobDetails.jobId));
                        // The job is left alone and retVal stays true, so callers treat a
                        // non-killable state as handled rather than as a failure.
                        GlobalInitializer.getLogger().DebugLvl(TAG, 2, string.Format("Requested job cann't be killed with JobId : [{0}] and the status : [{1}]  ", jobRequest.jobDetails.jobId,jobRequest.jobDetails.status));
                    }
                    

                }
                else
                {
                    // Add error message.
                    errList.Add(global::com.pelvevel.biz.common.utils.createErrorObj((int)EJobStatusErrorCode.JOB_STATUS_SP_REQUEST_NULL, "Invalid Jobdetails or null"));
                    GlobalInitializer.getLogger().DebugLvl(TAG, 1, "Invalid Jobdetails or null");
                }

            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(TAG, e);
                errList.Add(global::com.pelvevel.biz.common.utils.createErrorObj((int)EJobStatusErrorCode.JOB_STATUS_SP_UNKNOWN_ERROR, e.Message));
                retVal = false;
            }

            GlobalInitializer.getLogger().DebugLvl(TAG, 3, " ReturnValue :[{0}]", retVal);

            return retVal;
        }



        // kill the job with jobid with webUserId.

        private bool killJob(long jobId, int userId)
        {
            string TAG = "JobStatus::killJob";


            bool retVal = false;

            try
            {

                uint returnValue = 0;

                // Sends the kill command. The web server host is resolved from the CommClientName
                // setting, and the command goes with the CommServe host name and the focus from
                // dmConf. A missing setting or host makes it return false without calling the API
                // or logging an error code.
                string commServeName = dmConf.getCommServHostName();
                string focus = dmConf.getFocus();
                // The null-conditional keeps a missing setting from throwing; oSetting is then
                // null and the kill is skipped.
                String oSetting = new DM2WebDB.dmSetting().GetSetting("CommClientName")?.ToString();
                if(oSetting != null && !String.IsNullOrEmpty(oSetting) && oSetting != System.DBNull.Value.ToString()  && oSetting != string.Empty)
                {
                      string webserverhost= dmConf.getWebServerHostName(oSetting);
                      if (webserverhost != null && webserverhost != string.Empty)
                      {
                          using (QsdkWrapper templQSDKWrapper = new QsdkWrapper())
                          {

                        // The QsdkWrapper instance is not used directly; the call is made inside
                        // its using block so it stays in scope and is disposed after the static
                        // API call returns.
                        returnValue = QsdkApiWrapper.CVJobControlGUIAPI_Kill(webserverhost, focus, commServeName, jobId, userId);

                              // Only a return code of 0 counts as success; any other code is
                              // logged below and retVal stays false.
                              if (returnValue == 0)
                              {
                                  retVal = true;
                              }
                          }
                          GlobalInitializer.getLogger().DebugLvl(TAG, 2, string.Format("Error code for the jobId : [{0}] for the Kill job request is [{1}]", jobId, returnValue));
                      }                      
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(TAG, e);
                errList.Add(global::com.pelvevel.biz.common.utils.createErrorObj((int)EJobStatusErrorCode.JOB_STATUS_SP_UNKNOWN_ERROR, e.Message));
                retVal = false;
            }

            GlobalInitializer.getLogger().DebugLvl(TAG, 3, "ReturnValue :[{0}] for input jobId : [{1}], userId : [{2}] ", retVal, jobId, userId);
            return retVal;
        }

        // Get the Job status for the webdownload and restore dm2 jobs

        private EJobStatus getJobStatus(string val)
        {
            // Maps a numeric status string to EJobStatus. A failed parse leaves enumVal at 0,
            // which then goes through the same IsDefined check. Any value not defined in the enum
            // becomes EJOB_STATUS_NONE.
            string TAG = "JobStatus::getJobStatus";
            EJobStatus jobStatus = EJobStatus.EJOB_STATUS_NONE;
            try
            {
                int enumVal = 0;
                if (!int.TryParse(val, out enumVal))
                {
                    GlobalInitializer.getLogger().DebugLvl(TAG, 3, "Integer parse failed for the val : [{0}]", val);
                }
                jobStatus = Enum.IsDefined(typeof(EJobStatus), enumVal) ? (EJobStatus)enumVal : EJobStatus.EJOB_STATUS_NONE;
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(TAG, e);
            }
            return jobStatus;
        }

        //Conversion of number to keyword to send to UI
        private string getErrorStatus(string val)
        {
            // Turns a numeric pending-reason code into a keyword from errorStatusHashList.
            // Unparsable text, 0, and any code missing from the table all give an empty string, so
            // the UI shows nothing for them.
            string TAG = "JobStatus::getErrorStatus";
            string errorStatus = string.Empty;
            try
            {
                int enumVal = 0;
                if (!int.TryParse(val, out enumVal))
                {
                    GlobalInitializer.getLogger().DebugLvl(TAG, 3, "Integer parse failed for the val : [{0}]", val);
                }
                else
                {
                    if (0 == enumVal)
                    {
                        errorStatus = string.Empty; //removing 'No Error' display for null error codes
                    }
                    else
                    {
                        if (null != errorStatusHashList && errorStatusHashList.ContainsKey(enumVal))
                        {
                            errorStatus = errorStatusHashList[enumVal];
                        } else
                        {
                            errorStatus = string.Empty;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(TAG, e);
            }
            return errorStatus;
        }
        // Generate the datatable schema

        private void makeDataTableSchema(ref DataTable jobDetailsTable)
        {
            // Adds the eight job columns with the types the merge and sort steps expect, with the
            // times kept as strings. Calling it twice on the same table would throw a duplicate
            // column error, so every caller uses it on a new table only.
            if (jobDetailsTable == null)
            {
                jobDetailsTable = new DataTable();
            }
            jobDetailsTable.Columns.Add(new DataColumn(dmRestoreJob.Columns.job_id.ToString(), typeof(int)));
            jobDetailsTable.Columns.Add(new DataColumn(dmRestoreJob.Columns.job_type.ToString(), typeof(string)));
            jobDetailsTable.Columns.Add(new DataColumn(dmRestoreJob.Columns.dest_client_name.ToString(), typeof(string)));
            jobDetailsTable.Columns.Add(new DataColumn(dmRestoreJob.Columns.status.ToString(), typeof(int)));
            jobDetailsTable.Columns.Add(new DataColumn(dmRestoreJob.Columns.percent_complete.ToString(), typeof(int)));
            jobDetailsTable.Columns.Add(new DataColumn(dmRestoreJob.Columns.pending_reason.ToString(), typeof(int)));
            jobDetailsTable.Columns.Add(new DataColumn(dmRestoreJob.Columns.job_start_time.ToString(), typeof(string)));
            jobDetailsTable.Columns.Add(new DataColumn(dmRestoreJob.Columns.job_end_time.ToString(), typeof(string)));
        }

        /// <summary>
        /// Removes from destTable every row whose job_id also appears in mergeTable, then merges
        /// mergeTable in, so the newer source wins. For example, if dest holds restore job 5 and
        /// mergeTable holds download job 5, only the download row remains. An exception is logged
        /// and the partly processed destTable is returned.
        /// </summary>
        private DataTable removeDuplicateEntriesAndMerge(DataTable destTable, DataTable mergeTable)
        {
            string TAG = "JobStatus::removeDuplicateEntriesAndMerge";
            try
            {
                if (destTable == null)
                {
                    destTable = new DataTable();
                    makeDataTableSchema(ref destTable);
                }


                // An empty or null mergeTable leaves destTable unchanged, so a source with no rows
                // never removes entries.
                if (mergeTable == null || mergeTable.Rows == null || mergeTable.Rows.Count <= 0)
                {
                    return destTable;
                }

                // The duplicate scan only runs when destTable has rows, which is why the first
                // merge into the fresh schema table skips it.
                if (destTable.Rows != null && destTable.Rows.Count > 0)
                {
                    string removedJobIds = string.Empty;

                    foreach (DataRow row in mergeTable.Rows)
                    {
                        string condition = string.Empty;
                        string jobid = row[dmRestoreJob.Columns.job_id.ToString()].ToString();
                        // The Select filter has the form "job_id = 42"; the id is inserted as raw
                        // text, so a non-numeric or empty job_id makes Select throw and ends the
                        // merge through the catch.
                        condition = string.Format("{0} = {1}", dmRestoreJob.Columns.job_id.ToString(), jobid);

                        DataRow[] dr = null;

                        dr = destTable.Select(condition);

                        if (dr != null && dr.Count() > 0)
                        {
                            foreach (DataRow temp in dr)
                            {
                                destTable.Rows.Remove(temp);
                                removedJobIds = removedJobIds + " , " + jobid;
                            }
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(removedJobIds))
                    {
                        GlobalInitializer.getLogger().DebugLvl(TAG, 4, "Removed JobIds : [{0}]", removedJobIds);
                    }
                }
                
                if(destTable != null && mergeTable != null)
                {
                    // The tables have no primary key, so Merge appends the incoming rows; by
                    // DataTable default, incoming columns missing from destTable are added to its
                    // schema.
                    destTable.Merge(mergeTable);
                }

            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(TAG, e);
            }
            return destTable;
        }


        // Just care about top n rows for the paging

        private DataTable reduceDataTableSize(DataTable jobDetailsTable)
        {
            // Keeps only the page-size rows with the highest job_id, so later paging and sorting
            // work on that subset. It returns null for a null table, and also when the ordered
            // result is empty, because no table is copied then.
            string TAG = "JobStatus::reduceDataTableSize";
            DataTable dataTable = null;

            try
            {

                if (jobDetailsTable == null || jobDetailsTable.Rows.Count < 0)
                {
                    GlobalInitializer.getLogger().DebugLvl(TAG, 1, "Input dataTable is null or no rows found to proceed..");
                    return null;
                }

                // The page size comes from the cache or the JOB_STATUS_PAGE_SIZE setting, with 25
                // as the fallback.
                int pageSize = JobStatusPageSize();

                // Field<int> reads job_id as a non-nullable int, so the descending order puts the
                // newest job ids first; for example, with a page size of 25 only the 25 highest
                // ids survive.
                var filteredRows = jobDetailsTable.AsEnumerable()
                    .OrderByDescending(col => col.Field<int>(dmRestoreJob.Columns.job_id.ToString())).Take(pageSize);

                if (filteredRows != null && filteredRows.Count() > 0)
                {
                    dataTable = filteredRows.CopyToDataTable();
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(TAG, e);
            }
            return dataTable;
        }

        /// <summary>
        /// Looks up the current status of one restore job by building a one-row table holding only
        /// its id and passing it to dmRestoreJob.GetStatus. A non-positive id, a lookup miss or an
        /// exception all give EJOB_STATUS_NONE.
        /// </summary>
        public EJobStatus GetjobStatus(int restoreJobId)
        {
            string TAG = "JobStatus:GetjobStatus";
            EJobStatus jobStatus = EJobStatus.EJOB_STATUS_NONE;
            try
            {
                GlobalInitializer.getLogger().DebugLvl(TAG, 2, "Input jobId : [{0}]", restoreJobId);

                if (restoreJobId > 0)
                {
                    DataTable resJobTable = new DataTable();
                    makeDataTableSchema(ref resJobTable);
                    // Only job_id is set in the new row; the status column is read back after
                    // GetStatus, so its value comes from that call.
                    DataRow row = resJobTable.NewRow();
                    row[dmRestoreJob.Columns.job_id.ToString()] = restoreJobId;
                    resJobTable.Rows.Add(row);
                    List<int> jobIdList = new List<int>();
                    (new dmRestoreJob()).GetStatus(resJobTable, ref jobIdList);

                    // A non-empty jobIdList is taken to mean that the job was not found, and the
                    // result stays EJOB_STATUS_NONE even if the row exists.
                    if (jobIdList != null && jobIdList.Count > 0)
                    {
                        jobStatus = EJobStatus.EJOB_STATUS_NONE;
                        GlobalInitializer.getLogger().DebugLvl(TAG, 2, "JobId : [{0}] status cannot be found in the CS jobtable", restoreJobId);
                    }
                    else if (resJobTable != null && resJobTable.Rows.Count > 0)
                    {
                        jobStatus = getJobStatus(resJobTable.Rows[0][dmRestoreJob.Columns.status.ToString()].ToString());
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl(TAG, 2, "Error while trying to find the status of JobId : [{0}] ", restoreJobId);
                    }
                }

                GlobalInitializer.getLogger().DebugLvl(TAG, 2, "JobId : [{0}] returned with Status [{1}]", restoreJobId, jobStatus.ToString());

            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(TAG, e);
            }
            return jobStatus;
        }

        /// <summary>
        /// Builds a table with one row per requested job id, lets GetStatus fill it, and converts
        /// every row into JobDetails. If GetStatus returns false the response has no job list. A
        /// null jobIdList throws here, because no exception is caught.
        /// </summary>
        public JobStatusResponse GetStatusForJobs(List<int> jobIdList)
        {
            List<int> jobIDList = new List<int>();

            DataTable jobTable = null;
            makeDataTableSchema(ref jobTable);

            JobStatusResponse jobResponse = new JobStatusResponse();

            foreach (int jobId in jobIdList)
            {
                DataRow row = jobTable.NewRow();
                row[dmRestoreJob.Columns.job_id.ToString()] = jobId;
                jobTable.Rows.Add(row);
            }

            // jobTable.Select() with no filter returns all rows, so unknown ids reach
            // createJobDetailsObject and are kept as long as their job_id is positive.
            if ((new dmRestoreJob()).GetStatus(jobTable, ref jobIDList))
            {
                jobResponse.jobStatusList = createJobDetailsObject(jobTable.Select());
            }

            return jobResponse;
        }

        /// <summary>
        /// Parses a comma-separated id list and drops parts that are not integers; int.TryParse
        /// allows surrounding spaces, so "12, x, 40" gives [12, 40]. Null input returns null, while
        /// an empty string returns an empty list.
        /// </summary>
        private List<int> getJobIDListFromString(string inputList)
        {
            if (null != inputList)
            {
                int jobId = 0;

                List<int> jobIdList = new List<int>();

                string[] jobIDs = inputList.Split(',');

                foreach (string jobIdStr in jobIDs)
                {
                    if (int.TryParse(jobIdStr, out jobId))
                    {
                        jobIdList.Add(jobId);
                    }
                }
                return jobIdList;
            }
            return null;
        }


        /// <summary>
        /// Returns the page size for the Job Status screen. 
        /// </summary>
        /// <returns>page size</returns>
        private static int JobStatusPageSize()
        {
            int pageSize = 25;
            // The cache is checked first. A missing or unparsable cached value falls back to the
            // JOB_STATUS_PAGE_SIZE setting, which is then cached for later calls.
            object settingValueObj = DM2WebLib.DM2Cache.CacheImpl.Get("JOB_STATUS_PAGE_SIZE");
            if (null == settingValueObj || !int.TryParse(settingValueObj.ToString(), out pageSize))
            {
                settingValueObj = (new dmSetting()).GetSetting("JOB_STATUS_PAGE_SIZE");
                if (null == settingValueObj || !int.TryParse(settingValueObj.ToString(), out pageSize))
                {
                    GlobalInitializer.getLogger().DebugLvl("JobStatusPageSize", 1, "Failed to parse the setting value or setting value is empty. SettingValue [{0}]", null == settingValueObj ? "Null" : settingValueObj.ToString());
                    pageSize = 25;
                }
                // Zero or negative settings are replaced by 25 before caching, so a setting of
                // "-5" stores and returns 25.
                if (pageSize <= 0)
                {
                    pageSize = 25;                    
                }
                GlobalInitializer.getLogger().DebugLvl("JobStatusPageSize", 4, "Job Status page Size : [{0}]", pageSize);
                DM2WebLib.DM2Cache.CacheImpl.Add("JOB_STATUS_PAGE_SIZE", pageSize);
            }
            return pageSize;
        }

        /// <summary>
        /// Fetch the Job options
        /// </summary>
        public static GetTaskDetailResp GetJobOptions(int userId, long jobId)
        {

            GetTaskDetailResp jobDescResponse = null;

            // Sends a task-detail request for one job through the XML handler as the given user,
            // and decodes the reply. A GetTaskDetailResp is returned as is. A generic error
            // response throws a CustomException, and any other reply gives null.
            string reqXml = XMLEncoder.encode(new GetTaskDetailByJobReq()
            {
                jobId = jobId
            });


            string errString = "";
            int errorCode = 0;

            // reqXml is both input and output: it carries the request in and the reply out. A
            // positive error code is only logged, and decoding still goes ahead on whatever XML
            // came back.
            if ((errorCode = XMLHandler.HandleXMLReq((uint)userId, (uint)0,
                203525380u, ref reqXml, ref errString)) > 0)
            {
                GlobalInitializer.getLogger().DebugLvl("JobStatus:GetJobOptions", 1, string.Format("Failed to submit taskDetailsByJob request with error {0}:[{1}]", errorCode, errString));
            }

            // A blank reply skips decoding, so none of the type checks below match and the method
            // returns null.
            object response = string.IsNullOrWhiteSpace(reqXml) ? null : XMLDecoder.ReadXml(reqXml);
            if (response is TMMsgMsg.GenericResp)
            {
                TMMsgMsg.GenericResp genericResp = (TMMsgMsg.GenericResp)response;

                if (genericResp.errorCode > 0)
                {
                    throw new CustomException((int)EJobStatusErrorCode.JOB_STATUS_SP_UNKNOWN_ERROR, genericResp.errorMessage);
                }
            }
            else if (response is GetTaskDetailResp)
            {
                jobDescResponse = (GetTaskDetailResp)response;
            }
            else if (response is TMMsgDataContract.CreateTaskResp)
            {
                //Generic convertor interface
                object objectVal_ = GenericConverter.Convert(response, typeof(TMMsgDataContract.CreateTaskResp), typeof(TMMsgMsg.CreateTaskResp));

                // The converted object is used only if it turns out to be a GetTaskDetailResp;
                // otherwise the result stays null.
                if ((null != objectVal_) && (objectVal_ is GetTaskDetailResp))
                {
                    jobDescResponse = (GetTaskDetailResp)objectVal_;
                }
            }

            return jobDescResponse;
        }

        /// <summary>
        /// Fetch the Job status
        /// </summary>
        public static JobManagerMsg.JobListResponse GetJobListStatus(int userId, long jobId)
        {
            JobManagerMsg.JobListResponse jobResponse = null;

            // Asks the job manager for the job list filtered to this single job id, using the same
            // in-and-out XML handling as GetJobOptions.
            string reqXml = XMLEncoder.encode(new JobManagerMsg.JobListRequest()
            {
                jobFilter = new JobManagerMsg.JobFilter()
                {
                    jobId = new List<int>() { (int)jobId }
                }
            });

            string errString = "";
            int errorCode = 0;

            // A handler error code is logged but not thrown; the decoded reply below decides
            // whether the call fails.
            if ((errorCode = XMLHandler.HandleXMLReq((uint)userId, (uint)0,
                356490292u, ref reqXml, ref errString)) > 0)
            {
                GlobalInitializer.getLogger().DebugLvl("JobStatus:GetJobListStatus", 1, string.Format("Failed to submit JobListRequest with error {0}:[{1}]", errorCode, errString));
            }

            object response = string.IsNullOrWhiteSpace(reqXml)? null : XMLDecoder.ReadXml(reqXml);

            GlobalInitializer.getLogger().DebugLvl("JobStatus:GetJobListStatus", 10, "JobListResponse : [" + reqXml + "]");

            // Two generic error shapes are recognised: the JobManager one throws with the first
            // error entry's message when its error list is non-empty, and the CVGui one throws
            // with its message when errorCode is non-zero. A data-contract JobListResponse is
            // converted to the message type before it is returned.
            if (response is JobManagerMsg.GenericResp)
            {
                JobManagerMsg.GenericResp genericResp = (JobManagerMsg.GenericResp)response;

                if ((null != genericResp) && (null != genericResp.errList) && (genericResp.errList.Count > 0))
                {
                    throw new CustomException((int)EJobStatusErrorCode.JOB_STATUS_SP_UNKNOWN_ERROR, genericResp.errList[0].errLogMessage);
                }
            }
            else if (response is CVGuiMsg.GenericResp)
            {
                CVGuiMsg.GenericResp genericResp = (CVGuiMsg.GenericResp)response;

                if (genericResp.errorCode != 0)
                {
                    throw new CustomException((int)EJobStatusErrorCode.JOB_STATUS_SP_UNKNOWN_ERROR, genericResp.errorMessage);
                }
            }
            else if (response is JobManagerMsg.JobListResponse)
            {
                jobResponse = (JobManagerMsg.JobListResponse)response;
            }
            else if (response is JobManagerDataContract.JobListResponse)
            {
                //Generic convertor interface
                object objectVal_ = GenericConverter.Convert(response, typeof(JobManagerDataContract.JobListResponse), typeof(JobManagerMsg.JobListResponse));

                if ((null != objectVal_) && (objectVal_ is JobManagerMsg.JobListResponse))
                {
                    jobResponse = (JobManagerMsg.JobListResponse)objectVal_;
                }
            }

            return jobResponse;
        }

        /// <summary>
        /// Returns the job suspend/kill pending status or null if there is an error
        /// </summary>
        /// <param name="jobId"></param>
        /// <returns></returns>
        public static bool? IsJobSuspendedOrKilled(long jobId)
        {
            bool? jobSuspendedOrKilled = null;

            try
            {
                // Queries the job manager as user id 1 and checks only the first job returned. It
                // returns null when no job comes back or an exception is caught, so callers can
                // tell "unknown" from "not suspended or killed".
                JobManagerMsg.JobListResponse oJobListResp = GetJobListStatus(1, jobId);
                if (oJobListResp?.jobs?.Count > 0)
                {
                    // A missing first job, summary or status gives a null string, which
                    // IsSuspendedOrKilled treats as false.
                    jobSuspendedOrKilled = IsSuspendedOrKilled(oJobListResp.jobs[0]?.jobSummary?.status);
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl("JobStatus:CheckJobStatus", 1, string.Format("Failed to get job status for job [{0}] from JM.", jobId));
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("JobStatus:CheckJobStatus", e);
                GlobalInitializer.getLogger().DebugLvl("JobStatus:CheckJobStatus", 1, string.Format("Exception in getting job status for job [{0}] from JM.  ", jobId));
            }

            return jobSuspendedOrKilled;
        }

        /// <summary>
        /// Returns job suspend/kill pending status or false if error
        /// </summary>
        /// <param name="jobStatus"></param>
        /// <returns></returns>
        public static bool IsSuspendedOrKilled(string jobStatus)
        {
            bool jobSuspendedOrKilled = false;

            if (!string.IsNullOrWhiteSpace(jobStatus))
            {
                JobSubState jobState = JobSubState.None;
                // The status is first parsed as a JobSubState name, ignoring case. Suspend, kill,
                // resume and their pending states all count as true, while any other parsed state
                // stays false. Enum.TryParse also accepts numeric strings, so a text like "3"
                // parses as a value and skips the text checks below.
                if (Enum.TryParse(jobStatus, true, out jobState))
                {
                    switch (jobState)
                    {
                        case JobSubState.SuspendPending:
                        case JobSubState.Suspended:
                        case JobSubState.Kill:
                        case JobSubState.KillPending:
                        case JobSubState.JobIsResuming:
                        case JobSubState.ResumePending:
                            jobSuspendedOrKilled = true;
                            break;
                    }
                }
                else if (jobStatus.Equals("Killed", StringComparison.OrdinalIgnoreCase) 
                    || jobStatus.Equals("Suspend Pending", StringComparison.OrdinalIgnoreCase) 
                    || jobStatus.Equals("Kill Pending", StringComparison.OrdinalIgnoreCase)
                    || jobStatus.Equals("Suspended", StringComparison.OrdinalIgnoreCase)) 
                {
                    // Text that is not an enum name, such as "Kill Pending" with its space, is
                    // matched against this fixed list while ignoring case; for example "suspended"
                    // gives true, while "Running" gives false.
                    jobSuspendedOrKilled = true;
                }
            }

            return jobSuspendedOrKilled;
        }
    }
}
