/*
 * Integer result codes: zero for success, nonzero for invalid requests or exceptions.
 */
namespace com.pelvevel.biz.Ediscovery
{
    public static class ErrorCodes
    {
        public const int InvalidRequest = 1;
        public const int ExceptionThrown = 2;
        public const int NoError = 0;
    }
}
