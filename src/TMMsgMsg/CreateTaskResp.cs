using System.Collections.Generic;

namespace TMMsgMsg
{
    public class CreateTaskResp
    {
        public uint taskId;
        public List<string> jobIds;
    }
}
