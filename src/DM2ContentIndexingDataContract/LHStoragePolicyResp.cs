/*
 * Returns legal hold storage policies with a list of errors.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class LHStoragePolicyResp
    {
        public List<Error> errList;
        public List<LHStoragePolicyData> lhSPDataList;
    }
}
