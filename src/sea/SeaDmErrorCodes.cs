namespace com.pelvevel.biz.sea
{
    public enum SeaDmErrorCodes
    {
        DM2UNSUPPORTED_OPERATION,
        DM2EMPTY_INPUT,
        DM2INVALID_DATASOURCE_TYPE,
        SEA_SERVER_ERROR,
        DM2_FORBIDDEN
    }
}
