/*
 * Declares Success explicitly as 0, so an unset value reads as Success.
 */
namespace com.pelvevel.biz.search
{
    public enum EDMResultSetOperationStatus
    {
        Success = 0
    }
}
