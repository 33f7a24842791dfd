/*
 * Holds the fixed names and numeric ids used when writing and reading audit messages: column-name
 * strings for the audit message table, operation message ids, and parameter ids. Each group sits
 * in its own nested struct of public constants, so callers refer to them as, for example,
 * AuditConstants.AUDIT_OPERATION_MESSAGE_ID.GUIAUDIT_DM2_LOGOUT. Because they are C# const fields,
 * their values are copied into any assembly that reads them at compile time, so changing a value
 * here means rebuilding every assembly that uses it.
 */
namespace com.pelvevel.biz.DM2Audit 
{
    /// <summary>
    /// Serves only as a container for the nested structs; it declares no instance members of its
    /// own.
    /// </summary>
    public class AuditConstants
    {
        #region UMMClientInfo
        /// <summary>
        /// The first six constants are column names in the audit message table. EDISCOVERY_OP is an
        /// operation name value rather than a column, kept beside them.
        /// </summary>
        public struct AUDIT_GUI_GET_MESSAGE_TABLE
        {
            public const string COLUMN_USER = "userId";
            public const string COLUMN_TIME = "timeServer";
            public const string COLUMN_OP_ID = "opId";
            public const string COLUMN_PARAM_ID = "paramId";
            public const string COLUMN_AUDIT_LEVEL = "auditLevel";
            public const string COLUMN_MESSAGE_TEXT = "messageText";
            public const string EDISCOVERY_OP = "EDiscovery";
        }
        #endregion
        #region UmmMsgId
        /// <summary>
        /// Operation message ids; within this struct every value is distinct. They are not kept in
        /// numeric order, so check the whole list before adding a new number to avoid reusing one.
        /// </summary>
        public struct AUDIT_OPERATION_MESSAGE_ID
        {
            /// <summary>
            /// The DM2 login ids (304, 305) and the web console login ids (3, 2) are separate
            /// numbers, so a caller must pick the one that matches the entry point it audits.
            /// </summary>
            public const int GUIAUDIT_DM2_LOGIN_SUCCESS = 304;
            public const int GUIAUDIT_WEBCONSOLE_LOGIN_SUCCESS = 3;
            public const int GUIAUDIT_WEBCONSOLE_LOGIN_FAILURE = 2;
            public const int GUIAUDIT_DM2_LOGOUT = 4;
            public const int GUIAUDIT_DM2_LOGIN_FAILURE = 305;
            public const int GUIAUDIT_DM2_REVIEW_SET_OPERATION = 306;
            public const int GUIAUDIT_DM2_RESTORE_PROCESS = 307;
            public const int GUIAUDIT_DM2_ERM_SUBMIT = 308;
            public const int GUIAUDIT_DM2_DOWNLOAD_ITEM = 309;
            public const int GUIAUDIT_DM2_ANNOTATION = 310;
            public const int GUIAUDIT_DM2_LEGALHOLD_ITEM = 311;
            public const int GUIAUDIT_DM2_TAGGING = 312;
            public const int GUIAUDIT_OPS_COMPLIANCE_SEARCH = 224;
            public const int GUIAUDIT_OPS_WEB_DOWNLOAD_OPERATION = 379;
            public const int GUIAUDIT_DM2_PRINTING = 388;

            public const int GUIAUDIT_OPS_DM2_CASE_CREATE = 401;
            public const int GUIAUDIT_OPS_DM2_CASE_UPDATE = 402;
            public const int GUIAUDIT_OPS_DM2_CASE_CLOSE = 403;
            public const int GUIAUDIT_OPS_DM2_CASE_DELETE = 404;
            public const int GUIAUDIT_OPS_DM2_CASE_NAME_CHANGE = 405;

            public const int GUIAUDIT_OPS_DM2_COMMAND_ADD = 486;
            public const int GUIAUDIT_OPS_DM2_COMMAND_DELETE = 487;
            public const int GUIAUDIT_OPS_DM2_COMMAND_UPDATE = 488;

