/*
 * Works out where a download's email XML is restored and which email XML download jobs are still
 * active for a client. GetRestoreFolder builds a per-download folder path under the web server's
 * cache, or under the configured restore folder when no cache is set. GetRestoreEmailXmlJobs asks
 * the job manager for active PIT_EMAIL_XML_DOWNLOAD jobs and returns their ids. It turns the first
 * reported error into an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using pelvevel.utils;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.sea;
using CvEntitiesDataContract;
using DM2WebDB;
using JobManagerDataContract;

namespace com.pelvevel.biz.restore
{
    public class EmailRestoreXmlUtilities
    {
        /// <summary>
        /// Reads the destination client id, looks up that client's cache, then appends EmailXml and
        /// the download id.
        /// </summary>
        public string GetRestoreFolder(string downloadId)
        {
            const string methodName = "EmailRestoreXmlUtilities:GetRestoreFolder";
            var logger = GlobalInitializer.getLogger();
            // Stays empty if any step below throws, so callers get an empty string rather than an
            // exception.
            var restoreDirectory = string.Empty;

            try
            {
                var clientId = WebUtilities.getDestinationClientID();
                logger.DebugLvl(methodName, 10, $"WebServer clientId: [{clientId}]");

                var dmClient = new DM2WebDB.dmClient();
                dmClient.GetDm2CacheInfo(clientId, out var cache, out var username, out var password);
                // An empty or null cache falls back to the configured restore folder path.
                cache = string.IsNullOrEmpty(cache) ? DM2WebLib.dmConf.getRestoreFolderPath() : cache;
                
                logger.DebugLvl(methodName, 10, "WebServer cache: [" + cache + "]");

                // For example, cache C:\Cache with downloadId 42 gives C:\Cache\EmailXml\42.
                restoreDirectory = System.IO.Path.Combine(cache, "EmailXml",
                    downloadId);
            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown.
                logger.logException(methodName, e);
            }

            return restoreDirectory;
        }
        public List<int> GetRestoreEmailXmlJobs(int clientId, JobListCategory category, int userId)
        {
            const string methodName = "EmailRestoreXmlUtilities:GetActiveRestoreEmailXmlJobs";
            var logger = GlobalInitializer.getLogger();
            logger.DebugLvl(methodName, 10, 
                $"Get active restore jobs for this client: [{clientId}]");
            var jobResponse = DataSourceJobManager.GetJobListResponse(GetJobRequest(), clientId, userId);

            // Only the first error group's first entry is used, and a group with an empty errList
            // throws nothing.
            if (jobResponse?.errors?.Count > 0)
            {
                if (jobResponse.errors[0].errList?.Count > 0)
                {
                    throw new DownloadException((uint)jobResponse.errors[0].errList[0].errorCode, jobResponse.errors[0].errList[0].errLogMessage);
                }
            }

            // Jobs without a summary or with a jobId of zero or below are dropped. A null response
            // or job list yields null, not an empty list.
            return jobResponse?.jobs
                ?.Where(j => j.jobSummary?.jobId > 0)
                ?.Select(d => d.jobSummary.jobId)?.ToList();

            // Captures category and clientId from the enclosing method, so each call builds a
            // fresh active-scope request limited to one job type.
            JobListRequest GetJobRequest()
            {
                return new JobListRequest
                {
                    category = category,
                    scope = JobListScope.active,
                    jobFilter = new JobFilter
                    {
                        completedJobLookupTime = JobStatusUtilities.GetDefaultLookupTime(),
                        entity = new GenericEntity { clientId = clientId },
                        jobTypeList = new List<EJobType> { EJobType.PIT_EMAIL_XML_DOWNLOAD },
                    },
                    pagingConfig = JobStatusUtilities.GetPaginationConfig()
                };
            }
        }
    }
}
