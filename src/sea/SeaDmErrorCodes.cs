/*
 * Members without a value count on from DM2EMPTY_INPUT = 1, giving 2, 3 and 4.
 */
namespace com.pelvevel.biz.sea
{
    public enum SeaDmErrorCodes
    {
        DM2UNSUPPORTED_OPERATION = 5,
        DM2EMPTY_INPUT = 1,
        DM2INVALID_DATASOURCE_TYPE,
        SEA_SERVER_ERROR,
        DM2_FORBIDDEN
    }
}
