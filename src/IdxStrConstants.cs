/*
 * Integer result codes nested under IdxStrCodes, with 0 for success and distinct values 1 to 5 for
 * the other outcomes.
 */
namespace com.pelvevel.biz
{
    public static class IdxStrConstants
    {
        public static class IdxStrCodes
        {
            public const int InternalErrorBegins = 1;
            public const int InvalidArgument = 2;
            public const int QueryNameAlreadyExists = 3;
            public const int UserCannotSaveMoreQueries = 4;
            /// <summary>
            /// Declared after codes 1 to 4 yet valued 0, because declaration order does not set
            /// these values.
            /// </summary>
            public const int Success = 0;
            public const int GenericalError = 5;
        }
    }
}
