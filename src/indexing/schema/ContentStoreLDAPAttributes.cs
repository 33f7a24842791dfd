/*
 * Builds an indexing schema whose field names (DistinguishedName, SAMAccountName, MemberOf and so
 * on) follow directory object attributes. The constructor hands the schema request to
 * ContentStoreAttribute, and the two overrides supply the type name and the field list.
 * PopulateSchema registers 64 fixed fields and one wildcard field. Each registration gives a name,
 * a SchemaDataType member name as text and a feature set from FeatureUtil. Every registration
 * passes null and 1 as its last two arguments.
 */
using com.pelvevel.biz.indexing.role;
using System;
using com.pelvevel.biz.indexing.datacontract;

namespace com.pelvevel.biz.indexing.schema
{
    /// <summary>
    /// Holds no state of its own; everything it declares goes through AddFieldObject and
    /// AddDynamicFieldObject on the base class.
    /// </summary>
    public class ContentStoreLDAPAttributes : ContentStoreAttribute
    {
        /// <summary>
        /// Being public const, this text is copied into any assembly that references it at compile
        /// time, so a changed value reaches those callers only after they are rebuilt.
        /// </summary>
        public const string TYPE_NAME = "ContentStoreLDAPAttributes";
        /// <summary>
        /// Passes schemaReq unchanged to the base constructor and adds no work of its own.
        /// </summary>
        public ContentStoreLDAPAttributes(ContentStoreSchemaReq schemaReq) : base(schemaReq)
        {
            
        }
        /// <summary>
        /// Returns the constant rather than a literal, so the override and external readers of
        /// TYPE_NAME cannot drift apart.
        /// </summary>
        protected override string GetTypeName()
        {
            return TYPE_NAME;
        }
        /// <summary>
        /// The data type travels as the enum member's name, since ToString on an enum yields the
        /// identifier, for example SchemaDataType.Long gives "Long". The first argument of each
        /// call is the stored field name, so renaming one changes the schema rather than just a
        /// label.
        /// </summary>
        protected override void PopulateSchema()
        {
            // Plain string fields like this one use GetStringDefault; other string fields below
            // pick different FeatureUtil helpers, so copying a line means checking which helper it
            // should carry.
            AddFieldObject("AddressType", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault(), null, 1);
            AddFieldObject("Region", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault(), null, 1);
            AddFieldObject("CommonName", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault(), null, 1);
            AddFieldObject("CountryName", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault(), null, 1);
            AddFieldObject("OrganizationName", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault(), null, 1);
            // CountryCode is declared Int with the numeric feature set. CountryISOCode, near the
            // end, is a separate String field with string defaults.
            AddFieldObject("CountryCode", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            // DNSHostName uses GetStringWithDocPartial, the helper shared by the fifteen
            // ExtensionAttribute fields that follow and by fields such as PostalCode and Title.
            AddFieldObject("DNSHostName", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithDocPartial(), null, 1);
            AddFieldObject("Department", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault(), null, 1);
            // Description and ObjectClass use GetStringWithMVDocPartialDefault. DomainName and
            // ProxyAddresses use the similarly named GetStringWithMVDocPartial, so the two helpers
            // are easy to confuse.
            AddFieldObject("Description", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithMVDocPartialDefault(), null, 1);
            AddFieldObject("DisabledGatewayProxy", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefaultMV(), null, 1);
            AddFieldObject("DisplayName", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault(), null, 1);
            AddFieldObject("DistinguishedName", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault(), null, 1);
            AddFieldObject("DomainName", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithMVDocPartial(), null, 1);
            AddFieldObject("ExtensionAttribute1", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithDocPartial(), null, 1);
            AddFieldObject("ExtensionAttribute2", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithDocPartial(), null, 1);
            AddFieldObject("ExtensionAttribute3", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithDocPartial(), null, 1);
            AddFieldObject("ExtensionAttribute4", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithDocPartial(), null, 1);
            AddFieldObject("ExtensionAttribute5", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithDocPartial(), null, 1);
            AddFieldObject("ExtensionAttribute6", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithDocPartial(), null, 1);
            AddFieldObject("ExtensionAttribute7", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithDocPartial(), null, 1);
            AddFieldObject("ExtensionAttribute8", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithDocPartial(), null, 1);
            AddFieldObject("ExtensionAttribute9", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithDocPartial(), null, 1);
            AddFieldObject("ExtensionAttribute10", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithDocPartial(), null, 1);
            AddFieldObject("ExtensionAttribute11", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithDocPartial(), null, 1);
            AddFieldObject("ExtensionAttribute12", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithDocPartial(), null, 1);
            AddFieldObject("ExtensionAttribute13", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithDocPartial(), null, 1);
            AddFieldObject("ExtensionAttribute14", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithDocPartial(), null, 1);
            AddFieldObject("ExtensionAttribute15", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithDocPartial(), null, 1);
            AddFieldObject("FirstName", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault(), null, 1);
            // Long fields (GroupType, MsExchArchiveQuota, SAMAccountType, JobId) and Int fields
            // (CountryCode, InstanceType) all take GetNumericDefault. The choice of Int or Long is
            // the only difference between them here.
            AddFieldObject("GroupType", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("HomeDirectory", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithDocPartial(), null, 1);
            // HomeDrive and State are the only fields given GetStringSortWODefSearchAndMV.
            AddFieldObject("HomeDrive", SchemaDataType.String.ToString(), FeatureUtil.GetStringSortWODefSearchAndMV(), null, 1);
            AddFieldObject("InstanceType", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            // Each UtcDate field (LastLogon, LastLogonTimestamp, ModifiedTime, CreatedTime) is
            // paired with GetUtcMilliSecDate, keeping the data type and feature set consistent for
            // dates.
            AddFieldObject("LastLogon", SchemaDataType.UtcDate.ToString(), FeatureUtil.GetUtcMilliSecDate(), null, 1);
            AddFieldObject("LastLogonTimestamp", SchemaDataType.UtcDate.ToString(), FeatureUtil.GetUtcMilliSecDate(), null, 1);
            AddFieldObject("DeviceLocation", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault(), null, 1);
            AddFieldObject("EmailAddress", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault(), null, 1);
            // ManagedObjects shares GetStringMVWithoutDefaultSearchASort with MemberOf,
            // OrganizationalUnit, PostalAddress and ServicePrincipalName.
            AddFieldObject("ManagedObjects", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutDefaultSearchASort(), null, 1);
            AddFieldObject("MemberOf", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutDefaultSearchASort(), null, 1);
            AddFieldObject("MsExchArchiveQuota", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            // Declared as String but given GetGuidType, as ObjectSid is below, so the data type
            // and the feature helper differ in name for these two fields.
            AddFieldObject("MsExchMailboxGuid", SchemaDataType.String.ToString(), FeatureUtil.GetGuidType(), null, 1);
            AddFieldObject("FullName", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault(), null, 1);
            AddFieldObject("ObjectCategory", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithDocPartial(), null, 1);
            AddFieldObject("ObjectClass", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithMVDocPartialDefault(), null, 1);
            // ObjectClassCategory shares GetStringDocAStored with the SLevel_ wildcard field at
            // the end.
            AddFieldObject("ObjectClassCategory", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored(), null, 1);
            AddFieldObject("ObjectSid", SchemaDataType.String.ToString(), FeatureUtil.GetGuidType(), null, 1);
            AddFieldObject("OperatingSystem", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithDocPartial(), null, 1);
            AddFieldObject("OrganizationalUnit", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutDefaultSearchASort(), null, 1);
            AddFieldObject("PostalAddress", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutDefaultSearchASort(), null, 1);
            AddFieldObject("PostalCode", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithDocPartial(), null, 1);
            AddFieldObject("ProxyAddresses", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithMVDocPartial(), null, 1);
            AddFieldObject("SAMAccountName", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithDocPartial(), null, 1);
            AddFieldObject("SAMAccountType", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("ServicePrincipalName", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutDefaultSearchASort(), null, 1);
            AddFieldObject("LastName", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithDocPartial(), null, 1);
            AddFieldObject("State", SchemaDataType.String.ToString(), FeatureUtil.GetStringSortWODefSearchAndMV(), null, 1);
            AddFieldObject("StreetAddress", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithDocPartial(), null, 1);
            AddFieldObject("TelephoneNumber", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithDocPartial(), null, 1);
            AddFieldObject("Title", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithDocPartial(), null, 1);
            AddFieldObject("UserPrincipalName", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault(), null, 1);
            // ModifiedTime and CreatedTime come after the directory attributes, next to JobId.
            AddFieldObject("ModifiedTime", SchemaDataType.UtcDate.ToString(), FeatureUtil.GetUtcMilliSecDate(), null, 1);
            AddFieldObject("CreatedTime", SchemaDataType.UtcDate.ToString(), FeatureUtil.GetUtcMilliSecDate(), null, 1);
            AddFieldObject("JobId", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("CountryISOCode", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault(), null, 1);
            // Registered through AddDynamicFieldObject with a trailing asterisk rather than as a
            // fixed name, so one entry stands for every SLevel_ prefixed field. It uses the same
            // string type and GetStringDocAStored helper as ObjectClassCategory.
            AddDynamicFieldObject("SLevel_*", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored(), null, 1);
        }
    }
}
