/*
 * Shared constants for the search-engine data source code, nested as classes, structs and enums
 * inside SeaConstants so callers reach them by qualified name, such as SeaConstants.RESTApi.PING.
 * Many strings are key names or REST path templates for string.Format. Many enums act as keys
 * through their member names, while the flag enums hold single bits that can be OR-combined. All
 * fields are const, so nothing here holds mutable state. IsCloudDatasourceSearchable is the only
 * method, and it checks an SEDSType against three cloud types.
 */
using System;
using com.pelvevel.biz.sea;

namespace com.pelvevel.biz.sea
{
    public class SeaConstants
    {
        // Value of a SharePoint data source's "sourcetype" property when it indexes through several message nodes.
        public const int SP_MULTI_MESSAGE_DS_SOURCE_TYPE = 1;
        // Prefix of the collection names CollectionHandler.GenerateActualCoreName computes.
        public const string SEA_CLOUD_CORE = "DC_";

        /// <summary>
        /// ToString gives "maxFieldCount", so renaming the member changes that text.
        /// </summary>
        public enum SEARequestParams
        {
            maxFieldCount
        }

        // Cloud application sources whose V2 listing carries their schema.
        public static bool IsCloudDatasourceSearchable(DM2ContentIndexingMsg.SEDSType type)
        {
            // Any SEDSType other than these three returns false.
            return type == DM2ContentIndexingMsg.SEDSType.SharePoint || type == DM2ContentIndexingMsg.SEDSType.OneDrive || type == DM2ContentIndexingMsg.SEDSType.Exchange;
        }

        /// <summary>
        /// The first three values end in a dot because they are prefixes: appending a parameter
        /// name x gives "cvdefaults.x" and so on.
        /// </summary>
        public class DCubeSearchConst
        {
            public const String CVDEFAULTS = "cvdefaults.";
            public const String CVAPPEND = "cvappend.";
            public const String CVINVARIANT = "cvinvariant.";
            /// <summary>
            /// OMITHEADER and SHARDS_INFO are whole parameter names rather than prefixes.
            /// </summary>
            public const String OMITHEADER = "omitHeader";
            public const String SHARDS_INFO = "shards.info";
        }
        /// <summary>
        /// These are key names, not values. userName's text is lowercase "username", so the field
        /// name does not give the key text.
        /// </summary>
        public class DCubeMetainfoConst
        {
            public const String datasourceId = "datasourceId";
            public const String DSCloudUrl = "DSCloudUrl";
            public const String DSCoreName = "DSCoreName";
            public const String commcellId = "commcellId";
            public const String userName = "username";
            public const String password = "password";
            public const String url = "url";
            public const String driver = "driver";
            public const String sqlServerUrl = "jdbc:sqlserver://{0};instanceName={1};databaseName={2}";
            public const String defaultDbName = "CommServ";
            /// <summary>
            /// JDBC driver class name that goes with the jdbc:sqlserver scheme in sqlServerUrl.
            /// </summary>
            public const String mssql_driver = "com.microsoft.sqlserver.jdbc.SQLServerDriver";
            public const String webUrl = "webUrl";
            /// <summary>
            /// AppNameProp has the same text as DSPropertyNames.APP_NAME.
            /// </summary>
            public const String AppNameProp = "appname";
            public const String AppName = "GDPR";
        }
        /// <summary>
        /// Key names only. Const members are reached through the type name, so these structs need
        /// no instance.
        /// </summary>
        public struct Camel
        {
            public const String APP_ID = "appId";
            public const String APP_SECRET = "appSecret";
        }

        /// <summary>
        /// Six single-bit flags that combine with | and are tested with &amp;, so
        /// IGNORE_CORE_CREATION | HIDE_BY_DEFAULT is 0x0021. The enum has no [Flags] attribute, so
        /// ToString of that combination prints "33" rather than member names.
        /// </summary>
        public enum CollectionInfoAttribute
        {
            IGNORE_CORE_CREATION = 0x0001,
            USE_ORIGINAL_CORENAME = 0x0002,
            MARKED_FOR_DELETION = 0x0004,
            DB_ONLY_INFO = 0x0008,
            DUMMY_CI_INFO = 0x0010,
            HIDE_BY_DEFAULT = 0x0020,
        };

