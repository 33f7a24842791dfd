/*
 * Web fault codes counting up from 1: UNKOWN_ERROR is 1 and UNABLE_TO_CREATE_CORE is 7.
 */
namespace com.pelvevel.biz
{
    public enum WebFaultCode
    {
        UNKOWN_ERROR = 1,
        INPUT_DATA_VALIDATION_FAILED,
        UNABLE_TO_CREATE_DATASOURCE,
        CLOUD_NOT_FOUND,
        CANNOT_REACH_CISERVER,
        COLLECTION_PING_FAILED,
        UNABLE_TO_CREATE_CORE
    }
}
