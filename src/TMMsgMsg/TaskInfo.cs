/*
 * A task with its subtasks and associated entities.
 */
using System.Collections.Generic;

namespace TMMsgMsg
{
    public class TaskInfo
    {
        public Task task;
        public List<SubTaskInfo> subTasks;
        public List<CvEntitiesMsg.GenericEntity> associations;
    }
}