        /// <summary>
        /// CORENAME ("corename") and CORE_NAME ("coreName") differ only in letter case, which makes
        /// them distinct strings under ordinal comparison. CORE_TEMPLATE's text is "template", not
        /// its field name.
        /// </summary>
        public struct Common
        {
            public const String TYPE = "type";
            public const String CORENAME = "corename";
            public const String OBJECT = "object";
            public const String CORE_TEMPLATE = "template";
            public const String NEWCORE = "newcore";
            public const String JOB_NAME = "jobName";
            public const String HANDLER_NAME = "handler";
            public const String CORE_NAME = "coreName";
            public const String CV_EMPTY_SHARD = "cvemptyshard";
            public const String CONFIGSET = "configSet";
            public const String DELETE_DATA_DIR = "deleteDataDir";
        }
        /// <summary>
        /// Member names are the key text: CommonProperties.corename.ToString() gives "corename",
        /// equal to Common.CORENAME. Recasing a member changes that text. Inserting one shifts the
        /// implicit numbers of all members after it.
        /// </summary>
        public enum CommonProperties
        {
            corename,
            operationtype,
            type,
            name,
            username,
            password,
            url,
            domain,
            id,
            customNewId,
            lookupparams,
            datablendingtemplateconfig,
            data_source
        }
        public struct ContentType
        {
            public const String APPLICATION_JSON = "application/json";
            public const String APPLICATION_XML = "application/xml";
            public const String TEXT_HTML = "text/html";
            public const String TEXT_PLAIN = "text/plain";
        }
        /// <summary>
        /// DATABLENDINGTEMPLATECONFIG has the same text as the name of
        /// CommonProperties.datablendingtemplateconfig.
        /// </summary>
        public struct DCubeTemplateConst
        {
            public const String TEMPLATEID = "TemplateId";
            public const String SOURCETYPE = "SourceDsType";
            public const String DESTINATIONTYPE = "DestinationDsType";
            public const String TEMPLATEPROPERTIES = "TemplateProperties";
            public const String TEMPLATETYPE = "TemplateType";
            public const String DATABLENDINGTEMPLATECONFIG = "datablendingtemplateconfig";
            public const String DATABLENDINGPROPERTIES = "blendingProperties";
        }

        /// <summary>
        /// Data source property keys, nearly all lowercase. importSettings, DeleteDataSource and
        /// AppVersion keep mixed case, which counts wherever keys are compared ordinally.
        /// </summary>
        public struct DSPropertyNames
        {
            public const String ADDITIONALINFO = "additionalinfo";
            public const String VERSIONINFO = "versioninfo";
            /// <summary>
            /// sourcetype, subsourcetype, crawltype, schemaversion and multinodefederatedid here
            /// equal the ToString text of the DataSourceConsts members of the same names.
            /// </summary>
            public const String SOURCETYPE = "sourcetype";
            public const String SUBSOURCETYPE = "subsourcetype";
            public const string ROLETYPENAME = "roletypename";
            public const String DIRECTORY = "includedirectoriespath";
            public const String USERNAME = "username";
            public const String PASSWORD = "password";
            public const String STATUSINFO = "statusinfo";

            public const String HOSTNAME = "hostname";
            public const String OSTYPE = "ostype";

            public const String CLIENTDISPLAYNAME = "clientdisplayname";
            public const String CREATECLIENT = "createclient";
            public const String ACCESSNODECLIENTID = "accessnodeclientid";
            public const String EXCLUDEFILTERS = "excludefilters";
            public const String INCLUDEFILTERS = "includefilters";

