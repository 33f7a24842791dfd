/*
 * Holds the string constants used to build Solr configuration, plus two schema attribute classes
 * and two config attribute classes for content-store data sources. The schema classes override
 * GetTypeName and PopulateSchema and register their fields through base-class helpers. The config
 * classes override PopulatePostConfig and PopulatePropertiesConfig.
 * ContentStoreDataSourceConfigAttribute uses nested static factories to build BaseComponentObject
 * instances and queues them with AddToConfigRequest. These factories read their parameter keys,
 * class names and processor names from ConfigUtil and the nested name structs. Nothing in the file
 * calls the Populate overrides itself; the base classes decide when they run.
 */
using System;
using System.Collections.Generic;
using com.pelvevel.biz.indexing.role;
using com.pelvevel.biz.indexing.datacontract;
using CVInfoRetrievalService.DataContract;

namespace com.pelvevel.biz.indexing.schema
{
    /// <summary>
    /// ConfigUtil has no members of its own, only nested constant holders, so every value is
    /// reached as ConfigUtil.Group.Name.
    /// </summary>
    public class ConfigUtil
    {
        /// <summary>
        /// Keys written into component parameter dictionaries. The path tokenizer uses CLASS,
        /// TOKENIZE_PATH, PUSH_AS_MULTIVALUED, FIELD and ALIAS, and the import handler uses
        /// FETCHITEMS and UPDATEPROCESSORLIST. Changing a value here renames that key in every
        /// configuration built from it.
        /// </summary>
        public class ParamNames
        {
            /// <summary>
            /// Every factory in this file sets this key to one of the ClassNames entries, which
            /// says which class the component is created from.
            /// </summary>
            public const string CLASS = "class";
            public const string STARTUP = "startup";
            public const string INVARIANTS = "invariants";
            public const string DEFAULTS = "defaults";
            public const string APPENDS = "appends";
            public const string COMPONENTS = "components";
            /// <summary>
            /// The keys mix hyphenated, camelCase, snake_case and dotted forms, so each must be
            /// kept exactly as declared; none is normalised before use.
            /// </summary>
            public const string FIRST_COMPONENTS = "first-components";
            public const string LAST_COMPONENTS = "last-components";
            public const string PROCESSOR = "processor";
            public const string PATH = "path";
            public const string USEPARAMS = "useParams";
            public const string IMPLICIT_ROUTING = "implicit";
            /// <summary>
            /// Stored with the surrounding underscores as part of the key itself.
            /// </summary>
            public const string ROUTING_KEY = "_route_";
            public const string ADDVERSION = "addversion";
            public const string CONCAT_FIELDS = "concat_fields";
            public const string CVUPDATEHANDLER = "cvUpdateHandler";
            public const string DF = "df";
            public const string DISTRIB = "distrib";
            public const string DEST = "dest";
            public const string DESTIDFIELD = "destIdField";
            /// <summary>
            /// Used by name as it stands; the constant's name and its value differ in spelling, and
            /// only the value reaches the configuration.
            /// </summary>
            public const string DEST_HANLDER = "destHandler";
            public const string DELIMITER = "delimiter";
            public const string ENABLENFSPRUNING = "enableNfsPruning";
            public const string ENABLED = "enabled";
            /// <summary>
            /// The dot is part of the key string, like SYNTHFULL_CVUPDATEHANDLER and
            /// VERSION_AVAILABLE below.
            /// </summary>
            public const string EXTAVAILABLE = "ext.available";
            public const string EXTPARENTIDFIELD = "extParentIdField";
            public const string EXTINDEXTIMEFIELD = "extIndexTimeField";
            public const string EXTNUMBERFIELD = "extNumberField";
            public const string EXTIDFIELD = "extIdField";
            public const string EXTCOLLECTION = "extCollection";
            public const string EXCLUDEFIELDS = "excludeFields";
            public const string EXTRACTZIPCONTENTWITHMATCH = "extractZipContentWithMatch";
            public const string FIELDNAME = "fieldName";
            public const string FIELD = "field";
            public const string FIELDS = "fields";
            public const string FETCHITEMS = "fetchItems";
            public const string FIELDMAPPINGFILE = "fieldMappingFile";
            public const string GENHASH = "genhash";
            public const string GENERATEUNIQUEKEY = "generateUniquekey";
            public const string HANDLERTYPE = "handlerType";
            public const string IGNORE = "ignore";
            public const string INSERTIFMISSING = "insertifmissing";
            public const string MAXTHREADS = "maxThreads";
            public const string POSTFIXFIELD = "postfixfield";
            public const string PUSH_AS_MULTIVALUED = "push_as_multivalued";
            public const string QUERYSTRING = "queryString";
            public const string QUERYPARSER = "queryParser";
            public const string QUOTA_FIELDNAME = "quotaFieldName";
            public const string QUOTA_QUERY = "quotaQuery";
            public const string RQ = "rq";
            public const string ROWS = "rows";
            public const string REPLACE = "replace";
            public const string REPLACEWITH = "replaceWith";
            public const string ROUTEFIELDNAME = "routeFieldName";
            public const string SEPARATOR = "separator";
            public const string SHAREDERROR = "sharedError";
            public const string SOURCE = "source";
            public const string SOURCEIDFIELD = "sourceIdField";
            public const string SORTSTR = "sortStr";
            public const string SIZE_FIELDNAME = "sizeFieldName";
            public const string SUFIX_FIELD = "sufix_field";
            public const string SYNTHFULL_CVUPDATEHANDLER = "synthfull.cvUpdateHandler";
            public const string TICKSFIELD = "ticksField";
            public const string TO_FIELD = "tofield";
            public const string TOKENIZE_PATH = "tokenizePath";
            public const string UPDATEPROCESSORLIST = "updateprocessorlist";
            public const string VERSION_AVAILABLE = "version.available";
            public const string WT = "wt";
            public const string FORMAT = "format";
            public const string ALIAS = "alias";
        }

