/*
 * Builds the core configuration for the journal mailbox content store, reusing the builders nested
 * in ContentStoreUserMbxConfigAttribute. PopulatePostConfig adds the exclude-field search
 * component and its init params, five email copy-field processors, a field-name mapping processor,
 * a literal processor and the import request handler. PopulatePropertiesConfig sets commit timing.
 * Compared with the user mailbox configuration, it copies the compliance BCC fields instead of the
 * ordinary BCC fields, feeds JournalHeader into RecipientList and adds no transformers.
 */
using System.Collections.Generic;
using CVInfoRetrievalService.DataContract;

namespace com.pelvevel.biz.indexing.schema
{
    public class ContentStoreJournalMbxConfigAttribute : ContentStoreBaseConfigAttribute
    {
        public const string TYPE_NAME = "ContentStoreJournalMbxConfig";

        /// <summary>
        /// Parameterised Constructor
        /// </summary>
        /// <param name="iConfig">Config request object containing values received from UI</param>
        public ContentStoreJournalMbxConfigAttribute(role.ContentStoreConfigReq iConfig) : base(iConfig)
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
            // The search component and the init params are linked by the name excludeFields,
            // because the init params list that name as a last component for /select, /query and
            // /get, so these two entries belong together.
            AddToConfigRequest(GetComponentRequestObject(ContentStoreUserMbxConfigAttribute.SearchComponent.GetExcludeFieldComponent(),
                    ConfigComponentName.searchComponent));
            AddToConfigRequest(
                GetComponentRequestObject(ContentStoreUserMbxConfigAttribute.InitParams.GetExcludeFieldParam(),
                    ConfigComponentName.initParams));
            AddToConfigRequest(
                GetComponentRequestObject(
                    ContentStoreUserMbxConfigAttribute.UpdateProcessor.GetEmailCopyField(UpdateProcessorNames.FROM,
                        "From", new List<string>() {"FromDisplay", "FromSMTP"}),
                    ConfigComponentName.updateRequestProcessorChain, true));
            AddToConfigRequest(
                GetComponentRequestObject(
                    ContentStoreUserMbxConfigAttribute.UpdateProcessor.GetEmailCopyField(UpdateProcessorNames.TO, "To",
                        new List<string>() {"ToDisplay", "ToSMTP"}),
                    ConfigComponentName.updateRequestProcessorChain, true));
            // Joins BccComplianceDisp and BccComplianceSMTP into a comma-separated source list
            // copied into BCCCompliance, under the processor name bcccompliance from this class's
            // own UpdateProcessorNames.
            AddToConfigRequest(
                GetComponentRequestObject(
                    ContentStoreUserMbxConfigAttribute.UpdateProcessor.GetEmailCopyField(UpdateProcessorNames.BCCCOMPLIANCE,
                        "BCCCompliance", new List<string>() {"BccComplianceDisp", "BccComplianceSMTP"}),
                    ConfigComponentName.updateRequestProcessorChain, true));
            AddToConfigRequest(
                GetComponentRequestObject(
                    ContentStoreUserMbxConfigAttribute.UpdateProcessor.GetEmailCopyField(UpdateProcessorNames.CC,
                        "CC", new List<string>() {"CCDisplay", "CCSMTP"}),
                    ConfigComponentName.updateRequestProcessorChain, true));
            // RecipientList gathers nine sources covering the sender, the recipients, the
            // compliance BCC and JournalHeader; the user mailbox version lists eight and uses the
            // plain Bcc fields instead.
            AddToConfigRequest(GetComponentRequestObject(
                ContentStoreUserMbxConfigAttribute.UpdateProcessor.GetEmailCopyField(
                    UpdateProcessorNames.RECIPIENTLIST, "RecipientList",
                    new List<string>()
                    {
                        "FromDisplay", "FromSMTP", "ToDisplay", "ToSMTP", "BccComplianceDisp",
                        "BccComplianceSMTP", "CCDisplay", "CCSMTP", "JournalHeader"
                    }),
                ConfigComponentName.updateRequestProcessorChain, true));
            //Adding custom updateprocessor to set basename in mapped field
            AddToConfigRequest(
                GetComponentRequestObject(ContentStoreUserMbxConfigAttribute.UpdateProcessor.GetFileNameMapping(),
                    ConfigComponentName.updateRequestProcessorChain));
            //Adding literal to ease requirement of adding copy field
            AddToConfigRequest(
                GetComponentRequestObject(ContentStoreDataSourceConfigAttribute.UpdateProcessor.GetCvLiteral(),
                    ConfigComponentName.updateRequestProcessorChain));

            // The import handler built in ContentStoreUserMbxConfigAttribute sets its default
            // processor list to transformfieldnames,CvLiteral, and the first of those names is the
            // mapping processor added above.
            AddToConfigRequest(GetComponentRequestObject(ContentStoreUserMbxConfigAttribute.RequestHandler.GetImportHandler(),
                ConfigComponentName.requestHandler));
        }

        /// <summary>
        /// Update properties that is required for Exchange Component
        /// </summary>
        protected override void PopulatePropertiesConfig()
        {
            // Sets a hard commit at most every 180000 ms (three minutes) and a soft commit at most
            // every 3600000 ms (one hour); Solr reads both in milliseconds, and they are passed
            // here as strings.
            AddToConfigPropertyRequest
            (
                GetPropertyRequestObject(GetBasePropertyObject("updateHandler.autoCommit.maxTime", "180000"))
            );
            AddToConfigPropertyRequest
            (
                GetPropertyRequestObject(GetBasePropertyObject("updateHandler.autoSoftCommit.maxTime", "3600000"))
            );

        }

        /// <summary>
        /// Only BCCCOMPLIANCE differs from the user mailbox names; the other four hold the same
        /// strings as ContentStoreUserMbxConfigAttribute.UpdateProcessorNames.
        /// </summary>
        public struct UpdateProcessorNames
        {
            public const string FROM = "from";
            public const string TO = "to";
            public const string BCCCOMPLIANCE = "bcccompliance";
            public const string CC = "cc";
            public const string RECIPIENTLIST = "recipientlist";
        }
    }
}
