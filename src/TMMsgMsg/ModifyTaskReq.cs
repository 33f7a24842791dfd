/*
 * Request to change a task; it carries a TaskInfo.
 */
namespace TMMsgMsg
{
    public class ModifyTaskReq
    {
        public TaskInfo taskInfo;
    }
}