        /// <summary>
        /// Fixed parameter values that go with the keys in ParamNames. FILEPATH is the one used in
        /// this file, as the FIELD value of the path tokenizer.
        /// </summary>
        public class ParamValue
        {
            public const string ASYNCXML = "asyncXML";
            public const string EDGECHAIN = "edgechain";
            public const string EXPORT = "_EXPORT";
            /// <summary>
            /// Written in Solr's local-params form, {!name}, so it is meant to sit at the front of
            /// a query string.
            /// </summary>
            public const string EXPORT_PARAM = "{!xport}";
            public const string EDISMAX = "edismax";
            public const string LAZY = "lazy";
            public const string MAILBOX_MAPPING = "mailbox_mapping.ini";
            /// <summary>
            /// Held as the string "50", not a number; a caller that needs an integer has to parse
            /// it.
            /// </summary>
            public const string THREAD_COUNT = "50";
            public const string QUERY = "query";
            public const string URL = "Url";
            public const string VIRTUALMACHINELATEST = "vmindex";
            public const string VIRTUALMACHINEVERSION = "vmindexversion";
            public const string FILEPATH = "FilePath";
        }

        /// <summary>
        /// Class names given as CLASS values. Entries starting with "solr." use Solr's short form,
        /// and the rest are fully qualified names. The struct holds only constants and is never
        /// instantiated here.
        /// </summary>
        public struct ClassNames
        {
            public const string NoOpDistributingUpdateProcessorFactory = "solr.NoOpDistributingUpdateProcessorFactory";
            public const string DistributingUpdateProcessorFactory = "solr.DistributedUpdateProcessorFactory";
            public const string LogUpdateProcessorFactory = "solr.LogUpdateProcessorFactory";
            public const string RunUpdateProcessorFactory = "solr.RunUpdateProcessorFactory";
            /// <summary>
            /// GetPrimaryKey sets CLASS to this entry.
            /// </summary>
            public const string CvCopyFieldUpdateProcessorFactory = "com.pelvevel.solr.update.processor.CvCopyFieldUpdateProcessorFactory";
            public const string CvTickProcessorFactory = "com.pelvevel.solr.update.processor.CvTickProcessorFactory";
            public const string CvProcessFieldNamesFactory = "com.pelvevel.solr.update.processor.CvProcessFieldNamesFactory";
            public const string CvTransactionUpdateRequestProcessorFactory = "com.pelvevel.solr.update.processor.cloud.CvTransactionUpdateRequestProcessorFactory";
            public const string CvCopyFieldsFromParentProcessFactory = "com.pelvevel.solr.update.processor.CvCopyFieldsFromParentProcessFactory";
            public const string CvVersionProcessFactory = "com.pelvevel.solr.update.processor.cloud.CvVersionProcessFactory";
            public const string CvDedupRequestProcessorFactory = "com.pelvevel.solr.update.processor.CvDedupRequestProcessorFactory";
            public const string CVBinaryDocGeneratProcessorFactory = "com.pelvevel.solr.update.processor.CVBinaryDocGeneratProcessorFactory";
            public const string UUIDUpdateProcessorFactory = "solr.UUIDUpdateProcessorFactory";
            /// <summary>
            /// GetCvLiteral sets CLASS to this entry.
            /// </summary>
            public const string CvLiteralProcessorFactory = "com.pelvevel.solr.update.processor.CvLiteralProcessorFactory";

