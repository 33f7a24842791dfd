/*
 * Builds the core configuration for the user mailbox content store and holds the component
 * builders that the journal mailbox configuration also reuses. PopulatePostConfig turns static
 * builders from the nested SearchComponent, InitParams, UpdateProcessor and RequestHandler classes
 * into request entries. It also adds a literal processor and two transformers taken from other
 * configuration types, and PopulatePropertiesConfig sets commit timing. Each builder returns a new
 * BaseComponentObject whose name identifies it and whose parameter dictionaries carry the Solr
 * class and its settings. Names are shared through the nested constant holders, and several
 * entries refer to each other by those names.
 */
using System;
using System.Collections.Generic;
using CVInfoRetrievalService.DataContract;

namespace com.pelvevel.biz.indexing.schema
{
    public class ContentStoreUserMbxConfigAttribute : ContentStoreBaseConfigAttribute
    {

        public const string TYPE_NAME = "ContentStoreUserMbxConfig";

        /// <summary>
        /// Parameterised Constructor
        /// </summary>
        /// <param name="iConfig">Config request object containing values received from UI</param>
        public ContentStoreUserMbxConfigAttribute(role.ContentStoreConfigReq iConfig) : base(iConfig)
        {
        }

        protected override string GetTypeName()
        {
            return TYPE_NAME;
        }

        /// <summary>
        /// Method to populate post config attributes for mailbox components containing only metadata streams
        /// </summary>
        protected override void PopulatePostConfig()
        {
            // Excluding body is set up in two halves: the component itself, and the init params
            // that attach it as a last component to the query handlers.
            AddToConfigRequest(GetComponentRequestObject(SearchComponent.GetExcludeFieldComponent(), ConfigComponentName.searchComponent));
            AddToConfigRequest(GetComponentRequestObject(InitParams.GetExcludeFieldParam(), ConfigComponentName.initParams));
            // Each copy field joins its source fields into dest, so From receives FromDisplay and
            // FromSMTP; the processor names come from this class's UpdateProcessorNames.
            AddToConfigRequest(GetComponentRequestObject(UpdateProcessor.GetEmailCopyField(UpdateProcessorNames.FROM, "From", new List<string>() { "FromDisplay", "FromSMTP" }), ConfigComponentName.updateRequestProcessorChain, true));
            AddToConfigRequest(GetComponentRequestObject(UpdateProcessor.GetEmailCopyField(UpdateProcessorNames.TO, "To", new List<string>() { "ToDisplay", "ToSMTP" }), ConfigComponentName.updateRequestProcessorChain, true));
            AddToConfigRequest(GetComponentRequestObject(UpdateProcessor.GetEmailCopyField(UpdateProcessorNames.BCC, "BCC", new List<string>() { "BccDisplay", "BccSMTP" }), ConfigComponentName.updateRequestProcessorChain, true));
            AddToConfigRequest(GetComponentRequestObject(UpdateProcessor.GetEmailCopyField(UpdateProcessorNames.CC, "CC", new List<string>() { "CCDisplay", "CCSMTP" }), ConfigComponentName.updateRequestProcessorChain, true));
            // RecipientList lists the eight From, To, Bcc and CC source fields directly rather
            // than reading the copied fields above.
            AddToConfigRequest(GetComponentRequestObject(UpdateProcessor.GetEmailCopyField(UpdateProcessorNames.RECIPIENTLIST, "RecipientList", new List<string>() { "FromDisplay", "FromSMTP", "ToDisplay", "ToSMTP", "BccDisplay", "BccSMTP", "CCDisplay", "CCSMTP" }), ConfigComponentName.updateRequestProcessorChain, true));
            //Adding custom updateprocessor to set basename in mapped field
            AddToConfigRequest(GetComponentRequestObject(UpdateProcessor.GetFileNameMapping(), ConfigComponentName.updateRequestProcessorChain));
            //Adding literal to ease requirement of adding copy field
            AddToConfigRequest(GetComponentRequestObject(ContentStoreDataSourceConfigAttribute.UpdateProcessor.GetCvLiteral(), ConfigComponentName.updateRequestProcessorChain));

            AddToConfigRequest(GetComponentRequestObject(RequestHandler.GetImportHandler(), ConfigComponentName.requestHandler));

            // The concat and compress transformers come from ContentStoreDefaultConfigAttribute;
            // the journal mailbox configuration does not add them.
            AddToConfigRequest(GetComponentRequestObject(ContentStoreDefaultConfigAttribute.Transformer.GetConcatTransformer(), ConfigComponentName.transformer));
            AddToConfigRequest(GetComponentRequestObject(ContentStoreDefaultConfigAttribute.Transformer.GetCompressTransformer(), ConfigComponentName.transformer));
        }

        /// <summary>
        /// Update properties that is required for Exchange Component
        /// </summary>
        protected override void PopulatePropertiesConfig()
        {
            // Sets a hard commit at most every 180000 ms (three minutes) and a soft commit at most
            // every 3600000 ms (one hour), both Solr times in milliseconds given as strings.
            AddToConfigPropertyRequest
            (
                GetPropertyRequestObject(GetBasePropertyObject("updateHandler.autoCommit.maxTime", "180000"))
            );
            AddToConfigPropertyRequest
            (
                GetPropertyRequestObject(GetBasePropertyObject("updateHandler.autoSoftCommit.maxTime", "3600000"))
            );

        }

        public struct SearchComponentNames
        {
            public const string EXCLUDE_FIELDS = "excludeFields";
        }

