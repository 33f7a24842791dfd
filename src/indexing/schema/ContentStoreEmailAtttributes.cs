/*
 * Declares the searchable schema for indexed email items: a subclass of ContentStoreAttribute that
 * supplies its type name and, in PopulateSchema, registers each field by name, by the string form
 * of a SchemaDataType value and by a feature set taken from FeatureUtil. It registers 56 plain
 * fields and then 5 copy-field groups. Each sender or recipient kind has one LongString aggregate
 * plus Display, SMTP and GUID part fields, and the copy-field calls at the end tie those parts
 * back to their aggregates. Every name used in a copy-field call is registered earlier in the same
 * method.
 */
using System;
using System.Collections.Generic;
using com.pelvevel.biz.indexing.datacontract;
using com.pelvevel.biz.indexing.role;
using CV.Web.Misc;

namespace com.pelvevel.biz.indexing.schema
{
    /// <summary>
    /// Has no fields of its own. All registration goes through the base-class helpers, called from
    /// PopulateSchema.
    /// </summary>
    public class ContentStoreEmailAtttributes : ContentStoreAttribute
    {
        /// <summary>
        /// This is a public const, so C# copies its value into every assembly that reads it at
        /// compile time. Changing the string means recompiling those callers as well.
        /// </summary>
        public const String TYPE_NAME = "ContentStoreEmail";

        /// <summary>
        /// Passes the schema request to the base constructor unchanged.
        /// </summary>
        public ContentStoreEmailAtttributes(ContentStoreSchemaReq schemaReq) : base(schemaReq) { }

        protected override string GetTypeName()
        {
            return TYPE_NAME;
        }

