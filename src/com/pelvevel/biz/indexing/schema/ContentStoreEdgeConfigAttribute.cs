/*
 * Builds the Solr config of an edge drive collection. PopulatePostConfig registers a quota search
 * component with init params that run it on /select and /query, six update processors, a
 * transaction handler and a reload-cache handler, and init params that make the update paths run
 * the edge chain without the version step; PopulatePropertiesConfig sets commit intervals. Each
 * component comes from a static builder in the nested classes, which starts from NewComponent with
 * its class name and adds its own params. Chains are comma-joined names from UpdateProcessorNames,
 * the same constants the builders register under.
 */
using System;
using System.Collections.Generic;
using com.pelvevel.biz.indexing.role;
using CVInfoRetrievalService.DataContract;

namespace com.pelvevel.biz.indexing.schema
{
    // Config of edge drive collections, and the edge components other file collections reuse: the file/folder, unique id, URL, ticks and de-duplication processors, the transaction handler and the quota search component.
    public class ContentStoreEdgeConfigAttribute : ContentStoreBaseConfigAttribute
    {
        public const string TYPE_NAME = "ContentStoreEdgeConfig";

        public ContentStoreEdgeConfigAttribute(ContentStoreConfigReq iConfig) : base(iConfig)
        {
        }

        /// <summary>
        /// Reports TYPE_NAME as the name of this config.
        /// </summary>
        protected override string GetTypeName()
        {
            return TYPE_NAME;
        }

        /// <summary>
        /// Components come first and the update init params last; the quota init params and the
        /// update chain both point at components by name rather than by object.
        /// </summary>
        protected override void PopulatePostConfig()
        {
            // Registered together with the init params that list quota as a last component of the
            // search handlers.
            AddToConfigRequest(GetComponentRequestObject(SearchComponent.GetQuotaComponent(), ConfigComponentName.SEARCH_COMPONENT));
            AddToConfigRequest(GetComponentRequestObject(InitParams.GetQuotaParam(), ConfigComponentName.INIT_PARAMS));
            AddToConfigRequest(GetComponentRequestObject(UpdateProcessor.GetCVFileFolder(), ConfigComponentName.UPDATE_PROCESSOR));
            AddToConfigRequest(GetComponentRequestObject(UpdateProcessor.GetCVFSUniqueId(), ConfigComponentName.UPDATE_PROCESSOR));
            AddToConfigRequest(GetComponentRequestObject(UpdateProcessor.GetCVUrl(), ConfigComponentName.UPDATE_PROCESSOR));
            // Ticks is the field the ticks processor compares, the same name the prune handler
            // below pins as its ticksField.
            AddToConfigRequest(GetComponentRequestObject(UpdateProcessor.GetCVTicks("Ticks"), ConfigComponentName.UPDATE_PROCESSOR));
            AddToConfigRequest(GetComponentRequestObject(UpdateProcessor.GetCvDeDupRequest(), ConfigComponentName.UPDATE_PROCESSOR));
            // Registered for the transaction handler's chain, which ends with it; the default
            // update chain set below leaves it out.
            AddToConfigRequest(GetComponentRequestObject(UpdateProcessor.GetNoOpDistributingUpdate(), ConfigComponentName.UPDATE_PROCESSOR));
            // Its own chain is a default param set inside GetCvTransactionRequestHandler, not the
            // one passed to the update init params below.
            AddToConfigRequest(GetComponentRequestObject(RequestHandler.GetCvTransactionRequestHandler(), ConfigComponentName.REQUEST_HANDLER));
            AddToConfigRequest(GetComponentRequestObject(RequestHandler.GetReloadCache(), ConfigComponentName.REQUEST_HANDLER));
            // Default update requests run cvfilefolder, cvfsuniqueid, cvurl, cvticks and cvdedup
            // in that order, without the version writer.
            AddToConfigRequest(GetComponentRequestObject(InitParams.GetUpdateHandlerParam(InitParamsNames.DEFAULT_UPDATE, ProcessorChainUtil.GetEdgeChainWithoutVersion()), ConfigComponentName.INIT_PARAMS));
        }

        // Hard commits every 10 minutes, soft commits every second, as for edge versions.
        protected override void PopulatePropertiesConfig()
        {
            // Solr reads these maxTime values as milliseconds, hence 600000 and 1000.
            AddToConfigPropertyRequest(GetPropertyRequestObject(GetBasePropertyObject("updateHandler.autoCommit.maxTime", "600000"), ConfigPropertyType.ROOT_PROPERTY));
            AddToConfigPropertyRequest(GetPropertyRequestObject(GetBasePropertyObject("updateHandler.autoSoftCommit.maxTime", "1000"), ConfigPropertyType.ROOT_PROPERTY));
        }

