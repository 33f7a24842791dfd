/*
 * Builds the Solr config request for an NFS version collection and supplies pieces that other NFS
 * configs reuse. The constructor derives the latest and extent names from the core name, mirroring
 * the extent config with the roles swapped. PopulatePostConfig registers components and takes the
 * reload-cache and transaction handlers from the nested RequestHandler. Those handlers set their
 * processor params to comma-joined chains from ProcessorChainUtil. The extent config also calls
 * GetNfsVersionChain, so editing that chain changes both collections.
 */
using CVInfoRetrievalService.DataContract;
using DM2WebLib.Utils;
using com.pelvevel.biz.indexing.datacontract;
using com.pelvevel.biz.indexing.role;
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.pelvevel.biz.indexing.schema
{
    public class ContentStoreNFSVersionConfigAttribute : ContentStoreBaseConfigAttribute
    {
        /// <summary>
        /// None of these names is null after construction, but only versionColName is read later.
        /// </summary>
        private String latestColName;

        private String versionColName;

        private String extentColName;

        public const string TYPE_NAME = "ContentStoreNFSVersionConfig";

        public ContentStoreNFSVersionConfigAttribute(ContentStoreConfigReq iConfig) : base(iConfig)
        {
            // The request's core name is taken as the version collection name. A null request or a
            // null link leaves it null until the fallback below sets the bare version prefix.
            this.versionColName = iConfig == null ? null : iConfig.currentReqInfo?.dsInfo?.actualCoreName;
            // Latest and extent names are derived only when the core name starts with the version
            // prefix. Otherwise they fall back to their bare prefixes, and the core name is kept
            // unchanged.
            if (!String.IsNullOrWhiteSpace(versionColName) && versionColName.StartsWith(ContentStoreBaseConfigAttribute.NFS_IDX_VERSION_PREFIX))
            {
                this.latestColName = StringUtil.ReplaceFirstOccurance(versionColName, ContentStoreBaseConfigAttribute.NFS_IDX_VERSION_PREFIX, ContentStoreBaseConfigAttribute.NFS_IDX_LATEST_PREFIX);
                this.extentColName = StringUtil.ReplaceFirstOccurance(versionColName, ContentStoreBaseConfigAttribute.NFS_IDX_VERSION_PREFIX, ContentStoreBaseConfigAttribute.NFS_IDX_EXTENT_PREFIX);
            }
            // After these fallbacks all three names are non-null, so the transaction-update
            // processor never receives null.
            this.latestColName = this.latestColName ?? ContentStoreBaseConfigAttribute.NFS_IDX_LATEST_PREFIX;
            this.versionColName = this.versionColName ?? ContentStoreBaseConfigAttribute.NFS_IDX_VERSION_PREFIX;
            this.extentColName = this.extentColName ?? ContentStoreBaseConfigAttribute.NFS_IDX_EXTENT_PREFIX;
        }

        protected override string GetTypeName()
        {
            return TYPE_NAME;
        }

        /// <summary>
        /// Follows the extent config's sequence up to the no-op distributor but adds no prune
        /// handler. The reload-cache and transaction handlers come from this class's
        /// RequestHandler, and components are passed to AddToConfigRequest in the order written.
        /// </summary>
        protected override void PopulatePostConfig()
        {
            // Add SearchQuota
            this.AddToConfigRequest(GetComponentRequestObject(ContentStoreEdgeConfigAttribute.SearchComponent.GetQuotaComponent(), ConfigComponentName.SearchComponent));
            // Add initparams
            this.AddToConfigRequest(GetComponentRequestObject(ContentStoreEdgeConfigAttribute.InitParams.GetQuotaParam(), ConfigComponentName.InitParam));
            // Add Processor Chain based update processor
            this.AddToConfigRequest(GetComponentRequestObject(ContentStoreBaseConfigAttribute.BaseInitParams.GetProcessorUpdateParam(ContentStoreNFSVersionConfigAttribute.ProcessorChainUtil.GetNfsVersionChain()), ConfigComponentName.InitParam));            
            // Add cvfilefolder processor
            this.AddToConfigRequest(GetComponentRequestObject(ContentStoreEdgeConfigAttribute.UpdateProcessor.GetCVFileFolder(), ConfigComponentName.UpdateProcessor));
            // Add Unique ID Processor
            this.AddToConfigRequest(GetComponentRequestObject(ContentStoreEdgeConfigAttribute.UpdateProcessor.GetCVFSUniqueId(), ConfigComponentName.UpdateProcessor));            
            // Add cvurl processor --CVURLScheme
            this.AddToConfigRequest(GetComponentRequestObject(ContentStoreNFSLatestConfigAttribute.UpdateProcessor.GetCVUrl(), ConfigComponentName.UpdateProcessor));
            // Add cvticks processor
            this.AddToConfigRequest(GetComponentRequestObject(ContentStoreEdgeConfigAttribute.UpdateProcessor.GetCVTicks("Ticks"), ConfigComponentName.UpdateProcessor));
            // Add cvdeduprequest
            this.AddToConfigRequest(GetComponentRequestObject(ContentStoreEdgeConfigAttribute.UpdateProcessor.GetCvDeDupRequest(), ConfigComponentName.UpdateProcessor));
            // Add cvtransactionupdate
            this.AddToConfigRequest(GetComponentRequestObject(ContentStoreNFSLatestConfigAttribute.UpdateProcessor.GetCVTransationUpdateRequest(this.versionColName), ConfigComponentName.UpdateProcessor));            
            // NoOpDistributingProcessor
            this.AddToConfigRequest(GetComponentRequestObject(ContentStoreEdgeConfigAttribute.UpdateProcessor.GetNoOpDistributingUpdate(), ConfigComponentName.UpdateProcessor));
            // Add cache reload request
            this.AddToConfigRequest(GetComponentRequestObject(ContentStoreNFSVersionConfigAttribute.RequestHandler.GetReloadCache(), ConfigComponentName.RequestHandler));
            //Add CV Transaction handling
            this.AddToConfigRequest(GetComponentRequestObject(ContentStoreNFSVersionConfigAttribute.RequestHandler.GetCvTransactionRequestHandler(), ConfigComponentName.RequestHandler));
        }

        /// <summary>
        /// Same values as the extent config: hard commit after 600000 ms, soft commit after 1000
        /// ms, and the NRT caching directory factory.
        /// </summary>
        protected override void PopulatePropertiesConfig()
        {
            this.AddToConfigPropertyRequest(GetPropertyRequestObject(ContentStoreBaseConfigAttribute.GetBasePropertyObject("updateHandler.autoCommit.maxTime", "600000"), ConfigPropertyType.ConfigProperty));
            this.AddToConfigPropertyRequest(GetPropertyRequestObject(ContentStoreBaseConfigAttribute.GetBasePropertyObject("updateHandler.autoSoftCommit.maxTime", "1000"), ConfigPropertyType.ConfigProperty));
            this.AddToConfigPropertyRequest(GetPropertyRequestObject(ContentStoreBaseConfigAttribute.GetBasePropertyObject("solr.directoryFactory", "solr.NRTCachingDirectoryFactory"), ConfigPropertyType.DirectFactoryProperty));
        }

        /// <summary>
        /// Each static factory here returns a new object with fresh dictionaries, so callers can
        /// modify the result without affecting later calls.
        /// </summary>
        public class RequestHandler
        {
            /// <summary>
            /// Builds the handler named by the path separator followed by RELOAD_CACHE.
            /// </summary>
            public static BaseComponentObject GetReloadCache()
            {
                BaseComponentObject cacheInCV = new BaseComponentObject
                {
                    name = ContentStoreBaseConfigAttribute.PATH_SEPERATOR + ContentStoreBaseConfigAttribute.RequestHandlerNames.RELOAD_CACHE,
                    additionalParams = new Dictionary<string, object>(),
                    defaultParams = new Dictionary<string, object>(),
                    invariantsParams = new Dictionary<string, object>()
                };
                // The class value names Solr's ReloadCacheRequestHandler, which is a nested Java
                // class inside FileFloatSource; that is why the name contains a dollar sign.
                ContentStoreBaseConfigAttribute.AddToDictionary(cacheInCV.additionalParams, ContentStoreBaseConfigAttribute.CLASS_PARAM_NAME, "org.apache.solr.search.function.FileFloatSource$ReloadCacheRequestHandler");
                // The version chain is placed in the invariants, which a Solr request cannot
                // override.
                ContentStoreBaseConfigAttribute.AddToDictionary(cacheInCV.invariantsParams, ContentStoreBaseConfigAttribute.PROCESSOR_PARAM_NAME, ContentStoreNFSVersionConfigAttribute.ProcessorChainUtil.GetNfsVersionChain());
                return cacheInCV;
            }

            /// <summary>
            /// Builds the handler named by the path separator followed by CV_TRANSACTION.
            /// </summary>
            public static BaseComponentObject GetCvTransactionRequestHandler()
            {
                BaseComponentObject cvTransactionReqHandler = new BaseComponentObject
                {
                    name = ContentStoreBaseConfigAttribute.PATH_SEPERATOR + ContentStoreBaseConfigAttribute.RequestHandlerNames.CV_TRANSACTION,
                    additionalParams = new Dictionary<string, object>(),
                    defaultParams = new Dictionary<string, object>(),
                    invariantsParams = new Dictionary<string, object>()
                };
                ContentStoreBaseConfigAttribute.AddToDictionary(cvTransactionReqHandler.additionalParams, ContentStoreBaseConfigAttribute.CLASS_PARAM_NAME, "com.pelvevel.solr.handler.cloud.CvTransactionRequestHandler");
                // Invariant that points this handler at the atomic handler's path, built with the
                // same separator prefix as the handler's own name.
                ContentStoreBaseConfigAttribute.AddToDictionary(cvTransactionReqHandler.invariantsParams, ContentStoreBaseConfigAttribute.CVUPDATEHANDLER_PARAM_NAME, ContentStoreBaseConfigAttribute.PATH_SEPERATOR + ContentStoreBaseConfigAttribute.RequestHandlerNames.ATOMICHANDLER);
                // Unlike in the reload-cache handler, the chain here is only a default, so a
                // request can replace it. It is the transaction chain, which ends with
                // cvtransactionupdaterequest.
                ContentStoreBaseConfigAttribute.AddToDictionary(cvTransactionReqHandler.defaultParams, ContentStoreBaseConfigAttribute.PROCESSOR_PARAM_NAME, ContentStoreNFSVersionConfigAttribute.ProcessorChainUtil.GetNfsVersionTransactionChain());
                return cvTransactionReqHandler;
            }
        }

        /// <summary>
        /// Both chains list processor names in a fixed order, which differs from the order in which
        /// PopulatePostConfig registers those processors.
        /// </summary>
        public class ProcessorChainUtil
        {
            /// <summary>
            /// Returns
            /// "cvfsuniqueid,cvurl,cvfilefolder,cvticks,cvdeduprequest,cvtransactionupdaterequest".
            /// </summary>
            public static string GetNfsVersionTransactionChain()
            {
                return string.Join(",", new string[] { "cvfsuniqueid", "cvurl", "cvfilefolder", "cvticks", "cvdeduprequest", "cvtransactionupdaterequest" });
            }

            /// <summary>
            /// Returns the transaction chain without its last entry:
            /// "cvfsuniqueid,cvurl,cvfilefolder,cvticks,cvdeduprequest".
            /// </summary>
            public static string GetNfsVersionChain()
            {
                return string.Join(",", new string[] { "cvfsuniqueid", "cvurl", "cvfilefolder", "cvticks", "cvdeduprequest" });
            }
        }
        
    }
}
