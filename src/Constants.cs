/*
 * Central store of named values shared across the web code: search option codes, date-range and
 * match-mode codes, role and capability numbers, setting keys, format templates, cache key
 * prefixes, HTML-escaped tag fragments and CI state strings. The const members are copied into
 * each caller at compile time, while static and static readonly members are read at runtime. Many
 * groups are plain ints rather than enums and several reuse the same numbers, so nothing stops a
 * value from one group being passed where another group's value is expected.
 */
using System;

public class Constants
{
    /// <summary>
    /// Char arrays in the shape string.Split takes, so "a;b".Split(SEMICOLONSPLITTER) gives "a" and
    /// "b".
    /// </summary>
    public static char[] SEMICOLONSPLITTER = new char[] { ';' };
    public static char[] BACKSLASHSPLITTER = new char[] { '\\' };
    /// <summary>
    /// These equal DBGLEV_1 and DBGLEV_5, and 5 also equals DM2DebugLevelMore, so an int level
    /// matches the enum form after casting the enum to int.
    /// </summary>
    public const int minDebugLogLevelNum = 1;
    public const int medDebugLogLevelNum = 5;
    /// <summary>
    /// The explicit values skip numbers, so casting an int such as 3 to DEBUGLEVEL or LogLevel
    /// gives a value with no named member.
    /// </summary>
    public enum DEBUGLEVEL { DBGLEV_1 = 1, DBGLEV_2 = 2, DBGLEV_5 = 5, DBGLEV_10 = 10 }
    public enum DM2LOGLVL { DM2DebugLevelMore = 5, DM2DebugLevelALL = 10 }
    public enum LogLevel { LOGLEVEL_1 = 1, LOGLEVEL_2 = 2, LOGLEVEL_4 = 4 }

	/// <summary>
	/// Keyword match modes run 0 to 2; BOTH, ANY and ANY_DATE reuse 0, so the value alone does not
	/// show which group it came from.
	/// </summary>
	public const int ALL_WORDS = 0;
	public const int ANY_WORD = 1;
	public const int EXACT_PHRASE = 2;
	public const int BOTH = 0;
	/// <summary>
	/// Together with BOTH these form a three-way choice of 0, 1 or 2.
	/// </summary>
	public const int SEARCH_ONLINE_DATA = 1;
	public const int SEARCH_OFFLINE_DATA = 2;
	public const string DOMAIN_USERS_FIELD_ID = "CF3CDDFB-8574-4144-A0A2-10E3380E336B";
	public const string DOMAIN_GROUPS_FIELD_ID = "27F813D3-BCBC-4291-ADA7-197AA4F901BD";
	public const int ANY = 0;
	public const int MODIFIED_DATE_TIME = 1;
	
