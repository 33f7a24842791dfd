/*
 * Reports a review-set export's status and id, with a list of errors.
 */
using System.Collections.Generic;

namespace CVXmlManagedMsg.IR
{
    public class ExportReviewSetResp
    {
        public DM2WebDB.eExportStatus status;
        public string exportId;
        public List<DM2ContentIndexingDataContract.Error> errList;
    }
}
