/*
 * Translates numeric error codes from the search engine into a second set of codes, using one
 * private dictionary that the static constructor fills once. The keys follow the numbering of the
 * nested CVMessageCode class: for example UNKNOWN_EXCEPTION is 1 and maps to 1003, the value of
 * FAILED_ERROR_CODE. The two GetErrorCode overloads only read the dictionary. They differ in what
 * they return for a code it lacks: UNKNOWN_MATCH (-1) or a default the caller supplies. Some
 * CVMessageCode values have no entry, so callers must expect the fallback.
 */
using System.Collections.Generic;

namespace com.pelvevel.biz.sea
{
    public class SeaErrorCodeUtil
    {
        /// <summary>
        /// Maps engine codes to translated codes. It is filled only in the static constructor and
        /// read by the GetErrorCode overloads, and being private it cannot be changed from outside
        /// this class.
        /// </summary>
        static readonly Dictionary<int, int> m;

        /// <summary>
        /// Returned by the one-argument GetErrorCode when a code has no entry. It cannot collide
        /// with a mapped value, because every value in the table is 0 or greater.
        /// </summary>
        public const int UNKNOWN_MATCH = -1;
        /// <summary>
        /// Same number the table gives engine code 1 (UNKNOWN_EXCEPTION). Passing it as
        /// GetErrorCode's default makes an unmapped code read like an unknown exception.
        /// </summary>
        public const int FAILED_ERROR_CODE = 1003;
        /// <summary>
        /// No engine code maps to 10555, so this value never comes out of the table.
        /// </summary>
        public const int CI_SERVER_NOT_FOUND_FOR_CLOUD_ID_ERROR_CODE = 10555;
        /// <summary>
        /// Both values come from ErrorCode members, which must be constants for these const
        /// declarations to compile.
        /// </summary>
        public const int INVALID_DATASOURCEID_ERROR_CODE = ErrorCode.DataSourceId_InvalidParams;
        /// <summary>
        /// An empty job name reports the general null-or-invalid-input code rather than a code of
        /// its own.
        /// </summary>
        public const int JOB_NAME_IS_EMPTY = ErrorCode.NullOrInvalidInputParam;

