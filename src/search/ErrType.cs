/*
 * Defines error codes as int constants numbered 1 to 14 with no gaps, so the next free code is 15.
 * The values are compiled into callers, which must be rebuilt if one is renumbered.
 */
namespace com.pelvevel.biz.search
{
    public static class ErrType
    {
        public const int INVALID_RESPONSE_DUMPMDHANDLER = 1;
        public const int INVALID_RESPONSE_DUMPMDHANDLER_PARSE = 2;
        public const int INVALID_RESPONSE_DUMPMDHANDLER_URI = 3;
        public const int INVALID_SEARCH_REQUESTED = 4;
        public const int INTERNAL_CONFIG_ERR = 5;
        public const int OPERATION_NOT_SUPPORTED_ON_SEARCH_SUITE = 6;
        public const int SOLR_SERVER_ERROR = 7;
        public const int SOLR_USERS_UNAVAILABLE = 8;
        public const int SEARCH_ENGINE_TIMED_OUT = 9;
        public const int INVALID_ARCHIVING_RETENTION_RULE = 10;
        public const int DM2_EXCEPTION = 11;
        public const int ALREADY_EXISTING_ITEM = 12;
        public const int TRY_AGAIN = 13;
        public const int PENDING_OPERATION_IN_PROGRESS = 14;
    }
}