            /// <summary>
            /// Request handler classes start here; the earlier entries are update processor
            /// factories.
            /// </summary>
            public const string SOLR_UPDATE_REQUESTHANDLER = "solr.UpdateRequestHandler";
            public const string CVEXPORTHANDLER_REQUESTHANDLER = "org.apache.solr.handler.CvExportHandler";
            public const string CVATOMICUPDATE_REQUESTHANDLER = "com.pelvevel.solr.handler.cloud.CvAtomicUpdateRequestHandler";
            /// <summary>
            /// The $ is Java's binary-name separator for a nested class, so the handler is
            /// ReloadCacheRequestHandler nested inside FileFloatSource.
            /// </summary>
            public const string RELOADCACHE_REQUESTHANDLER = "org.apache.solr.search.function.FileFloatSource$ReloadCacheRequestHandler";
            public const string CVTRANSACTION_REQUESTHANDLER = "com.pelvevel.solr.handler.cloud.CvTransactionRequestHandler";
            public const string CVLATEST_CORE_PRUNE_REQUESTHANDLER = "com.pelvevel.solr.handler.cloud.CvLatestCorePruneRequestHandler";
            public const string CVVERSION_CORE_PRUNE_REQUESTHANDLER = "com.pelvevel.solr.handler.cloud.CvVersionCorePruneRequestHandler";
            public const string DATACUBE_CVSHARDSEARCHHANDLER = "com.pelvevel.solr.handler.CvShardSearchHandler";
            public const string CVEXTCOREPRUNEREQUESTHANDLER = "com.pelvevel.solr.handler.cloud.CvExtCorePruneRequestHandler";
            public const string CVIMPORTDOCSHANDLER = "com.pelvevel.solr.handler.CvImportDocsHandler";
            public const string CVUNIFIEDIMPORTDOCSHANDLER = "com.pelvevel.solr.handler.CvUnifiedImportDocsHandler";

            /// <summary>
            /// Search component, transformer, processor and query-parser classes follow, mixed
            /// together. The path tokenizer, extracting handler, date-time transformer, file
            /// attributes, get-datasource and content-analyzer entries are the ones referenced in
            /// this file.
            /// </summary>
            public const string CVQUOTA_SEARCHCOMPONENT = "com.pelvevel.solr.update.processor.quota.CvQuotaSearchComponent";
            public const string GETINDEXFILESREQUESTHANDLER = "org.apache.solr.handler.CvSolrCloudBackupRestoreHandler";
            public const string CVDOCEXTRACTINGHANDLER = "solr.handler.CvExtractingRequestHandler";
            public const string CVCONCAT_TRANSFORMER = "com.pelvevel.solr.response.transform.CvConcatTransfomerFactory";
            public const string CVDOCUMENT_PREPROCESSOR_TOKENIZE_PATH_FACTORY = "com.pelvevel.solr.update.processor.CvDocumentPreProcessorTokenizePathFactory";
            public const string CVCOMPRESS_TRANSFORMER = "com.pelvevel.solr.response.transform.CvCompressFieldTransformerFactory";
            public const string CVDATA_MASSAGE_PROCESSOR_FACTORY = "com.pelvevel.solr.update.processor.CvDataMassageProcessorFactory";
            public const string UPDATEPROCESSOR_FACTORYNAME = "com.pelvevel.app.update.CvUpdateProcessorFactory";
            public const string EXCLUDE_FIELD_COMPONENT = "com.pelvevel.solr.handler.component.CvExcludeFieldSearchComponent";
            public const string CV_DATE_TIME_FORMATTER = "com.pelvevel.solr.response.transform.CvDateTimeFormatterFactory";
            public const string SET_FILE_ATTRIBUTES = "com.pelvevel.app.update.SetFileAttributesFactory";
            public const string CV_GET_DATASOURCE = "com.pelvevel.app.update.CvGetDatasourceProcessorFactory";
            public const string CVPARSE_EPOCH_TIME = "com.pelvevel.solr.update.processor.CvParseEpochTimeFieldUpdateProcessorFactory";
            public const string PARSE_DATE_FIELD = "solr.ParseDateFieldUpdateProcessorFactory";
            public const string CV_CA_PRECHECK = "com.pelvevel.app.update.CvContentAnalyzerPrecheckProcessorFactory";
            public const string CV_CA_PROCESSOR = "com.pelvevel.app.update.CvContentAnalyzerProcessorFactory";
            public const string CV_POSTFILTER_QUERYPARSER = "com.pelvevel.solr.search.CvPostFilterQParserPlugin";
            
        }