            public const String PSEUDOCLIENTID = "pseudoclientid";
            public const String MINUMUMDOCUMENTSIZE = "minumumdocumentsize";
            public const String MAXIMUMDOCUMENTSIZE = "maximumdocumentsize";
            public const String SUBCLIENTID = "subclientid";
            public const String APP_NAME = "appname";
            public const String CAN_DELETE = "candelete";
            public const String CLIENTGROUPID = "clientgroupid";
            public const String DOINCREMENTALSCAN = "doincrementalscan";

            public const String ISCA_ENABLED = "iscaenabled";
            public const String DC_PLAN_ID = "dcplanid";
            public const String CRAWL_TYPE = "crawltype";

            public const String BACKED_UP_SUBCLIENT_IDS = "backedupsubclientids";
            public const String LITERAL_PROPERTY = "literalproperties";
            public const String IMPORT_SETTINGS = "importSettings";
            public const String DB_INSTANCE_ID = "dbinstanceid";
            public const String JOB_IDS = "jobids";
            public const String ROUTING_INFO = "routinginfo";
            public const String ENABLE_MONITORING = "enablemonitoring";

            public const String MULTI_NODE_FEDERATED_ID = "multinodefederatedid";


            public const String SCHEMA_VERSION = "schemaversion";
            public const String DELETE_DATASOURCE = "DeleteDataSource";
            public const String APPCOLLECTION_VERSION = "AppVersion";

            // additional props for mailbox apps
            public const String MAILBOX_COUNT = "mailboxcount";
        }


        /// <summary>
        /// Every value ends in "V2". Go by the values rather than the field names:
        /// ACTIVEDIRECTORY_V2 holds "azureadindexV2", and IDXLOGS_v2 holds "idxlogsV2" with a
        /// capital V.
        /// </summary>
        public struct DataSourceConfigsetName
        {
            public const String FS_INDEX_V2 = "fsindexV2";
            public const String USERMBX_V2 = "usermbxV2";
            public const String JOURNALMBX_V2 = "journalmbxV2";
            public const String VMINDEX_V2 = "vmindexV2";
            public const String VMINDEX_VERSION_V2 = "vmindexversionV2";
            public const String ACTIVEDIRECTORY_V2 = "azureadindexV2";
            public const String DYNAMIC365_V2 = "dynamic365indexV2";
            public const String IDXLOGS_v2 = "idxlogsV2";
        }


        public struct DataSourceConfigurationConstants
        {
            public const string CREATE_DATASOURCE_REQ_OBJECT = "CreateDatasourceReqObj";
        }

        /// <summary>
        /// errorCode and errorMessage also appear in SchemaConsts, and errorCode in
        /// SEARESTRespConsts. These are separate types that give the same ToString text but cannot
        /// be compared without casting.
        /// </summary>
        public enum DataSourceConsts
        {
            error,
            errorCode,
            errorMessage,
            datasourceId,
            crawltype,
            sourcetype,
            subsourcetype,
            schemaversion,
            multinodefederatedid
        }

        /// <summary>
        /// LOOKUPPARAMS equals the name of CommonProperties.lookupparams. TYPE and URL repeat the
        /// texts of Common.TYPE and DCubeMetainfoConst.url.
        /// </summary>
        public struct DcubeDataBlendingConst
        {
            public const String LOOKUPPARAMS = "lookupparams";
            public const String SCHEMA = "schema";
            public const String VALUE = "value";
            public const String TYPE = "type";
            public const String SELECT_FIELDS = "selectFields";
            public const String ALIAS = "alias";
            public const String SOURCE_TYPE = "sourceType";
            public const String URL = "url";
        }

