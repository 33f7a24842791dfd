/*
 * Builds the Solr config for a VM index core. It sets a prune request handler, a three-step update
 * processor chain that ends by writing versions into a companion version core, and commit timings.
 * The constructor derives that version core's name from the actual core name. The nested helpers
 * return BaseComponentObject descriptors. The names in UpdateProcessorNames tie the chain string
 * in ProcessorChainUtil to the processor definitions, so the two must stay in step.
 */
using CVInfoRetrievalService.DataContract;
using System.Collections.Generic;
using com.pelvevel.biz.indexing.role;

namespace com.pelvevel.biz.indexing.schema
{
    public class ContentStoreVMConfigAttributes : ContentStoreBaseConfigAttribute
    {
        private string versionName;
        private string collectionName;
        private const string VM_COLLECTION_PREFIX = "vmindex_";
        private const string VM_COLLECTION_VERSION_PREFIX = "vmindexversion_";
        public const string TYPE_NAME = "ContentStoreVMConfigAttributes";
        public ContentStoreVMConfigAttributes(ContentStoreConfigReq iConfig) : base(iConfig)
        {
            // Any null link in the chain leaves both names null. Replace changes every occurrence:
            // "vmindex_abc" becomes "vmindexversion_abc". A name without the prefix is left
            // unchanged, so versionName then equals collectionName.
            collectionName = iConfig?.currentReqInfo?.dsInfo?.actualCoreName;
            versionName = collectionName?.Replace(VM_COLLECTION_PREFIX, VM_COLLECTION_VERSION_PREFIX);
        }

        protected override string GetTypeName()
        {
            return TYPE_NAME;
        }

        protected override bool ShouldUseEdisMaxParser() {
            return true;
        }

        protected override void PopulatePostConfig()
        {
            // Attaches the default processor chain to the update paths listed in InitParams.
            AddToConfigRequest(GetComponentRequestObject(InitParams.GetProcessorUpdateParam(), ConfigComponentName.INIT_PARAMS));
            // The literal path matches RequestHandlerNames.VM_PRUNE. Pruning is pointed at the
            // version core by its name.
            AddToConfigRequest(GetComponentRequestObject(ContentStoreEdgeConfigAttribute.RequestHandler.GetCvLatestCorePruneRequestHandler("/vm/prune", versionName), ConfigComponentName.REQUEST_HANDLER));

            // These three registrations define the processors that GetDefaultDataSourceChain
            // refers to by name. The chain cannot resolve any processor that is not registered
            // here.
            AddToConfigRequest(GetComponentRequestObject(UpdateProcessor.GetPathTokenizer(), ConfigComponentName.UPDATE_PROCESSOR));
            AddToConfigRequest(GetComponentRequestObject(UpdateProcessor.GetUpdateProcessor(), ConfigComponentName.UPDATE_PROCESSOR));
            AddToConfigRequest(GetComponentRequestObject(UpdateProcessor.GetCvVersionProcessor(collectionName, versionName), ConfigComponentName.UPDATE_PROCESSOR));
        }

        protected override void PopulatePropertiesConfig()
        {
            // The hard commit runs every 180000 ms (3 minutes) and the soft commit every 3600000
            // ms (1 hour). Both values are passed as strings.
            AddToConfigPropertyRequest(GetPropertyRequestObject(GetBasePropertyObject("updateHandler.autoCommit.maxTime", "180000"), ConfigPropertyType.UpdateHandler));
            AddToConfigPropertyRequest(GetPropertyRequestObject(GetBasePropertyObject("updateHandler.autoSoftCommit.maxTime", "3600000"), ConfigPropertyType.UpdateHandler));
        }

        public class UpdateProcessor
        {
            public static BaseComponentObject GetPathTokenizer()
            {
                BaseComponentObject pathTokenizer = new BaseComponentObject()
                {
                    name = UpdateProcessorNames.CVPATHTOKENIZER,
                    additionalParams = new Dictionary<string, object>()
                };

                AddToDictionary(pathTokenizer.additionalParams, "class", "com.pelvevel.solr.update.processor.CvDocumentPreProcessorTokenizePathFactory");
                // cvaccess related information
                AddToDictionary(pathTokenizer.additionalParams, "tokenizePath", true.ToString().ToLower());
                // The value is a JSON array. Each entry lists access fields whose values are split
                // on ";" and pushed as multivalued fields.
                AddToDictionary(pathTokenizer.additionalParams, "push_as_multivalued", "[{\"fields\":\"ReadAccessSID,ReadAccessUserName,DenyAccessSID,DenyAccessUserName\",\"separator\":\";\"}]");
                AddToDictionary(pathTokenizer.additionalParams, "field", "FilePath");
                return pathTokenizer;
            }

