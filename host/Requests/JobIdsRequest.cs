using System.Collections.Generic;

namespace com.pelvevel.biz.host
{
    /// <summary>The argument of the job-status refresh: the job ids.</summary>
    public class JobIdsRequest
    {
        public List<int> jobIds;
    }
}