        public class SearchComponent
        {
            /// <summary>
            /// Builds the component named excludeFields and sets its parameter of the same name to
            /// body, with the Solr class held in additionalParams.
            /// </summary>
            public static BaseComponentObject GetExcludeFieldComponent()
            {
                BaseComponentObject searchComponent = new BaseComponentObject()
                {
                    name = SearchComponentNames.EXCLUDE_FIELDS,
                    additionalParams = new Dictionary<string, object>()
                };

                AddToDictionary(searchComponent.additionalParams, "class", "com.pelvevel.solr.handler.component.CvExcludeFieldSearchComponent");
                AddToDictionary(searchComponent.additionalParams, SearchComponentNames.EXCLUDE_FIELDS, "body");
                return searchComponent;
            }
        }

        public class InitParamsNames
        {
            /// <summary>
            /// This constant is separate from SearchComponentNames.EXCLUDE_FIELDS, but the two must
            /// stay equal, because last-components below refers to the search component by this
            /// value.
            /// </summary>
            public const string EXCLUDE_FIELDS = "excludeFields";
        }

        public class InitParams
        {
            /// <summary>
            /// Produces init params for the paths /select,/query,/get, joined into one
            /// comma-separated string, while last-components holds a one-element array rather than
            /// a string.
            /// </summary>
            public static BaseComponentObject GetExcludeFieldParam()
            {
                BaseComponentObject initParam = new BaseComponentObject()
                {
                    name = InitParamsNames.EXCLUDE_FIELDS,
                    additionalParams = new Dictionary<string, object>()
                };

                AddToDictionary(initParam.additionalParams, "path", String.Join(",", new[] { "/select", "/query",
                    "/get" }));
                AddToDictionary(initParam.additionalParams, "last-components", new[] { InitParamsNames.EXCLUDE_FIELDS });
                return initParam;
            }
        }

        public class UpdateProcessor
        {
            /// <summary>
            /// Builds a copy-field processor in which sourceName is joined with commas, so {
            /// ToDisplay, ToSMTP } becomes ToDisplay,ToSMTP, and genhash is false. A null
            /// sourceName throws when ToArray is called, and an empty list gives an empty source
            /// string.
            /// </summary>
            public static BaseComponentObject GetEmailCopyField(string name, string destField, List<string> sourceName)
            {
                BaseComponentObject updateComponent = new BaseComponentObject()
                {
                    name = name,
                    additionalParams = new Dictionary<string, object>()
                };

                AddToDictionary(updateComponent.additionalParams, "class", "com.pelvevel.solr.update.processor.CvCopyFieldUpdateProcessorFactory");
                AddToDictionary(updateComponent.additionalParams, "source", String.Join(",", sourceName.ToArray()));
                AddToDictionary(updateComponent.additionalParams, "dest", destField);
                AddToDictionary(updateComponent.additionalParams, "genhash", false);

                return updateComponent;
            }

            /// <summary>
            /// Builds the transformfieldnames processor, switched on, which reads its field mapping
            /// from mailbox_mapping.ini.
            /// </summary>
            public static BaseComponentObject GetFileNameMapping()
            {
                BaseComponentObject updateComponent = new BaseComponentObject()
                {
                    name = UpdateProcessorNames.TRANSFORMFIELDNAMES,
                    additionalParams = new Dictionary<string, object>()
                };

                AddToDictionary(updateComponent.additionalParams, "class", "com.pelvevel.solr.update.processor.CvProcessFieldNamesFactory");
                AddToDictionary(updateComponent.additionalParams, "enabled", true);
                AddToDictionary(updateComponent.additionalParams, "fieldMappingFile", "mailbox_mapping.ini");
                return updateComponent;
            }
        }

        /// <summary>
        /// FROM, TO, CC and RECIPIENTLIST match the journal mailbox names, and TRANSFORMFIELDNAMES
        /// is the name that the import chain refers to.
        /// </summary>
        public struct UpdateProcessorNames
        {
            public const string FROM = "from";
            public const string TO = "to";
            public const string BCC = "bcc";
            public const string CC = "cc";
            public const string RECIPIENTLIST = "recipientlist";
            public const string TRANSFORMFIELDNAMES = "transformfieldnames";
        }

        public class RequestHandler
        {
            /// <summary>
            /// Builds the /import handler: its class goes into additionalParams, while fetchItems
            /// 100 and the processor list go into a separate defaultParams dictionary.
            /// </summary>
            public static BaseComponentObject GetImportHandler()
            {
                BaseComponentObject requestHander = new BaseComponentObject()
                {
                    name = RequestHandlerNames.IMPORT,
                    additionalParams = new Dictionary<string, object>(),
                    defaultParams = new Dictionary<string, object>()
                };

                AddToDictionary(requestHander.additionalParams, "class", "com.pelvevel.solr.handler.CvUnifiedImportDocsHandler");
                AddToDictionary(requestHander.defaultParams, "fetchItems", 100);
                AddToDictionary(requestHander.defaultParams, "updateprocessorlist", ProcessorChainUtil.GetExchangeImportChain());

                return requestHander;
            }
        }

        public struct RequestHandlerNames
        {
            public const string IMPORT = "/import";
        }

        public class ProcessorChainUtil
        {
            /// <summary>
            /// Returns transformfieldnames,CvLiteral; the first name is tied to
            /// UpdateProcessorNames, while CvLiteral is a plain string with no shared constant
            /// behind it.
            /// </summary>
            public static string GetExchangeImportChain()
            {
                return string.Join(",", new[] { UpdateProcessorNames.TRANSFORMFIELDNAMES, "CvLiteral" });

            }
        }
    }
}
