namespace TMMsgMsg
{
    public class GetTaskDetailReq
    {
        public uint taskId;
    }
}
