// Stand-in for the management server's scheduler: a restore submitted to it becomes a job with the next job id.
namespace DM2WebDB
{
    public class dmSchedule : dmInterface.IdmSchedule
    {
        public static dmInterface.IdmSchedule instance()
        {
            return new dmSchedule();
        }

        /// <summary>Submits the restore as a task and a job (state Running) of the user; the request and its items are kept with the task; the downloads of its search go to the job. A search (job) that does not exist or is another user's is refused.</summary>
        public DM2ContentIndexingMsg.ComplianceDirectorResp SubmitRestoreToScheduler(StartPowerRstSearchReq request, object restoreItems, bool isRemoteRestore, string userGuid, bool folderRestore, int restoreType = 0)
        {
            int userId = dmSecurity.getUserIdFromUserGuid(userGuid);
            System.Collections.Generic.Dictionary<string, string> search = request != null && request.searchId > 0 ? WebDbStore.Find("job", "job_id", request.searchId) : null;
            string holder = WebDbStore.Str(search, "userGuid");
            if (request != null && request.searchId > 0 && (search == null || !string.IsNullOrEmpty(holder) && !string.Equals(holder, userGuid, System.StringComparison.OrdinalIgnoreCase)))
                return new DM2ContentIndexingMsg.ComplianceDirectorResp { errorCode = 2, errorString = "No search " + request.searchId + " of the user" };
            int jobId = Submit(userId, "Restore", WebDbStore.ToXml(request), WebDbStore.ToXml(restoreItems), restoreType);
            if (request != null && request.searchId > 0)
                WebDbStore.Update("download", new object[] { dmDownload.Columns.RestoreJobID.ToString(), request.searchId }, dmDownload.Columns.RestoreJobID.ToString(), jobId);
            return new DM2ContentIndexingMsg.ComplianceDirectorResp { jobId = jobId };
        }

        public int SubmitRestoreToScheduler(CVGuiMsg.InsertPowerRstSearchPathReq restoreItems, string userGuid, int batchLimit, int restoreType)
        {
            return Submit(dmSecurity.getUserIdFromUserGuid(userGuid), "Restore", null, WebDbStore.ToXml(restoreItems), restoreType);
        }

        public int SubmitRestoreToScheduler(CVGuiMsg.InsertPowerRstSearchPathReq restoreItems)
        {
            return Submit(0, "Restore", null, WebDbStore.ToXml(restoreItems), 0);
        }

        private static int Submit(int userId, string jobType, string requestXml, string itemsXml, int restoreType)
        {
            int taskId = WebDbStore.NewId("task", "taskId");
            WebDbStore.Insert("task", "taskId", taskId, "userId", userId, "xml", requestXml, "itemsXml", itemsXml, "restoreType", restoreType);
            return dmJob.SubmitJob(userId, taskId, jobType);
        }
    }
}
