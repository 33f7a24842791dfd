/*
 * Returns search group data entries with one error.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class GetAdvanceSearchGroupDataResp
    {
        public Error err;
        public List<AdvanceSearchGroupData> searchGroupData;
    }
}