        /// <summary>
        /// Every component starts with three empty param maps and its implementing class under the
        /// key class in additionalParams, to which callers add their own params.
        /// </summary>
        private static BaseComponentObject NewComponent(string name, string className)
        {
            BaseComponentObject component = new BaseComponentObject
            {
                name = name,
                additionalParams = new Dictionary<string, object>(),
                defaultParams = new Dictionary<string, object>(),
                invariantsParams = new Dictionary<string, object>()
            };
            AddToDictionary(component.additionalParams, "class", className);
            return component;
        }

        /// <summary>
        /// Names the processors are registered under; ProcessorChainUtil builds its chain strings
        /// from these same constants, so renaming one changes both places.
        /// </summary>
        public struct UpdateProcessorNames
        {
            public const string CVFILEFOLDER = "cvfilefolder";
            public const string CVFSUNIQUEID = "cvfsuniqueid";
            public const string CVURL = "cvurl";
            public const string CVTICKS = "cvticks";
            public const string CVDEDUP = "cvdedup";
            public const string CVTRANSACTIONUPDATEREQUEST = "cvtransactionupdaterequest";
            public const string NOOPDISTRIBUTINGUPDATE = "noopdistributingupdate";
        }

        /// <summary>
        /// Each method returns a new object, so params added to one component never reach another.
        /// </summary>
        public class UpdateProcessor
        {
            // Fills the file and folder fields from the item path.
            public static BaseComponentObject GetCVFileFolder()
            {
                return NewComponent(UpdateProcessorNames.CVFILEFOLDER, "com.pelvevel.solr.update.processor.CvFileFolderUpdateProcessorFactory");
            }

            // Gives each file-system item its unique id.
            public static BaseComponentObject GetCVFSUniqueId()
            {
                return NewComponent(UpdateProcessorNames.CVFSUNIQUEID, "com.pelvevel.solr.update.processor.CvFSUniqueIdUpdateProcessorFactory");
            }

            public static BaseComponentObject GetCVUrl()
            {
                return NewComponent(UpdateProcessorNames.CVURL, "com.pelvevel.solr.update.processor.CvUrlUpdateProcessorFactory");
            }

            // Keeps only the newest document by the given ticks field.
            public static BaseComponentObject GetCVTicks(string ticksField)
            {
                BaseComponentObject processor = NewComponent(UpdateProcessorNames.CVTICKS, "com.pelvevel.solr.update.processor.CvTicksUpdateProcessorFactory");
                // Goes into additionalParams beside the class, so the field is part of the
                // processor's own definition.
                AddToDictionary(processor.additionalParams, "field", ticksField);
                return processor;
            }

            /// <summary>
            /// Placed last in the edge chain without version, after the ticks processor.
            /// </summary>
            public static BaseComponentObject GetCvDeDupRequest()
            {
                return NewComponent(UpdateProcessorNames.CVDEDUP, "com.pelvevel.solr.update.processor.CvDeDupUpdateRequestProcessorFactory");
            }

            // Stops the update chain from distributing documents itself, for handlers that route them.
            public static BaseComponentObject GetNoOpDistributingUpdate()
            {
                // A stock Solr factory, unlike the other five processors here, which are custom
                // classes.
                return NewComponent(UpdateProcessorNames.NOOPDISTRIBUTINGUPDATE, "solr.NoOpDistributingUpdateProcessorFactory");
            }
        }

        public class ProcessorChainUtil
        {
            /// <summary>
            /// The order of the names is the order the processors run in, giving
            /// cvfilefolder,cvfsuniqueid,cvurl,cvticks,cvdedup.
            /// </summary>
            public static string GetEdgeChainWithoutVersion()
            {
                return string.Join(",", new[] { UpdateProcessorNames.CVFILEFOLDER, UpdateProcessorNames.CVFSUNIQUEID, UpdateProcessorNames.CVURL,
                    UpdateProcessorNames.CVTICKS, UpdateProcessorNames.CVDEDUP });
            }

            // The edge chain followed by the processor that writes versions.
            public static string GetEdgeChain()
            {
                // Appends one name to the five, giving a six-name list that ends in
                // cvtransactionupdaterequest.
                return string.Join(",", GetEdgeChainWithoutVersion(), UpdateProcessorNames.CVTRANSACTIONUPDATEREQUEST);
            }

