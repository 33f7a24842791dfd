/*
 * A subtask: its name, subtask type and operation type.
 */
namespace TMMsgMsg
{
    public class SubTask
    {
        public string subTaskName;
        public SubTaskType subTaskType;
        public TaskOperationType operationType;
    }
}