        /// <summary>
        /// Standard handler paths. CvExtract in the nested RequestHandlerNames extends UPDATE to
        /// "/update/cvextract".
        /// </summary>
        public struct DefaultRequestHandlerNames
        {
            public const string SELECT = "/select";
            public const string QUERY = "/query";
            public const string UPDATE = "/update";
            public const string GET = "/get";
            public const string ATOMIC = "/atomic";
        }

        /// <summary>
        /// Dotted property keys. The values they pair with are in PropertyValue.
        /// </summary>
        public struct PropertyName
        {
            public const string AUTO_COMMIT_MAXTIME = "updateHandler.autoCommit.maxTime";           
            public const string AUTO_SOFTCOMMIT_MAXTIME = "updateHandler.autoSoftCommit.maxTime";
            public const string SOLR_DIRECTORY_FACTORY = "solr.directoryFactory";
        }

        /// <summary>
        /// The commit times are milliseconds kept as strings, as Solr's autoCommit maxTime expects.
        /// For example, "30000" is 30 seconds, "600000" is 10 minutes and "3600000" is one hour.
        /// The default pair is 30 s hard and 5 s soft. The Exchange and VM pairs are 3 min hard and
        /// 1 h soft, so there the soft interval is the longer one.
        /// </summary>
        public struct PropertyValue
        {
            /// <summary>
            /// Value for SOLR_DIRECTORY_FACTORY; the constant names below don't necessarily match
            /// the class they hold, so go by the value.
            /// </summary>
            public const string DEFAULT_DIRECTORY_FACTORY = "solr.SimpleFSDirectoryFactory";
            public const string MMAP_DIRECTORY_FACTORY = "solr.NRTCachingDirectoryFactory";
            public const string DEFAULT_AUTO_COMMIT_MAXTIME = "30000";
            public const string DEFAULT_AUTO_SOFTCOMMIT_MAXTIME = "5000";
            public const string EDGE_AUTO_COMMIT_MAXTIME = "600000";
            public const string EDGE_AUTO_SOFTCOMMIT_MAXTIME = "1000";
            public const string EXCHANGE_AUTO_COMMIT_MAXTIME = "180000";
            public const string EXCHANGE_AUTO_SOFTCOMMIT_MAXTIME = "3600000";
            public const string FS_IDXLOGS_AUTO_SOFTCOMMIT_MAXTIME = "1000";
            public const string VM_AUTO_COMMIT_MAXTIME = "180000";
            public const string VM_AUTO_SOFTCOMMIT_MAXTIME = "3600000";
        }
    }

    /// <summary>
    /// Schema definition for data-source documents. The request is only handed to the base
    /// constructor, and all field setup happens in PopulateSchema.
    /// </summary>
    public class ContentStoreDataSourceAttributes : ContentStoreAttribute
    {
        /// <summary>
        /// Returned by GetTypeName. Each attribute class in the file has its own distinct value,
        /// which is how the base class tells the types apart.
        /// </summary>
        public const string TYPE_NAME = "ContentStoreDataSource";
        public ContentStoreDataSourceAttributes(ContentStoreSchemaReq schemaReq) : base(schemaReq)
        {
        }
        protected override string GetTypeName()
        {
            return TYPE_NAME;
        }
        /// <summary>
        /// Registers four named fields and then two dynamic patterns. The catch-all "*" types any
        /// otherwise undeclared field as a string. "Risk_*" types prefixed names as Boolean. Under
        /// Solr's rule that the longer dynamic pattern wins, a field named Risk_High gets the
        /// Boolean type and not the string one.
        /// </summary>
        protected override void PopulateSchema()
        {
            AddFieldObject("data_source", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored(), null, 1);
            AddFieldObject("data_source_name", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored(), null, 1);
            AddFieldObject("data_source_type", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored(), null, 1);
            // The only numeric field in this schema; the other three named fields are strings with
            // the same feature set.
            AddFieldObject("sea_push_counter", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddDynamicFieldObject("*", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored(), null, 1);
            // The Boolean pattern takes a numeric feature set from FeatureUtil rather than a
            // string one.
            AddDynamicFieldObject("Risk_*", SchemaDataType.Boolean.ToString(), FeatureUtil.GetNumericDefaultMVWOSearchSort(), null, 1);
        }
    }

