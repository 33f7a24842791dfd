using System.Collections.Generic;

namespace com.pelvevel.biz.host
{
    /// <summary>The argument of JobStatus.SyncDM2JobStatus: a user GUID, or result set ids.</summary>
    public class SyncJobStatusRequest
    {
        public string userGUID;
        public List<string> resultSetIds;
    }
}