            public const int GUIAUDIT_OPS_DM2_DATACUBE_DELETE_DATA = 527;
            public const int GUIAUDIT_OPS_DM2_DATACUBE_DELETE_DATASOURCE = 528;
            public const int GUIAUDIT_OPS_DM2_DATACUBE_DELETE_FIELD = 529;
            public const int GUIAUDIT_OPS_DM2_DATACUBE_DELETE_HANDLER = 530;
            public const int GUIAUDIT_OPS_DM2_DATACUBE_METAINFO = 531;
            public const int GUIAUDIT_OPS_DM2_DATACUBE_UPDATE_DATASOURCE = 532;
            public const int GUIAUDIT_OPS_DM2_DATACUBE_UPDATE_HANDLER = 533;
            public const int GUIAUDIT_OPS_DM2_DATACUBE_UPDATE_SCHEMA = 534;

            public const int GUIAUDIT_OPS_DM2_SEARCHADMIN_ADD_PREF = 538;
            public const int GUIAUDIT_OPS_DM2_SEARCHADMIN_DELETE_PREF = 539;
            public const int GUIAUDIT_OPS_DM2_SEARCHADMIN_MODIFY_PREF = 540;

            /// <summary>
            /// Listed as create 594, configure 593, update 596, delete 595, so the listing order
            /// here does not follow numeric order.
            /// </summary>
            public const int GUIAUDIT_OPS_EDISCOVERY_CREATE = 594;
            public const int GUIAUDIT_OPS_EDISCOVERY_CONFIGURE = 593;
            public const int GUIAUDIT_OPS_EDISCOVERY_UPDATE = 596;
            public const int GUIAUDIT_OPS_EDISCOVERY_DELETE = 595;

            public const int GUIAUDIT_OPS_COMPLIANCE_USER_DELETED_EMAILS = 622;
            public const int GUIAUDIT_OPS_V2_CASE_DEFN_CREATE = 647;
		    public const int GUIAUDIT_OPS_V2_CASE_DEFN_DELETE = 648;
		    public const int GUIAUDIT_OPS_V2_CASE_DEFN_UPDATE = 649;
        }
        #endregion
        #region UmmParamID
        /// <summary>
        /// Parameter ids that go with audit operations; within this struct every value is distinct.
        /// </summary>
        public struct AUDIT_OPERATION_PARAM_ID
        {
            /* Max Params allowed is 0xFFF */
            private const int MASK = 0xFFF;
            public const int GUIAUDIT_PARAMS_DM2_LOGIN = 652;
            public const int GUIAUDIT_PARAMS_DM2_FAILURE_LOGIN = 653;
            public const int GUIAUDIT_PARAMS_DM2_REVIEWSET_OPERATION = 654;
            public const int GUIAUDIT_PARAMS_DM2_RETRIEVE = 655;
            public const int GUIAUDIT_PARAMS_DM2_ARCHIVED_RESTORE = 656;
            public const int GUIAUDIT_PARAMS_DM2_ERM_SUBMIT = 657;
            public const int GUIAUDIT_PARAMS_DM2_DOWNLOAD_ARCHIVE = 658;
            public const int GUIAUDIT_PARAMS_DM2_DOWNLOAD_OFFLINE_ITEM = 659;
            public const int GUIAUDIT_PARAMS_DM2_DOWNLOAD_ONLINE_ITEM = 660;
            public const int GUIAUDIT_PARAMS_DM2_ANNOTATION = 661;
            public const int GUIAUDIT_PARAMS_DM2_LEGALHOLD = 662;
            public const int GUIAUDIT_PARAMS_DM2_TAGGING_ITEM_OPERATION = 663;
            public const int GUIAUDIT_PARAMS_DM2_TAGGING_ON_CONTAINER = 664;
            /// <summary>
            /// The name is spelled this way, so callers must use it exactly as written.
            /// </summary>
            public const int GUIAUDIT_PARAMS_COMPLICANCE_SEARCH_QEURY = 426;
            public const int GUIAUDIT_PARAMS_DM2_REVIEWSET_ADD_OPERATION = 784;
            public const int GUIAUDIT_PARAMS_DOWNLOAD_OPERATION = 1035;
            public const int GUIAUDIT_PARAMS_DM2_PRINTING = 1074;

