/*
 * The product error code follows WebFaultCode.UNABLE_TO_CREATE_CORE, one higher.
 */
namespace com.pelvevel.biz
{
    public enum DMProductErrorCode
    {
        INFO_COLLECTION_ALREADY_EXISTS = WebFaultCode.UNABLE_TO_CREATE_CORE + 1
    }
}
