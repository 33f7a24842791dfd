/*
 * Integer result codes shared across requests. Success is 0, and each failure has its own number
 * from 1 to 52, with no value used twice. Because these are const, callers copy the numbers in
 * when they are built, so changing a value requires rebuilding every assembly that uses it.
 */
namespace com.pelvevel.biz
{
    public static class ErrorCode
    {
        public const int UNKNOWN_USER = 1;
        public const int UNKNOWN_REQUEST = 2;
        public const int INTERNAL_SERVER_ERROR = 3;
        public const int NO_EDISCOVERY_FOUND_WITH_ID = 4;
        public const int CreateTaskFailedForInternalProcessing = 5;
        public const int CreateTaskFailedForBadInputParameters = 6;
        public const int INPUT_PARSER_ERROR_CODE = 7;
        /// <summary>
        /// Success is declared after codes 1 to 7 yet keeps 0, because each value is set explicitly
        /// and declaration order does not set values.
        /// </summary>
        public const int SUCCESS_CODE = 0;
        /// <summary>
        /// Numbering resumes at 8 here, after the out-of-order success entry.
        /// </summary>
        public const int UNKNOWN_EXCEPTION = 8;
        public const int NOT_PROVIDED_CLOUD_INFO_ERROR_CODE = 9;
        public const int NO_PERMISSION_CLOUD_ERROR_CODE = 10;
        public const int NOT_PROVIDED_CLOUD_ID_ERROR_CODE = 11;
        public const int INDEX_SERVER_INVALID_ARGUMENTS_CODE = 12;
        public const int FIREWALL_UPDATE_FAILED = 13;
        public const int CLOUD_DELETE_FAILED_ERROR_CODE = 14;
        public const int INDEX_SERVER_REGISTER_FAILED_CODE = 15;
        public const int INSTANCE_DIRECORY_ALREADY_EXIST_CODE = 16;
        public const int ANALYTICS_PORT_CHECK_FAILED = 17;
        public const int ANALYTICS_INCORRECT_ELECTION_PORT = 18;
        public const int ANALYTICS_INCORRECT_DATA_PORT = 19;
        public const int ANALYTICS_INCORRECT_LISTERNER_PORT = 20;
        public const int ANALYTICS_MIN_JVM_CHECK_FAILED = 21;
        public const int ANALYTICS_JVM_DATA_WAREHOUSE_WARNING = 22;
        public const int ANALYTICS_SOLR_PORT_CHECK_SUCCESS = 23;
        public const int ANALYTICS_HAC_PORT_CHECK_SUCCESS = 24;
        public const int SM_ERROR_SYS_ERRORS = 25;
        public const int NullInputParametersErrorCode = 26;
        public const int NullOrInvalidInputParam = 27;
        public const int DataSourceId_InvalidParams = 28;
        public const int DBOnlyDataSourceInvalidUpdate = 29;
        public const int CorenameNotFound = 30;
        public const int DataSourceScheduleUpdateError = 31;
        public const int DataSourceScheduleDBUpdateFailed = 32;
        public const int GenericHandlerErrorCode = 33;
        public const int SolrNodeNotAvailable = 34;
        public const int SearchCoreHandlerRestCallFails = 35;
        public const int InvalidUserInfo = 36;
        public const int GetPushCounterFailed = 37;
        public const int NullOrInvalidQuery = 38;
        public const int NullOrInvalidQueryHandler = 39;
        public const int MathAnalyticsRestCallFails = 40;
        public const int DM2INVALID_USER = 41;
        public const int DM2UNABLE_TO_CREATE_DATASOURCE = 42;
        public const int DM2ERR_READ_RESPONSE_FROM_ENGINE = 43;
        public const int DM2INSUFFCIENT_DATA = 44;
        public const int SOLR_SEA_DSC_FAILURE = 45;
        public const int SERVER_INVALID_PARAMS = 46;
        public const int SOLR_BDS_NULL_DSINFO = 47;
        public const int SOLR_BDS_NULL_INDEX_SERVER = 48;
        public const int SM_ERROR_INVALID_INPUT = 49;
        public const int SM_ERROR_ContentIndexingInvalidInputParams = 50;
        public const int RECALL_SOURCE_SUBCLIENT_NOT_FOUND = 51;
        /// <summary>
        /// This is the highest value in the table, 52, so the next unused number is 53.
        /// </summary>
        public const int CAP_ACCESSRESTRICTED_HOMEPAGE = 52;
    }
}
