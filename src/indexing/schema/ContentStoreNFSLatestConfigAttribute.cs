/*
 * Builds the Solr configuration request for the NFS latest-state core, which works with a version
 * core and an extent core whose names it derives from its own core name. PopulatePostConfig
 * registers quota, update-processor and request-handler components. The version and extent names
 * flow into the transaction processor, version processor, atomic handler and prune handler, while
 * the remaining components come from shared helpers. The nested RequestHandler and UpdateProcessor
 * classes each build one BaseComponentObject, and the name constants tie handlers to each other.
 * PopulatePropertiesConfig sets the commit intervals and the directory factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DM2WebLib.Utils;
using com.pelvevel.biz.indexing.role;
using CVInfoRetrievalService.DataContract;

namespace com.pelvevel.biz.indexing.schema
{
    public class ContentStoreNFSLatestConfigAttribute : ContentStoreBaseConfigAttribute
    {
        /// <summary>
        /// The three collection names are set only in the constructor, and after it none of them is
        /// null.
        /// </summary>
        private String latestColName = null;
        private String versionColName = null;
        private String extentColName = null;

        public const String TYPE_NAME = "ContentStoreNFSLatestConfig";

        /// <summary>
        /// Version and extent names are derived only when the core name is non-blank and starts
        /// with "nfsindexlatest", by replacing that prefix through
        /// StringUtil.ReplaceFirstOccurance.
        /// </summary>
        public ContentStoreNFSLatestConfigAttribute(ContentStoreConfigReq iConfig) : base(iConfig) {

            latestColName = iConfig?.currentReqInfo?.dsInfo?.actualCoreName;

            if (!String.IsNullOrWhiteSpace(latestColName) && latestColName.StartsWith("nfsindexlatest"))
            {
                versionColName = StringUtil.ReplaceFirstOccurance(latestColName, "nfsindexlatest", "nfsindexversion");
                extentColName = StringUtil.ReplaceFirstOccurance(latestColName, "nfsindexlatest", "nfsindexextent");
            }

            // Fallbacks: a null core name gives the three bare prefixes. A core named "mycore"
            // keeps latestColName "mycore", but version and extent fall back to "nfsindexversion"
            // and "nfsindexextent". A whitespace-only name stays as latestColName because ??
            // replaces only null.
            latestColName = latestColName ?? "nfsindexlatest";
            versionColName = versionColName ?? "nfsindexversion";
            extentColName = extentColName ?? "nfsindexextent";
        }

        protected override String GetTypeName()
        {
            return TYPE_NAME;
        }

        /// <summary>
        /// Registers one search component, one init parameter, eight update processors and five
        /// request handlers. Of these, only the transaction processor, version processor, atomic
        /// handler and prune handler take the collection names from the constructor.
        /// </summary>
        protected override void PopulatePostConfig() {

            

            AddToConfigRequest(GetComponentRequestObject
                               (
                               ContentStoreEdgeConfigAttribute.SearchComponent.GetQuotaComponent(),
                               ConfigComponentName.ConfigComponentSearch
                               ));


            AddToConfigRequest(GetComponentRequestObject
                               (
                               ContentStoreEdgeConfigAttribute.InitParams.GetQuotaParam()
                               ));

           
            AddToConfigRequest(GetComponentRequestObject
                               (
                               ContentStoreEdgeConfigAttribute.UpdateProcessor.GetCVFileFolder(),
                               ConfigComponentName.ConfigComponentUpdate
                               ));


            
            AddToConfigRequest(GetComponentRequestObject
                               (
                               ContentStoreEdgeConfigAttribute.UpdateProcessor.GetCVFSUniqueId(),
                               ConfigComponentName.ConfigComponentUpdate
                               ));

            AddToConfigRequest(GetComponentRequestObject
                               (
                               UpdateProcessor.GetCVUrl(),
                               ConfigComponentName.ConfigComponentUpdate
                               ));

            AddToConfigRequest(GetComponentRequestObject
                               (
                               ContentStoreEdgeConfigAttribute.UpdateProcessor.GetCVTicks("Ticks"),
                               ConfigComponentName.ConfigComponentUpdate
                               ));

            AddToConfigRequest(GetComponentRequestObject
                               (
                               ContentStoreEdgeConfigAttribute.UpdateProcessor.GetCvDeDupRequest(),
                               ConfigComponentName.ConfigComponentUpdate
                               ));


            // The transaction and version processors both set dest to the version collection and
            // destIdField to CVTurboGUIDKey, the unique key ContentStoreNFSVersionAttributes
            // declares, so these must change together.
            AddToConfigRequest(GetComponentRequestObject
                               (
                               UpdateProcessor.GetCVTransationUpdateRequest(versionColName),
                               ConfigComponentName.ConfigComponentUpdate
                               ));

            // The version processor is the only component given the latest collection name, which
            // it receives as its source.
            AddToConfigRequest(GetComponentRequestObject
                               (
                               UpdateProcessor.GetCvVersionProcessor(latestColName, versionColName),
                               ConfigComponentName.ConfigComponentUpdate
                               ));

            AddToConfigRequest(GetComponentRequestObject
                               (
                               ContentStoreEdgeConfigAttribute.UpdateProcessor.GetNoOpDistributingUpdate(),
                               ConfigComponentName.ConfigComponentUpdate
                               ));


            AddToConfigRequest(GetComponentRequestObject
                               (
                               ContentStoreEdgeConfigAttribute.RequestHandler.GetReloadCache(),
                               ConfigComponentName.ConfigComponentHandler
                               ));

            // The "/update" name given here is the value the transaction handler's cvUpdateHandler
            // invariant holds, so the two strings must stay equal.
            AddToConfigRequest(GetComponentRequestObject
                               (
                               RequestHandler.GetUpdate(),
                               ConfigComponentName.ConfigComponentHandler
                               ));

            // The atomic and prune handlers are the components that receive the extent collection
            // name.
            AddToConfigRequest(GetComponentRequestObject
                               (
                               RequestHandler.GetAtomic(versionColName, extentColName),
                               ConfigComponentName.ConfigComponentHandler
                               ));

            AddToConfigRequest(GetComponentRequestObject
                               (
                               RequestHandler.GetCvTransactionRequestHandler(),
                               ConfigComponentName.ConfigComponentHandler
                               ));

            AddToConfigRequest(GetComponentRequestObject
                               (
                               RequestHandler.GetCvLatestCorePruneRequestHandler(versionColName, extentColName),
                               ConfigComponentName.ConfigComponentHandler
                               ));

        }

        protected override void PopulatePropertiesConfig()
        {

            // Solr maxTime values are milliseconds: hard commits come at most every 600000 ms (10
            // minutes) and soft commits every 1000 ms (1 second). Only the directory factory is
            // passed ConfigPropertyType.CoreProperty; the two commit settings use the overload
            // without a property type.
            AddToConfigPropertyRequest(GetPropertyRequestObject(GetBasePropertyObject("updateHandler.autoCommit.maxTime", "600000")));
            AddToConfigPropertyRequest(GetPropertyRequestObject(GetBasePropertyObject("updateHandler.autoSoftCommit.maxTime", "1000")));
            AddToConfigPropertyRequest(GetPropertyRequestObject(GetBasePropertyObject("solr.directoryFactory", "solr.NRTCachingDirectoryFactory"), ConfigPropertyType.CoreProperty));
        }

        public class RequestHandler
        {
            /// <summary>The same, with the collections named as the extent schema names them (generic only to stand beside it).</summary>
            public static BaseComponentObject GetCvLatestCorePruneRequestHandler<T>(T versionCollectionName, String extentCollectionName)
            {
                return GetCvLatestCorePruneRequestHandler(versionCollectionName as String, extentCollectionName);
            }

            public static BaseComponentObject GetCvLatestCorePruneRequestHandler(String versionName, String extentName) {

                // Every parameter except the class goes into invariantsParams, so under Solr's
                // invariants rule no request can override it. ticksField is VtimeSec, which both
                // the NFS latest and version schemas declare; extIndexTimeField is VersionTime
                // from the latest schema.
                BaseComponentObject cvLatestCorePruneHandler = new BaseComponentObject() { name = RequestHandlerNames.NFS_PRUNE, additionalParams = new Dictionary<String, Object>(), defaultParams = new Dictionary<String, Object>(), invariantsParams = new Dictionary<String, Object>() };
                AddToDictionary(cvLatestCorePruneHandler.additionalParams, "class", "com.pelvevel.solr.handler.cloud.CvExtCorePruneRequestHandler");
                AddToDictionary(cvLatestCorePruneHandler.invariantsParams, "ticksField", "VtimeSec");
                // dest and extCollection name the version and extent collections. Both id fields
                // are CVTurboGUIDKey, the version schema's unique key, and extents are tied to
                // their parent through ParentGUID.
                AddToDictionary(cvLatestCorePruneHandler.invariantsParams, "dest", versionName);
                AddToDictionary(cvLatestCorePruneHandler.invariantsParams, "destIdField", "CVTurboGUIDKey");
                AddToDictionary(cvLatestCorePruneHandler.invariantsParams, "extParentIdField", "ParentGUID");
                AddToDictionary(cvLatestCorePruneHandler.invariantsParams, "extIndexTimeField", "VersionTime");
                AddToDictionary(cvLatestCorePruneHandler.invariantsParams, "extNumberField", "ExtentNumber");
                AddToDictionary(cvLatestCorePruneHandler.invariantsParams, "extIdField", "CVTurboGUIDKey");
                AddToDictionary(cvLatestCorePruneHandler.invariantsParams, "extCollection", extentName);

                return cvLatestCorePruneHandler;
            }

            public static BaseComponentObject GetAtomic(String versionName, String extentName)
            {
                // Unlike the prune handler, every setting here goes into defaultParams, so a
                // request may override dest, extCollection or the processor chain.
                // version.available, addversion and ext.available are stored as bool values, not
                // strings.
                BaseComponentObject cvAtomicUPdate = new BaseComponentObject() { name = RequestHandlerNames.ATOMIC, additionalParams = new Dictionary<String, Object>(), defaultParams = new Dictionary<String, Object>(), invariantsParams = new Dictionary<String, Object>() };
                AddToDictionary(cvAtomicUPdate.additionalParams, "class", "com.pelvevel.solr.handler.cloud.CvAtomicUpdateRequestHandler");
                AddToDictionary(cvAtomicUPdate.defaultParams, "version.available", true);
                AddToDictionary(cvAtomicUPdate.defaultParams, "dest", versionName);
                // The processor chain is the shared edge chain, the same one GetUpdate gives the
                // /update handler.
                AddToDictionary(cvAtomicUPdate.defaultParams, "processor", ContentStoreEdgeConfigAttribute.ProcessorChainUtil.GetEdgeChain());
                AddToDictionary(cvAtomicUPdate.defaultParams, "destIdField", "CVTurboGUIDKey");
                AddToDictionary(cvAtomicUPdate.defaultParams, "addversion", true);
                AddToDictionary(cvAtomicUPdate.defaultParams, "ext.available", true);
                AddToDictionary(cvAtomicUPdate.defaultParams, "extParentIdField", "ParentGUID");
                AddToDictionary(cvAtomicUPdate.defaultParams, "extIdField", "CVTurboGUIDKey");
                AddToDictionary(cvAtomicUPdate.defaultParams, "extCollection", extentName);
                return cvAtomicUPdate;
            }

            public static BaseComponentObject GetUpdate()
            {
                // Has no invariantsParams dictionary: it sets only Solr's stock
                // UpdateRequestHandler class and the edge chain as default processor.
                BaseComponentObject cvUpdateRequestHandler = new BaseComponentObject() { name = "/update", additionalParams = new Dictionary<String, Object>(), defaultParams = new Dictionary<String, Object>() };
                AddToDictionary(cvUpdateRequestHandler.additionalParams, "class", "solr.UpdateRequestHandler");
                AddToDictionary(cvUpdateRequestHandler.defaultParams, "processor", ContentStoreEdgeConfigAttribute.ProcessorChainUtil.GetEdgeChain());
                return cvUpdateRequestHandler;
            }

            public static BaseComponentObject GetCvTransactionRequestHandler()
            {
                BaseComponentObject cvTransactionRH = new BaseComponentObject() { name = RequestHandlerNames.CVTRANSACTION, additionalParams = new Dictionary<String, Object>(), defaultParams = new Dictionary<String, Object>(), invariantsParams = new Dictionary<String, Object>() };
                AddToDictionary(cvTransactionRH.additionalParams, "class", "com.pelvevel.solr.handler.cloud.CvTransactionRequestHandler");
                // cvUpdateHandler is fixed to "/update", the name GetUpdate gives its handler. Its
                // default processor is the transaction chain rather than the edge chain.
                AddToDictionary(cvTransactionRH.invariantsParams, "cvUpdateHandler", "/update");
                AddToDictionary(cvTransactionRH.defaultParams, "processor", ContentStoreEdgeConfigAttribute.ProcessorChainUtil.GetTransactionChain());
                return cvTransactionRH;
            }

        }

        public struct RequestHandlerNames {

            public const String ATOMIC = "/atomic";
            public const String CVTRANSACTION = "/transaction";
            public const String NFS_PRUNE = "/nfs/prune";
        }

        public struct UpdateProcessorNames
        {
            /// <summary>
            /// These strings are the component names the version and transaction processors are
            /// registered under.
            /// </summary>
            public const String CVVERSIONPROCESS = "cloudversion";
            public const String CVTRANSACTION_UPDATEREQUEST = "cvtransactionupdaterequest";
        }

        public class UpdateProcessor
        {
            
            public static BaseComponentObject GetCVTransationUpdateRequest(String versionName) {
                BaseComponentObject cvTransactionUpdate = new BaseComponentObject() { name = UpdateProcessorNames.CVTRANSACTION_UPDATEREQUEST, additionalParams = new Dictionary<String, Object>() };
                AddToDictionary(cvTransactionUpdate.additionalParams, "class", "com.pelvevel.solr.update.processor.cloud.CvTransactionUpdateRequestProcessorFactory");
                AddToDictionary(cvTransactionUpdate.additionalParams, "version.available", true);
                AddToDictionary(cvTransactionUpdate.additionalParams, "dest", versionName);
                AddToDictionary(cvTransactionUpdate.additionalParams, "destIdField", "CVTurboGUIDKey");
                AddToDictionary(cvTransactionUpdate.additionalParams, "generateUniquekey", true);
                // routeFieldName is ParentGUID here but contentid in GetCvVersionProcessor. Both
                // processors read source ids from CVTurboGUID and write keys to CVTurboGUIDKey
                // with generateUniquekey on.
                AddToDictionary(cvTransactionUpdate.additionalParams, "routeFieldName", "ParentGUID");
                AddToDictionary(cvTransactionUpdate.additionalParams, "sourceIdField", "CVTurboGUID");
                return cvTransactionUpdate;
            }

            public static BaseComponentObject GetCvVersionProcessor(String latestName, String versionName) {
                BaseComponentObject cvVersionUpdate = new BaseComponentObject() { name = UpdateProcessorNames.CVVERSIONPROCESS, additionalParams = new Dictionary<String, Object>() };
                AddToDictionary(cvVersionUpdate.additionalParams, "class", "com.pelvevel.solr.update.processor.cloud.CvVersionProcessFactory");
                AddToDictionary(cvVersionUpdate.additionalParams, "source", latestName);
                AddToDictionary(cvVersionUpdate.additionalParams, "dest", versionName);
                // String.Format yields "ItemState:*", Solr query syntax matching documents that
                // have any ItemState value.
                AddToDictionary(cvVersionUpdate.additionalParams, "queryString", String.Format("{0}:*", "ItemState"));
                AddToDictionary(cvVersionUpdate.additionalParams, "destIdField", "CVTurboGUIDKey");
                AddToDictionary(cvVersionUpdate.additionalParams, "generateUniquekey", true);
                AddToDictionary(cvVersionUpdate.additionalParams, "routeFieldName", "contentid");
                AddToDictionary(cvVersionUpdate.additionalParams, "sourceIdField", "CVTurboGUID");
                return cvVersionUpdate;
            }


            public static BaseComponentObject GetCVUrl()
            {
                BaseComponentObject cvUrlHash = new BaseComponentObject() { name = "cvurl", additionalParams = new Dictionary<String, Object>() };
                AddToDictionary(cvUrlHash.additionalParams, "class", "com.pelvevel.solr.update.processor.CvCopyFieldUpdateProcessorFactory");
                // The source list joins to "ApplicationId,contentid", and ApplicationId is also
                // named as postfixfield; genhash is set, with FilePathHash as the destination.
                AddToDictionary(cvUrlHash.additionalParams, "source", String.Join(",", new String[] { "ApplicationId", "contentid" } ));
                AddToDictionary(cvUrlHash.additionalParams, "dest", "FilePathHash");
                AddToDictionary(cvUrlHash.additionalParams, "postfixfield", "ApplicationId");
                AddToDictionary(cvUrlHash.additionalParams, "genhash", true);

                return cvUrlHash;
            }
        }

    }

 
}
