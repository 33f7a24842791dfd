/*
 * Pages results for a cloud, data type and result type over a list of job ids, with a 64-bit
 * offset and page size.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class GetCIResultReq
    {
        public int cloudId;
        public CIDataType dataType;
        public CIResultType eCIResultType;
        public List<ccnJob> jobIdList;
        public long offset;
        public long pagesize;
    }
}
