/*
 * Builds the Solr config for a review-set collection. PopulatePostConfig registers five email
 * copy-field processors from the user-mailbox config, plus a binary document generator. The atomic
 * handler lists the same six processor names as its chain. The nested RequestHandlerNames struct
 * hides the base class's struct of the same name inside this class, so unqualified uses here get
 * the path-prefixed constants declared below.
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
    /// <summary>
    /// Review-set config: email copy-field and binary doc generator processors plus atomic and populate handlers. No commit
    /// properties are set.
    /// </summary>
    public class ContentStoreReviewSetConfigAttribute : ContentStoreBaseConfigAttribute
    {
        public const string TYPE_NAME = "ContentStoreReviewSetConfig";

        public ContentStoreReviewSetConfigAttribute(ContentStoreConfigReq iConfig) : base(iConfig)
        {
        }

        protected override string GetTypeName()
        {
            return TYPE_NAME;
        }

        /// <summary>
        /// The lowercase first arguments match the first five entries of GetReviewSetChain, so a
        /// rename in either place must be made in the other too.
        /// </summary>
        protected override void PopulatePostConfig()
        {
            //Add Copy Email fields: from, to, bcc, cc, recipientlist
            this.AddToConfigRequest(GetComponentRequestObject(ContentStoreUserMbxConfigAttribute.UpdateProcessor.GetEmailCopyField("from", "From",
                new List<String>() { "FromDisplay", "FromSMTP" }), ConfigComponentName.UpdateProcessor));
            // Each call passes a lowercase name, a field name, and the display and SMTP field pair
            // for that header.
            this.AddToConfigRequest(GetComponentRequestObject(ContentStoreUserMbxConfigAttribute.UpdateProcessor.GetEmailCopyField("to", "To",
                new List<String>() { "ToDisplay", "ToSMTP" }), ConfigComponentName.UpdateProcessor));
            this.AddToConfigRequest(GetComponentRequestObject(ContentStoreUserMbxConfigAttribute.UpdateProcessor.GetEmailCopyField("bcc", "BCC",
                new List<String>() { "BccDisplay", "BccSMTP" }), ConfigComponentName.UpdateProcessor));
            this.AddToConfigRequest(GetComponentRequestObject(ContentStoreUserMbxConfigAttribute.UpdateProcessor.GetEmailCopyField("cc", "CC",
                new List<String>() { "CCDisplay", "CCSMTP" }), ConfigComponentName.UpdateProcessor));
            // RecipientList passes all eight display and SMTP fields used by the four calls above.
            this.AddToConfigRequest(GetComponentRequestObject(ContentStoreUserMbxConfigAttribute.UpdateProcessor.GetEmailCopyField("recipientlist", "RecipientList",
                new List<String>() { "FromDisplay", "FromSMTP", "ToDisplay", "ToSMTP",
                                     "BccDisplay", "BccSMTP", "CCDisplay", "CCSMTP" }), ConfigComponentName.UpdateProcessor));
            // The binary doc generator is registered last, which matches its last place in the
            // review-set chain.
            this.AddToConfigRequest(GetComponentRequestObject(ContentStoreReviewSetConfigAttribute.UpdateProcessor.GetCVBinaryDocGenerate(), ConfigComponentName.UpdateProcessor));
            // Add atomic request handler             
            this.AddToConfigRequest(GetComponentRequestObject(ContentStoreReviewSetConfigAttribute.RequestHandler.GetAtomicHandler(), ConfigComponentName.RequestHandler));
            // Add populate request handler 
            this.AddToConfigRequest(GetComponentRequestObject(ContentStoreReviewSetConfigAttribute.RequestHandler.GetCvPopulate(), ConfigComponentName.RequestHandler));
        }

        /// <summary>
        /// Left empty, so no directory factory property is requested either.
        /// </summary>
        protected override void PopulatePropertiesConfig()
        {
            
        }

        /// <summary>
        /// Factory for the one update processor specific to review sets; the email processors come
        /// from the user-mailbox config.
        /// </summary>
        public class UpdateProcessor
        {            
            /// <summary>
            /// Only additionalParams is created, holding the class; no default or invariant
            /// dictionaries are set.
            /// </summary>
            public static BaseComponentObject GetCVBinaryDocGenerate()
            {
                BaseComponentObject CVBinaryDocGenerateProcessorFactory = new BaseComponentObject
                {
                    name = UpdateProcessorNames.CVBINARYDOCGEN,
                    additionalParams = new Dictionary<string, object>()
                        {
                            {ContentStoreBaseConfigAttribute.CLASS_PARAM_NAME, "com.pelvevel.solr.update.processor.CVBinaryDocGeneratProcessorFactory" }
                        }
                };
                return CVBinaryDocGenerateProcessorFactory;
            }            
        }

        public class RequestHandler
        {
            /// <summary>
            /// The handler name resolves through this class's RequestHandlerNames, so it is the
            /// path separator followed by the base POPULATE name.
            /// </summary>
            public static BaseComponentObject GetCvPopulate()
            {
                BaseComponentObject simpleCvPopulate = new BaseComponentObject
                {
                    name = RequestHandlerNames.POPULATE,
                    additionalParams = new Dictionary<string, object>(),
                    defaultParams = new Dictionary<string, object>(),
                    invariantsParams = new Dictionary<string, object>()
                };
                ContentStoreBaseConfigAttribute.AddToDictionary(simpleCvPopulate.additionalParams, ContentStoreBaseConfigAttribute.CLASS_PARAM_NAME, "com.pelvevel.solr.handler.CvImportDocsHandler");
                // Defaults that a request can override: fetch 100 items, sort by "ExtractedAt
                // desc", and exclude _version_. The 100 is stored as an int, not a string.
                ContentStoreBaseConfigAttribute.AddToDictionary(simpleCvPopulate.defaultParams, ContentStoreBaseConfigAttribute.FETCHITEMS_PARAM_NAME, 100);
                ContentStoreBaseConfigAttribute.AddToDictionary(simpleCvPopulate.defaultParams, ContentStoreBaseConfigAttribute.SORTSTR_PARAM_NAME, String.Format("{0} desc", "ExtractedAt"));
                // edismax is set as an invariant, so a request cannot choose another query parser.
                ContentStoreBaseConfigAttribute.AddToDictionary(simpleCvPopulate.invariantsParams, ContentStoreBaseConfigAttribute.QUERYPARSER_PARAM_NAME, "edismax");
                ContentStoreBaseConfigAttribute.AddToDictionary(simpleCvPopulate.defaultParams, ContentStoreBaseConfigAttribute.EXCLUDE_FIELDS_NAME, "_version_");
                return simpleCvPopulate;
            }

            /// <summary>
            /// Creates no invariantsParams dictionary, so the processor chain is only a default and
            /// a request can replace it.
            /// </summary>
            public static BaseComponentObject GetAtomicHandler()
            {
                BaseComponentObject atomicHandler = new BaseComponentObject
                {
                    name = RequestHandlerNames.ATOMIC,
                    additionalParams = new Dictionary<string, object>(),
                    defaultParams = new Dictionary<string, object>()
                };
                ContentStoreBaseConfigAttribute.AddToDictionary(atomicHandler.additionalParams, ContentStoreBaseConfigAttribute.CLASS_PARAM_NAME, "com.pelvevel.solr.handler.cloud.CvAtomicUpdateRequestHandler");                
                // The chain is "from,to,bcc,cc,recipientlist,cvbinarydocgen", which names every
                // processor that PopulatePostConfig registers.
                String processorChain = ContentStoreReviewSetConfigAttribute.ProcessorChainUtil.GetReviewSetChain();
                ContentStoreBaseConfigAttribute.AddToDictionary(atomicHandler.defaultParams, ContentStoreBaseConfigAttribute.PROCESSOR_PARAM_NAME, processorChain);
                return atomicHandler;
            }

        }
        public class ProcessorChainUtil
        {
            public static string GetReviewSetChain()
            {
                return string.Join(",", new string[] { "from", "to", "bcc", 
                    "cc", "recipientlist", UpdateProcessorNames.CVBINARYDOCGEN });
            }            
        }

        /// <summary>
        /// Holds the processor name shared by the factory and the chain string.
        /// </summary>
        public struct UpdateProcessorNames
        {
            public const string CVBINARYDOCGEN = "cvbinarydocgen";
        }
        public struct RequestHandlerNames
        {
            /// <summary>
            /// Qualified with the base class because this struct hides the base's
            /// RequestHandlerNames. As const concatenations, both values are fixed at compile time.
            /// </summary>
            public const string POPULATE = ContentStoreBaseConfigAttribute.PATH_SEPERATOR + ContentStoreBaseConfigAttribute.RequestHandlerNames.POPULATE;
            public const string ATOMIC = ContentStoreBaseConfigAttribute.PATH_SEPERATOR + ContentStoreBaseConfigAttribute.RequestHandlerNames.ATOMICHANDLER;
        }
    }
}
