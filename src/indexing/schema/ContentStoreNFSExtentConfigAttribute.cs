/*
 * Builds the Solr config request for an NFS extent collection. The constructor derives three
 * collection names from the core name in the request. PopulatePostConfig later passes the version
 * and extent names into the transaction-update processor and the prune handler. Component
 * factories come from the Edge, NFS version and NFS latest config classes, so editing them also
 * changes this config. PopulatePropertiesConfig sets commit timings and the directory factory.
 */
using CVInfoRetrievalService.DataContract;
using DM2WebLib.Utils;
using com.pelvevel.biz.indexing.datacontract;
using com.pelvevel.biz.indexing.role;
using System;

namespace com.pelvevel.biz.indexing.schema
{
    public class ContentStoreNFSExtentConfigAttribute : ContentStoreBaseConfigAttribute
    {
        /// <summary>
        /// The three collection names are set in the constructor, and none is null once it
        /// finishes.
        /// </summary>
        private String latestColName;

        private String versionColName;

        private String extentColName;

        public const string TYPE_NAME = "ContentStoreNFSExtentConfigAttribute";

        public ContentStoreNFSExtentConfigAttribute(ContentStoreConfigReq iConfig) : base(iConfig)
        {
            // A null request, or a null link anywhere in the chain, leaves the name null; the
            // fallbacks below then turn it into the bare extent prefix.
            this.extentColName = iConfig == null ? null : iConfig.currentReqInfo?.dsInfo?.actualCoreName;
            // Names are derived only from a core name that begins with the extent prefix. For
            // example, a core name without that prefix is kept as the extent name, while the
            // version and latest names fall back to their bare prefixes.
            if (!String.IsNullOrWhiteSpace(extentColName) && extentColName.StartsWith(ContentStoreBaseConfigAttribute.NFS_IDX_EXTENT_PREFIX))
            {
                // Both sibling names are built by ReplaceFirstOccurance from the core name,
                // passing the extent prefix and the target prefix.
                this.versionColName = StringUtil.ReplaceFirstOccurance(extentColName, ContentStoreBaseConfigAttribute.NFS_IDX_EXTENT_PREFIX, ContentStoreBaseConfigAttribute.NFS_IDX_VERSION_PREFIX);
                this.latestColName = StringUtil.ReplaceFirstOccurance(extentColName, ContentStoreBaseConfigAttribute.NFS_IDX_EXTENT_PREFIX, ContentStoreBaseConfigAttribute.NFS_IDX_LATEST_PREFIX);
            }
            // These fallbacks keep every name non-null. A whitespace-only core name is not null,
            // so it is kept as the extent name.
            this.latestColName = this.latestColName ?? ContentStoreBaseConfigAttribute.NFS_IDX_LATEST_PREFIX;
            this.versionColName = this.versionColName ?? ContentStoreBaseConfigAttribute.NFS_IDX_VERSION_PREFIX;
            this.extentColName = this.extentColName ?? ContentStoreBaseConfigAttribute.NFS_IDX_EXTENT_PREFIX;            
        }

        protected override string GetTypeName()
        {
            return TYPE_NAME;
        }

        /// <summary>
        /// Passes update processors, init params and request handlers to AddToConfigRequest in the
        /// order written. The processor init param uses the NFS version chain from
        /// ContentStoreNFSVersionConfigAttribute. The cache-reload handler comes from the Edge
        /// config, not from the version config's own variant. Only this config adds the latest-core
        /// prune handler, which receives both the version and the extent collection names.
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
            this.AddToConfigRequest(GetComponentRequestObject(ContentStoreEdgeConfigAttribute.RequestHandler.GetReloadCache(), ConfigComponentName.RequestHandler));
            //Add CV Transaction handling
            this.AddToConfigRequest(GetComponentRequestObject(ContentStoreNFSLatestConfigAttribute.RequestHandler.GetCvTransactionRequestHandler(), ConfigComponentName.RequestHandler));
            //Add CVLatestIndexCorePrune
            this.AddToConfigRequest(GetComponentRequestObject(ContentStoreNFSLatestConfigAttribute.RequestHandler.GetCvLatestCorePruneRequestHandler(versionCollectionName: this.versionColName, extentCollectionName: this.extentColName), ConfigComponentName.RequestHandler));            
        }

        /// <summary>
        /// Commit timings are passed as strings: hard auto-commit after 600000 ms (ten minutes) and
        /// soft auto-commit after 1000 ms (one second).
        /// </summary>
        protected override void PopulatePropertiesConfig()
        {
            this.AddToConfigPropertyRequest(GetPropertyRequestObject(ContentStoreBaseConfigAttribute.GetBasePropertyObject("updateHandler.autoCommit.maxTime", "600000"), ConfigPropertyType.ConfigProperty));
            this.AddToConfigPropertyRequest(GetPropertyRequestObject(ContentStoreBaseConfigAttribute.GetBasePropertyObject("updateHandler.autoSoftCommit.maxTime", "1000"), ConfigPropertyType.ConfigProperty));
            // The directory factory goes in as a DirectFactoryProperty, while the two commit
            // timings are ConfigProperty entries.
            this.AddToConfigPropertyRequest(GetPropertyRequestObject(ContentStoreBaseConfigAttribute.GetBasePropertyObject("solr.directoryFactory", "solr.NRTCachingDirectoryFactory"), ConfigPropertyType.DirectFactoryProperty));
        }

    }
}
