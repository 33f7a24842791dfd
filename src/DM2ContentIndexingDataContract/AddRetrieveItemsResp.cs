using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class AddRetrieveItemsResp
    {
        public List<InsertPowerRstCommCellInfo> commCellInfo;
        public List<Error> errList;
        public bool useRecallBasedRestore;
    }
}
