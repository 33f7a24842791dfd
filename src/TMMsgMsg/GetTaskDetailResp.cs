/*
 * Reply that carries one task's details as a TaskInfo.
 */
namespace TMMsgMsg
{
    public class GetTaskDetailResp
    {
        public TaskInfo taskInfo;
    }
}
