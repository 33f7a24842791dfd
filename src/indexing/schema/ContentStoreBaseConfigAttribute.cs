/*
 * Builds the component and property change requests that bring a collection's configuration in
 * line with what a schema type needs. Each proposed component is checked against the current
 * configuration snapshot to decide between add, update and delete. Callers use two phases.
 * PreSchemaConfigChange rewrites the shared default init parameters. PostSchemaConfigChange queues
 * the base request handlers and commit and directory properties, then the subclass's own entries.
 * Requests are held in dictionaries keyed by component or property type plus name, so each phase
 * returns at most one request per key.
 */
using CVInfoRetrievalService.DataContract;

using DM2WebLib;
using DM2WebLib.Provider;
using DM2WebLib.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using com.pelvevel.biz.indexing.role;

namespace com.pelvevel.biz.indexing.schema
{
    /// <summary>
    /// Base schema config.
    /// We can put all general setting for all type of schema/client type
    /// </summary>
    public abstract class ContentStoreBaseConfigAttribute : ContentStoreBaseInfo, IContentStoreConfigAttribute
    {
        public const string PATH_SEPERATOR = "/";

        // Handler names without the leading path separator.
        public struct RequestHandlerNames
        {
            public const string RELOAD_CACHE = "reloadcache";
            public const string CV_TRANSACTION = "transaction";
            public const string POPULATE = "populate";
            public const string ATOMICHANDLER = "atomic";
        }

        /// <summary>
        /// These mirror role and config-utility constants under this type's names; because they are
        /// const, callers get the source values at compile time.
        /// </summary>
        public const string NFS_IDX_LATEST_PREFIX = RoleConstants.CollectionNameConst.NFSINDEX_LATEST;
        public const string NFS_IDX_VERSION_PREFIX = RoleConstants.CollectionNameConst.NFSINDEX_VERSION;
        public const string NFS_IDX_EXTENT_PREFIX = RoleConstants.CollectionNameConst.NFSINDEX_EXTENT;
        public const string CLASS_PARAM_NAME = ConfigUtil.ParamNames.CLASS;
        public const string PROCESSOR_PARAM_NAME = ConfigUtil.ParamNames.PROCESSOR;
        public const string CVUPDATEHANDLER_PARAM_NAME = ConfigUtil.ParamNames.CVUPDATEHANDLER;
        public const string EXCLUDE_FIELDS_NAME = ConfigUtil.ParamNames.EXCLUDEFIELDS;
        public const string FETCHITEMS_PARAM_NAME = ConfigUtil.ParamNames.FETCHITEMS;
        public const string SORTSTR_PARAM_NAME = ConfigUtil.ParamNames.SORTSTR;
        public const string QUERYPARSER_PARAM_NAME = ConfigUtil.ParamNames.QUERYPARSER;
        /// <summary>
        /// Handler names without the leading PATH_SEPERATOR.
        /// </summary>
        /// <summary>
        /// Snapshot of the collection's current configuration; every add/update/delete decision
        /// below is made against its maps.
        /// </summary>
        protected ConfigInfo iConfig;
        /// <summary>
        /// Requests gathered by PreSchemaConfigChange. The first request for a given component and
        /// name is kept, and later ones with the same key are dropped.
        /// </summary>
        protected Dictionary<Tuple<ConfigComponentName, string>, ComponentRequestWrapper> preConfigRequest;
        /// <summary>
        /// Post-phase component requests. A later request with the same key replaces the earlier
        /// one, which is how subclass entries override the base handlers.
        /// </summary>
        protected Dictionary<Tuple<ConfigComponentName, string>, ComponentRequestWrapper> configRequest;
        /// <summary>
        /// Post-phase property requests keyed by property type and name; the last request added for
        /// a key wins.
        /// </summary>
        protected Dictionary<Tuple<ConfigPropertyType, string>, PropertyRequestWrapper> configPropertyRequest;

        /// <summary>
        /// Runs after the base handlers are queued, so a request added here with the same component
        /// kind and name replaces the base one.
        /// </summary>
        protected abstract void PopulatePostConfig();

        /// <summary>
        /// Runs after the three base properties are queued, so a property with the same type and
        /// name set here replaces the base value.
        /// </summary>
        protected abstract void PopulatePropertiesConfig();

