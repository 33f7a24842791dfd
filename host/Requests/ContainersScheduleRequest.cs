using System.Collections.Generic;

namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of the Scheduler calls: the workflow and its subtask, schedule and input, or the tasks to operate on; a schedule's result and task id come back in it.</summary>
    public class ContainersScheduleRequest
    {
        public string workflowName;
        public string subtaskName;
        public DM2ContentIndexingMsg.DM2ScheduleOptions schOptions;
        public string workflowInput;
        public int taskId;
        public List<int> taskIds;
        public CVGuiMsg.GenericResp result;
    }
}
