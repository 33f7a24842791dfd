/*
 * Ten integer error-code constants with the distinct values 1 through 10, under CV_ and IA_
 * prefixes; being const, their values are compiled into callers, so renumbering needs callers
 * rebuilt.
 */
namespace com.pelvevel.biz.search
{
    public static class WebServiceErrorCode
    {
        public const int CV_OBJ_INV = 1;
        public const int CV_OBJ_NULL_OR_EMPTY = 2;
        public const int IA_SOLR_SERVER_INIT_FAILED = 3;
        public const int IA_NO_CLIENTS_ASSOC = 4;
        public const int IA_SOLR_SERVER_SERVER_TIMED_OUT = 5;
        public const int IA_NOT_SUPPORTED = 6;
        public const int CV_OBJ_OP_TIMED_OUT = 7;
        public const int CV_OBJ_NOT_FOUND = 8;
        public const int CV_OBJ_OP_FAILED = 9;
        public const int IA_INVALID_INPUT = 10;
    }
}
