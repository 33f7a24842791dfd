/*
 * Request for a task's details, keyed by a long job id.
 */
namespace TMMsgMsg
{
    public class GetTaskDetailByJobReq
    {
        public long jobId;
    }
}
