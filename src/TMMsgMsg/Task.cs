/*
 * A task's header: unsigned task and owner ids, owner name, task, policy and start types, flags
 * and editing state.
 */
namespace TMMsgMsg
{
    public class Task
    {
        public uint taskId, ownerId;
        public string ownerName;
        public TaskType taskType;
        public PolicyType policyType;
        public InitFromType initiatedFrom;
        public TaskFlags taskFlags;
        public bool isEditing, isEZOperation;
    }
}
