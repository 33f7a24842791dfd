/*
 * Returns job ids, processing info and any errors for an index operation.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class CVIndexOperationResp
    {
        public List<Error> errList;
        public List<long> jobIds;
        public GProcessingInfo processingInfo;
    }
}
