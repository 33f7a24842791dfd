/*
 * Exception codes; the empty subclient content failure is code 1.
 */
namespace com.pelvevel.biz.DataSource.util
{
    public static class ExceptionCodes
    {
        public const int EMPTY_SUBCLIENT_CONTENT_FAILED = 1;
    }
}
