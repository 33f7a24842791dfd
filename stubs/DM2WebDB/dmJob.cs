// Stand-in for the management server's jobs table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmJob
    {
        public enum Columns
        {
            JobEndTime
        }

        /// <summary>Adds a job of the task with the next job id, in state Running; job rows carry dmRestoreJob's columns.</summary>
        public static int SubmitJob(int userId, int taskId, string jobType)
        {
            int jobId = WebDbStore.NewId("job", "job_id");
            WebDbStore.Insert("job", "job_id", jobId, "id", jobId, "taskId", taskId, "userId", userId, "userGuid", dmSecurity.getUserGuidFromUserId(userId),
                "job_type", jobType, "status", "Running", "percent_complete", 0, "pending_reason", string.Empty, "dest_client_name", string.Empty,
                "job_start_time", DateTimeOffset.UtcNow.ToUnixTimeSeconds(), "job_end_time", 0);
            return jobId;
        }

        /// <summary>Ends the job Completed (Failed where its operation answered errors), as the job manager does before it makes a download
        /// job's completion call.</summary>
        public static void Complete(int jobId, bool failed = false)
        {
            WebDbStore.Update("job", new object[] { "job_id", jobId }, "status", failed ? "Failed" : "Completed", "percent_complete", 100,
                "job_end_time", DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        }
    }
}
