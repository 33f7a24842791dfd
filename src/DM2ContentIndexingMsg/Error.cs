namespace DM2ContentIndexingMsg
{
    public class Error
    {
        public const int DMFAILED = 1;
        public const int ERROR_INVALID_INPUT = 2;
        public const string ERR_CLOUDMODE_LEGACY_SYNC_NOT_SUPPORTED = "Legacy sync is not supported for index servers in cloud mode";

        public NameValueMap customMap;
        public string errLogMessage;
        public int errorCode;

        public static class ErrorCode
        {
            public const int InternalError = 500;
        }
    }
}
