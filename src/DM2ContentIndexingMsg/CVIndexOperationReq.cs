/*
 * An index operation: operation type, delete options, job id, bulk flag and the CVSearchReq
 * choosing the items.
 */
namespace DM2ContentIndexingMsg
{
    public class CVIndexOperationReq
    {
        public bool bulkMode;
        public CVIndexDeleteOption deleteOption;
        public long jobId;
        public CVIndexOpType opType;
        public CVSearchReq searchReq;
    }
}