        /// <summary>
        /// Full display titles with spaces and capitals. The field names do not spell out the
        /// titles, so match on the values.
        /// </summary>
        public struct DefaultReportName
        {
            public const String FS_ENTITY_EXTRACTION = "PII Dashboard";
            public const String FS_SIZE_DISTRIBUTION = "Size Distribution Dashboard";
            public const String FS_TREESIZE = "Treesize Dashboard";
            public const String FS_DUPLICATE = "File Duplicates Dashboard";
            public const String VM_ENTITY_EXTRACTION = "Personal Identifiable Information Distribution";
            public const String VM_TREESIZE = "File Hierarchical Distribution";
            public const String VM_DASHBOARD = "VM Data Distribution";
            public const String VM_SUMMARY_DASHBOARD = "VM Summary Dashboard";
            public const String RS_SUMMARY = "ReviewSet Summary";
            public const String TWITTER_PROFILE_SUMMARY = "Profile Crawl Summary";
            public const String TWITTER_LIVE_SUMMARY = "Live Crawl Summary";
            public const String COMPLIANCE_SEARCH = "Search Activity Dashboard";
            public const String RETENTION_REPORT = "Retention Report";
        }
        /// <summary>
        /// datasourceId gives the same text as DataSourceConsts.datasourceId and
        /// DCubeMetainfoConst.datasourceId.
        /// </summary>
        public enum ESearchView
        {
            datasourceId,
            searchViewId,
            customViewId
        };
        /// <summary>
        /// HANDLER_NAME and BASE_SHARDS_HANDLER start with a slash, unlike
        /// SolrHandler.CVSHARDSQUERY_HANDLER, which holds the same handler name without one. FL is
        /// Solr's field-list parameter name.
        /// </summary>
        public struct Export
        {
            public const String DOWNLOAD_GUID = "downloadGuid";
            public const String STATUS_OBJECT = "statusObject";
            public const String STATUS = "status";
            public const String FL = "fl";
            public const String HANDLER_NAME = "/cvshardsquery";
            public const String BASE_SHARDS_HANDLER = "/cvbaseshards";
        }
        /// <summary>
        /// dsId and jobId give the same text as RESTApiParams.DATASOURCEID and RESTApiParams.JOBID.
        /// </summary>
        public enum GetDSStatusConsts
        {
            dsId,
            datasourceName,
            count,
            crawlState,
            crawlStartUTC,
            crawlStopUTC,
            hasError,
            error,
            numAdded,
            numFailed,
            numDenied,
            jobId
        }

        public enum GetEngineStats
        {
            type,
            totalDocs,
            totalSizeInBytes,
            active,
            inactive
        }
        /// <summary>
        /// Human-readable labels with spaces, unlike the key-style strings elsewhere in this class.
        /// </summary>
        public struct MeteringConstants
        {
            public const string TOTAL_DOCS = "Total Documents";
            public const string SUCCESSFULLY_CI_DOCS = "Successfully Content Indexed Documents";
            public const string EE_DOCS = "Documents with entities";
            public const string LATEST_CI_DOC_TIME = "Last Content Indexed Document Time";
            public const string LATEST_EE_DOC_TIME = "Last Entity Extracted Document Time";
            public const string CIED_FILE_SIZE_ANALYZED = "Content Indexed File Size";
            public const string TOTAL_FILE_SIZE_ANALYZED = "Total File Size";
        }

        /// <summary>
        /// Templates for string.Format. Paths starting with "/" have no base of their own, while
        /// those starting with "{0}" take the base as their first argument, which moves the other
        /// arguments to {1} and up. Formatting does no URL encoding, so values bound for query
        /// strings must be encoded before they are passed in.
        /// </summary>
        public struct RESTApi
        {
            public const string GETDSSTATUS = "/dsstatus";
            /// <summary>
            /// string.Format(GETDSSTATUS_BY_JOBID, 42) gives "/dsstatus/42".
            /// </summary>
            public const string GETDSSTATUS_BY_JOBID = "/dsstatus/{0}";
            public const string PING = "/ping";
            public const string UPDATE_SCHEMA = "/schema/{0}/update";
            public const string GET_SCHEMA_DETAILS = "/schema/{0}/get";
            public const string UPDATE_ADDFIELDTYPE = "/schema/{0}/addFieldType";
            public const string DS_HISTORY = "/dshistory/{0}";
            /// <summary>
            /// Needs two arguments: string.Format(DELETE_SCHEMA_FIELD, 5, "title") gives
            /// "/schema/5/delete/title".
            /// </summary>
            public const string DELETE_SCHEMA_FIELD = "/schema/{0}/delete/{1}";

