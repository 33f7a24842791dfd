/*
 * Carries an error code, a log message and a custom map, alongside shared integer and string
 * constants and a nested web error enum.
 */
namespace DM2ContentIndexingMsg
{
    public class Error
    {
        /// <summary>
        /// Numerically equal to WebErrorCode.CLOUD_INFO_NOT_PROVIDED, and ERROR_INVALID_INPUT
        /// equals CLOUD_INFO_NOT_FETCHED, so a bare errorCode of 1 or 2 fits both sets.
        /// </summary>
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

        /// <summary>
        /// Counts up from 1, so USER_ACCESS_DENIED_ON_DATASOURCE is 7 and 0 has no name.
        /// </summary>
        public enum WebErrorCode
        {
            CLOUD_INFO_NOT_PROVIDED = 1,
            CLOUD_INFO_NOT_FETCHED,
            INVALID_OPERATION_TYPE,
            INVALID_CLOUD_NODE_INFORMATION,
            SOLR_CLOUDNODE_NOT_CONFIGURED,
            SOLR_CLOUD_DELETE_ISSUE,
            USER_ACCESS_DENIED_ON_DATASOURCE
        }
    }
}
