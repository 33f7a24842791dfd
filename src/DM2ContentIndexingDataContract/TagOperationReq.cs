/*
 * A single-tag operation with its container, operation type and user guid.
 */
namespace DM2ContentIndexingDataContract
{
    public class TagOperationReq
    {
        public Container container;
        public CommonDataContract.OperationType operationType;
        public Tag tag;
        public string userGuid;
    }
}