        // HTTP status the index server's REST answers carry in httpCode.
        public enum SeaResponseHttpStatusCodes
        {
            /// <summary>
            /// Casting to int gives 200, the standard HTTP success status, for comparing with a
            /// numeric httpCode.
            /// </summary>
            OK = 200
        }
        /// <summary>
        /// HTTP status the search engine reports in the httpCode field of its REST responses.
        /// </summary>
        /// <summary>
        /// Dictionary.Add throws on a duplicate key, and a throw here fails type initialization,
        /// making every later use of the class throw. Each engine number may appear once. Several
        /// engine numbers can map to the same server code, for example 4, 7 and 13 all map to 1001.
        /// </summary>
        static SeaErrorCodeUtil()
        {
            m = new Dictionary<int, int>();
            // Engine code 0 (SUCCESS) maps to 0, so success passes through unchanged.
            m.Add(0, 0);
            m.Add(1, 1003);
            m.Add(2, 10583);
            m.Add(3, 10573);
            m.Add(4, 1001);
            m.Add(5, 10556);
            m.Add(6, 10618);
            m.Add(7, 1001);
            m.Add(8, 10557);
            m.Add(9, 10579);
            m.Add(10, 10580);
            m.Add(11, 10581);
            m.Add(12, 10584);
            m.Add(13, 1001);
            // Engine codes 14 and 15 (CORECONTAINER_NULL, CORE_CLOSING) both become 1013.
            m.Add(14, 1013);
            m.Add(15, 1013);
            m.Add(16, 10582);
            // Keys jump from 16 to 19, so engine codes 17 and 18 have no entry and fall back in
            // GetErrorCode.
            m.Add(19, 10558);
            m.Add(20, 10691);
            m.Add(21, 10692);
            m.Add(22, 10693);
            m.Add(23, 10694);
            m.Add(24, 10695);
            // Key 25 is skipped as well. Keys 23 and 28 share 10694, which key 433 also uses.
            m.Add(26, 10697);
            m.Add(27, 10698);
            m.Add(28, 10694);
            m.Add(29, 10696);
            m.Add(46, 10629);
            m.Add(47, 10627);
            m.Add(48, 10640);
            m.Add(49, 10641);
            m.Add(50, 10631);
            m.Add(51, 10640);
            m.Add(52, 10627);
            m.Add(53, 10634);
            m.Add(54, 10642);
            m.Add(55, 10643);
            m.Add(56, 10641);
            m.Add(57, 10644);
            m.Add(58, 10640);
            m.Add(59, 10627);
            m.Add(60, 10731);
            m.Add(61, 10732);
            m.Add(62, 10733);
            m.Add(63, 10734);
            m.Add(64, 10735);
            m.Add(65, 10735);
            m.Add(66, 10736);
            m.Add(67, 10737);
            m.Add(68, 10738);
            m.Add(69, 10739);
            m.Add(70, 10619);
            // Schedule codes 81 through 87 are mapped, but 88 (INVALID_DATE_FORMAT) has no entry.
            m.Add(81, 10751);
            m.Add(82, 10752);
            m.Add(83, 10753);
            m.Add(84, 10754);
            m.Add(85, 10755);
            m.Add(86, 10756);
            m.Add(87, 10757);
            // 101 and 102 are mapped; 103, 141 and 142 are not.
            m.Add(101, 10771);
            m.Add(102, 10772);
            m.Add(171, 10791);
            m.Add(172, 10792);
            m.Add(173, 10793);
            m.Add(174, 10794);
            m.Add(175, 10795);
            m.Add(176, 10796);
            m.Add(177, 10797);
            m.Add(178, 10798);
            m.Add(179, 10799);
            m.Add(180, 10800);
            m.Add(181, 10801);
            // 182 (PRIMARYKEY_INVALID) maps to 10700, outside the 10791 to 10801 run that keys 171
            // to 181 use.
            m.Add(182, 10700);
            m.Add(185, 10802);
            m.Add(231, 10653);
            m.Add(232, 10654);
            m.Add(233, 10655);
            m.Add(234, 10656);
            m.Add(235, 10657);
            // Search view codes 256, 257, 261 and 262 all become 10671, and 258 becomes the
            // general 1001. After translation these cases can no longer be told apart.
            m.Add(256, 10671);
            m.Add(257, 10671);
            m.Add(258, 1001);
            m.Add(259, 10673);
            m.Add(260, 10674);
            m.Add(261, 10671);
            m.Add(262, 10671);
            m.Add(263, 10677);
            // The Add calls are not in key order. Lookups do not depend on that order, only on
            // each key being unique.
            m.Add(251, 10667);
            m.Add(391, 10917);
            m.Add(392, 10918);
            m.Add(393, 10919);
            m.Add(394, 10920);
            // Keys 431, 331 and 502 all translate to 10607.
            m.Add(431, 10607);
            m.Add(432, 1001);
            m.Add(433, 10694);
            m.Add(435, 10959);
            m.Add(436, 10960);
            m.Add(437, 10962);
            m.Add(331, 10607);
            m.Add(332, 1001);
            m.Add(333, 10961);
            m.Add(335, 1001);
            m.Add(271, 10891);
            m.Add(291, 1001);
            m.Add(292, 1001);
            // Codes 362, 381 and 434 have no entries, although their neighbours do.
            m.Add(361, 10901);
            m.Add(501, 10976);
            m.Add(502, 10607);
            // Keys 451 and 454 share 10987, and 457 shares 10960 with 436.
            m.Add(451, 10987);
            m.Add(452, 10990);
            m.Add(453, 10986);
            m.Add(454, 10987);
            m.Add(455, 10988);
            m.Add(456, 10989);
            m.Add(457, 10960);
            m.Add(458, 10991);
            m.Add(459, 10992);
            m.Add(460, 10993);
            m.Add(461, 10994);
            m.Add(462, 10995);
            m.Add(511, 10996);
            m.Add(512, 10997);
            m.Add(521, 11116);
            m.Add(522, 11117);
        }

        /// <summary>
        /// Returns the mapped value or UNKNOWN_MATCH, so 4 gives 1001 and 17 gives -1. Any int is
        /// accepted, and negative codes simply find no entry.
        /// </summary>
        public static int GetErrorCode(int seaErrorCode)
        {
            int value = UNKNOWN_MATCH;
            // Checking ContainsKey first keeps the indexer from throwing KeyNotFoundException for
            // a missing key.
            if(m.ContainsKey(seaErrorCode))
            {
                value = m[seaErrorCode];
            }
            return value;
        }
        /// <summary>
        /// Same lookup, but an unmapped code yields defaultValue: GetErrorCode(17,
        /// FAILED_ERROR_CODE) returns 1003, while GetErrorCode(4, FAILED_ERROR_CODE) still returns
        /// 1001. Passing UNKNOWN_MATCH as the default makes it match the one-argument overload.
        /// </summary>
        public static int GetErrorCode(int seaErrorCode, int defaultValue)
        {
            int errorCode = defaultValue;
            if (m.ContainsKey(seaErrorCode))
            {
                errorCode = m[seaErrorCode];
            }
            return errorCode;
        }

