using System;
using System.Collections.Generic;
using com.pelvevel.biz.indexing.datacontract;
using com.pelvevel.biz.indexing.role;

namespace com.pelvevel.biz.indexing.schema
{
    /// <summary>
    /// Schema object, will contain name and type of schema objects
    /// </summary>
    public class ContentStoreJournalMailboxAttributes : ContentStoreAttribute
    {
        public const string TYPE_NAME = "ContentStoreJournalMailbox";

        /// <summary>
        /// Parameterised Constructor
        /// </summary>
        /// <param name="schemaReq">Schema request object containing values received from UI</param>
        public ContentStoreJournalMailboxAttributes(ContentStoreSchemaReq schemaReq) : base(schemaReq)
        {
        }

        protected override string GetTypeName()
        {
            return TYPE_NAME;
        }

        /// <summary>
        /// Generates xml '&lt;fields&gt;' element portion for schema to be send to InfoRetrival service
        /// </summary>
        protected override void PopulateSchema()
        {
            // <field name="JournalHeader" type="long_string"/>
            AddFieldObject("JournalHeader", SchemaDataType.LongString.ToString(), FeatureUtil.GetStringEmailRecipientListTypeWithDefaultStored());

            // <field name="NetworkTeleMessage" type="string_doca"/>
            AddFieldObject("NetworkTeleMessage", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());

            // <field name="ArchiveSourceTeleMessage" type="string_doca"/>
            AddFieldObject("ArchiveSourceTeleMessage", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());

            // <field name="ThreadIdTeleMsg" type="string_doca"/>
            AddFieldObject("ThreadIdTeleMsg", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());

            // <field name="MessageTypeTeleMsg" type="string_doca"/>
            AddFieldObject("MessageTypeTeleMsg", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());

            // <field name="ArchiveMessageIdTeleMsg" type="string_doca"/>
            AddFieldObject("ArchiveMessageIdTeleMsg", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());

            // <field name="OriginalArrivalTimeTeleMsg" type="string_doca"/>
            AddFieldObject("OriginalArrivalTimeTeleMsg", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());

            // <copyField source="BccComplianceDisp,BccComplianceSMTP,BccComplianceGUID" dest="BCCCompliance"/>
            AddCopyFieldWithMultipleSource("BCCCompliance", new List<string> { "BccComplianceDisp", "BccComplianceSMTP", "BccComplianceGUID" });

            // <copyField source="BccComplianceDisp,BccComplianceSMTP,BccComplianceGUID,JournalHeader" dest="RecipientList"/>
            AddCopyFieldWithMultipleSource("RecipientList", new List<string> { "BccComplianceDisp", "BccComplianceSMTP", "BccComplianceGUID", "JournalHeader" });

        }
    }
}