            public static BaseComponentObject GetUpdateProcessor()
            {
                BaseComponentObject updateProcessor = new BaseComponentObject()
                {
                    name = UpdateProcessorNames.UPDATEPROCESSOR,
                    additionalParams = new Dictionary<string, object>()
                };
                AddToDictionary(updateProcessor.additionalParams, "class", "com.pelvevel.app.update.CvUpdateProcessorFactory");
                // bool.ToString gives "True", so ToLower produces the "true" text used in these
                // parameters.
                AddToDictionary(updateProcessor.additionalParams, "enabled", true.ToString().ToLower());
                return updateProcessor;
            }

            /// <summary>
            /// source and dest are core names. The constructor supplies the VM core as source and
            /// its derived version core as dest.
            /// </summary>
            public static BaseComponentObject GetCvVersionProcessor(string source,string destName) {
                BaseComponentObject vmCloudVersion = new BaseComponentObject()
                {
                    name = UpdateProcessorNames.VM_VERSION_PROCESSOR,
                    additionalParams = new Dictionary<string, object>()
                };
                AddToDictionary(vmCloudVersion.additionalParams, "class", "com.pelvevel.solr.update.processor.cloud.CvVersionProcessFactory");
                AddToDictionary(vmCloudVersion.additionalParams, "source", source);
                AddToDictionary(vmCloudVersion.additionalParams, "dest", destName);
                // CVTurboGUIDKey is also the unique key of ContentStoreVMVersionAttributes, so
                // documents written to the version core fill its key field.
                AddToDictionary(vmCloudVersion.additionalParams, "destIdField",
                    "CVTurboGUIDKey");
                // Unlike the "true" strings in the other processors, this value is stored as a
                // boolean object.
                AddToDictionary(vmCloudVersion.additionalParams, "generateUniquekey", true);
                AddToDictionary(vmCloudVersion.additionalParams, "routeFieldName",
                    "VMUniqueIdentifier");
                AddToDictionary(vmCloudVersion.additionalParams, "sourceIdField",
                    "CVTurboGUID");
                return vmCloudVersion;
            }
        }

        public class InitParams
        {
            public static BaseComponentObject GetProcessorUpdateParam()
            {
                BaseComponentObject defaultParam = new BaseComponentObject()
                {
                    name = InitParamsNames.DEFAULT_PROCESSOR_UPDATE,
                    additionalParams = new Dictionary<string, object>(),
                    defaultParams = new Dictionary<string, object>()
                };
                AddToDictionary(defaultParam.additionalParams, "path", string.Join(",", new string[]
                   {
                        "/update/**",
                        "/atomic",
                   }));
                AddToDictionary(defaultParam.defaultParams, "processor", ProcessorChainUtil.GetDefaultDataSourceChain());
                return defaultParam;
            }
        }

        public class ProcessorChainUtil
        {
            public static string GetDefaultDataSourceChain()
            {
                // This yields "CvPathTokenizer,CvUpdateProcessor,vm_cloud_version". The order is
                // the order in which Solr runs the processors, so the version processor receives
                // documents last.
                return string.Join(",", new string[]
                   {
                        UpdateProcessorNames.CVPATHTOKENIZER,
                        UpdateProcessorNames.UPDATEPROCESSOR,
                        UpdateProcessorNames.VM_VERSION_PROCESSOR,
                   });
            }
        }

        public struct InitParamsNames
        {
            public const string DEFAULT_PROCESSOR_UPDATE = "ProcessorUpdateParams";
        }



        public struct RequestHandlerNames
        {
            public const string VM_PRUNE = "/vm/prune";
        }

        public struct UpdateProcessorNames
        {
            public const string CVPATHTOKENIZER = "CvPathTokenizer";
            public const string UPDATEPROCESSOR = "CvUpdateProcessor";
            public const string VM_VERSION_PROCESSOR = "vm_cloud_version";
        }
    }
}