        /// <summary>
        /// Requires a request carrying a configuration snapshot. The three request maps start
        /// empty, so each instance gathers requests for one collection only.
        /// </summary>
        public ContentStoreBaseConfigAttribute(ContentStoreConfigReq configReq)
        {
            // A null request or a request with no iConfig both fail here, before any map is
            // created.
            if (configReq?.iConfig == null)
            {
                throw new CustomException(12706, "Input collection configuration is empty");
            }
            this.iConfig = configReq.iConfig;
            currentRequestInfo = configReq.currentReqInfo;
            preConfigRequest = new Dictionary<Tuple<ConfigComponentName, string>, ComponentRequestWrapper>();
            configRequest = new Dictionary<Tuple<ConfigComponentName, string>, ComponentRequestWrapper>();
            configPropertyRequest = new Dictionary<Tuple<ConfigPropertyType, string>, PropertyRequestWrapper>();
        }

        /// <summary>
        /// Returns every queued pre-phase request as a list. When the config has no
        /// defaultInitParams entry, the list is empty.
        /// </summary>
        public ConfigRequestWrapper PreSchemaConfigChange()
        {
            this.PopulatePreConfig();

            return new ConfigRequestWrapper
            {
                componentRequest = this.preConfigRequest.Values != null ? this.preConfigRequest.Values.ToList() : null
            };
        }

        /// <summary>
        /// Order matters here: base handlers and properties are queued before the subclass hooks,
        /// so overrides from PopulatePostConfig and PopulatePropertiesConfig win when keys collide.
        /// </summary>
        public ConfigRequestWrapper PostSchemaConfigChange()
        {
            this.PopulatePostConfigBase();
            this.PopulatePostConfig();
            this.PopulatePropertiesConfigBase();
            this.PopulatePropertiesConfig();

            return new ConfigRequestWrapper
            {
                componentRequest = this.configRequest.Values != null ? this.configRequest.Values.ToList() : null,
                propertiesRequest = this.configPropertyRequest.Values != null ? this.configPropertyRequest.Values.ToList() : null,
            };
        }

        /// <summary>
        /// By default only the default-search-field update is queued. A null result, meaning there
        /// are no default init params, adds nothing.
        /// </summary>
        protected virtual void PopulatePreConfig()
        {
            ComponentRequestWrapper updateDefaultSearchFieldReq = GetUpdateDefaultSearchFieldReq();

            if (updateDefaultSearchFieldReq != null)
            {
                this.AddToPreConfigRequest(updateDefaultSearchFieldReq);
            }
        }

        /// <summary>
        /// This value is written as df in the shared init params, so subclasses override it to send
        /// unqualified searches to another field.
        /// </summary>
        protected virtual string GetDefaultSearchField()
        {
            return "defaultSearchField";
        }

        /// <summary>
        /// When true, defType=edismax is also written into the shared defaults. The base class
        /// leaves the query parser unchanged.
        /// </summary>
        protected virtual bool ShouldUseEdisMaxParser()
        {
            return false;
        }

