/*
 * Builds the core configuration for the edge version content store by adding components on top of
 * the base configuration attribute class. PopulatePostConfig registers update processors, a
 * transaction request handler and an update init-params block, mostly by borrowing builders from
 * ContentStoreEdgeConfigAttribute. PopulatePropertiesConfig sets two commit timing properties. The
 * nested UpdateProcessor and InitParamsNames supply the one processor and the init-params name
 * that belong to this type alone.
 */
using System;
using System.Collections.Generic;
using CVInfoRetrievalService.DataContract;

namespace com.pelvevel.biz.indexing.schema
{
    public class ContentStoreEdgeVersionConfigAttribute : ContentStoreBaseConfigAttribute
    {
        public const string TYPE_NAME = "ContentStoreEdgeVersionConfig";

        /// <summary>
        /// Parameterised Constructor
        /// </summary>
        /// <param name="iConfig">Config request object containing values received from UI</param>
        public ContentStoreEdgeVersionConfigAttribute(role.ContentStoreConfigReq iConfig) : base(iConfig)
        {
        }

        protected override string GetTypeName()
        {
            return TYPE_NAME;
        }

        /// <summary>
        /// Method to populate post config attributes for edge components containing metadata as well as filedata
        /// </summary>
        protected override void PopulatePostConfig()
        {
            //Adding fields for path in update request
            AddToConfigRequest(GetComponentRequestObject(ContentStoreEdgeConfigAttribute.UpdateProcessor.GetCVFileFolder(), ConfigComponentName.updateRequestProcessorChain));
            AddToConfigRequest(GetComponentRequestObject(ContentStoreEdgeConfigAttribute.UpdateProcessor.GetCVFSUniqueId(), ConfigComponentName.updateRequestProcessorChain));
            AddToConfigRequest(GetComponentRequestObject(ContentStoreEdgeConfigAttribute.UpdateProcessor.GetCVUrl(), ConfigComponentName.updateRequestProcessorChain));
            AddToConfigRequest(GetComponentRequestObject(ContentStoreEdgeConfigAttribute.UpdateProcessor.GetCVTicks("Ticks"), ConfigComponentName.updateRequestProcessorChain));
            AddToConfigRequest(GetComponentRequestObject(ContentStoreEdgeConfigAttribute.UpdateProcessor.GetCvDeDupRequest(), ConfigComponentName.updateRequestProcessorChain));
            // The unqualified UpdateProcessor binds to this class's nested type, so this
            // transaction update processor comes from GetCVTransationUpdateRequest below, unlike
            // the five entries above it.
            AddToConfigRequest(GetComponentRequestObject(UpdateProcessor.GetCVTransationUpdateRequest(), ConfigComponentName.updateRequestProcessorChain));
            //Adding custom request handler For edge component
            AddToConfigRequest(GetComponentRequestObject(ContentStoreEdgeConfigAttribute.RequestHandler.GetCvTransactionRequestHandler(), ConfigComponentName.requestHandler));
            //Adding update init params
            AddToConfigRequest(GetComponentRequestObject(ContentStoreEdgeConfigAttribute.InitParams.GetUpdateHandlerParam(InitParamsNames.DEFAULT_VERSION_UPDATE, ContentStoreEdgeConfigAttribute.ProcessorChainUtil.GetEdgeChainWithoutVersion()), ConfigComponentName.initParams));
        }

        /// <summary>
        /// Both values are Solr update handler times in milliseconds, passed as strings: a hard
        /// commit at most every 600000 ms (ten minutes) and a soft commit at most every 1000 ms
        /// (one second).
        /// </summary>
        protected override void PopulatePropertiesConfig()
        {
            AddToConfigPropertyRequest(
                    GetPropertyRequestObject(GetBasePropertyObject("updateHandler.autoCommit.maxTime", "600000")));
            AddToConfigPropertyRequest(
                    GetPropertyRequestObject(GetBasePropertyObject("updateHandler.autoSoftCommit.maxTime", "1000")));
        }

        public class UpdateProcessor
        {
            /// <summary>
            /// Builds the cvtransactionupdaterequest processor entry, with all of its settings
            /// placed in additionalParams.
            /// </summary>
            public static BaseComponentObject GetCVTransationUpdateRequest()
            {
                BaseComponentObject updateComponent = new BaseComponentObject()
                {
                    name = "cvtransactionupdaterequest",
                    additionalParams = new Dictionary<string, object>()
                };

                // A new dictionary is created on every call, so each caller gets its own component
                // object; version.available is set to false and routeFieldName to ApplicationId.
                AddToDictionary(updateComponent.additionalParams, "version.available", false);
                AddToDictionary(updateComponent.additionalParams, "class", "com.pelvevel.solr.update.processor.cloud.CvTransactionUpdateRequestProcessorFactory");
                AddToDictionary(updateComponent.additionalParams, "routeFieldName", "ApplicationId");
                return updateComponent;
            }
        }

        /// <summary>
        /// InitParamsNames.DEFAULT_VERSION_UPDATE in PopulatePostConfig resolves to this struct, so
        /// the update init-params block is named VersionUpdateParams.
        /// </summary>
        public struct InitParamsNames
        {
            public const string DEFAULT_VERSION_UPDATE = "VersionUpdateParams";
        }
    }
}