	/// <summary>
	/// Date-range choices run 0 to 9 in the order listed. ANY_DATE and ANY_DATE_EMAIL share 0, so
	/// code testing for 0 treats both alike.
	/// </summary>
	public const int ANY_DATE = 0;
	public const int ANY_DATE_EMAIL = 0;
	public const int TODAY = 1;
	public const int YESTERDAY = 2;
	public const int THIS_WEEK = 3;
	public const int THIS_MONTH = 4;
	public const int THIS_YEAR = 5;
	public const int SPECIFIC_DATE = 6;
	public const int AFTER = 7;
	public const int BEFORE = 8;
	public const int BETWEEN = 9;
	/// <summary>
	/// The recipient and COMP sets have no exact-phrase option, so their "does not contain" is 2,
	/// while the CONTAINS_ set uses 3. A value of 2 therefore means exact phrase in one set and
	/// negation in the others.
	/// </summary>
	public const int RCPNT_CONTAINS_ALL_WORDS = 0;
	public const int RCPNT_CONTAINS_ANY_WORDS = 1;
	public const int RCPNT_DOES_NOT_CONTAIN = 2;
	public const int CONTAINS_ALL_WORDS = 0;
	public const int CONTAINS_ANY_WORDS = 1;
	public const int CONTAINS_EXACT_PHRASE = 2;
	public const int DOES_NOT_CONTAIN = 3;
	public const int COMP_CONTAINS_ALL_WORDS = 0;
	public const int COMP_CONTAINS_ANY_WORDS = 1;
	public const int COMP_DOES_NOT_CONTAIN = 2;
	/// <summary>
	/// A culture name in the form accepted by System.Globalization.CultureInfo.
	/// </summary>
	public const string CULTURE_INFO = "en-US";
	public const string PUBLIC_SHARE_URI_PART = "/publicshare/";
	/// <summary>
	/// Text labels for navigation groups; SEPARATOR is a single "|" that can join and split such
	/// labels.
	/// </summary>
	public const string SIZE_NAV = "Size";
	public const string TIME_NAV = "Modified Time";
	public const string MAILBOX_NAV = "Mailbox";
	public const string MIME_NAV = "MIME";
	public const string TAG_NAV = "Tags";
	public const string TAG_KEYWORD = "KeyWords";
	public const string SEPARATOR = "|";
	/// <summary>
	/// Role codes 0 to 2, with NONE at -1 so it cannot collide with a real role.
	/// </summary>
	public const int COMPLIANCE = 0;
	public const int ENDUSER = 1;
	public const int SEARCHADMIN = 2;
	public const int NONE = -1;
	/// <summary>
	/// Capability ids are plain ints. EV_ANY_CAPABILITY is 0, and EV_SCHEDULE_ADMIN shares 1 with
	/// ENDUSER and other groups.
	/// </summary>
	public const int FAST_ENDUSER_SEARCH_CAPABILITY = 24;
	public const int FAST_COMPLIANCE_SEARCH_CAPABILITY = 25;
	public const int EV_SCHEDULE_ADMIN = 1;
	public const int EV_ANY_CAPABILITY = 0;
	public const int BROWSE_OUT_OF_PLACE_RECOVER = 22;
	public const int BROWSE_IN_PLACE_RECOVER = 20;
	public const int EV_BROWSE = 13;
	public const int EV_UPLOAD = 5;
	public const int EV_DOWNLOAD = 6;
	public const int EV_VISIBILITY = 31;
	public const int EV_EDIT = 34;
	public const int EV_DELETE = 35;
	public const int EV_LIVEBROWSE = 38;
	public const int EV_SHARE = 40;
	public const int EV_MANAGE_DOWNLOADCENTER = 41;
	public const int EV_CLIENT_DELETE_DATA = 219;
	public const string COMMCELL = "(CommCell)";
	public const int DOMAIN_LOGIN = 1;
	public const int COMMCELL_LOGIN = 2;
	public const string ERROR_BUNDLE = "ErrorMessages";
	/// <summary>
	/// 524288000 equals 500 × 1024 × 1024. The first three defaults are ulong and the rest long,
	/// and C# converts neither implicitly to the other, so mixing them needs a cast.
	/// </summary>
	public const ulong DEFAULT_DISK_SPACE_QUOTA_PER_USER = 524288000;
	public const ulong DEFAULT_MAX_NUM_QUERIES_PER_USER = 100;
	public const ulong DEFAULT_MAX_NUM_RESULT_SETS_PER_USER = 500;
	public const long DEFAULT_NUM_RESULTS_PER_PAGE_IN_RESULT_SET = 10;
	public const long DEFAULT_NUM_RESULTS_PER_PAGE_IN_SEARCH_RESULTS = 10;
	public const long DEFAULT_RESULT_SET_RETENTION_PER_USER = 90;
	public const long DEFAULT_MAX_NUM_RESULTS_PER_SEARCH = 1000;
	public const long DEFAULT_QUERIES_RETENTION_PER_USER = 90;
	public const long DEFAULT_RESULTS_RETENTION_PER_USER = 90;
	/// <summary>
	/// Defaults stored as text, not bool: some use "True"/"False" and others "On"/"Off". Each must
	/// be compared against its own form; comparing DEFAULT_ALLOW_EMAILS_EXPORT_TO_PST with "False"
	/// never matches.
	/// </summary>
	public const string DEFAULT_END_USER_BASED_SECURITY = "Based on recipients";
	public const string DEFAULT_SHOW_EMAIL_ADVANCED_SEARCH_TABS = "True";
	public const string DEFAULT_SHOW_FILE_ADVANCED_SEARCH_TABS = "True";
	public const string DEFAULT_DEFAULT_SEARCH_TAB_TO_SHOW = "All";
	public const string DEFAULT_SWITCH_TO_REVIEW_SET_UPON_ITEM_ADD = "On";
	public const string DEFAULT_ALLOW_EMAILS_EXPORT_TO_PST = "Off";
	public const string DEFAULT_ENABLE_DOCUMENT_HIGHLIGHTING = "On";
	public const string DEFAULT_ENABLE_SEARCH_OPTION = "True";
	public const string DEFAULT_ENABLE_BROWSE_OPTION = "True";
	public const string DEFAULT_ENABLE_MYCONTENTS_OPTION = "False";
	/// <summary>
	/// Unlike the string defaults above, this is a real bool.
	/// </summary>
	public const bool SearchAllVerRB = true;
	public const string QueryLangList = "en-english";
	/// <summary>
	/// REMOVE_QUERY and SHOW_ITEMS share 1, the PIN pair shares 2 and the UNPIN pair shares 3, so
	/// the same number names different actions by context.
	/// </summary>
	public const int REMOVE_QUERY = 1;
	public const int SHOW_ITEMS = 1;
	public const int PIN_MEDIA = 2;
	public const int UNPIN_MEDIA = 3;
	public const int PIN_JOB = 2;
	public const int UNPIN_JOB = 3;
	public const bool PIN = true;
	public const bool UNPIN = false;
	/// <summary>
	/// Setting names and keys. DESTINATION_CLIENT_ID is a composite format string:
	/// string.Format(DESTINATION_CLIENT_ID, "X") gives "DestinationClientIDForX".
	/// </summary>
	public const string SAVE_END_USER_QUERIES = "SAVE_END_USER_QUERIES";
	public const string WEB_SERVER_CLIENT_NAME = "CommClientName";
	public const string DESTINATION_CLIENT_ID = "DestinationClientIDFor{0}";
	public const string DISABLE_CACHING_DOCUMENTS = "DISBLE_CACH";
	public const string ENABLE_HIGHLIGHTING_PREVIEW = "PREV_HGHLT";
	public const string AJAX_STATUS_REQUEST_INTERVAL = "POLL_INTVL";
	public const string QUICKVIEW_AJAX_STATUS_REQUEST_INTERVAL = "QUICK_POLL_INTVL";
	public const string USE_ONLINE_DOC_URL = "USE_ONLINE_DOC_URL";
	public const string DOC_ONLINE_URL = "DOC_ONLINE_URL";
	/// <summary>
	/// Some keys contain spaces and others underscores, so each must be used exactly as written.
	/// </summary>
	public const string RESTORE_ADDITEM_LIMIT = "RESTORE ADDITEM LIMIT";
	public const string CONTAINER_ADDITEM_LIMIT = "CONTAINER_ADDITEM_LIMIT";
	public const string POWER_RESTORE_ITEM_LIMIT = "POWER RESTORE ITEM LIMIT";
	public const string BATCH_ITEMS_LIMIT = "BATCH_ITEMS_LIMIT";
	public const string RSOLR_COMMIT_STRATEGY = "RSOLR_COMMIT_STRATEGY";
	/// <summary>
	/// The two values for the setting named by RSOLR_COMMIT_STRATEGY.
	/// </summary>
	public const int RSOLR_COMMIT_AT_END = 0;
	public const int RSOLR_COMMIT_EVERY_BATCH = 1;
	public const string RETURN_ALL_LEGALHOLD = "RETURN_ALL_LEGALHOLD";
	public const string BULK_OPER_AS_JOB_OPTION = "BULK_JOB_OPTION";
	public const string RETURN_ERROR_IF_DOWNLOAD_NAME_EXISTS = "RETURN_ERROR_IF_DOWNLOAD_NAME_EXISTS";
	public const string FORCE_AD_LOOKUP_TO_EXPAND_GROUP = "FORCE_AD_LOOKUP_TO_EXPAND_GROUP";
	public const string JOB_STATUS_PAGE_SIZE = "JOB_STATUS_PAGE_SIZE";
	public const int FSiDA_AppType = 42;
	public const int Email_AppType = 54;
	public const int APPTYPE_NOTES_DOC_DATA_MIGRATOR = 90;
	/// <summary>
	/// The numbers run 1 to 17, and no constant here has the value 3.
	/// </summary>
	public const int SIM_CSL_OI_PELVEVEL = 1;
	public const int SIM_CSL_OI_SOLVORIX = 2;
	public const int SIM_CSL_OI_HP = 4;
	public const int SIM_CSL_OI_SUN = 5;
	public const int SIM_CSL_OI_TORRITIX_LOW = 6;
	public const int SIM_CSL_OI_TORRITIX_MED = 7;
	public const int SIM_CSL_OI_TORRITIX_HIGH = 8;
	public const int SIM_CSL_OI_TELNEVIO = 9;
	public const int SIM_CSL_OI_DALDEREX = 10;
	public const int SIM_CSL_OI_NEI = 11;
	public const int SIM_CSL_OI_HP_EXCH_NAS = 12;
	public const int SIM_CSL_OI_TORRITIX_COWBOY = 13;
	public const int SIM_CSL_OI_HDS_DRAVIRIA = 14;
	public const int SIM_CSL_OI_GALDALOR_EXPRESS = 15;
	public const int SIM_CSL_OI_CV_EXPRESS = 16;
	public const int SIM_CSL_OI_BULL = 17;
	/// <summary>
	/// OEM name strings, kept apart from the SIM_CSL_OI_ numbers; nothing here maps one to the
	/// other.
	/// </summary>
	public const string DEFAULT_OEM = "Default";
	public const string BULL_OEM = "Bull";
	public const string CVEXPRESS_OEM = "CVExpress";
	public const string TORRITIX_GALAXY_ENT_OEM = "TorritixClassic";
	public const string TORRITIX_EXPRESS_OEM = "TorritixExpress";
	public const string HDS_OEM = "HDS";
	public const string GALDALOR_OEM = "GaldaLor";
	public const string DALDEREX_OEM = "Dalderex";
	public const string EXLUDE_WELL_KNOWN_SIDS = "excludeWellKnownSids";
	/// <summary>
	/// A double, so a comparison keeps fractions: 200.5 exceeds it.
	/// </summary>
	public const double MAX_FILE_SIZE_FOR_DOWNLOAD_MB = 200.0;
	/// <summary>
	/// Short codes, one per data category, all distinct; the Lotus Notes code is four letters long.
	/// </summary>
	public const string ARCHIVED_FILES = "AF";
	public const string BACKUP_FILES = "BF";
	public const string ARCHIVED_DOCUMENTS = "AD";
	public const string BACKUP_DOCUMENTS = "BD";
	public const string ARCHIVED_EMAILS = "AE";
	public const string BACKUP_EMAILS = "BE";
	public const string JOURNALED_EMAILS = "JE";
	public const string ARCHIVED_LOTUS_NOTES_EMAILS = "ALNE";
	public const int REFRESH = 1;
	public const int DELETE_ALL = 2;
	/// <summary>
	/// Opening and closing of a JavaScript block; script written to a page needs both, or the
	/// markup stays open.
	/// </summary>
	public const string SCRIPTLET = "<script language='javascript' type='text/javascript'>";
	public const string CLOSE_SCRIPTLET = "</script>";
	public const string MOSS_PROPS = "MOSS_PROPS";
	public const string DELEGATES = "DELEGATE_INFO";
	public const string MOSS_PROPS_NEW = "MOSS_PROPS_NEW";
	public const string MOSS_PROPS_ERM = "MOSS_PROPS_ERM";
	public const string DEFAULT = "default";
	public const string EXCHANGE_DELEGATE = "Exchange Delegate Search";
	public const string TAG_LIC = "Tag_LIC";
	public const string RC_LIC = "RC_LIC";
	/// <summary>
	/// Cache key prefixes end in "_", so an appended id gives keys such as "CVTAG_42" that stay
	/// apart across the three prefixes.
	/// </summary>
	public const string CACHE_ITEM_CVTAG = "CVTAG_";
	public const string CACHE_ITEM_ERM = "CVERM_";
	public const string CACHE_ITEM_DOCUMENT = "CVCACHEDOC_";
	public const string INSTANCE_NAME = "INSTANCE_NAME";
	public const string AUTHENTICATED = "CV_AUTH";
	public const string EMAIL_GROUP_CRITERIA = "EMAIL";
	public const string FILE_GROUP_CRITERIA = "FILE";
	public const string COMMON_GROUP_CRITERIA = "COMMON";
	public const string SECURITY_GROUP_CRITERIA = "SECURITY";
	/// <summary>
	/// {0} appears twice, so string.Format(ENTITY_SEARCH_TEMPLATE, "a", "b") gives "cvroot a b a
	/// cvroot".
	/// </summary>
	public const string ENTITY_SEARCH_TEMPLATE = "cvroot {0} {1} {0} cvroot";
	public const string GROUP_MAILBOX_DELEGATION_SETTING = "EnableADGroupLevelDelegation";
	/// <summary>
	/// Each takes one argument: string.Format(EDGE_CLIENT_ID, 7) gives "EdgeClientId_7".
	/// </summary>
	public const string EDGE_SUBCLIENT_ID = "EdgeSubclientId_{0}";
	public const string EDGE_CLIENT_ID = "EdgeClientId_{0}";
	public const string EDGE_USER_INFO = "EdgeUserInfo_{0}";
	public const string EDGE_INDEXERVER_ID = "EdgeIndexServerId_{0}";
	public const string EDGE_INDEXERVER_URL = "EdgeIndexServerURL_{0}";
	public const string EDGE_CONTENT_STORE_INFO_SUBCLIENT = "EdgeContentStoreInfo_SubClient_{0}";
	public const string EDGE_CONTENT_STORE_INFO_SYNCWEBFOLDER = "EdgeContentStoreInfo_SyncWebFolder_{0}";
	public const string EDGE_CONTENT_STORE_INFO_USER = "EdgeContentStoreInfo_User_{0}";
	public const string DEFAULT_WEB_CONSOLE_URL = "DefaultWebConsoleURL";
	public const string UPLOADEXCLUSIONLIST = "ExclusionsForUpload";
	public const string EDGEDRIVEUPLOADEXCLUSIONLIST = "EdgeDriveExclusionsForUpload";
	/// <summary>
	/// These three need two arguments; passing only one makes string.Format throw FormatException.
	/// </summary>
	public const string OBJECTSTORE_OWNER_SUBCLIENT_ID = "ObjectStoreOwnerSubclient_{0}_{1}";
	public const string OBJECTSTORE_BKUP_ACTIVITY_CLIENT_SUBCLIENT_ID = "ObjectStoreBackupActivityClientSubclient_{0}_{1}";
	public const string OBJECTSTORE_QUOTA_OWNER_SUBCLIENT_ID = "ObjectStoreQuotaOwnerSubclient_{0}_{1}";
	public const string EDGE_DRIVE_ROOT_GUID = "EdgeDriveRootGuid_{0}";
	public const string CV_SMTP_SENDER = "EVSMTPSender";
	public const string CV_CASE_MGR_CUSTODIAN_ALERT_ENABLE = "DisableCustodianAlert";
	public const string CV_CASE_MGR_CUSTODIAN_ALERT_CONTENT = "CustodianAlertContent";
	public const string Unknown = "???";
	public const string EXCHANGE_IDX_DAYS_FOR_LICENSING_STATS = "NoOfDaysToQueryForLicensingStats";

