namespace com.pelvevel.biz.BulkJobOption
{
    // Gives the request class that submits a bulk operation as one job.
    public class BulkJobCreateReqFactory
    {
        public enum BulkOperationType
        {
            AddItemsToLH,
            AddItemsToRS,
            RestoreOperation
        }

        // Null for operations no class submits as one job (restores), so the caller falls back to its own way.
        public static IBulkJobCreateReq GetObject(BulkOperationType operationType)
        {
            switch (operationType)
            {
                case BulkOperationType.AddItemsToLH:
                case BulkOperationType.AddItemsToRS:
                    return new AddItemsBulkReq(operationType);
                default:
                    return null;
            }
        }
    }
}
