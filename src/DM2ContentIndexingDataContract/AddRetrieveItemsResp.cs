/*
 * Lists the per-commcell retrieve info for items added to a retrieval.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class AddRetrieveItemsResp
    {
        public List<InsertPowerRstCommCellInfo> commCellInfo;
    }
}
