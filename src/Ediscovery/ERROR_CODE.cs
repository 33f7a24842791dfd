/*
 * Error codes for responses, numbered zero to three in declared order.
 */
namespace com.pelvevel.biz.Ediscovery
{
    public enum ERROR_CODE
    {
        UNEXPECTED_ERROR,
        ERR_RESP_INVALID_PARAMS,
        ERR_RESP_CISERVER_NOT_FOUND,
        ERR_RESP_CISERVER_NOT_REACHABLE
    }
}
