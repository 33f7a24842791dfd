/*
 * Error codes for index server operations; invalid arguments is code 1.
 */
namespace com.pelvevel.biz.cloud
{
    public static class CsErrCodes
    {
        public const int INDEX_SERVER_INVALID_ARGUMENTS_CODE = 1;
    }
}
