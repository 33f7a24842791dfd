/*
 * Restore error codes and data error values; ERROR_NONE is the only member given an explicit
 * value, zero.
 */
namespace com.pelvevel.biz.restore
{
    public static class GlobalConst
    {
        public enum ErrorCode
        {
            REQ_USED_DOWNLOAD_NAME,
            INVALID_CREDENTIAL,
            EMAIL_INVALID_PATH
        }

        public enum DataErrors
        {
            ERROR_NONE = 0
        }
    }
}
