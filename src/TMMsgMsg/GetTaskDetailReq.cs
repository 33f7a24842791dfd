/*
 * Request for a task's details, keyed by an int task id.
 */
namespace TMMsgMsg
{
    public class GetTaskDetailReq
    {
        public int taskId;
    }
}
