/*
 * Two error codes with implicit values: INTERNAL_ERROR_CODE is 0 and AWS_CONNECTION_FAIL is 1.
 */
namespace com.pelvevel.biz.sea
{
    public enum DM2ErrorCode
    {
        INTERNAL_ERROR_CODE,
        AWS_CONNECTION_FAIL
    }
}
