/*
 * Carries a browse reply: a list of client groups, a host name, one error and processing info.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class CVBrowseClientResp
    {
        public int ccn;
        public List<BrowseClientGroup> clientGroupList;
        public string csHostName;
        public Error err;
        public BrowseProcessingInfo processingInfo;
    }
}
