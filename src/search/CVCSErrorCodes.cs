/*
 * Holds two int error codes, 1 and 2, compiled into callers as constants.
 */
namespace com.pelvevel.biz.search
{
    public static class CVCSErrorCodes
    {
        public const int CUSTOMERROR = 1;
        public const int INVALIDInput = 2;
    }
}
