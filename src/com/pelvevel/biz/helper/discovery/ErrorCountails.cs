/*
 * Integer error codes 1 to 3 for wrong service credentials, invalid input and an unexpected
 * result.
 */
namespace com.pelvevel.biz.com.pelvevel.biz.helper.discovery
{
    public static class ErrorCountails
    {
        public const int ServiceCredentiailIsWrong = 1;
        public const int InvalidInput = 2;
        public const int UNEXPECTED_RESULT = 3;
    }
}