            public const string START_JOB = "/job/start/{0}";
            public const string STOP_JOB = "/job/stop/{0}";

            public const string GET_UPLOAD_PATH = "/upload/getinfo/{0}";
            public const string ENGINE_INFO = "/engineinfo";
            public const string SEARCH_VIEW_UPDATE = "/searchview/{0}/update";
            public const string META_INFO = "/metainfo";
            public const string DELETE_DATA = "/datasource/{0}/deletedata";
            public const string SHARDS_SEARCH = "/search/shards";

            //Math Analytics
            public const string MATHANALYTICS_CREATEJOB = "/mathanalytics/createJob/{0}?jobName={1}&jobPhase={2}";
            public const string MATHANALYTICS_GETJOBDETAILS = "/mathanalytics/getJobDetails/{0}";
            public const string MATHANALYTICS_STARTJOB = "/mathanalytics/startJob/{0}";
            public const string MATHANALYTICS_DELETEJOB = "/mathanalytics/deleteJob/{0}?jobId={1}";
            public const string MATHANALYTICS_GETJOBCONFIG = "/mathanalytics/getJobConfig/{0}";
            public const string MATHANALYTICS_EDITJOBCONFIG = "/mathanalytics/editJob/{0}?jobName={1}";
            public const string MATHANALYTICS_GETJOBSTATUS = "/mathanalytics/getJobStatus/{0}";
            //Export
            public const string EXPORT_STARTJOB = "{0}/DSExportData/exportCSV";
            public const string EXPORT_GETJOBSTATUS = "{0}/DSExportData/exportCSV/status?token={1}";
            /// <summary>
            /// The ".zip" is already in the template, so saveAs is passed without an extension:
            /// fileName "a" and saveAs "report" give "...fileName=a&amp;saveAs=report.zip".
            /// </summary>
            public const string EXPORT_DOWNLOADFILE = "{0}/DSExportData/exportCSV/downloadcsv?fileName={1}&saveAs={2}.zip";
            public const string EXPORT_DELETEFILE = "{0}/DSExportData/exportCSV/deleteFile?fileName={1}";
            // Offline Crawler
            public const string DOWNLOAD_FSCRAWLER = "/datasource/download/fscrawler";
            public const string DOWNLOAD_FSCONFIG = "/datasource/download/fsconfig?datasourceId={0}";
            //push
            public const string GET_PUSH_COUNTER = "{0}/datasource/getPushCounter?datasourceId={1}";
            /// <summary>
            /// Ends with "?", so query parameters are appended straight after it. {1} is a path
            /// segment between "rest/" and "/import".
            /// </summary>
            public const string IMPORT_TARGET_URL = "{0}/solr/rest/{1}/import?";
            /// <summary>
            /// The three literals are joined into one constant string. {0} comes before
            /// "/solr/collection1", and {1} becomes the clid value in q=clid:{1}.
            /// </summary>
            public const string IMPORT_SOURCE_URL = "{0}/solr/collection1" +
            "&commit=true&wt=xml&withcontent=true&allFields=true&start=0&q=clid:{1}" +
            "&nosort=true&excludeFields= &sortField=contentid&" +
            "extractZippedFieldsDocs=true&useBinDoc=true";
            public const string SETDSSTATUS = "/dsstatus/setstatus/{0}";
            public const string ALERT = "/api/alert/{0}";
            public const string DATASOURCE_EDISCOVERY_PROPERTY = "/datasource/{0}/ediscoveryproperty";

        }
        public struct RESTApiParams
        {
            public const String DATASOURCEID = "dsId";
            public const String JOBID = "jobId";
            public const String JOBOPERATION = "jobOperation";
        }

        /// <summary>
        /// Implicit values run from CREATECORE = 0 to SCHEDULE = 7. Where these numbers are stored
        /// or sent, add new members only at the end.
        /// </summary>
        public enum RequestType
        {
            CREATECORE,
            CLEARCORE,
            DELETECORE,
            GETCORES,
            GETSCHEMAFIELDS,
            MANAGEDS,
            GETJDBCDRIVERS,
            SCHEDULE
        }