	/// <summary>
	/// HTML-escaped tag forms that match text which is already encoded. HTMLCloseBraces and
	/// closeAngularBrack hold the same value. boldCloseTagWithAttr stops at "num=", so the number
	/// and the closing bracket follow it in the text.
	/// </summary>
	public static readonly string boldOpenTag = "&lt;b&gt;";
	public static readonly string boldCloseTag = "&lt;/b&gt;";
	public static readonly string anchorOpenTag = "&lt;a";
	public static readonly string HTMLCloseBraces = "&gt;";
	public static readonly string anchorCloseTag = "&lt;/a&gt;";
	public static readonly string boldCloseTagWithAttr = "&lt;/b num=";
	public static readonly string closeAngularBrack = "&gt;";
	/// <summary>
	/// EXISTING_LH and NEW_LH are 1 and 2, and LH_NAME to LH_DELETE run 0 to 5 in order. These are
	/// static fields, not const, so their values are read at runtime.
	/// </summary>
	public static int EXISTING_LH = 1;
	public static int NEW_LH = 2;
	public static int LH_NAME = 0;
	public static int LH_RETENTION = 1;
	public static int LH_CREATED = 2;
	public static int LH_REST = 3;
	public static int LH_EDIT = 4;
	public static int LH_DELETE = 5;
	/// <summary>
	/// Retention values are strings, "-1" and "0", so they must be compared as strings, not
	/// numbers.
	/// </summary>
	public static string INFINITE_RETENTION = "-1";
	public static string NO_RETENTION = "0";
	public static string IMAGE_FILE_PATH = "ImageFilePath";
	public static string DOMAIN_INFO = "DOMAIN_INFO";
	public static string MAIL_DOMAIN_INFO = "MAIL_DOMAIN_INFO";
	/// <summary>
	/// One-character separators held as strings; COLUMN_SEPERATOR is "^".
	/// </summary>
	public static string QUESTION_SEPARATOR = "?";
	public static string COMMA_SEPARATOR = ",";
	public static string SEMICOLON_SEPARATOR = ";";
	public static string HTML_QUOTE = "&quot;";
	public static string COLON_SEPARATOR = ":";
	public static string COLUMN_SEPERATOR = "^";
	public static string AT_SEPERATOR = "@";
    public static string BACKSLASH_SEPERATOR = "\\";
	public static string CV_BROWSE_CLIENTS = "CV_BROWSE_CLIENTS";
	public static string CI_STATE_FAILED = "CI_STATE_FAILED";
	public static string CI_STATE_SUCCESS = "CI_STATE_SUCCESS";
	public static string CI_STATE_SKIPPED = "CI_STATE_SKIPPED";
	/// <summary>
	/// The two delete states share "3333", and the Edge and Exchange success states share "1", so a
	/// stored value cannot tell those pairs apart. The first three states are words rather than
	/// numbers.
	/// </summary>
	public static string CI_STATE_DELETED = "3333";
	public static string CI_STATE_EXCHANGE_TRUEUP_DELETE = "3333";
	public static string CI_STATE_SOFT_DELETED = "3334";
	public static string CI_STATE_RECURSIVE_SOFT_DELETED = "3335";
	public static string CI_STATE_SUCCESS_EDGE = "1";
	public static string CI_STATE_SUCCESS_EXCHANGE = "1";
	public static string CI_STATE_SKIPPED_FS = "17";
	public const string COLUMN_APPID = "APPID";
	public const string COLUMN_IS_VISIBLE = "IS_VISIBLE";
	public const string COLUMN_DATA_TYPE = "DATA_TYPE";
	public const string COLUMN_CISTATE = "CISTATE";
	public const string COLUMN_CI_STATUS = "CI_STATUS";
	public const string COLUMN_BODY = "BODY";
	public const string COLUMN_DATE_DELETED = "DATE_DELETED";
	public const string COLUMN_EMAIL_RECEIVED_TIME = "EMAIL_RECEIVED_TIME";
	public const string COLUMN_EXCH_EXPIRED_TIME = "EXCH_EXPIRED_TIME";
	public const string EX_IDX_RETENTION_DAYS = "IDX_RETENTION_DAYS";
	public const string EX_IDX_MAILBOX_GUID = "IDX_RETENTION_GUID";
	/// <summary>
	/// A const of an enum type, which C# allows because enum members are compile-time constants.
	/// </summary>
	public const Pelvevel.InfoRetrieval.QueryOperator QUERY_OPERATOR_OR = Pelvevel.InfoRetrieval.QueryOperator.QUERY_OPERATOR_OR;
	public static string ENABLE_EMAIL_END_USER_ERASE = "EnableEndUserErase";
	public static string ENABLE_FILE_END_USER_ERASE = "EnableFSEndUserErase";
	/// <summary>
	/// Read from DM2WebLib.Constants when this class is initialized; being static readonly, it is
	/// fetched at runtime rather than copied into callers.
	/// </summary>
	public static readonly string ADMIN_DELETE_ALLOWABLE_APPTYPES = DM2WebLib.Constants.ADMIN_DELETE_ALLOWABLE_APPTYPES;
	public static readonly string SearchAllCIStatesData = "SearchAllCIStatesData";
	public static string GDPR_INCLUDE_FILTERS = "GDPR Include Filters";
	public static string GDPR_MIN_DOC_SIZE = "GDPR Mininum Document Size";
	public static string GDPR_MAX_DOC_SIZE = "GDPR Maximun Document Size";
	public static string EMAIL_END_USER_ERASE_TYPE = "EmailEndUserEraseType";
	/// <summary>
	/// The values for the setting named by EMAIL_END_USER_ERASE_TYPE: 0 for soft delete, 1 for hard
	/// delete.
	/// </summary>
	public static readonly int END_USER_ERASE_SOFT_DELETE = 0;
	public static readonly int END_USER_ERASE_HARD_DELETE = 1;