            public const int GUIAUDIT_PARAMS_CASE_CREATED = 1104;
            public const int GUIAUDIT_PARAMS_CASE_UPDATED = 1105;
            public const int GUIAUDIT_PARAMS_CASE_CLOSED = 1106;
            public const int GUIAUDIT_PARAMS_CASE_DELETED = 1107;
            public const int GUIAUDIT_PARAMS_CASE_RENAMED = 1108;
            public const int GUIAUDIT_PARAMS_COMPLIANCE_EMAILS_DELETED = 1146;


            public const int GUIAUDIT_PARAMS_DM2_COMMAND_ADDED = 1424;
            public const int GUIAUDIT_PARAMS_DM2_COMMAND_DELETED = 1425;
            public const int GUIAUDIT_PARAMS_DM2_COMMAND_UPDATED = 1426;

            public const int GUIAUDIT_PARAMS_DM2_DATACUBE_DELETE_DATA = 1479;
            public const int GUIAUDIT_PARAMS_DM2_DATACUBE_DELETE_DATASOURCE = 1480;
            public const int GUIAUDIT_PARAMS_DM2_DATACUBE_DELETE_FIELD = 1481;
            public const int GUIAUDIT_PARAMS_DM2_DATACUBE_DELETE_HANDLER = 1482;
            public const int GUIAUDIT_PARAMS_DM2_DATACUBE_METAINFO = 1483;
            public const int GUIAUDIT_PARAMS_DM2_DATACUBE_UPDATE_DATASOURCE = 1484;
            public const int GUIAUDIT_PARAMS_DM2_DATACUBE_UPDATE_HANDLER = 1485;
            public const int GUIAUDIT_PARAMS_DM2_DATACUBE_UPDATE_SCHEMA = 1486;
            public const int GUIAUDIT_PARAMS_DM2_DATACUBE_UPDATE_HANDLER_INFO = 1556;

            /// <summary>
            /// These three ids cover the name, value and target of one search admin preference.
            /// </summary>
            public const int GUIAUDIT_PARAMS_DM2_SEARCHADMIN_PREF_NAME = 1499;
            public const int GUIAUDIT_PARAMS_DM2_SEARCHADMIN_PREF_VALUE = 1500;
            public const int GUIAUDIT_PARAMS_DM2_SEARCHADMIN_PREF_TARGET = 1501;

            /// <summary>
            /// Listed as 1613, 1612, 1614, so numeric order here differs from the listing order.
            /// </summary>
            public const int GUIAUDIT_PARAMS_EDISCOVERY_NAME = 1613;
            public const int GUIAUDIT_PARAMS_EDISCOVERY_ID = 1612;
            public const int GUIAUDIT_PARAMS_EDISCOVERY_CONTENT = 1614;
            public const int GUIAUDIT_PARAMS_DM2_LOGOUT = 1646;
            /// <summary>
            /// As with the message ids, success (1648) is listed before failure (1647) even though
            /// failure has the lower number.
            /// </summary>
            public const int GUIAUDIT_PARAMS_WEBCONSOLE_LOGIN_SUCCESS = 1648;
            public const int GUIAUDIT_PARAMS_WEBCONSOLE_LOGIN_FAILURE = 1647;

            public const int GUIAUDIT_PARAMS_COMPLIANCE_ADMINUSER_DELETED_EMAILS = 1686;
            public const int GUIAUDIT_PARAMS_V2_CASE_DEFN_CREATED = 1742;
		    public const int GUIAUDIT_PARAMS_V2_CASE_DEFN_DELETED = 1743;
		    public const int GUIAUDIT_PARAMS_V2_CASE_DEFN_UPDATED = 1744;     
        }
        #endregion

    }
}