        /// <summary>
        /// Edits the defaultInitParams entry of iConfig (df, q.op, optional defType, merged paths)
        /// and wraps it as an INIT_PARAMS request. Returns null when that entry is absent.
        /// </summary>
        protected virtual ComponentRequestWrapper GetUpdateDefaultSearchFieldReq()
        {
            const string methodName = "ConfigAttribute:GetUpdateDefaultSearchFieldReq";
            ComponentRequestWrapper updateReq = null;
            // Only the init-params entry named defaultInitParams is touched; any other init-params
            // entries are left as they are.
            if (iConfig != null && iConfig.initParams != null && iConfig.initParams.ContainsKey("defaultInitParams"))
            {
                // The object is modified in place, so after this call the iConfig snapshot itself
                // holds the new df, q.op and path values.
                BaseComponentObject defaultInitParams = iConfig.initParams["defaultInitParams"];

                if (defaultInitParams.defaultParams == null)
                {
                    defaultInitParams.defaultParams = new Dictionary<string, object>();
                }
                defaultInitParams.defaultParams["df"] = GetDefaultSearchField();
                // With q.op set to AND, a multi-term query matches only documents that contain all
                // of its terms unless the request says otherwise.
                defaultInitParams.defaultParams["q.op"] = "AND";
                if (ShouldUseEdisMaxParser())
                {
                    defaultInitParams.defaultParams["defType"] = "edismax";
                }
                List<string> lstAddOnPaths = this.GetAdditionalPathsForInitParam();
                // Paths are merged only when the entry already has an additionalParams map. A null
                // map, or a subclass returning a null path list, leaves the paths untouched.
                if (lstAddOnPaths != null && defaultInitParams.additionalParams != null)
                {
                    List<string> lstExtPaths = new List<string>();
                    if (defaultInitParams.additionalParams.ContainsKey("path"))
                    {
                        string extPath = (defaultInitParams.additionalParams["path"] ?? string.Empty).ToString();
                        // The stored path value is a comma-separated string. For example,
                        // "/select,/export" splits into two entries.
                        lstExtPaths.AddRange(extPath.Split(",".ToCharArray()));
                    }
                    // Except appends only the add-on paths not already listed and keeps the
                    // existing order. For example, "/select,/export" becomes
                    // "/select,/export,/stream,/cvexport,/atomic,/cvshardsquery".
                    lstExtPaths.AddRange(lstAddOnPaths.Except(lstExtPaths));
                    defaultInitParams.additionalParams["path"] = string.Join(",", lstExtPaths.ToArray());
                }
                // The entry comes from iConfig.initParams, so the existence check finds it and the
                // request is an UPDATE, unless the stored entry is flagged implicit, in which case
                // it becomes an ADD.
                updateReq = this.GetComponentRequestObject(defaultInitParams, ConfigComponentName.INIT_PARAMS);
                LogUtil.getLogger().DebugLvl(methodName, 2, "Updating default search field with {0} and request [{1}]", GetDefaultSearchField(), JsonHelper.SerializeJson(updateReq));
            }
            else
            {
                LogUtil.getLogger().DebugLvl(methodName, 1, "DefaultInitParam doesnt exists, skipping updating default search field");
            }
            return updateReq;
        }

        /// <summary>
        /// These are the paths the shared init params must cover, so their df, q.op and defType
        /// defaults apply to these handlers too.
        /// </summary>
        protected virtual List<string> GetAdditionalPathsForInitParam()
        {
            return new List<string>
            {
                "/export",
                "/stream",
                "/cvexport",
                "/atomic",
                "/cvshardsquery"
        };
        }

        /// <summary>
        /// The first request for a key wins, and later ones with the same component and name are
        /// ignored without a log. Requests with no componentInfo are dropped.
        /// </summary>
        protected void AddToPreConfigRequest(ComponentRequestWrapper configRequest)
        {
            if (configRequest != null && configRequest.componentInfo != null)
            {
                Tuple<ConfigComponentName, string> key = new Tuple<ConfigComponentName, string>(configRequest.configComponent, configRequest.componentInfo.name);
                if (!this.preConfigRequest.ContainsKey(key))
                {
                    this.preConfigRequest.Add(key, configRequest);
                }
            }
        }

        /// <summary>
        /// The last request for a key wins, with a debug log when one is replaced. Null requests,
        /// such as deletes of components that do not exist, are ignored.
        /// </summary>
        protected void AddToConfigRequest(ComponentRequestWrapper configRequest)
        {
            if (configRequest != null && configRequest.componentInfo != null)
            {
                Tuple<ConfigComponentName, string> key = new Tuple<ConfigComponentName, string>(configRequest.configComponent, configRequest.componentInfo.name);
                if (this.configRequest.ContainsKey(key))
                {
                    LogUtil.getLogger().DebugLvl("BaseConfig:AddToConfigRequest", 1, "Current Tuple already exists <[{0}],[{1}]> and will be overwritten", key.Item1, key.Item2);
                }
                this.configRequest[key] = configRequest;
            }
        }

        /// <summary>
        /// Follows the same last-wins rule as AddToConfigRequest, keyed by property type and name
        /// instead of component kind.
        /// </summary>
        protected void AddToConfigPropertyRequest(PropertyRequestWrapper propertyRequest)
        {
            if (propertyRequest != null && propertyRequest.componentInfo != null)
            {
                Tuple<ConfigPropertyType, string> key = new Tuple<ConfigPropertyType, string>(propertyRequest.configPropertyType, propertyRequest.componentInfo.name);
                if (this.configPropertyRequest.ContainsKey(key))
                {
                    LogUtil.getLogger().DebugLvl("BaseConfig:AddToConfigPropertyRequest", 1, "Current Tuple already exists <[{0}],[{1}]>", key.Item1, key.Item2);
                }
                this.configPropertyRequest[key] = propertyRequest;
            }
        }

