/*
 * A subtask with its job options, modify operation and schedule pattern.
 */
namespace TMMsgMsg
{
    public class SubTaskInfo
    {
        public SubTask subTask;
        public JobOption options;
        public TModifyOperationType subTaskOperation;
        public Pattern pattern;
    }
}