	public static string Status_Filter = "Status";
	public static string KNOWN_JOB_LIST_IDENTIFIER = "KNOWN_JOB_LIST";
	public static string For_Restore_Flag = "FOR_RESTORE";
	public static readonly int GALAXY_STUB_CURR_VERSION = 1;

	/// <summary>
	/// These are short strings, not GUID-formatted, so Guid.Parse throws on them.
	/// </summary>
	public static string SYNC_ROOT_GUID = "5";
	public static string INVALID_GUID = "-1";
	/// <summary>
	/// Separate fixed suffixes for folders and for files, so the two kinds of name stay
	/// distinguishable.
	/// </summary>
	public static string TEMP_FOLDER_SUFFIX = ".2638FA381709485DA12991F295DF97C4";
	public static string TEMP_FILE_SUFFIX = ".33CD88FB9C6C4E43BA32A3671638C7DC";
	public static string DOWNLOAD_CENTER_PACKAGE_README_LOCATION = "DOWNLOAD_CENTER_README_LOCATION";

	public static readonly string SEARCH_RCLIST_AND_MAILBOXGUID = "SEARCH_RCLIST_AND_MAILBOXGUID";

	public static readonly string COMPLIANCEARCHIVER_ROOTFOLDERS_XML =
		"COMPLIANCEARCHIVER_ROOTFOLDERS_XML";

	public static string DOWNLOAD_CENTER_PACKAGE_README_SEARCH_SETTING =
		"DisableDownloadCenterReadmeContentSearch";

	/// <summary>
	/// An int, while the other CI states above are strings.
	/// </summary>
	public const int CI_STATE_DIR_DATA = 3;
	/// <summary>
	/// The enum has a single member, WINDOWS_DOMAIN, with value 2.
	/// </summary>
	public enum AuthenticationType { WINDOWS_DOMAIN = 2 }
}