        /// <summary>
        /// Engine-side codes whose numbers are the table's keys. They are grouped in ranges with
        /// gaps, such as 30 to 45 and 89 to 100. A new code translates only once it has both a
        /// constant here and an Add call in the static constructor.
        /// </summary>
        public class CVMessageCode
        {
            public const int SUCCESS = 0;
            public const int UNKNOWN_EXCEPTION = 1;
            public const int NO_CORES_FOUND = 2;
            public const int CORES_NAME_NOT_FOUND = 3;
            public const int INPUT_COLLECTION_EMPTY = 4;
            public const int INVALID_OPERATION_TYPE = 5;
            public const int INVALID_SCHEMA_TYPE = 6;
            public const int INVALID_REQUEST = 7;
            public const int BACKUP_FAILED = 8;
            public const int CORENAME_INVALID_FORMAT = 9;
            public const int CORENAME_ALREADY_EXITS = 10;
            public const int CORENAME_CREATION_FAILED = 11;
            public const int CORE_TEMPLATE_NOT_EXISTS = 12;
            public const int INVALID_INPUTS = 13;
            public const int CORECONTAINER_NULL = 14;
            public const int CORE_CLOSING = 15;
            public const int FAILED_TO_DELETE_CORE = 16;
            public const int CURRENT_OPERATION_NOT_SUPPORTED = 17;

            /// <summary>
            /// Database codes 18 through 29. SQL_EXCEPTION (18) and INVALID_DRIVER_NAME (25) have
            /// no table entry.
            /// </summary>
            public const int SQL_EXCEPTION = 18;
            public const int CONNECTION_FAILURE = 19;
            public const int USERNAME_EMPTY = 20;
            public const int URI_VALUE_EMPTY = 21;
            public const int DRIVER_NAME_EMPTY = 22;
            public const int INVALID_SELECT_QUERY = 23;

            public const int INVALID_DELTA_QUERY = 24;
            public const int INVALID_DRIVER_NAME = 25;
            public const int JDBC_CONNECTION_FAILURE = 26;
            public const int DB_IMPORT_FAILURE = 27;
            public const int INVALID_SQL_STMT = 28;
            public const int DATACONFIG_DOESNT_EXISTS = 29;
            public const int DATASOURCE_TYPE_EMPTY = 46;
            public const int DATASOURCE_ID_INVALID = 47;
            public const int DATASOURCE_NOT_JDBC = 48;
            public const int DATASOURCE_NAME_EMPTY = 49;
            public const int DATASOURCE_NAME_DUPLICATE = 50;
            public const int DATASOURCE_URL_DUPLICATE = 51;
            public const int DS_ID_SUPPLIED_FOR_CREATE = 52;
            public const int DATASOURCE_CREATE_FAILED = 53;
            public const int DATASOURCE_VALIDATION_FAILED = 54;
            public const int DATASOURCE_FIELD_CREATION_ERROR = 55;
            public const int DATASOURCE_NAME_INVALID = 56;
            public const int MULTIPLE_ENTRY_DATASOURCE_NAME = 57;
            public const int DATASOURCE_INFO_INCOMPLETE = 58;
            public const int DATASOURCE_ID_ALREADY_EXISTS = 59;

            /// <summary>
            /// Codes 60 through 70 all have entries. NODE_EXISTS and NODE_DOESNOT_EXISTS both
            /// translate to 10735.
            /// </summary>
            public const int FIELD_NAME_INVALID = 60;
            public const int FIELD_TYPE_INVALID = 61;
            public const int FIELD_NAME_EXISTS = 62;
            public const int FIELD_NAME_NOT_EXISTS = 63;
            public const int NODE_EXISTS = 64;
            public const int NODE_DOESNOT_EXISTS = 65;
            public const int FIELD_REQUEST_FAILED = 66;
            public const int COPY_FIELD_NOT_EXISTS = 67;
            public const int SAME_FIELD_FOR_COPY = 68;
            public const int INVALID_FIELDS_EXISTS = 69;

