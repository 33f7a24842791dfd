/*
 * Holds the shared string keys for eDiscovery work: datasource name modifiers, Solr request
 * parameters and handler filters, LDAP attribute names in raw, sorted and display forms, and file,
 * user and ACL field names. Each instance keeps per-request state: the user and locale fixed at
 * construction, cloud and index server client ids set through setters, and a datasource name and
 * type. Operations it cannot do itself go out through events and the GetWebServerRoleName
 * delegate. The methods here build modifier-based names, raise ConfigureEdge to set up an edge
 * drive, make sure a plan's analytics index server has the web server role, and create a federated
 * datasource and attach it to a client.
 */
using AppMsg;
using GenericResp = AppMsg.GenericResp;
using com.pelvevel.biz.cloud;
using com.pelvevel.biz.common;
using com.pelvevel.biz.request;
using com.pelvevel.biz.search;
using CvEntitiesMsg;
using DM2ContentIndexing;
using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2WebLib.Utils;
using DM2WebLib.WSClient.EDiscovery;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReportingServiceCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace com.pelvevel.biz.Ediscovery
{
    using static DM2WebLib.EdiscInventory;
    public partial class EdiscoveryHelper : http.HttpBaseModule
    {
        /// <summary>
        /// Key strings used as names; each value must stay exactly as written because lookups match
        /// on the literal text.
        /// </summary>
        public const string EDiscoveryGlobal = "EDiscoveryGlobal";
        public const string CLIENT = "eDiscClient";

        /// <summary>
        /// Modifier strings, one per datasource kind; GetNameUsingModifier starts a name from a
        /// modifier like these and may append a suffix after an underscore.
        /// </summary>
        public const string FILE_DATASOURCE_MODIFIER = "eDiscoveryFile";
        public const string LDAP_DATASOURCE_MODIFIER = "eDiscoveryLDAP";
        public const string APPCLIENT_DATABASE_DATASOURCE_MODIFIER = "eDiscoveryClient";
        public const string FEDERATED_DATASOURCE_MODIFIER = "federated";
        public const string UMUSERS_DATABASE_DATASOURCE_MODIFIER = "eDiscoveryUsers";
        public const string CUSTOM_DATABASE_DATASOURCE_MODIFIER = "eDiscoveryCustomDB";
        public const string OPEN_DATASOURCE_MODIFIER = "eDiscInventory";
        /// <summary>
        /// The {0} placeholder is filled by string.Format with the procedure's argument, so
        /// formatting with 5 gives "EXEC EDiscoveryGetAllClients 5"; the same holds for
        /// SP_USERS_USERGROUPS.
        /// </summary>
        public const string SP_GET_CLIENTS = "EXEC EDiscoveryGetAllClients {0}";
        public const string SP_USERS_USERGROUPS = "EXEC EDiscoveryGetUsers {0}";

        /// <summary>
        /// Names of value types, kept as lowercase text.
        /// </summary>
        public const string TYPE_STRING = "string";
        public const string TYPE_INT = "int";
        public const string TYPE_UTC_DATETIME = "utcdatetime";
        public const string TYPE_LOWERCASE = "lowercase";
        public const string COMMCELL_ID = "2";
        /// <summary>
        /// Handler names pair with the field:value filters beside them; WORKSTATIONS_HANDLERFILTER
        /// uses the same shape that HANDLERFILTER builds.
        /// </summary>
        public const string GET_WORKSTATIONS = "GetWorkStations";
        public const string WORKSTATIONS_HANDLERFILTER = "objectCategory_idx:Computer";
        public const string SET = "set";

        public const string GET_SHAREPOINTSERVERS = "GetSharepointServers";
        public const string GET_EXCHSERVERS = "GetExchangeServers";
        /// <summary>
        /// string.Format with "ObjectType" and "28" yields "ObjectType:28", the same text as
        /// CLIENTGROUP_HANDLERFILTER without its parentheses.
        /// </summary>
        public const string HANDLERFILTER = "{0}:{1}";

        public const string GET_SQL_SERVERS = "GetSQLServers";
        public const string GET_ORACLE_SERVERS = "GetOracleServers";
        public const string GET_ONEDRIVE_SERVERS = "GetOneDriveServers";
        public const string GET_EMAIL_RECIPIENT = "GetEmailRecipient";
        public const string GET_GOOGLEDRIVE_SERVERS = "GetGoogleDriveServers";
        public const string GET_GMAIL_SERVERS = "GetGmailServers";
        public const string GET_CLOUD_STORAGE_SERVERS = "GetCloudStorageServers";
        /// <summary>
        /// Query text that matches person or group objects that also have any mail value; the two
        /// clauses are joined without a space, so the string must be kept exactly as written.
        /// </summary>
        public const string EMAIL_RECIPIENT_HANDLERFILTER = "objectCategory_idx:(person OR group)mail:*";

        public const string GET_FILESERVERS = "GetFileServers";
        /// <summary>
        /// {0} receives an extra clause that is ORed with "has a contentid but no r_appTypeIds";
        /// every match must also have either dNSHostName or Nethostname.
        /// </summary>
        public const string FILESERVERS_HANDLERFILTER = "((contentid:* NOT r_appTypeIds:*) OR {0} ) AND  (dNSHostName:* OR Nethostname:*)";

        /// <summary>
        /// Solr request parameter names: field list, filter query, response writer, and main query;
        /// WT paired with JSON asks for a JSON response.
        /// </summary>
        public const string FL = "fl";
        public const string FQ = "fq";
        public const string WT = "wt";
        public const string JSON = "json";
        public const string Q = "q";
        public const string CI_STATE = "cistate";
        public const string ITEM_STATE = "ItemState";
        
        /// <summary>
        /// ROWS and START are Solr paging parameter names; SELECT_ALL is the Solr query that
        /// matches every document.
        /// </summary>
        public const string GET_ALL_DATA = "Get_All_Data";
        public const string ROWS = "rows";
        public const string SELECT_ALL = "*:*";

        /// <summary>
        /// Format with base B and core C to get
        /// "B/solr/rest/schema/C/updateSolrconfig/addprocessors"; B must not end in a slash, or the
        /// result has a double slash.
        /// </summary>
        public const string CONFIG_EDISCOVERY_FS_DATASOURCE_URL = "{0}/solr/rest/schema/{1}/updateSolrconfig/addprocessors";

        public const bool FORCE_DELETE = true;

        /// <summary>
        /// Numbers and the wildcard are kept as strings so they can be dropped straight into query
        /// parameters without conversion.
        /// </summary>
        public const string STR_ZERO = "0";
        public const string STR_ONE = "1";
        public const string STR_ALL = "*";
        public const string START = "start";
        /// <summary>
        /// FACET turns faceting on and FACETFIELD names the field to facet on; both are Solr
        /// parameter names.
        /// </summary>
        public const string FACET = "facet";
        public const string FACETFIELD = "facet.field";
        
        public const string GET_CLIENTGROUPS = "GetClientGroups";
        public const string CLIENTGROUP_HANDLERFILTER = "(ObjectType:28)";
        /// <summary>
        /// A char, not a string, so it can be passed to char-based calls such as Split or IndexOf.
        /// </summary>
        public const char EQUAL = '=';

        #region Federated ACL Properties

        /// <summary>
        /// Keys for the federated ACL request properties; IMPORT carries a leading slash so it can
        /// be appended to a path.
        /// </summary>
        public const string FIELD_COMMCELL_ID = "commcellId";
        public const string REQUEST_TYPE = "requestType";
        public const string FETCH_DBTABLES = "fetchDBTables";
        public const string SELECT_FIELDS = "selectFields";
        public const string ALIAS = "alias";
        public const string PRIMARY_KEY_MAP = "primaryKeyMap";
        public const string URL = "url";
        public const string SOURCE_TYPE = "sourceType";
        public const string IMPORT = "/import";
        public const string DATASOURCE = "datasource";

        #endregion

        public const string VALUE = "value";
        public const string TYPE = "type";

        /// <summary>
        /// Request list names, kept as stand-alone string keys.
        /// </summary>
        public const string OPEN_REQUESTS = "OpenRequests";
        public const string NEW_REQUESTS = "NewRequests";

        /// <summary>
        /// Per-document datasource fields; FIELD_SCORE is the Solr relevance score field.
        /// </summary>
        public const string FIELD_DATA_SOURCE_TYPE = "data_source_type";
        public const string FIELD_DATA_SOURCE_NAME = "data_source_name";
        public const string FIELD_DATA_SOURCE = "data_source";
        public const string FIELD_SCORE = "score";
        /// <summary>
        /// A wildcard that matches every field whose name ends in _sort, the suffix shared by all
        /// the *_SORT constants below.
        /// </summary>
        public const string DYNAMIC_FIELD_SORT = "*_sort";

        /// <summary>
        /// Property keys are all lowercase except PROPERTY_VALUE_* (property values, not keys),
        /// PROPERTY_CUSTOM_PROPERTIES and PROPERTY_IS_SECURE_LDAP, so case-sensitive lookups must
        /// use these exact spellings.
        /// </summary>
        public const string PROPERTY_USER_NAME = "username";
        public const string PROPERTY_PASSWORD = "password";
        public const string PROPERTY_SEARCHBASELIST = "searchbaselist";
        public const string PROPERTY_DOMAIN = "domain";
        public const string PROPERTY_EDISCOVERYPROPERTY = "ediscoveryproperty";
        public const string PROPERTY_ROOT_ENTITY_FIELDS = "root_entity_fields";
        public const string PROPERTY_LITERALPROPERTY = "literalproperties";
        public const string PROPERTY_LOOK_UP_PARAMS = "lookupparams";
        public const string PROPERTY_SQL_SELECT_STATEMENT = "sql_select_statement";
        public const string PROPERTY_PRIMARY_KEY = "primary_key";
        public const string PROPERTY_TABLE_NAME = "tablename";
        public const string PROPERTY_ISCA_ENABLED = "iscaenabled";
        public const string PROPERTY_CA_TARGET_URL = "catargeturl";
        public const string PROPERTY_ACCES_NODE_CLIENT_ID = "accessnodeclientid";
        public const string PROPERTY_CREATE_CLIENT = "createclient";
        public const string PROPERTY_PSEUDOCLIENT = "pseudoclientid";
        public const string PROPERTY_VALUE_ARCH_CLIENT = "archiverClient";
        public const string PROPERTY_VALUE_DATASOURCE_CLIENT_CONNECTOR = "DatasourceClientConnector";
        public const string FIELD_OU = "ou";
        public const string FIELD_DEPARTMENT = "Department";

        public const string FIELD_OWNER_LOCATION = "OwnerLocation";

        public const string AUDIT_SERVER_INFO = "auditserverinfo";
        public const string PROPERTY_CA_CONFIG = "caconfig";
        public const string PROPERTY_INCLUDE_DIR_PATH = "includedirectoriespath";
        public const string PROPERTY_INCLUDE_FILTERS = "includefilters";
        public const string PROPERTY_EXCLUDE_FILTERS = "excludefilters";
        public const string PROPERTY_DO_INCREMENTALSCAN = "doincrementalscan";
        public const string PROPERTY_PUSH_ONLY_METADATA = "pushonlymetadata";
        public const string PROPERTY_RETAIN_ALL_VERSION = "retainallversions";
        public const string PROPERTY_MIN_DOC_SIZE = "minumumdocumentsize";
        public const string PROPERTY_MAX_DOC_SIZE = "maximumdocumentsize";
        public const string PROPERTY_DB_INSTANCE_ID = "dbinstanceid";
        public const string PROPERTY_ENABLE_MONITORING = "enablemonitoring";
        public const string PROPERTY_CLIENT_DISPLAY_NAME = "clientdisplayname";
        /// <summary>
        /// A prefix, not a full key; the trailing underscore separates it from the name appended
        /// after it.
        /// </summary>
        public const string PROPERTY_CUSTOM_PROPERTIES = "CustomProp_";
        public const string PROPERTY_IS_SECURE_LDAP = "isSecuredLdap";

        /// <summary>
        /// LDAP attribute names in their directory spelling and case, for example sAMAccountName
        /// and objectGUID.
        /// </summary>
        public const string FIELD_DNS_HOSTNAME = "dNSHostName";
        public const string FIELD_NAME = "name";
        public const string FIELD_DESCRIPTION = "description";
        public const string FIELD_LDAP_DOMAIN = "domainName";
        public const string FIELD_LDAP_OS = "operatingSystem";
        public const string FIELD_LDAP_CN = "cn";
        public const string FIELD_LDAP_CO = "co";
        /// <summary>
        /// The value equals FIELD_LDAP_CO_V2, so a string comparison cannot tell these two
        /// constants apart.
        /// </summary>
        public const string FIELD_LDAP_COUNTRY_NAME = "CountryName";
        public const string FIELD_LDAP_USER_PRINCIPAL_NAME = "userPrincipalName";
        public const string FIELD_LDAP_HOME_DIRECTORY = "homeDirectory";
        public const string FIELD_LDAP_HOME_DRIVE = "homeDrive";
        public const string FIELD_LDAP_OBJECT_GUID = "objectGUID";
        public const string FIELD_LDAP_TITLE = "title";
        public const string FIELD_LDAP_MAIL = "mail";
        public const string FIELD_LDAP_EXT_ATTRIB_4 = "extensionAttribute4";
        public const string FIELD_LDAP_EXCHMAIL_BOX_GUID = "msExchMailboxGuid";
        public const string FIELD_LDAP_EXCH_ARCHIVE_QUOTA = "msExchArchiveQuota";
        public const string FIELD_LDAP_PROXY_ADDRESS = "proxyAddresses";
        public const string FIELD_LDAP_SAM_ACCOUNT_NAME = "sAMAccountName";
        public const string FIELD_LDAP_OBJECT_CLASS = "objectClass";
        public const string FIELD_LDAP_OBJECT_CATEGORY = "objectCategory";
        public const string FIELD_LDAP_SN = "sn";
        public const string FIELD_LDAP_OBJECT_SID = "objectSid";
        public const string FIELD_LDAP_GIVEN_NAME = "givenName";
        public const string FIELD_LDAP_DISPLAY_NAME = "displayName";
        public const string FIELD_LDAP_MEMBER_OF = "memberOf";
        public const string FIELD_LDAP_SERVICE_PRINCIPAL_NAME = "servicePrincipalName";
        public const string FIELD_LDAP_COUNTRY_CODE = "countryCode";
        public const string FIELD_LDAP_GROUP_TYPE = "groupType";
        public const string FIELD_LDAP_C = "c";
        public const string FIELD_LDAP_COUNTRY_ISO_CODE = "CountryISOCode";
        /// <summary>
        /// The value equals FIELD_LDAP_COUNTRY_CODE_V2 and differs from FIELD_LDAP_COUNTRY_CODE
        /// only in the first letter's case.
        /// </summary>
        public const string FIELD_LDAP_CAPITALC_COUNTRY_CODE = "CountryCode";
        public const string FIELD_LDAP_DISTINGUISHED_NAME = "distinguishedName";
        public const string FIELD_LDAP_LAST_LOGON_TIMESTAMP = "lastLogonTimestamp";
        public const string FIELD_LDAP_OFFICE_LOCATION = "physicalDeliveryOfficeName";
        public const string FIELD_LDAP_USER_ACCOUNT_CONTROL = "userAccountControl";
        public const string FIELD_LDAP_COMPANY_NAME = "company";
        public const string FIELD_LDAP_MANAGED_BY = "managedBy";

        /// <summary>
        /// Each sort field is the raw attribute name with "_sort" appended, so dNSHostName becomes
        /// dNSHostName_sort; not every raw field has a sort variant.
        /// </summary>
        public const string FIELD_DNS_HOSTNAME_SORT = "dNSHostName_sort";
        public const string FIELD_NAME_SORT = "name_sort";
        public const string FIELD_LDAP_DOMAIN_SORT = "domainName_sort";
        public const string FIELD_LDAP_OS_SORT = "operatingSystem_sort";
        public const string FIELD_LDAP_CN_SORT = "cn_sort";
        public const string FIELD_LDAP_C_SORT = "c_sort";
        public const string FIELD_LDAP_COUNTRY_ISO_CODE_SORT = "CountryISOCode_sort";
        public const string FIELD_LDAP_CO_SORT = "co_sort";
        public const string FIELD_LDAP_USER_PRINCIPAL_NAME_SORT = "userPrincipalName_sort";
        public const string FIELD_LDAP_HOME_DIRECTORY_SORT = "homeDirectory_sort";
        public const string FIELD_LDAP_HOME_DRIVE_SORT = "homeDrive_sort";
        public const string FIELD_LDAP_TITLE_SORT = "title_sort";
        public const string FIELD_LDAP_MAIL_SORT = "mail_sort";
        public const string FIELD_LDAP_EXT_ATTRIB_4_SORT = "extensionAttribute4_sort";
        public const string FIELD_LDAP_EXCH_ARCHIVE_QUOTA_SORT = "msExchArchiveQuota_sort";
        public const string FIELD_LDAP_SAM_ACCOUNT_NAME_SORT = "sAMAccountName_sort";
        public const string FIELD_LDAP_SN_sort = "sn_sort";
        public const string FIELD_LDAP_GIVEN_NAME_SORT = "givenName_sort";
        public const string FIELD_LDAP_DISPLAY_NAME_SORT = "displayName_sort";
        public const string FIELD_DEPARTMENT_SORT = "Department_sort";
        public const string FIELD_LDAP_OFFICE_LOCATION_SORT = "physicalDeliveryOfficeName_sort";
        public const string FIELD_LDAP_COMPANY_NAME_SORT = "company_sort";


        /// <summary>
        /// Display-style names for the same attributes; some are renamed outright, such as sn to
        /// LastName, givenName to FirstName, c to Region and company to OrganizationName.
        /// </summary>
        public const string FIELD_DNS_HOSTNAME_V2 = "DNSHostName";
        public const string FIELD_NAME_V2 = "FullName";
        public const string FIELD_DESCRIPTION_V2 = "Description";
        public const string FIELD_LDAP_DOMAIN_V2 = "DomainName";
        public const string FIELD_LDAP_OS_V2 = "OperatingSystem";
        public const string FIELD_LDAP_CN_V2 = "CommonName";
        public const string FIELD_LDAP_CO_V2 = "CountryName";
        public const string FIELD_LDAP_USER_PRINCIPAL_NAME_V2 = "UserPrincipalName";
        public const string FIELD_LDAP_HOME_DIRECTORY_V2 = "HomeDirectory";
        public const string FIELD_LDAP_HOME_DRIVE_V2 = "HomeDrive";
        public const string FIELD_LDAP_OBJECT_GUID_V2 = "ObjectGUID";
        public const string FIELD_LDAP_TITLE_V2 = "Title";
        public const string FIELD_LDAP_MAIL_V2 = "EmailAddress";
        public const string FIELD_LDAP_EXT_ATTRIB_4_V2 = "ExtensionAttribute4";
        public const string FIELD_LDAP_EXCHMAIL_BOX_GUID_V2 = "MsExchMailboxGuid";
        public const string FIELD_LDAP_EXCH_ARCHIVE_QUOTA_V2 = "MsExchArchiveQuota";
        public const string FIELD_LDAP_PROXY_ADDRESS_V2 = "ProxyAddresses";
        public const string FIELD_LDAP_SAM_ACCOUNT_NAME_V2 = "SAMAccountName";
        public const string FIELD_LDAP_OBJECT_CLASS_V2 = "ObjectClass";
        public const string FIELD_LDAP_OBJECT_CATEGORY_V2 = "ObjectCategory";
        public const string FIELD_LDAP_SN_V2 = "LastName";
        public const string FIELD_LDAP_OBJECT_SID_V2 = "ObjectSid";
        public const string FIELD_LDAP_GIVEN_NAME_V2 = "FirstName";
        public const string FIELD_LDAP_DISPLAY_NAME_V2 = "DisplayName";
        public const string FIELD_LDAP_MEMBER_OF_V2 = "MemberOf";
        public const string FIELD_LDAP_SERVICE_PRINCIPAL_NAME_V2 = "ServicePrincipalName";
        public const string FIELD_LDAP_COUNTRY_CODE_V2 = "CountryCode";
        public const string FIELD_LDAP_GROUP_TYPE_V2 = "GroupType";
        public const string FIELD_LDAP_C_V2 = "Region";
        public const string FIELD_LDAP_DISTINGUISHED_NAME_V2 = "DistinguishedName";
        public const string FIELD_LDAP_LAST_LOGON_TIMESTAMP_V2 = "LastLogonTimestamp";
        public const string FIELD_LDAP_OFFICE_LOCATION_V2 = "OfficeLocation";
        public const string FIELD_LDAP_USER_ACCOUNT_CONTROL_V2 = "UserAccountControl"; 
        public const string FIELD_LDAP_COMPANY_NAME_V2 = "OrganizationName";
        public const string FIELD_LDAP_MANAGED_BY_V2 = "ManagedBy";

        /// <summary>
        /// Inventory and client fields; the case varies, as in Nethostname, csHostName and
        /// JObResultDir, and lookups must match it exactly.
        /// </summary>
        public const string FIELD_SOURCE_DATASOURCE_ID = "sourceDatasourceId";
        public const string FIELD_RECORD_TYPE = "recordType";
        public const string FIELD_IP_ADDRESSES = "ipAddresses";
        public const string FIELD_CLIENT_ID = "ClientId";
        public const string FIELD_NET_HOSTNAME = "Nethostname";
        public const string FIELD_MACHINE_IDENTIFIER = "MachineIdentifier";
        public const string FIELD_IP_ADDRESS = "ipAddress";
        public const string FIELD_CS_HOSTNAME = "csHostName";
        public const string FIELD_JOB_RESULTDIR = "JObResultDir";
        public const string FIELD_CLIENT_GUID = "ClientGUID";
        public const string FIELD_REF_TIME = "refTime";
        public const string FIELD_MODIFIED_TIME = "modified";
        public const string FIELD_LOCATION = "location";
        public const string FIELD_LAST_BACKUP_TIME = "LastBackupTime";
        public const string FIELD_BACKEDUP_STATUS = "BackedupStatus";
        public const string FIELD_CI_STATUS = "ContentIndexingStatus";
        public const string FIELD_IS_PROTECTED = "IsProtected";
        public const string FIELD_CI_CLOUD_ID = "CICloudId";
        public const string FIELD_R_APP_NAME = "r_appName";
        public const string FIELD_R_APP_TYPE_IDS = "r_appTypeIds";
        public const string CONTENT_ID = "contentid";
        public const string FIELD_CLIENTGROUP = "ClientGroup";
        public const string FIELD_INSTANCETYPE = "InstanceType";
        public const string FIELD_OSSUBTYPE = "OperatingSystemSubType";

        /// <summary>
        /// ClientGroup plus the shared _sort suffix.
        /// </summary>
        public const string FIELD_CLIENTGROUP_SORT = "ClientGroup_sort";

        public const string FIELD_IP_ADDRESS_SORT = "ipAddress_sort";
        public const string FIELD_NET_HOSTNAME_SORT = "Nethostname_sort";
        public const string FIELD_CS_HOSTNAME_SORT = "csHostName_sort";

        public const string FIELD_JOB_RESULTDIR_SORT = "JObResultDir_sort";

        /// <summary>
        /// Fields for users and user groups, with _sort variants for name, login, email and groups.
        /// </summary>
        public const string FIELD_CLIENT_GROUP_ID = "ClientGroupId";
        public const string FIELD_OBJECTTYPE = "ObjectType";
        public const string FIELD_LOGIN = "LoginName";
        public const string FIELD_USERS_NAME = "Name";
        public const string FIELD_EMAIL = "Email";
        public const string FIELD_USER_GUID = "UserGUID";
        public const string FIELD_ENABLED = "Enabled";
        public const string FIELD_USER_GROUPS = "UserGroups";
        public const string FIELD_LAST_LOGIN_TIME = "Lastlogintime";
        public const string FIELD_USERS_NAME_SORT = "Name_sort";
        public const string FIELD_LOGIN_SORT = "LoginName_sort";
        public const string FIELD_EMAIL_SORT = "Email_sort";
        public const string FIELD_USER_GROUPS_SORT = "UserGroups_sort";

        /// <summary>
        /// File metadata fields; FIELD_FILE_OWNER_NAME has the same value as OWNER_NAME below.
        /// </summary>
        public const string FIELD_FILE_NAME = "FileName";
        public const string FIELD_FILE_CREATED_TIME = "CreatedTime";
        public const string FIELD_FILE_FOLDER_NAME = "FolderName";
        public const string FIELD_FILE_ACCESS_TIME = "AccessTime";
        public const string FIELD_FILE_OWNER_NAME = "OwnerName";
        public const string FIELD_FILE_MODIFIED_TIME = "ModifiedTime";
        public const string FIELD_FILE_SIZE = "Size";
        public const string FIELD_FILE_EXT = "FileExtension";

        /// <summary>
        /// ACL fields come in pairs, a SID field and a username field for each permission: modify,
        /// execute, write, list and full control.
        /// </summary>
        public const string FIELD_FILE_OWNER_SID = "OwnerSID";
        public const string FIELD_FILE_MODIFY_USER_SID = "AllowModifySID";
        public const string FIELD_FILE_MODIFY_USER_NAME = "AllowModifyUsername";
        public const string FIELD_FILE_EXECUTE_USER_SID = "AllowExecuteSID";
        public const string FIELD_FILE_EXECUTE_USER_NAME = "AllowExecuteUsername";
        public const string FIELD_FILE_WRITE_USER_SID = "AllowWriteSID";
        public const string FIELD_FILE_WRITE_USER_NAME = "AllowWriteUsername";
        public const string FIELD_FILE_LIST_USER_SID = "AllowListSID";
        public const string FIELD_FILE_LIST_USER_NAME = "AllowListUsername";
        public const string FIELD_FILE_FULLCONTROL_USER_SID = "AllowFullControlSID";
        public const string FIELD_FILE_FULLCONTROL_USER_NAME = "AllowFullControlUsername";

        /// <summary>
        /// FIELD_FILE_PATH maps the file path to a field named Url.
        /// </summary>
        public const string SOLR = "solr";  
        public const string FIELD_FILE_PATH = "Url";
        public const string FIELD_FILE_CVTURBOGUID = "cvturboguid";

        /// <summary>
        /// Fields that locate an item by job, application and archive file position; the spellings
        /// are used as they stand.
        /// </summary>
        public const string FIELD_FILE_ISFILE = "IsFile"; 
        public const string FIELD_JOB_ID = "JobId";
        public const string FIELD_COMMCELL_NUMBER = "CommcellNumber";
        public const string FIELD_APP_ID = "ApplicationId";
        public const string FIELD_APPTYPE = "AppType";
        public const string FIELD_ARCHIVE_FILE_ID = "AchiveFileId";
        public const string FIELD_ARCHIVE_FILE_OFFSET = "ArchiveFileOffset";
        public const string PARENT_CONTENT_ID = "ParentContentid";

        //Added these fields as part of display the LDAP user Details for Filesystem server added all these field as part LDAP ACL Filter.

        public const string OWNER_COUNTRY_NAME = "OwnerCountryName";
        /// <summary>
        /// Owner detail fields; OWNER_NAME has the same text as FIELD_FILE_OWNER_NAME, so either
        /// constant addresses one field.
        /// </summary>
        public const string OWNER_DISPLAY_NAME = "OwnerDisplayName";
        public const string OWNER_NAME = "OwnerName";
        public const string DESIGNATION = "Designation";
        public const string OWNER_PRINCIPAL_NAME = "OwnerPrincipalName";
        public const string OWNER_LAST_LOGON_TIMESTAMP = "OwnerLastLogonTimestamp";
        public const string EMPLOYEE_GROUP = "EmployeeGroup";
        /// <summary>
        /// An int, unlike the string constants around it, so it can be used directly as a count.
        /// </summary>
        public const int INVENTORY_FILE_SERVER_COUNT = 1000;

        /// <summary>
        /// App-specific node and owner fields, marked in their comments as belonging to drive
        /// sources.
        /// </summary>
        public const string APP_SPECIFIC_NODE_ID = "AppSpecificNodeId"; //ODrive
        public const string APP_SPECIFIC_NODE_NAME = "AppSpecificNodeName"; //ODrive
        public const string APP_SPECIFIC_OWNER_NAME = "AppSpecificOwnerName"; //ODrive

        /// <summary>
        /// A level-one URL field, marked in its comment for OneDrive.
        /// </summary>
        public const string SLEVEL_URL_1 = "slevel_Url_1"; //OneDrive

        public const string GDPR = "GDPR";

        /// <summary>
        /// Reads and writes cloudNodeClientId with no check, so zero or a negative value is stored
        /// as given.
        /// </summary>
        public int CloudNodeClientId
        {
            get
            {
                return cloudNodeClientId;
            }
            set
            {
                this.cloudNodeClientId = value;
            }
        }

        /// <summary>
        /// Only the constructor sets this; it then goes into the locale of outgoing requests.
        /// </summary>
        public int LocaleId { get; private set; }

        /// <summary>
        /// ConfigureEdgeDrive raises this with ?.Invoke, so when nobody subscribes the call does
        /// nothing and the response read afterward comes from the args object alone.
        /// </summary>
        public event ConfigureEdgeDriveEventHandler ConfigureEdge;

        /// <summary>
        /// Event hooks through which callers supply pseudo-client creation, plan details, user
        /// creation and work-queue submission.
        /// </summary>
        public event CreatePseudoClientEventHandler SubmitCreatePseudoClient;

        public event GetPlanDetailEventHandler GetPlanDetail;

        public event CreateUserEventHandler SubmitCreateUser;

        public event SendWorkQueueEventHandler SubmitWorkQueue;

        /// <summary>
        /// The logger is fetched once per instance; AddEdgeRoleToIndexServer and
        /// CreateEmptyClientFederated call LogUtil.getLogger() each time instead.
        /// </summary>
        private EvDebugDM2Wrapper _logger = LogUtil.getLogger();

        /// <summary>
        /// Fixes UserId and LocaleId for the instance's lifetime and starts datasourceType at the
        /// enum's zero value until a caller sets it.
        /// </summary>
        public EdiscoveryHelper(int userId, int localeId) : base()
        {
            this.datasourceType = default(DM2ContentIndexingMsg.SEDSType);
            this.UserId = userId;
            this.LocaleId = localeId;
        }

        /// <summary>
        /// Set only through SetCloudId and SetIndexServerClientId, with no validation.
        /// </summary>
        private int cloudId;
        private int indexServerClientId;

        /// <summary>
        /// A public field with no accessor, so any caller can overwrite it at any time.
        /// </summary>
        public int ProjectClientId;

        private int cloudNodeClientId;

        /// <summary>
        /// May be left null, in which case AddEdgeRoleToIndexServer works with a null role name.
        /// </summary>
        public GetWebServerRoleNameDelegate GetWebServerRoleName;

        public void SetCloudId(int cloudId)
        {
            this.cloudId = cloudId;
        }

        public int UserId { get; private set; }

        internal string datasourceName { get; set; }

        internal DM2ContentIndexingMsg.SEDSType datasourceType { get; set; }

        public void SetIndexServerClientId(int isClientId)
        {
            this.indexServerClientId = isClientId;
        }

        /// <summary>
        /// Starts from the modifier. For the eight listed types, it adds an underscore if the
        /// modifier has non-whitespace text, then appends endString; every other type keeps the
        /// modifier alone. For example, LDAP with "eDiscoveryLDAP" and "Corp" builds
        /// "eDiscoveryLDAP_Corp" before special characters are removed. With a null endString the
        /// result keeps a trailing underscore, because appending a null string adds nothing. A null
        /// modifier gives an empty builder.
        /// </summary>
        internal string GetNameUsingModifier(SEDSType type, string modifier, string endString = null)
        {
            StringBuilder key = new StringBuilder(modifier);
            switch (type)
            {
                case SEDSType.DATASOURCE_FILESYSTEM:
                case SEDSType.LDAP:
                case SEDSType.APP_CLIENT_DATABASE:
                case SEDSType.UM_USERS_DATABASE:

                // These cases fall through with the four above to one shared body; the blank line
                // does not split them into two groups.
                case SEDSType.OPEN_INVENTORY:
                case SEDSType.ONEDRIVE:
                case SEDSType.GMAIL:
                case SEDSType.AZURE:
                    // The check stops a blank modifier from producing a name that begins with an
                    // underscore.
                    if (!String.IsNullOrWhiteSpace(key.ToString()))
                        key.Append("_");
                    key.Append(endString);
                    break;
                default:
                    break;
            }
            // Special characters are removed only at the end, after the suffix is joined, so both
            // the modifier and endString are cleaned.
            return EDiscoveryUtilities.RemoveSpecialCharacter(key.ToString());
        }

        /// <summary>
        /// Set the eDiscovery edge drive role to the client passed
        /// </summary>
        private void ConfigureEdgeDrive(int userId)
        {
            string FN = "EdiscoveryHelper:ConfigureEdgeDrive";
            try
            {
                // The args carry the user id into the handler, and the handler is expected to set
                // configureResp on the same object, which is read back below.
                EdgeDriveEventArgs edgeEventArgs = new EdgeDriveEventArgs(userId);
                // Invoke the event
                this.ConfigureEdge?.Invoke(this, edgeEventArgs);

                // The null-conditional chain yields null when any part is missing, which never
                // equals 10005, so a missing response falls through to the later branches.
                if (edgeEventArgs.configureResp?.response?.errorCode == 10005)
                {
                    var msg = "No Index server is configured for client";
                    _logger.DebugLvl(FN, 1, "[{0}]", msg);
                    // This throw is caught by the method's own catch, logged there and not
                    // rethrown, so callers never see it.
                    throw new Exception(msg);
                }
                else if (edgeEventArgs.configureResp != null && edgeEventArgs.configureResp.response != null)
                {
                    // Error codes above zero are logged only; execution goes on as if the call had
                    // returned.
                    if (edgeEventArgs.configureResp.response.errorCode > 0)
                    {
                        _logger.DebugLvl(FN, 1, "[{0}]", edgeEventArgs.configureResp.response.errorString);
                    }
                    else
                    {
                        _logger.DebugLvl(FN, 10, "Done.");
                    }
                }
                else
                {
                    _logger.DebugLvl(FN, 1, "No response when submitting request to configure edge drive");
                }
            }
            catch(Exception ex)
            {
                // Every failure, including a handler's exception, ends here, so ConfigureEdgeDrive
                // never throws.
                _logger.logException(FN, ex);
            }
        }

        /// <summary>
        /// Looks up the plan's analytics index server, resolves its cloud, and adds the web-server
        /// role to that cloud if no server there has it yet. Every failure, including a bad plan
        /// property, is logged and rethrown as a new Exception, so callers must handle it.
        /// </summary>
        private void AddEdgeRoleToIndexServer(int planId)
        {
            string FN = "EdiscoveryHelper:AddEdgeRoleToIndexServer";
            GenericResp response = null;
            try
            {
                // The plan property comes back as a string and must hold a number for the parse
                // below.
                var isClientId = new DM2WebDB.dmClient().GetAttributeValueFromAPP_PlanProp(planId, "Analytics Index Server Id");
                LogUtil.getLogger().DebugLvl(FN, 10, "Analytics Index Server Id[{0}] for planId[{1}].", isClientId, planId);
                // Int32.Parse throws on null or non-numeric text; the catch below rewraps that
                // error like any other.
                var isIntClientId = Int32.Parse(isClientId);
                // Zero or a negative id is treated as no index server and raises the second error
                // below.
                if (isIntClientId > 0)
                {
                    var isCloudId = global::com.pelvevel.biz.common.AnalyticsEngineImpl.GetCloudIdByIndexServerClientId(isIntClientId);
                    if (isCloudId > 0)
                    {

                        // Null when the delegate is unset; the lookup and the role request then
                        // run with a null role name.
                        string roleName = this.GetWebServerRoleName?.Invoke();

                        LogUtil.getLogger().DebugLvl(FN, 10, "Analytics cloudId[{0}] for planId[{1}].", isCloudId, planId);
                        var isList = global::com.pelvevel.biz.common.AnalyticsEngineImpl.GetServers(roleName, isCloudId);
                        // The role is added only when GetServers returns null or an empty list; if
                        // any server already holds the role, nothing is changed.
                        if (isList == null || isList.Count == 0)
                        {
                            // roleId is fixed at 7 and roleName comes from the delegate, so the
                            // two must refer to the same role.
                            RoleOperation params1 = new RoleOperation
                            {
                                cloudId = isCloudId,
                                roles = new List<RoleBasedInfo> { new RoleBasedInfo { roleId = 7, roleName = roleName, operationType = CommonMsg.OperationType.ADD } }
                            };
                            // The factory picks its implementation from the same RoleOperation
                            // that is then passed to UpdateRoles.
                            response = CloudConfigurationFactory.GetInstance(params1).UpdateRoles(this.UserId, params1);
                            // A positive error code is logged but not thrown, so the method
                            // returns normally even when the role was not added.
                            if (response != null && response.errorCode > 0)
                            {
                                LogUtil.getLogger().DebugLvl(FN,1, "Error while updating indexserver role [{0}] . Exception [{1}] ", isCloudId, response.errorMessage);
                            }
                        }
                        else
                        {
                            LogUtil.getLogger().DebugLvl(FN, 10, "Role [{0}] exists for the cloudid [{1}] ", roleName, isCloudId);
                        }
                    }
                    else
                    {
                        // The catch rewraps this throw, so for plan 12 the caller sees "Unable to
                        // add edge role to the Index Server AnalyticsCloudId is invalid for the
                        // planId 12".
                        throw new Exception("AnalyticsCloudId is invalid for the planId " +  planId.ToString());
                    }
                }
                else
                {
                    throw new Exception("AnalyticsIndexServerClientId is invalid for the planId " +  planId.ToString());
                }
            }
            catch (Exception exp)
            {
                LogUtil.getLogger().logException(FN, exp);
                // The new exception keeps only the original message text and has no inner
                // exception.
                throw new System.Exception( "Unable to add edge role to the Index Server " + exp.Message);
            }
        }
        /// <summary>
        /// Creates a federated datasource named after the client and records it in the client's
        /// eDiscovery properties. If the datasource id is zero or less, it returns quietly and sets
        /// nothing; a property-save failure is thrown.
        /// </summary>
        public void CreateEmptyClientFederated(string clientName, int clientId)
        {
            string FN = "EdiscoveryHelper:CreateEmptyClientFederated";
            // For client "HR" the name is "Ediscovery_HR"; a null clientName gives just
            // "Ediscovery_".
            string fedName = string.Format("Ediscovery_{0}", clientName);

            LogUtil.getLogger().DebugLvl(FN, 4, "Creating federated datasources name[{0}]", fedName);

            // The second argument is passed as null.
            int seaDataSourceId = this.CreateFederatedDatasource(fedName, null);

            // An id of zero or less is taken as failure, and nothing is attached to the client.
            if (seaDataSourceId > 0)
            {
                // Only the client id and the federated datasource reference are filled in, tagged
                // as SEADATASOURCE, together with the instance's user and locale.
                SetEDiscoveryClientPropertiesRequest clientRequest = new SetEDiscoveryClientPropertiesRequest()
                {
                    eDiscoveryClientProp = new EDiscoveryClientProperties()
                    {
                        eDiscoveryClient = new ClientEntity()
                        {
                            clientId = clientId
                        },
                        eDiscoveryClientInfo = new EDiscoveryInfo()
                        {
                            federatedDataSource = new SEADataSourceEntity()
                            {
                                seaDataSourceId = seaDataSourceId,
                                _type_ = EntityType.SEADATASOURCE
                            }
                        }
                    },
                    processinginstructioninfo = new ProcessingInstructionInfo
                    {
                        user = new UserEntity { userId = this.UserId },
                        locale = new LocaleEntity { localeId = this.LocaleId }
                    }
                };

                // The user id and locale are passed both inside the request and as separate
                // arguments.
                int iRet = new eDiscovery().SetEDiscoveryClientProperties(clientRequest, this.UserId, this.LocaleId);

                // A positive return value means failure, so zero is the only success value checked
                // here.
                if (iRet > 0)
                {
                    LogUtil.getLogger().DebugLvl(FN, 1, "Error while SetEDiscoveryClientProperties for fileserver datasourceList[{0}].", iRet);
                    throw new Exception("Error while SetEDiscoveryClientProperties in datasource save");
                }
                // Reached only when the save returned zero or a negative value.
                LogUtil.getLogger().DebugLvl(FN, 4, "Successfully called SetEDiscoveryClientProperties to save the fileserver association.");
            }
        }
    }
}