    /// <summary>
    /// Schema for per-job information about a data source: counters, crawl timestamps, state and
    /// error details. Like the class above, it does its work only through PopulateSchema.
    /// </summary>
    public class ContentStoreDataSourceInfoAttributes : ContentStoreAttribute
    {
        public const string TYPE_NAME = "ContentStoreDataSourceInfo";
        public ContentStoreDataSourceInfoAttributes(ContentStoreSchemaReq schemaReq) : base(schemaReq)
        {
        }
        protected override string GetTypeName()
        {
            return TYPE_NAME;
        }
        /// <summary>
        /// All num_* counters and job_id are Long, so counts above Int32 fit. The crawl_* times are
        /// UTC dates with their own FeatureUtil set, and errorCode is Int. A trailing "*" pattern
        /// keeps every unlisted field as a stored string.
        /// </summary>
        protected override void PopulateSchema()
        {
            AddFieldObject("job_id", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("num_total", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("num_new", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("num_found", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("num_failed", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("num_updated", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("num_skipped", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("num_deleted", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("num_unchanged", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("num_not_found", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("num_filter_denied", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("num_access_denied", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("num_robots_denied", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            // Typed Boolean but given the same numeric feature set as the counters, as the Risk_*
            // pattern is in the data-source schema.
            AddFieldObject("batch_job", SchemaDataType.Boolean.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("crawl_started", SchemaDataType.UtcDate.ToString(), FeatureUtil.GetUtcMilliSecDate(), null, 1);
            AddFieldObject("crawl_polled", SchemaDataType.UtcDate.ToString(), FeatureUtil.GetUtcMilliSecDate(), null, 1);
            AddFieldObject("crawl_stopped", SchemaDataType.UtcDate.ToString(), FeatureUtil.GetUtcMilliSecDate(), null, 1);
            AddFieldObject("crawl_state", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault(), null, 1);
            AddFieldObject("no_of_polls", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("docType", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault(), null, 1);
            AddFieldObject("entity_type", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault(), null, 1);
            // errorDetails uses the stored-string feature set, while crawl_state, docType and
            // entity_type use the plain string default.
            AddFieldObject("errorDetails", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored(), null, 1);
            AddFieldObject("errorCode", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddDynamicFieldObject("*", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored(), null, 1);
        }
    }

    /// <summary>
    /// Config attribute for the data-source-info type. Both Populate overrides are empty, so it
    /// adds no components or properties; only its TYPE_NAME sets it apart.
    /// </summary>
    public class ContentStoreDataSourceInfoConfigAttribute : ContentStoreBaseConfigAttribute
    {
        public const string TYPE_NAME = "ContentStoreDataSourceInfoConfigAttribute";
        public ContentStoreDataSourceInfoConfigAttribute(ContentStoreConfigReq iConfig) : base(iConfig)
        {
        }

        protected override string GetTypeName()
        {
            return TYPE_NAME;
        }
        
        /// <summary>
        /// Left empty on purpose: no processors, handlers or transformers are queued for this type.
        /// </summary>
        protected override void PopulatePostConfig()
        {
        }
        protected override void PopulatePropertiesConfig()
        {
        }
    }

    public class ContentStoreDataSourceConfigAttribute : ContentStoreBaseConfigAttribute
    {
        /// <summary>
        /// Returned by GetTypeName to identify the data-source config type.
        /// </summary>
        public const string TYPE_NAME = "ContentStoreDataSourceConfigAttribute";
        //For DIP-476:Handle quotes for JSON for CVLiteral processor
        private const string Push_As_Multivalued = "[{\"fields\":\"ReadAccessSID" +
                                                   ",DenyAccessSID,AllowReadExecuteSID,AllowReadExecuteUsername,AllowWriteSID,AllowWriteUsername,AlowFullControlUsername,AllowDeleteSID,AllowDeleteUsername,AllowFullControlSID,AllowListSID,AllowListUsername,AllowModifySID,AllowModifyUsername,DenyDeleteSID,DenyDeleteUsername,DenyFullControlSID,DenyFullControlUsername,DenyListSID,DenyListUsername,DenyModifySID,DenyModifyUsername,DenyReadExecuteSID,DenyReadExecuteUsername,DenyWriteSID,DenyWriteUsername," +
                                                   "AllowExecuteSID" + ",AllowFullControlUsername,AllowExecuteUsername\"," + "\"separator\":\"" + "," + "\"}]";
        /// <summary>
        /// Only forwards the config request to the base class.
        /// </summary>
        public ContentStoreDataSourceConfigAttribute(ContentStoreConfigReq iConfig) : base(iConfig)
        {

        }

        protected override string GetTypeName()
        {
            return TYPE_NAME;
        }
        
        /// <summary>
        /// Queues ten components, all marked Pending with the same false flag. The chain comes
        /// first, then six update processors, two request handlers and one transformer. The chain
        /// refers to processors by name, so a renamed processor must also be renamed in
        /// GetDefaultDataSourceChain.
        /// </summary>
        protected override void PopulatePostConfig()
        {
            // The chain string
            // "CvGetDatasource,CvUpdateProcessor,CvLiteral,CvSetFileAttributes,CvPathTokenizer" is
            // wrapped by BaseInitParams before it is queued.
            AddToConfigRequest(GetComponentRequestObject(BaseInitParams.GetProcessorUpdateParam(ProcessorChainUtil.GetDefaultDataSourceChain()), ConfigComponentName.updateProcessorChain, false, (uint)ConfigStatus.Pending));
            AddToConfigRequest(GetComponentRequestObject(UpdateProcessor.GetPrimaryKey(), ConfigComponentName.updateProcessor, false, (uint)ConfigStatus.Pending));
            AddToConfigRequest(GetComponentRequestObject(UpdateProcessor.GetCvLiteral(), ConfigComponentName.updateProcessor, false, (uint)ConfigStatus.Pending));
            AddToConfigRequest(GetComponentRequestObject(UpdateProcessor.GetCvGetDataSource(), ConfigComponentName.updateProcessor, false, (uint)ConfigStatus.Pending));
            // The qualified name picks this class's nested GetPathTokenizer, which starts from
            // BaseUpdateProcessor's object and adds its own parameters.
            AddToConfigRequest(GetComponentRequestObject(ContentStoreDataSourceConfigAttribute.UpdateProcessor.GetPathTokenizer(), ConfigComponentName.updateProcessor, false, (uint)ConfigStatus.Pending));
            // Comes from BaseUpdateProcessor, not from the nested UpdateProcessor class like its
            // neighbours.
            AddToConfigRequest(GetComponentRequestObject(BaseUpdateProcessor.GetUpdateProcessor(), ConfigComponentName.updateProcessor, false, (uint)ConfigStatus.Pending));
            AddToConfigRequest(GetComponentRequestObject(UpdateProcessor.GetFileAttributes(), ConfigComponentName.updateProcessor, false, (uint)ConfigStatus.Pending));
            AddToConfigRequest(GetComponentRequestObject(RequestHandler.GetImportHandler(), ConfigComponentName.requestHandler, false, (uint)ConfigStatus.Pending));
            AddToConfigRequest(GetComponentRequestObject(RequestHandler.GetCvExtractionHandler(), ConfigComponentName.requestHandler, false, (uint)ConfigStatus.Pending));
            // The date-time transformer is borrowed from ContentStoreDefaultConfigAttribute's
            // nested Transformer class.
            AddToConfigRequest(GetComponentRequestObject(ContentStoreDefaultConfigAttribute.Transformer.GetDateTimeTransformer(), ConfigComponentName.transformer, false, (uint)ConfigStatus.Pending));
        }
        /// <summary>
        /// Empty, so none of the commit or directory values in ConfigUtil.PropertyValue are applied
        /// for this type.
        /// </summary>
        protected override void PopulatePropertiesConfig()
        {
        }

        /// <summary>
        /// Static factories for update processors. Apart from GetPathTokenizer, each builds a new
        /// BaseComponentObject with its own dictionary, so one result can be changed without
        /// touching another.
        /// </summary>
        public class UpdateProcessor
        {
            /// <summary>
            /// Takes the object from BaseUpdateProcessor.GetPathTokenizer and adds five entries to
            /// its additionalParams: class, tokenizePath, push_as_multivalued, field and alias.
            /// </summary>
            public static BaseComponentObject GetPathTokenizer()
            {
                BaseComponentObject co = BaseUpdateProcessor.GetPathTokenizer();
                AddToDictionary(co.additionalParams, ConfigUtil.ParamNames.CLASS, ConfigUtil.ClassNames.CVDOCUMENT_PREPROCESSOR_TOKENIZE_PATH_FACTORY);
                // TrueString is "True", so ToLower gives the lowercase string "true" that is
                // stored here, not a bool.
                AddToDictionary(co.additionalParams, ConfigUtil.ParamNames.TOKENIZE_PATH, Boolean.TrueString.ToLower());
                // Stores the JSON text
                // [{"fields":"ReadAccessSID,DenyAccessSID,...,AllowExecuteUsername","separator":","}].
                // The trailing comma of the long segment joins with "AllowExecuteSID", so the list
                // has no empty entry.
                AddToDictionary(co.additionalParams, ConfigUtil.ParamNames.PUSH_AS_MULTIVALUED, Push_As_Multivalued);
                // Field is the constant "FilePath" from ParamValue.
                AddToDictionary(co.additionalParams, ConfigUtil.ParamNames.FIELD, ConfigUtil.ParamValue.FILEPATH);
                // The alias is passed as literal JSON text, mapping Url_path to Url_path_mv.
                AddToDictionary(co.additionalParams, ConfigUtil.ParamNames.ALIAS, "{\"Url_path\":\"Url_path_mv\"}");
                return co;
            }

            /// <summary>
            /// Named CvPrimarykey and built on CvCopyFieldUpdateProcessorFactory.
            /// </summary>
            public static BaseComponentObject GetPrimaryKey()
            {
                BaseComponentObject co = new BaseComponentObject()
                {
                    name = UpdateProcessorNames.PRIMARYKEY,
                    additionalParams = (IDictionary<string, object>)new Dictionary<string, object>()
                };
                AddToDictionary(co.additionalParams, ConfigUtil.ParamNames.CLASS, ConfigUtil.ClassNames.CvCopyFieldUpdateProcessorFactory);
                // Enabled is stored as the bool false, unlike the string "true" the tokenizer uses
                // for its flag.
                AddToDictionary(co.additionalParams, ConfigUtil.ParamNames.ENABLED, false);
                return co;
            }

            /// <summary>
            /// Same shape as GetPrimaryKey: a new object named CvLiteral, its class set to
            /// CvLiteralProcessorFactory and enabled stored as the bool false.
            /// </summary>
            public static BaseComponentObject GetCvLiteral()
            {
                BaseComponentObject co = new BaseComponentObject()
                {
                    name = UpdateProcessorNames.CVLITERAL,
                    additionalParams = (IDictionary<string, object>)new Dictionary<string, object>()
                };
                AddToDictionary(co.additionalParams, ConfigUtil.ParamNames.CLASS, ConfigUtil.ClassNames.CvLiteralProcessorFactory);
                AddToDictionary(co.additionalParams, ConfigUtil.ParamNames.ENABLED, false);
                return co;
            }

            /// <summary>
            /// Builds a new processor named CvGetDatasource, which is first in the default chain;
            /// CLASS is its only parameter.
            /// </summary>
            public static BaseComponentObject GetCvGetDataSource()
            {
                BaseComponentObject co = new BaseComponentObject()
                {
                    name = UpdateProcessorNames.CVGETDATASOURCE,
                    additionalParams = (IDictionary<string, object>)new Dictionary<string, object>()
                };
                AddToDictionary(co.additionalParams, ConfigUtil.ParamNames.CLASS, ConfigUtil.ClassNames.CV_GET_DATASOURCE);
                return co;
            }

            /// <summary>
            /// Builds a new processor named CvSetFileAttributes with only a CLASS entry. It is
            /// fourth in the default chain.
            /// </summary>
            public static BaseComponentObject GetFileAttributes() {
                BaseComponentObject co = new BaseComponentObject()
                {
                    name = UpdateProcessorNames.SETFILEATTRIBUTES,
                    additionalParams = (IDictionary<string, object>)new Dictionary<string, object>()
                };
                AddToDictionary(co.additionalParams, ConfigUtil.ParamNames.CLASS, ConfigUtil.ClassNames.SET_FILE_ATTRIBUTES);
                return co;
            }

            /// <summary>
            /// Same pattern, for the content-analyzer precheck class: a new object with only CLASS
            /// set.
            /// </summary>
            public static BaseComponentObject GetCvCAPrecheck()
            {
                BaseComponentObject co = new BaseComponentObject()
                {
                    name = UpdateProcessorNames.CVCAPRECHECK,
                    additionalParams = (IDictionary<string, object>)new Dictionary<string, object>()
                };
                AddToDictionary(co.additionalParams, ConfigUtil.ParamNames.CLASS, ConfigUtil.ClassNames.CV_CA_PRECHECK);
                return co;
            }

            /// <summary>
            /// Same pattern, for the content-analyzer processor class.
            /// </summary>
            public static BaseComponentObject GetCvCAProcessor()
            {
                BaseComponentObject co = new BaseComponentObject()
                {
                    name = UpdateProcessorNames.CVCAProcessor,
                    additionalParams = (IDictionary<string, object>)new Dictionary<string, object>()
                };
                AddToDictionary(co.additionalParams, ConfigUtil.ParamNames.CLASS, ConfigUtil.ClassNames.CV_CA_PROCESSOR);
                return co;
            }
        }
        
        /// <summary>
        /// Request handler factories. Unlike the processors, these objects also get a defaultParams
        /// dictionary, which holds the handler's per-request defaults.
        /// </summary>
        public class RequestHandler
        {
            /// <summary>
            /// Builds the "/import" handler on the unified import class.
            /// </summary>
            public static BaseComponentObject GetImportHandler()
            {
                BaseComponentObject co = new BaseComponentObject()
                {
                    name = RequestHandlerNames.IMPORT,
                    additionalParams = new Dictionary<string, object>(),
                    defaultParams = new Dictionary<string, object>()
                };
                AddToDictionary(co.additionalParams, ConfigUtil.ParamNames.CLASS, ConfigUtil.ClassNames.CVUNIFIEDIMPORTDOCSHANDLER);
                // fetchItems is stored as the integer 100, not a string.
                AddToDictionary(co.defaultParams, ConfigUtil.ParamNames.FETCHITEMS, 100);
                // GetDataImportChain returns String.Empty, so the key is present with an empty
                // value rather than missing.
                AddToDictionary(co.defaultParams, ConfigUtil.ParamNames.UPDATEPROCESSORLIST, ProcessorChainUtil.GetDataImportChain());
                return co;
            }

            /// <summary>
            /// Builds "/update/cvextract". The defaults use the uprefix and fmap.&lt;source&gt; key
            /// forms of Solr's extracting handler. last_modified maps to LastSavedTime, title to
            /// Title and meta to ignored_, and uprefix puts ignored_ in front of any other unknown
            /// field name.
            /// </summary>
            public static BaseComponentObject GetCvExtractionHandler()
            {
                BaseComponentObject co = new BaseComponentObject()
                {
                    name = RequestHandlerNames.CvExtract,
                    additionalParams = new Dictionary<string, object>(),
                    defaultParams = new Dictionary<string, object>()
                };
                AddToDictionary(co.additionalParams, ConfigUtil.ParamNames.CLASS, ConfigUtil.ClassNames.CVDOCEXTRACTINGHANDLER);
                AddToDictionary(co.defaultParams, "uprefix", "ignored_");
                AddToDictionary(co.defaultParams, "fmap.last_modified", "LastSavedTime");
                AddToDictionary(co.defaultParams, "fmap.title", "Title");
                AddToDictionary(co.defaultParams, "fmap.meta", "ignored_");
                // Stored as the bool true, as is captureAttr below.
                AddToDictionary(co.defaultParams, "replacespecialchars", true);
                //Capture DOCX File attributes
                AddToDictionary(co.defaultParams, "captureAttr", true);
                return co;
            }
        }
        
        /// <summary>
        /// Builds comma-joined chain strings whose entries must match the names of registered
        /// processors.
        /// </summary>
        public class ProcessorChainUtil
        {
            /// <summary>
            /// Chain order is the order given here. Two entries are literal strings rather than
            /// constants, so they must be kept in line with the names BaseUpdateProcessor gives its
            /// objects.
            /// </summary>
            public static string GetDefaultDataSourceChain()
            {
                return String.Join(",", UpdateProcessorNames.CVGETDATASOURCE, "CvUpdateProcessor", UpdateProcessorNames.CVLITERAL, UpdateProcessorNames.SETFILEATTRIBUTES, "CvPathTokenizer");
            }

            /// <summary>
            /// Always returns an empty string, which GetImportHandler stores as its processor list.
            /// </summary>
            public static string GetDataImportChain()
            {
                return String.Empty;
            }
        }
        
        /// <summary>
        /// Handler paths used as component names by the RequestHandler factories.
        /// </summary>
        public struct RequestHandlerNames
        {
            public const string IMPORT = "/import";
            public const string CvExtract = "/update/cvextract";
        }

        /// <summary>
        /// Processor names used both as component names and as entries in the chain string, so each
        /// value must stay the same in both places.
        /// </summary>
        public struct UpdateProcessorNames
        {
            public const string PRIMARYKEY = "CvPrimarykey";
            public const string CVLITERAL = "CvLiteral";
            public const string SETFILEATTRIBUTES = "CvSetFileAttributes";
            public const string CVGETDATASOURCE = "CvGetDatasource";
            public const string CVPARSEEPOCHTIME = "CvParseEpochtime";
            public const string CVCAPRECHECK = "CvCAPrecheck";
            public const string CVCAProcessor = "CvCAProcessor";
        }
    }
}
