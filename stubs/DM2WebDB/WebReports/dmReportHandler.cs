// Stand-in for the management server's web reports.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB.WebReports
{
    public class dmReportHandler
    {
        // E-discovery tasks are ediscoveryTask rows: taskId, name, ownerId.
        public bool CheckTaskNameExist(string taskName)
        {
            return WebDbStore.Find("ediscoveryTask", "name", taskName) != null;
        }

        public int GetTaskOwnerId(int taskId)
        {
            return WebDbStore.IntValue("ediscoveryTask", "ownerId", "taskId", taskId);
        }

        public AppMsg.GenericResp DeleteEDiscoveryTask(int userId, int taskId)
        {
            bool allowed = GetTaskOwnerId(taskId) == userId || new dmSecurity().CheckPermissionOnEntity(userId, 222, 158, taskId);
            int deleted = allowed ? WebDbStore.Delete("ediscoveryTask", "taskId", taskId) : 0;
            return new AppMsg.GenericResp { errorCode = deleted > 0 ? 0 : allowed ? 2 : 5, errorMessage = deleted > 0 ? string.Empty : allowed ? "No task " + taskId : "No permission on task " + taskId };
        }
    }
}
