/*
 * Maps a bulk operation type to the request object that submits it: both item-adding types share
 * AddItemsBulkReq, and restore gets RestoreBulkReq. Each request keeps the type it was made for.
 */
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

        public static IBulkJobCreateReq GetObject(BulkOperationType operationType)
        {
            switch (operationType)
            {
                case BulkOperationType.AddItemsToLH:
                case BulkOperationType.AddItemsToRS:
                    return new AddItemsBulkReq(operationType);
                case BulkOperationType.RestoreOperation:
                    return new RestoreBulkReq(operationType);
                default:
                    // Reached only by a value outside the enum, such as a cast integer, and
                    // callers then get null.
                    return null;
            }
        }
    }
}
