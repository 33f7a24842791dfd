/*
 * Builds the Solr configuration request for a file-system content store core. PopulatePostConfig
 * registers these pieces through the base class's request methods: a quota search component, a
 * quota init parameter, an update-chain parameter, a prune request handler and two update
 * processors. PopulatePropertiesConfig sets the soft-commit interval. The nested helper classes
 * each build one BaseComponentObject from a name and parameter dictionaries. The prune handler is
 * the only piece that uses instance state: the core name read in the constructor becomes its
 * destination collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DM2WebLib.Utils;
using com.pelvevel.biz.indexing.role;
using CVInfoRetrievalService.DataContract;

namespace com.pelvevel.biz.indexing.schema
{
    public class ContentStoreFsConfigAttributes : ContentStoreBaseConfigAttribute
    {
        public const string TYPE_NAME = "ContentStoreFsConfig";

        /// <summary>
        /// Core name of the request's data source, read once in the constructor. It stays null when
        /// any link of the request chain is null, and is then passed as it is to the prune
        /// handler's dest invariant.
        /// </summary>
        private String collectionName = null;

        public ContentStoreFsConfigAttributes(ContentStoreConfigReq iConfig) : base(iConfig) {
            this.collectionName = iConfig?.currentReqInfo?.dsInfo?.actualCoreName;
        }

        protected override String GetTypeName()
        {
            return TYPE_NAME;
        }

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


            // The chain string lists processors by name, and its second entry is the same constant
            // GetPathTokenizer names its processor with, so renaming one renames the other.
            AddToConfigRequest(GetComponentRequestObject
                               (
                               BaseInitParams.GetProcessorUpdateParam(ProcessorChainUtil.GetFsUpdateChain())
                               ));


            // Only registration that reads collectionName, so the prune destination follows the
            // core this request was built for.
            AddToConfigRequest(GetComponentRequestObject
                               (
                               RequestHandler.GetCvLatestCorePruneRequestHandler(collectionName),
                               ConfigComponentName.ConfigComponentHandler
                               ));


            AddToConfigRequest(GetComponentRequestObject
                               (
                               ContentStoreEdgeConfigAttribute.UpdateProcessor.GetCVFileFolder(),
                               ConfigComponentName.ConfigComponentUpdate
                               ));

            AddToConfigRequest(GetComponentRequestObject
                               (
                               UpdateProcessor.GetPathTokenizer(),
                               ConfigComponentName.ConfigComponentUpdate
                               ));
        }

        protected override void PopulatePropertiesConfig() {

            // Solr reads maxTime in milliseconds, so new documents become visible within 30
            // seconds, against 1000 ms in the index-log and NFS latest configs.
            AddToConfigPropertyRequest(GetPropertyRequestObject(GetBasePropertyObject("updateHandler.autoSoftCommit.maxTime", "30000")));
        }


        public struct UpdateProcessorNames
        {
            public const String CVPATHTOKENIZER = "CvPathTokenizer";
        }

        public class UpdateProcessor
        {

            public static BaseComponentObject GetPathTokenizer()
            {
                BaseComponentObject cvPathTokenizerUpdateProcessor = new BaseComponentObject() { name = UpdateProcessorNames.CVPATHTOKENIZER, additionalParams = new Dictionary<String, Object>() };
                AddToDictionary(cvPathTokenizerUpdateProcessor.additionalParams, "class", "com.pelvevel.solr.update.processor.CvDocumentPreProcessorTokenizePathFactory");
                // Boolean.ToString gives "True", so ToLower is what writes the lowercase "true"
                // into the config.
                AddToDictionary(cvPathTokenizerUpdateProcessor.additionalParams, "tokenizePath", true.ToString().ToLower());
                AddToDictionary(cvPathTokenizerUpdateProcessor.additionalParams, "field", "FilePath");

                return cvPathTokenizerUpdateProcessor;
            }
        }

        public struct RequestHandlerNames {
            public const String FS_PRUNE = "/fs/prune";
        }

        public class ProcessorChainUtil
        {
            public static String GetFsUpdateChain() {

                // Yields "cvfilefolder,CvPathTokenizer", the names in the order listed.
                return String.Join(",", new String[] {

                    "cvfilefolder",
                    UpdateProcessorNames.CVPATHTOKENIZER
                });
            }
        }

        public class RequestHandler {
            public static BaseComponentObject GetCvLatestCorePruneRequestHandler(String collection)
            {
                // Only sourceIdField goes into defaultParams; ticksField, dest and destIdField go
                // into invariantsParams, so under Solr's defaults and invariants rules only the
                // source id field can be overridden per request. Source and destination ids both
                // use contentid.
                BaseComponentObject cvLatestCorePruneHandler = new BaseComponentObject() { name = RequestHandlerNames.FS_PRUNE, additionalParams = new Dictionary<String, Object>(), defaultParams = new Dictionary<String, Object>(), invariantsParams = new Dictionary<String, Object>() };
                AddToDictionary(cvLatestCorePruneHandler.additionalParams, "class", "com.pelvevel.solr.handler.cloud.CvLatestCorePruneRequestHandler");
                AddToDictionary(cvLatestCorePruneHandler.invariantsParams, "ticksField", "ModifiedTime");
                AddToDictionary(cvLatestCorePruneHandler.defaultParams, "sourceIdField", "contentid");
                AddToDictionary(cvLatestCorePruneHandler.invariantsParams, "dest", collection);
                AddToDictionary(cvLatestCorePruneHandler.invariantsParams, "destIdField", "contentid");
                return cvLatestCorePruneHandler;
            }
        }
    }
}
