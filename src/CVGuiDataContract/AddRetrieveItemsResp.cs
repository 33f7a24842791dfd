/*
 * Returns retrieve info per commcell, a list of errors, and whether recall-based restore is used.
 */
using System.Collections.Generic;

namespace CVGuiDataContract
{
    public class AddRetrieveItemsResp
    {
        public List<InsertPowerRstCommCellInfo> commCellInfo;
        public List<ErrorInfo> errList;
        public bool useRecallBasedRestore;
    }
}