        /// <summary>
        /// Each field name is a case-sensitive literal. Renaming one changes what the schema
        /// declares, and any copy-field call below that names it must change too.
        /// </summary>
        protected override void PopulateSchema()
        {
            // This is the only field here that uses the rounded numeric feature set.
            AddFieldObject("SizeRounded", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefaultWithRounded());
            // These GUID-style fields use the String data type. The per-recipient GUID fields
            // further down use LowerCaseString with the same or a related GUID feature set.
            AddFieldObject("ObjectEntryId", SchemaDataType.String.ToString(), FeatureUtil.GetGuidType());
            AddFieldObject("CVExchangeId", SchemaDataType.String.ToString(), FeatureUtil.GetGuidType());
            AddFieldObject("Lnks", SchemaDataType.String.ToString(), FeatureUtil.GetGuidType());
            AddFieldObject("Subject", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault());
            AddFieldObject("ConversationIndex", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());
            AddFieldObject("ConversationTopic", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault());
            AddFieldObject("HasAttachment", SchemaDataType.Boolean.ToString(), FeatureUtil.GetNumericDefault());
            AddFieldObject("HasAnyAttachment", SchemaDataType.Boolean.ToString(), FeatureUtil.GetNumericDefault());
            AddFieldObject("Attachment", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefaultMV());
            AddFieldObject("RetentionTags", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutDefaultSearchASort());
            AddFieldObject("MessageFlags", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault());
            AddFieldObject("Category", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());
            AddFieldObject("Importance", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault());
            AddFieldObject("Priority", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault());
            AddFieldObject("Sensitivity", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault());
            AddFieldObject("ReceivedTime", SchemaDataType.UtcDate.ToString(), FeatureUtil.GetUtcMilliSecDate());            
            AddFieldObject("MessageClass", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());
            AddFieldObject("Folder", SchemaDataType.String.ToString(), FeatureUtil.GetStringSortWODefSearchAndMV());
            AddFieldObject("OwnerName", SchemaDataType.String.ToString(), FeatureUtil.GetStringSortWODefSearchAndMV());
            AddFieldObject("OwnerId", SchemaDataType.String.ToString(), FeatureUtil.GetStringSortWODefSearchAndMV());
            AddFieldObject("ImportStatus", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault());
            AddFieldObject("IsMigrated", SchemaDataType.Boolean.ToString(), FeatureUtil.GetNumericDefault());
            AddFieldObject("MailBoxPropertyType", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault());
            AddFieldObject("SourceApplicationType", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault());
            // Each of the From, To, CC and BCC kinds follows one pattern: a LongString aggregate
            // with the recipient feature set, then Display, SMTP and GUID parts. Keep that pattern
            // when adding a recipient kind, because the copy-field calls depend on the part names.
            AddFieldObject("From", SchemaDataType.LongString.ToString(), FeatureUtil.GetStringEmailRecipientType());
            // The sender's parts use different feature getters from the To, CC and BCC parts. For
            // example, FromGUID uses GetGuidType, while ToGUID uses GetGuidMVType.
            AddFieldObject("FromDisplay", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithDocPartialSortDefault());
            AddFieldObject("FromSMTP", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithDocPartialSortDefault());
            AddFieldObject("FromGUID", SchemaDataType.LowerCaseString.ToString(), FeatureUtil.GetGuidType());
            AddFieldObject("To", SchemaDataType.LongString.ToString(), FeatureUtil.GetStringEmailRecipientType());
            AddFieldObject("ToDisplay", SchemaDataType.String.ToString(), FeatureUtil.GetStringForEmailDisplay());
            AddFieldObject("ToSMTP", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithMVDocPartialDefault());            
            AddFieldObject("ToGUID", SchemaDataType.LowerCaseString.ToString(), FeatureUtil.GetGuidMVType());
            AddFieldObject("CC", SchemaDataType.LongString.ToString(), FeatureUtil.GetStringEmailRecipientType());
            AddFieldObject("CCDisplay", SchemaDataType.String.ToString(), FeatureUtil.GetStringForEmailDisplay());
            AddFieldObject("CCSMTP", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithMVDocPartialDefault());            
            AddFieldObject("CCGUID", SchemaDataType.LowerCaseString.ToString(), FeatureUtil.GetGuidMVType());
            AddFieldObject("BCC", SchemaDataType.LongString.ToString(), FeatureUtil.GetStringEmailRecipientType());
            AddFieldObject("BccDisplay", SchemaDataType.String.ToString(), FeatureUtil.GetStringForEmailDisplay());
            AddFieldObject("BccSMTP", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithMVDocPartialDefault());            
            AddFieldObject("BccGUID", SchemaDataType.LowerCaseString.ToString(), FeatureUtil.GetGuidMVType());
            // The compliance BCC set follows the same four-field pattern. However, none of the
            // copy-field calls below name it, so it is not grouped with RecipientList.
            AddFieldObject("BCCCompliance", SchemaDataType.LongString.ToString(), FeatureUtil.GetStringEmailRecipientType());
            AddFieldObject("BccComplianceDisp", SchemaDataType.String.ToString(), FeatureUtil.GetStringForEmailDisplay());
            AddFieldObject("BccComplianceSMTP", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithMVDocPartialDefault());            
            AddFieldObject("BccComplianceGUID", SchemaDataType.LowerCaseString.ToString(), FeatureUtil.GetGuidMVType());
            AddFieldObject("RecipientList", SchemaDataType.LongString.ToString(), FeatureUtil.GetStringEmailRecipientListType());
            AddFieldObject("XHeader", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());

            // These fields carry discovery, deletion and retention data. The three date fields all
            // use the millisecond UTC date feature set.
            AddFieldObject("EDiscoveryType", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault());
            AddFieldObject("DateDeleted", SchemaDataType.UtcDate.ToString(), FeatureUtil.GetUtcMilliSecDate());
            AddFieldObject("ExpiredTime", SchemaDataType.UtcDate.ToString(), FeatureUtil.GetUtcMilliSecDate());
            AddFieldObject("DeletionSeed", SchemaDataType.String.ToString(), FeatureUtil.GetGuidType());
            AddFieldObject("DeletedBy", SchemaDataType.String.ToString(), FeatureUtil.GetStringSortWODefSearchAndMV());
            AddFieldObject("RetentionType", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault());
            AddFieldObject("PstName", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());
            AddFieldObject("PstGUID", SchemaDataType.LowerCaseString.ToString(), FeatureUtil.GetGuidType());
            AddFieldObject("AzureRetentionTags", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutDefaultSearchASort());

            // Each call pairs an aggregate field with its three part fields, in the order Display,
            // SMTP, GUID.
            AddCopyFieldWithMultipleSource("From", new List<string> { "FromDisplay", "FromSMTP", "FromGUID" });
            AddCopyFieldWithMultipleSource("To", new List<string> { "ToDisplay", "ToSMTP", "ToGUID" });
            AddCopyFieldWithMultipleSource("CC", new List<string> { "CCDisplay", "CCSMTP", "CCGUID" });
            AddCopyFieldWithMultipleSource("BCC", new List<string> { "BccDisplay", "BccSMTP", "BccGUID" });
            // The list holds 12 names: three parts each for From, To, CC and BCC, in that order.
            AddCopyFieldWithMultipleSource("RecipientList", new List<string> { "FromDisplay", "FromSMTP", "FromGUID", "ToDisplay", "ToSMTP", "ToGUID", "CCDisplay", "CCSMTP", "CCGUID", "BccDisplay", "BccSMTP", "BccGUID" });
        }
    }
}