        /// <summary>
        /// Looks up the component's name in the iConfig map that matches its kind. Found gives
        /// UPDATE and not found gives ADD. With isDelete, found gives DELETE and not found returns
        /// null, so no request is sent.
        /// </summary>
        protected ComponentRequestWrapper GetComponentRequestObject(BaseComponentObject componentObj, ConfigComponentName configComponent, bool isDelete = false, int status = 1)
        {
            ComponentRequestWrapper componentRequest = new ComponentRequestWrapper
            {
                configComponent = configComponent,
                componentInfo = componentObj,
                status = status
            };

            bool doesComponentExists = false;
            // Component kinds without a case here leave doesComponentExists false, so they are
            // always added, or return null when deleting.
            switch (configComponent)
            {
                case ConfigComponentName.INIT_PARAMS:
                    doesComponentExists = this.IsComponentExists(this.iConfig.initParams, componentObj);
                    break;

                case ConfigComponentName.UPDATE_PROCESSOR:
                    doesComponentExists = this.IsComponentExists(this.iConfig.updateProcessor, componentObj);
                    break;

                case ConfigComponentName.REQUEST_HANDLER:
                    doesComponentExists = this.IsComponentExists(this.iConfig.requestHandlers, componentObj);
                    break;

                case ConfigComponentName.SEARCH_COMPONENT:
                    doesComponentExists = this.IsComponentExists(this.iConfig.searchComponents, componentObj);
                    break;

                case ConfigComponentName.TRANSFORMER:
                    doesComponentExists = this.IsComponentExists(this.iConfig.transformer, componentObj);
                    break;

                case ConfigComponentName.QUERY_PARSER:
                    doesComponentExists = this.IsComponentExists(this.iConfig.queryParser, componentObj);
                    break;

            }

            if (isDelete)
            {
                if (doesComponentExists)
                {
                    componentRequest.operationType = ApiOperationType.DELETE;
                }
                else
                { // request need not be added
                    componentRequest = null;
                }

            }
            else
            {
                componentRequest.operationType = doesComponentExists ? ApiOperationType.UPDATE : ApiOperationType.ADD;
            }

            return componentRequest;
        }

        // An init parameter (the component the one-argument callers pass); a status given as a ConfigStatus value.
        protected ComponentRequestWrapper GetComponentRequestObject(BaseComponentObject componentObj)
        {
            return GetComponentRequestObject(componentObj, ConfigComponentName.INIT_PARAMS);
        }

        /// <summary>
        /// This overload casts an unsigned status to int and delegates to the main builder.
        /// </summary>
        protected ComponentRequestWrapper GetComponentRequestObject(BaseComponentObject componentObj, ConfigComponentName configComponent, bool isDelete, uint status)
        {
            return GetComponentRequestObject(componentObj, configComponent, isDelete, (int)status);
        }

        /// <summary>
        /// Unlike components, properties are not checked against iConfig. The operation is ADD
        /// unless isDelete is set, so an existing property is also sent as ADD.
        /// </summary>
        protected PropertyRequestWrapper GetPropertyRequestObject(BasePropertyObject propertyObj, ConfigPropertyType propertyType, bool isDelete = false, int status = 1)
        {
            var propertyRequest = new PropertyRequestWrapper
            {
                configPropertyType = propertyType,
                componentInfo = propertyObj,
                operationType = isDelete ? ApiOperationType.DELETE : ApiOperationType.ADD,
                status = status
            };

            return propertyRequest;
        }

        /// <summary>
        /// Shorthand for a non-delete root property with a status of 1.
        /// </summary>
        protected PropertyRequestWrapper GetPropertyRequestObject(BasePropertyObject propertyObj)
        {
            return GetPropertyRequestObject(propertyObj, ConfigPropertyType.ROOT_PROPERTY);
        }

        /// <summary>
        /// Queues the four handlers every schema type gets. Each becomes ADD or UPDATE depending on
        /// whether iConfig already holds a non-implicit handler with that name.
        /// </summary>
        private void PopulatePostConfigBase()
        {
            this.AddToConfigRequest(this.GetComponentRequestObject(BaseRequestHandler.GetDataCubeShardHandler(), ConfigComponentName.REQUEST_HANDLER));
            this.AddToConfigRequest(this.GetComponentRequestObject(BaseRequestHandler.GetExportHandler(), ConfigComponentName.REQUEST_HANDLER));
            this.AddToConfigRequest(this.GetComponentRequestObject(BaseRequestHandler.GetAtomicHandler(), ConfigComponentName.REQUEST_HANDLER));
            this.AddToConfigRequest(this.GetComponentRequestObject(BaseRequestHandler.GetSolrCloudIndexBackupHandler(), ConfigComponentName.REQUEST_HANDLER));
        }