            // The transaction handler routes documents itself, so its chain ends without distributing them.
            public static string GetTransactionChain()
            {
                // Gives seven names, the last noopdistributingupdate.
                return string.Join(",", GetEdgeChain(), UpdateProcessorNames.NOOPDISTRIBUTINGUPDATE);
            }
        }

        public struct RequestHandlerNames
        {
            /// <summary>
            /// These paths double as the handler component names.
            /// </summary>
            public const string CVTRANSACTION = "/transaction";
            public const string RELOADCACHE = "/reloadcache";
        }

        public class RequestHandler
        {
            public static BaseComponentObject GetCvTransactionRequestHandler()
            {
                // cvUpdateHandler is pinned to /update as an invariant, which a request cannot
                // override, while the processor chain is only a default a request may replace.
                BaseComponentObject handler = NewComponent(RequestHandlerNames.CVTRANSACTION, "com.pelvevel.solr.handler.cloud.CvTransactionRequestHandler");
                AddToDictionary(handler.invariantsParams, "cvUpdateHandler", "/update");
                // Uses the seven-name transaction chain, not the five-name chain the update paths
                // get.
                AddToDictionary(handler.defaultParams, "processor", ProcessorChainUtil.GetTransactionChain());
                return handler;
            }

            public static BaseComponentObject GetReloadCache()
            {
                return NewComponent(RequestHandlerNames.RELOADCACHE, "com.pelvevel.solr.handler.CvReloadCacheRequestHandler");
            }

            // Prunes items of the latest collection whose newest version, in the version collection, is deleted.
            public static BaseComponentObject GetCvLatestCorePruneRequestHandler(string handlerPath, string versionCollection)
            {
                // handlerPath serves as both the component name and the path, so each caller picks
                // where the prune handler is mounted.
                BaseComponentObject handler = NewComponent(handlerPath, "com.pelvevel.solr.handler.cloud.CvLatestCorePruneRequestHandler");
                AddToDictionary(handler.invariantsParams, "ticksField", "Ticks");
                // Only the source id field is a default that a request may override; ticks field,
                // destination collection and destination id field are invariants.
                AddToDictionary(handler.defaultParams, "sourceIdField", "contentid");
                // The version collection's name comes from the caller, so one builder serves any
                // pair of latest and version collections.
                AddToDictionary(handler.invariantsParams, "dest", versionCollection);
                AddToDictionary(handler.invariantsParams, "destIdField", "CVTurboGUIDKey");
                return handler;
            }
        }

        /// <summary>
        /// Names of the init params blocks; DEFAULT_UPDATE is the one PopulatePostConfig passes for
        /// the update paths.
        /// </summary>
        public struct InitParamsNames
        {
            public const string QUOTA = "quotaParams";
            public const string DEFAULT_UPDATE = "UpdateParams";
        }

        public class SearchComponentNames
        {
            public const string QUOTA = "quota";
        }

        public class SearchComponent
        {
            // Limits what a search returns to the quota of the caller.
            public static BaseComponentObject GetQuotaComponent()
            {
                // Registered under quota, the name GetQuotaParam lists in last-components.
                return NewComponent(SearchComponentNames.QUOTA, "com.pelvevel.solr.handler.component.CvQuotaSearchComponent");
            }
        }

        public class InitParams
        {
            // Runs the quota component last on the search handlers.
            public static BaseComponentObject GetQuotaParam()
            {
                // Only additionalParams is set here; unlike NewComponent's output it carries no
                // class.
                BaseComponentObject param = new BaseComponentObject { name = InitParamsNames.QUOTA, additionalParams = new Dictionary<string, object>() };
                // path is one comma-joined string, /select,/query, while last-components is an
                // array holding the single name quota.
                AddToDictionary(param.additionalParams, "path", string.Join(",", new[] { "/select", "/query" }));
                AddToDictionary(param.additionalParams, "last-components", new[] { SearchComponentNames.QUOTA });
                return param;
            }

            // Makes the update handlers run the given processor chain.
            public static BaseComponentObject GetUpdateHandlerParam(string name, string processorChain)
            {
                // The name comes from the caller, so PopulatePostConfig chooses which init params
                // block this fills.
                BaseComponentObject param = new BaseComponentObject { name = name, additionalParams = new Dictionary<string, object>(), defaultParams = new Dictionary<string, object>() };
                // The double wildcard covers /update and every path nested beneath it.
                AddToDictionary(param.additionalParams, "path", "/update/**");
                // Set as a default, so a request that names its own processor param runs that
                // chain instead.
                AddToDictionary(param.defaultParams, "processor", processorChain);
                return param;
            }
        }
    }
}
