/*
 * Tracks restore jobs and downloads on one background polling thread until each reaches a final
 * state. StartMonitor registers work in two concurrent maps and signals an event. The first map
 * holds job ids with their download id and last status. The second is a set of bare download ids.
 * Monitor waits on that event while both maps are empty. Each pass then asks the job service for
 * the status of every tracked job and reads each tracked download's row from the download table,
 * dropping whatever has finished so it is no longer polled.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.jobStatus;
using DM2ContentIndexingDataContract;


namespace com.pelvevel.biz.restore
{
    public class DownloadMonitor
    {

        /// <summary>
        /// The static initializer builds the instance, so the polling thread starts the first time
        /// the type is used, before Instance returns.
        /// </summary>
        private static DownloadMonitor _instance = new DownloadMonitor();
        Thread MonitorThread;
        /// <summary>
        /// Read once when the singleton is built; a later change to the setting does not reach the
        /// running loop.
        /// </summary>
        int POLLING_INTERVAL =  DM2WebDB.dmSetting.GetRetrievePollIntervalInMS();

        /// <summary>
        /// Keyed by job id; each value carries the download id found for that job and the last
        /// status stored by OnJobInProgress.
        /// </summary>
        ConcurrentDictionary<int, JobStat> jobIDsToMonitor = new ConcurrentDictionary<int, JobStat>();

        /// <summary>
        /// Being a struct, an entry is copied on every read, so changing it means building a new
        /// value and swapping it into the map.
        /// </summary>
        struct JobStat
        {
            internal int jobId;
            internal String downloadId;   // result Set id
            internal DM2ContentIndexingDataContract.EJobStatus status;
        }

        /// <summary>
        /// Used as a concurrent set: only the keys matter and every value stored is 0.
        /// </summary>
        ConcurrentDictionary<string/*DownloadId*/, int/*Dummy Value: Intergers are required for Thread Safe Implementation*/>
            downloadIDsToMonitor = new ConcurrentDictionary<string, int>();

        /// <summary>
        /// Auto-reset, so one Set releases one WaitOne; a Set made while the monitor thread is busy
        /// stays signalled and lets the next wait return at once.
        /// </summary>
        AutoResetEvent waitForData = new AutoResetEvent(false);

        #region -----Private methods -------
        /// <summary>
        ///  kick off thread that follows the status of jobs and downloads until they are finished
        ///  IDs will be populated from 2 sources
        ///  JobIDs      -> status queried from the job service
        ///  DownloadIds -> status read from the download table
        /// </summary>
        ///  
        private DownloadMonitor()
        {
            MonitorThread = new Thread(Monitor);
            MonitorThread.Start();
        }

        public static DownloadMonitor Instance
        {
            get { return _instance; }
        }

        #endregion ---------Private methods -------

        #region ---------Public methods -------
        /// <summary>
        /// Calls with nothing to track (jobId 0 and an empty downloadId) are ignored. Example:
        /// ("abc", 0) adds "abc" to the download set, while (null, 42) looks up the result set id
        /// of job 42 and tracks the job with that id.
        /// </summary>
        public void StartMonitor(String downloadId, int jobId)
        {
            if( jobId == 0 && String.IsNullOrEmpty(downloadId) )
                return;

            if(jobId == 0)
            {
                GlobalInitializer.getLogger().DebugLvl("DownloadMonitor:StartMonitor", 5, "Adding downloadID {0} to monitor", downloadId);
               
                // Adding an id that is already tracked only resets its dummy value, so duplicates
                // are harmless.
                downloadIDsToMonitor.AddOrUpdate(downloadId, 0, (key, oldValue) => 0);
            }
            else
            {
                // try to get the ResultSetID for JobID
                if (String.IsNullOrEmpty(downloadId) && !new DM2WebDB.dmResultSet().GetResultSetIDForJob(jobId, ref downloadId))
                {
                    GlobalInitializer.getLogger().DebugLvl("DownloadMonitor:StartMonitor", 5, "Failed to get resultSetID for JobId {0}", jobId);
                }

                // The job is tracked even when the lookup failed; its download id then stays
                // empty, and completion skips the download-set removal.
                GlobalInitializer.getLogger().DebugLvl("DownloadMonitor:StartMonitor", 5, "Adding jobId{0} [ID {1}] to monitor", jobId, downloadId);
                JobStat  job = new JobStat();
                job.jobId = jobId;
                job.downloadId = downloadId;
                job.status = DM2ContentIndexingDataContract.EJobStatus.JOB_SUBMITED;
                // Registering a job again replaces its entry and resets the status to
                // JOB_SUBMITED.
                jobIDsToMonitor.AddOrUpdate(jobId, job, (key, status) => job);
            }

            GlobalInitializer.getLogger().DebugLvl("DownloadMonitor:StartMonitor", 5, "{0} dowloadIdsToMonitor and {1} JobIdsToMonitor", downloadIDsToMonitor.Count, jobIDsToMonitor.Count);
            // Wakes Monitor if it is blocked on empty maps.
            waitForData.Set();

        }

        /// <summary>
        /// Used for both outcomes; bPass only reaches the log. Removing the id ends polling of that
        /// download, and an id that is not in the set is a no-op.
        /// </summary>
        void OnDownloadCompleted(String downloadId, bool bPass)
        {
            GlobalInitializer.getLogger().DebugLvl("DownloadMonitor:OnDownloadCompleted", 3, " DownloadId [{0}] Completed with Status[{1}]", downloadId, bPass.ToString());
            Int32 val;
            if (!String.IsNullOrEmpty(downloadId))
            {
                downloadIDsToMonitor.TryRemove(downloadId, out val);
            }
        }

        public void OnJobCompleted(JobDetails detail)
        {
            JobStat job;
            // If the job is no longer in the map, job is the default struct with a null
            // downloadId, so the download removal below does nothing.
            jobIDsToMonitor.TryRemove(detail.jobId, out job);
            GlobalInitializer.getLogger().DebugLvl("DownloadMonitor:OnJobCompleted", 3, "Job [{0}] completed with status {1}. DownloadId [{2}]", detail.jobId, detail.status.ToString(), job.downloadId);
            OnDownloadCompleted(job.downloadId, true);
        }

        public void OnJobFailed(JobDetails detail)
        {
            JobStat job;
            // Same steps as OnJobCompleted, except that the download is reported as failed.
            jobIDsToMonitor.TryRemove(detail.jobId, out job);
            GlobalInitializer.getLogger().DebugLvl("DownloadMonitor:OnJobFailed", 3, "Job [{0}] Failed with status {1}. DownloadId [{2}]", detail.jobId, detail.status.ToString(), job.downloadId);
            OnDownloadCompleted(job.downloadId, false);
        }

        public void OnJobInProgress(JobDetails detail)
        {
            JobStat job;
            // For an unknown job id, job stays default and TryUpdate below fails because the key
            // is absent, so the job is not added back.
            jobIDsToMonitor.TryGetValue(detail.jobId, out job);
            JobStat newJob = new JobStat();
            newJob.jobId = detail.jobId;
            newJob.downloadId = job.downloadId; // Because status Response may not have information about the DownloadId
            newJob.status = detail.status;
            // Compare-and-swap: succeeds only if the stored entry still equals the copy read above
            // (field-by-field struct equality); if the job was removed or replaced meanwhile, this
            // status is dropped.
            jobIDsToMonitor.TryUpdate(detail.jobId, newJob, job);

            GlobalInitializer.getLogger().DebugLvl("DownloadMonitor:OnJobInProgress", 3, "Job [{0}] InProgress with status {1}. DownloadId [{2}]", detail.jobId, detail.status.ToString(), job.downloadId);
        }

        void ProcessJobStatus(JobStatusResponse statusResp)
        {
            // Each reported job ends in removal (final states), a status update (active states) or
            // nothing.
            foreach (JobDetails job in statusResp.jobStatusList)
            {
                switch (job.status)
                {
                    // Cancelled jobs count as completed, so their download is reported as passing.
                    case EJobStatus.JOB_CANCELLED:
                    case EJobStatus.JOB_COMPLETED:
                        OnJobCompleted(job);
                        break;
                    case EJobStatus.JOB_BACKUPFAILED:
                    case EJobStatus.JOB_FAILED:
                    case EJobStatus.JOB_KILLED:
                    case EJobStatus.JOB_UTFFAILED:
                        OnJobFailed(job);
                        break;
                    case EJobStatus.JOB_RUNNING:
                    case EJobStatus.JOB_PENDING:
                    case EJobStatus.JOB_SUBMITED:
                    case EJobStatus.INIT_STATE:
                        OnJobInProgress(job);
                        break;
                    // Jobs in these states, and in any status not listed, stay in the map
                    // unchanged and are queried again on the next pass.
                    case EJobStatus.JOB_PENDING_NOT_RULE: // This will be ignored by monitor
                    case EJobStatus.JOB_PENDING_TMP:
                    case EJobStatus.JOB_WAITING:
                    case EJobStatus.JOB_TOTALSTATES:
                    case EJobStatus.JOB_SUSPENDED:
                    case EJobStatus.JOB_INCOMPLETE: // This will be ignored by monitor
                        break;
                }
            }
        }


        public void Monitor()
        {
            DM2ContentIndexingDataContract.JobStatusResponse statusResp;

            while (true)
            {
                // Blocks only when there is nothing to track; otherwise the loop polls
                // continuously at POLLING_INTERVAL.
                if (downloadIDsToMonitor.IsEmpty && jobIDsToMonitor.IsEmpty)
                {
                    GlobalInitializer.getLogger().DebugLvl("DownloadMonitor:Monitor", 5, "Waiting for JobIds / DownloadIds to monitor...");
                    waitForData.WaitOne();
                }

                // One try covers the whole pass, so an exception from the job query also skips the
                // download checks; the ids stay in the maps and are retried after the sleep.
                try
                {
                if (!jobIDsToMonitor.IsEmpty)
                {
                    // Keys of a ConcurrentDictionary is a snapshot, so jobs added or removed
                    // during the status call do not disturb this pass.
                    ICollection<int> jobs = jobIDsToMonitor.Keys;
                    // query the job service  for jobs status 
                    JobStatus backUpStatus = new JobStatus();

                    GlobalInitializer.getLogger().DebugLvl("DownloadMonitor:Monitor", 5, "fetching jobdetails from CS... ");
                    statusResp = backUpStatus.GetStatusForJobs(jobs.ToList<int>());

                    if (statusResp != null && statusResp.jobStatusList != null)
                    {
                        // process the job status list to see how they are doing
                        ProcessJobStatus(statusResp);
                    }
                }

               
                // Also a snapshot, which lets OnDownloadCompleted remove entries while the loop
                // runs.
                foreach (string downloadId in downloadIDsToMonitor.Keys)
                {
                    DM2WebDB.dmDownload dl = new DM2WebDB.dmDownload();
                    // Only the first returned row is read; when no row comes back the id stays
                    // tracked for the next pass.
                    System.Data.DataTable entry = dl.Select("", downloadId, "", DM2WebDB.EDMAttribute.DEFAULT);
                    if (entry != null && entry.Rows.Count > 0)
                    {
                        int downloadStatus = 0;
                        if (entry.Columns.Contains(DM2WebDB.dmDownload.Columns.DOWNLOAD_STATUS_ID.ToString()))
                        {
                            // A missing column or a null value leaves the status at 0, which
                            // counts as pending.
                            downloadStatus = entry.Rows[0].Field<int?>(DM2WebDB.dmDownload.Columns.DOWNLOAD_STATUS_ID.ToString()) ?? 0;
                        }

                        // Status 0 and 1 mean the download is still pending.
                        // 100 and 101 are the pass states.
                        // Everything else is a fail state.
                        if (downloadStatus != 0 &&
                            downloadStatus != 1)
                        {
                            // For example, 101 reports a pass, 5 reports a failure, and 1 leaves
                            // the id in the set.
                            if ((downloadStatus == 100)
                                || (downloadStatus == 101))
                            {
                                OnDownloadCompleted(downloadId, true);
                            }
                            else
                            {
                                OnDownloadCompleted(downloadId, false);
                            }
                        }
                    }
                }

                }
                catch (Exception ex)
                {
                    GlobalInitializer.getLogger().DebugLvl("DownloadMonitor:Monitor", 1, "Polling pass failed: {0}", ex.ToString());
                }

                GlobalInitializer.getLogger().DebugLvl("DownloadMonitor:Monitor", 5, "Sleeping for {0} ms", POLLING_INTERVAL);
                // The sleep follows every pass, including the one right after a wake-up, so new
                // work is checked at once and then at the interval.
                Thread.Sleep(POLLING_INTERVAL);
                GlobalInitializer.getLogger().DebugLvl("DownloadMonitor:Monitor", 5, "Wake up after Sleeping for {0} ms", POLLING_INTERVAL);
            }
        }
        #endregion ---------Public methods -------
    }
}