            public const int INVALID_FIELD_TYPE_UPDATE_OPRATION = 70;
            public const int START_TIME_INVALID = 81;
            public const int START_TIME_EMPTY = 82;
            public const int INTERVAL_INVALID = 83;
            public const int DISPLAY_UNIT_INVALID = 84;
            public const int MINUTES_TIME_INVALID = 85;
            public const int HOURS_TIME_INVALID = 86;
            public const int DISPLAY_DAY_INVALID = 87;
            public const int INVALID_DATE_FORMAT = 88;
            public const int NO_DOCUMENT_PUSH = 101;
            public const int UNIQUE_FIELD_EMPTY = 102;
            public const int DATA_EXPORT_FAILURE = 103;
            public const int FAILURE_DELETE_DATASOURCE_NUTCH = 141;
            public const int NO_ENITY_RESPONSE = 142;
            /// <summary>
            /// Keys 171 through 181 map one to one onto 10791 through 10801.
            /// </summary>
            public const int CSV_FIELD_NAME_OR_HEADER_NOT_PRESENT = 171;
            public const int CSV_ZIP_FILE_EXTRACT = 172;
            public const int CSV_ZIP_FILE_NOT_EXISTS = 173;
            public const int CSV_VALIDATION_FAILED = 174;
            public const int CSV_INVALID_SEPARATOR = 175;
            public const int CSV_INVALID_ENCAPSULATOR = 176;
            public const int CSV_INVALID_ESCAPE = 177;
            public const int CSV_NO_FILES_FOR_PROCESSING = 178;
            public const int CSV_FILE_PARSE_FAILED = 179;
            public const int CSV_INVALID_FILES = 180;
            public const int CSV_FOLDER_INVALID = 181;
            public const int PRIMARYKEY_INVALID = 182;
            public const int CSV_PREVIEW_NOT_SUPPORTED = 185;

            /// <summary>
            /// Keys 231 through 235 map in order onto 10653 through 10657.
            /// </summary>
            public const int JOB_ALREADY_RUNNING = 231;
            public const int JOB_TIMED_OUT = 232;
            public const int START_JOB_TIMED_OUT = 233;
            public const int JOB_ID_NOT_DEFINED = 234;
            public const int CRAWLER_TYPE_NOT_FOUND = 235;
            public const int FAILED_TO_WRITE_TO_DISK = 251;
            public const int SEARCH_VIEW_ID_INVALID = 256;
            public const int SEARCH_VIEW_CUSTOM_ID_INVALID = 257;
            public const int SEARCH_VIEW_OBJECT_NULL = 258;
            public const int SEARCH_VIEW_NAME_EMPTY = 259;
            public const int SEARCH_VIEW_INFO_EMPTY = 260;
            public const int SEARCH_VIEW_NO_MATCH = 261;
            public const int SEARCH_VIEW_MULTIPLE_MATCH = 262;
            public const int SEARCH_VIEW_DELETE_FAILED = 263;
            public const int PROCESS_INVOCATION_FAILURE = 271;
            public const int TABLE_NAME_POPULATION_FAILED = 291;
            public const int FAILED_TO_FETCH_COLUMNS_FOR_TABLE_NAME = 292;
            public const int ELOQUA_LOGIN_FAILED = 331;
            public const int COLUMNS_INVALID = 332;
            public const int TABLE_NAME_INVALID = 333;
            public const int SYNC_FAILED = 334;
            public const int TOO_MANY_FIELDS = 335;
            public const int INCLUDE_PATH_EMTPY = 361;
            public const int CREATE_STOP_FILE_FAILED = 362;
            public const int STALE_DATA_PK_UPDATED = 381;
            public const int JOBCONFIG_NULL = 391;
            public const int JOBNAME_NULL = 392;
            public const int JOBNAME_ALREADYEXISTS = 393;
            public const int JOBID_NULL = 394;
            public const int SF_LOGIN_FAILED = 431;
            public const int SF_INVALID_REQUEST = 432;
            public const int SF_MALFORMED_QUERY = 433;
            public const int OBJECT_DETAILS_POPULATION_FAILED = 434;
            public const int EXCEEDED_QUOTA = 435;
            public const int PASSWORD_EXPIRED = 436;
            public const int EXTERNAL_OBJECT_CONNECTION_EXCEPTION = 437;
            /// <summary>
            /// Every code from 451 to 462 has a table entry.
            /// </summary>
            public const int USERNAME_PASSWORD_EMPTY = 451;
            public const int LDAP_CONNECTION_FAILURE = 452;
            public const int LDAP_CONNECTION_FAILURE_525 = 453;
            public const int LDAP_CONNECTION_FAILURE_52e = 454;
            public const int LDAP_CONNECTION_FAILURE_530 = 455;
            public const int LDAP_CONNECTION_FAILURE_531 = 456;
            public const int LDAP_CONNECTION_FAILURE_532 = 457;
            public const int LDAP_CONNECTION_FAILURE_533 = 458;
            public const int LDAP_CONNECTION_FAILURE_568 = 459;
            public const int LDAP_CONNECTION_FAILURE_701 = 460;
            public const int LDAP_CONNECTION_FAILURE_773 = 461;
            public const int UNABLE_TO_CONNECT_TO_HOST = 462;
            public const int INVALID_URL = 501;
            public const int LOGIN_FAILED = 502;

            public const int INVALID_REQUEST_TYPE = 511;
            public const int INVALID_JSON_STRING = 512;

            public const int CANNOT_START_LIVE_CRAWL = 521;
            public const int INVALID_AUTHENTICATION_CREDENTIALS = 522;
        }
    }
}
