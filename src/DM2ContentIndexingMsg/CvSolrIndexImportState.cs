/*
 * Tracks an import by token, with succeeded, failed and total document counts as 64-bit values, a
 * job state and an error.
 */
namespace DM2ContentIndexingMsg
{
    public class CvSolrIndexImportState
    {
        public string importToken;
        public long succeededDocs;
        public long failedDocs;
        public long totalDocs;
        public SEJobState importJobState;
        public Error error;
    }
}
