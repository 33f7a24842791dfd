/*
 * Task creation request: its task info and processing instruction info.
 */
namespace TMMsgMsg
{
    public class CreateTaskReq
    {
        public TaskInfo taskInfo;
        public CvEntitiesMsg.ProcessingInstructionInfo processinginstructioninfo;
    }
}
