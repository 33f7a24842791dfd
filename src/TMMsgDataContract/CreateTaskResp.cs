/*
 * Holds a task id and its job ids as strings.
 */
using System.Collections.Generic;

namespace TMMsgDataContract
{
    public class CreateTaskResp
    {
        public int taskId;
        public List<string> jobIds;
    }
}