        /// <summary>
        /// Solr's autoCommit and autoSoftCommit maxTime are in milliseconds, so these ask for a
        /// hard commit within 30 s and a soft commit within 5 s. The directory factory is sent as a
        /// user property, not a root property.
        /// </summary>
        private void PopulatePropertiesConfigBase()
        {
            this.AddToConfigPropertyRequest(this.GetPropertyRequestObject(GetBasePropertyObject("updateHandler.autoCommit.maxTime", "30000"), ConfigPropertyType.ROOT_PROPERTY));
            this.AddToConfigPropertyRequest(this.GetPropertyRequestObject(GetBasePropertyObject("updateHandler.autoSoftCommit.maxTime", "5000"), ConfigPropertyType.ROOT_PROPERTY));
            this.AddToConfigPropertyRequest(this.GetPropertyRequestObject(GetBasePropertyObject("solr.directoryFactory", "solr.SimpleFSDirectoryFactory"), ConfigPropertyType.USER_PROPERTY));
        }

        /// <summary>
        /// A component counts as existing only when its name is a key in the map and the stored
        /// entry is not flagged implicit with the value true, compared case-insensitively. A null
        /// map or an implicit entry gives false.
        /// </summary>
        private bool IsComponentExists(Dictionary<string, BaseComponentObject> solrComponentMap, BaseComponentObject inputComponentReq)
        {
            bool result = false;
            if (solrComponentMap != null && solrComponentMap.ContainsKey(inputComponentReq.name))
            {
                result = true;
                BaseComponentObject currReq = solrComponentMap[inputComponentReq.name];
                if (currReq.additionalParams != null && currReq.additionalParams.ContainsKey("implicit")
                    && Boolean.TrueString.Equals(currReq.additionalParams["implicit"].ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Sets or overwrites the key. A name that is already present gets the new value rather
        /// than an error.
        /// </summary>
        public static void AddToDictionary(IDictionary<string, object> refInput, string name, object value)
        {
            refInput[name] = value;
        }

        /// <summary>
        /// Wraps a name and value into a property object. The value is stored exactly as given,
        /// with no validation.
        /// </summary>
        public static BasePropertyObject GetBasePropertyObject(string name, string value)
        {
            BasePropertyObject basePropertyObject = new BasePropertyObject
            {
                name = name,
                value = value
            };

            return basePropertyObject;
        }

        #region Base Update Processor

        public struct BaseUpdateProcessorNames
        {
            public const string CVPATHTOKENIZER = "CvPathTokenizer";
            public const string UPDATEPROCESSOR = "CvUpdateProcessor";
        }

        public class BaseUpdateProcessor
        {
            /// <summary>
            /// Returns only a name and an empty params map, so it carries no class or settings of
            /// its own.
            /// </summary>
            public static BaseComponentObject GetPathTokenizer()
            {
                BaseComponentObject baseComponentObject = new BaseComponentObject
                {
                    name = BaseUpdateProcessorNames.CVPATHTOKENIZER,
                    additionalParams = new Dictionary<string, object>()
                };

                return baseComponentObject;
            }

            public static BaseComponentObject GetUpdateProcessor()
            {
                BaseComponentObject baseComponentObject = new BaseComponentObject
                {
                    name = BaseUpdateProcessorNames.UPDATEPROCESSOR,
                    additionalParams = new Dictionary<string, object>()
                };
                AddToDictionary(baseComponentObject.additionalParams, "class", "com.pelvevel.app.update.CvUpdateProcessorFactory");
                // true.ToString() gives "True"; lowercasing stores the string "true".
                AddToDictionary(baseComponentObject.additionalParams, "enabled", true.ToString().ToLower());

                return baseComponentObject;
            }
        }

        #endregion

        #region Base Request Handlers

        public struct BaseRequestHandlerNames
        {
            public const string CVSHARDS_QUERY = "/cvshardsquery";
            public const string CVEXPORT = "/export";
            public const string ATOMIC = "/atomic";
            public const string GET_INDEXFILES = "/getIndexFiles";
        }

        public class BaseRequestHandler
        {
            /// <summary>
            /// Its df is the literal "defaultSearchField", not GetDefaultSearchField(). As a static
            /// builder it has no instance to ask, so subclass overrides do not reach it.
            /// </summary>
            public static BaseComponentObject GetDataCubeShardHandler()
            {
                BaseComponentObject cvShardHandlerReqObject = new BaseComponentObject
                {
                    name = BaseRequestHandlerNames.CVSHARDS_QUERY,
                    additionalParams = new Dictionary<string, object>(),
                    defaultParams = new Dictionary<string, object>(),
                    invariantsParams = new Dictionary<string, object>()
                };
                AddToDictionary(cvShardHandlerReqObject.additionalParams, "class", "com.pelvevel.solr.handler.CvShardSearchHandler");
                AddToDictionary(cvShardHandlerReqObject.defaultParams, "df", "defaultSearchField");
                // Rows is stored as the string "10", the default page size when a request does not
                // set one.
                AddToDictionary(cvShardHandlerReqObject.defaultParams, "rows", "10");
                return cvShardHandlerReqObject;
            }

            public static BaseComponentObject GetExportHandler()
            {
                BaseComponentObject cvShardHandlerReqObject = new BaseComponentObject
                {
                    name = BaseRequestHandlerNames.CVEXPORT,
                    additionalParams = new Dictionary<string, object>(),
                    defaultParams = new Dictionary<string, object>(),
                    invariantsParams = new Dictionary<string, object>()
                };
                AddToDictionary(cvShardHandlerReqObject.additionalParams, "class", "org.apache.solr.handler.CvExportHandler");
                AddToDictionary(cvShardHandlerReqObject.additionalParams, "useParams", "_EXPORT");
                AddToDictionary(cvShardHandlerReqObject.additionalParams, "components", new string[] { "query" });
                AddToDictionary(cvShardHandlerReqObject.defaultParams, "wt", "json");
                // In Solr, invariant params cannot be overridden by a request, so every export
                // request uses this rank query and stays on the local core because distrib is
                // false.
                AddToDictionary(cvShardHandlerReqObject.invariantsParams, "rq", "{!xport}");
                AddToDictionary(cvShardHandlerReqObject.invariantsParams, "distrib", false);

                return cvShardHandlerReqObject;
            }

            public static BaseComponentObject GetAtomicHandler()
            {
                BaseComponentObject cvAtomicHandlerReqObject = new BaseComponentObject
                {
                    name = BaseRequestHandlerNames.ATOMIC,
                    additionalParams = new Dictionary<string, object>(),
                    defaultParams = new Dictionary<string, object>()
                };
                AddToDictionary(cvAtomicHandlerReqObject.additionalParams, "class", "com.pelvevel.solr.handler.cloud.CvAtomicUpdateRequestHandler");
                return cvAtomicHandlerReqObject;
            }

            /// <summary>
            /// Builds the /getIndexFiles handler, which has only a class and an empty defaults map.
            /// </summary>
            public static BaseComponentObject GetSolrCloudIndexBackupHandler()
            {
                BaseComponentObject cvSolrCloudIndexBackupHandlerObj = new BaseComponentObject
                {
                    name = BaseRequestHandlerNames.GET_INDEXFILES,
                    additionalParams = new Dictionary<string, object>(),
                    defaultParams = new Dictionary<string, object>()
                };
                AddToDictionary(cvSolrCloudIndexBackupHandlerObj.additionalParams, "class", "org.apache.solr.handler.CvSolrCloudBackupRestoreHandler");
                return cvSolrCloudIndexBackupHandlerObj;
            }
        }

        #endregion

        public struct BaseInitParamsNames
        {
            public const string UPDATE_PROCESSOR_PARAMS = "UpdateProcessorParams";
        }

        public class BaseInitParams
        {

            /// <summary>
            /// Builds an init-params entry that applies the given processor setting to /update and
            /// every path below it, and to /atomic. The processors argument is stored as given.
            /// </summary>
            public static BaseComponentObject GetProcessorUpdateParam(string processors)
            {
                BaseComponentObject baseComponentObject = new BaseComponentObject
                {
                    name = BaseInitParamsNames.UPDATE_PROCESSOR_PARAMS,
                    additionalParams = new Dictionary<string, object>(),
                    defaultParams = new Dictionary<string, object>()
                };
                AddToDictionary(baseComponentObject.additionalParams, "path", string.Join(",", new string[] { string.Format("{0}/**", "/update"), BaseRequestHandlerNames.ATOMIC })); // /update/** & /atomic
                AddToDictionary(baseComponentObject.defaultParams, "processor", processors);
                return baseComponentObject;
            }
        }
    }
}