        /// <summary>
        /// httpCode is the field whose value SeaErrorCodeUtil.SeaResponseHttpStatusCodes names.
        /// </summary>
        public enum SEARESTRespConsts
        {
            httpCode,
            errorCode,
            errorMsg,
            response
        }
        /// <summary>
        /// NO_ERROR is zero, so default(SEDataSourceAttribute) equals NO_ERROR. No member uses bits
        /// 0x0001 or 0x0002. MARKED_FOR_DELETION sits on bit 0x0004, as it does in
        /// CollectionInfoAttribute.
        /// </summary>
        public enum SEDataSourceAttribute
        {
            NO_ERROR = 0x00,
            MARKED_FOR_DELETION = 0x0004,
            STANDALONE_DATASOURCE = 0x0008,
            CVCLOUD_SHARD = 0x0010,
            CVCLOUD_COLLECTION = 0x0020,
            CVCLOUD_DATASOURCE = 0x0040,
            SOLR_CLOUD_DATASOURCE = 0x0080,
        };
        /// <summary>
        /// ToString of repeat_unit keeps the underscore. dsId gives the same text as
        /// RESTApiParams.DATASOURCEID.
        /// </summary>
        public enum ScheduleRequest
        {
            active,
            minute,
            hour,
            day,
            repeat_unit,
            dsId
        }
        /// <summary>
        /// Values are implicit, so errorObj is 0, fieldName 8 and dynamicFields 27. Inserting a
        /// member renumbers every member after it.
        /// </summary>
        public enum SchemaConsts
        {
            errorObj,
            errorCode,
            errorMessage,
            schemaFields,
            dynSchemaFields,
            fieldTypes,
            uniqueKey,
            defaultSearchField,

            fieldName,
            type,
            indexed,
            stored,
            multiValued,
            required,
            termVectors,
            omitNorms,
            omitPositions,
            omitTermFreqAndPositions,
            skipdelete,
            dynamicField,
            searchDefault,
            autocomplete,
            spellcheck,
            copyFields,
            docValues,
            name,

            fields,
            dynamicFields
        }
        /// <summary>
        /// Single flag on bit 0x0002. Test it with (value &amp; EXCLUDE_ATTRIBUTE) != 0 so that
        /// other bits set alongside it do not hide it.
        /// </summary>
        public enum SeaDataSourcePropertyAttributes
        {
            EXCLUDE_ATTRIBUTE = 0x0002
        }
        public struct StandAloneMultinodeConstants
        {
            public const string SHARD_IDS = "shardids";
            public const string ROUTING_KEY_FIELDNAME = "routingKeyFieldName";
            public const string ROUTE_TYPE = "routeType";
            /// <summary>
            /// A string, so it equals the text "2" but not the integer 2. Convert before comparing
            /// as a number.
            /// </summary>
            public const string MULTINODE_SCHEMA_VERSION = "2";
        }
        /// <summary>
        /// Nine single-bit flags from 0x0001 to 0x0100, so HIDE_FROM_UI | DB_ONLY_SOURCE is 0x0003.
        /// IGNORE_CORE_CREATION, USE_ORIGINAL_CORENAME, DUMMY_CI_INFO and HIDE_BY_DEFAULT sit on
        /// different bits here than in CollectionInfoAttribute, so flags cannot be carried between
        /// the two enums by value.
        /// </summary>
        public enum TypesStatus
        {
            HIDE_FROM_UI = 0x0001,
            DB_ONLY_SOURCE = 0x0002,
            DUMMY_CI_INFO = 0x0004,
            USE_PARENT_TYPE_NAME = 0x0008,
            IGNORE_CORE_CREATION = 0x0010,
            USE_ORIGINAL_CORENAME = 0x0020,
            ANY_VALID_ENGINE = 0x0040,
            HIDE_BY_DEFAULT = 0x0080,
            ANY_USER_POST = 0x0100,
        }
    }
}
