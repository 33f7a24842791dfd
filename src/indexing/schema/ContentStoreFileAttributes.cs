/*
 * Declares the searchable schema for indexed file-system items as a subclass of
 * ContentStoreAttribute. GetTypeName identifies the schema, and PopulateSchema registers 80 fixed
 * fields and then 3 name patterns. Each registration pairs a literal field name with the string
 * form of a SchemaDataType value and a FeatureUtil feature set. The fixed fields cover path and
 * name parts, sizes, timestamps, hashes, ownership, paired SID and user-name permission lists,
 * classification data and extracted text. The patterned entries come last and use
 * AddDynamicFieldObject instead of AddFieldObject.
 */
using System;
using com.pelvevel.biz.indexing.datacontract;
using com.pelvevel.biz.indexing.role;
using CV.Web.Misc;

namespace com.pelvevel.biz.indexing.schema
{
    /// <summary>
    /// Keeps no state. The class only overrides the type-name and schema-population hooks.
    /// </summary>
    public class ContentStoreFileAttributes : ContentStoreAttribute
    {
        /// <summary>
        /// Because this is a public const, callers compile its value in directly. Changing it
        /// requires rebuilding any assembly that references it.
        /// </summary>
        public const String TYPE_NAME = "ContentStoreFile";

        public ContentStoreFileAttributes(ContentStoreSchemaReq schemaReq) : base(schemaReq) { }

        protected override string GetTypeName()
        {
            return TYPE_NAME;
        }

        /// <summary>
        /// Field names are literal strings and are case-sensitive. For example, "content" is all
        /// lower case, while every other fixed name here starts with a capital letter.
        /// </summary>
        protected override void PopulateSchema()
        {
            AddFieldObject("FilePath", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault());
            AddFieldObject("FileName", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault());
            AddFieldObject("FolderPath", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault());
            AddFieldObject("FileExtension", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault());
            AddFieldObject("Source", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault());
            AddFieldObject("ShareName", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault());
            AddFieldObject("DirectorySize", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault());
            AddFieldObject("ContentType", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault());
            // These Int flags use the faceted-and-stored numeric feature set rather than the
            // default numeric one.
            AddFieldObject("IsFile", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericWithFacetAndStored());
            AddFieldObject("IsFolder", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericWithFacetAndStored());
            // These timestamps use the millisecond UTC date feature set. ExpiryDate, further down,
            // uses the seconds variant instead.
            AddFieldObject("AccessTime", SchemaDataType.UtcDate.ToString(), FeatureUtil.GetUtcMilliSecDate());
            AddFieldObject("CreatedTime", SchemaDataType.UtcDate.ToString(), FeatureUtil.GetUtcMilliSecDate());
            AddFieldObject("LastSavedTime", SchemaDataType.UtcDate.ToString(), FeatureUtil.GetUtcMilliSecDate());
            // This String field is registered alongside the UTC date fields. It is a separate
            // field, not a derived copy of any of them; no copy-field call exists in this schema.
            AddFieldObject("ModifiedTimeAsStr", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());
            AddFieldObject("FileChangeTime", SchemaDataType.UtcDate.ToString(), FeatureUtil.GetUtcMilliSecDate());
            // The three hash fields and FileContentHash are plain strings with the doc-and-stored
            // feature set. FilePathHash is instead a Long with the default numeric set.
            AddFieldObject("FileNameModifiedTimeHash", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());
            AddFieldObject("FileNameModifiedTimeSizeHash", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());
            AddFieldObject("FileContentHash", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());
            AddFieldObject("STMode", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());
            AddFieldObject("Attributes", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());
            AddFieldObject("FileAttributes", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());
            AddFieldObject("OwnerSID", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());
            AddFieldObject("OwnerID", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());
            AddFieldObject("OwnerName", SchemaDataType.String.ToString(), FeatureUtil.GetStringSortWODefSearchAndMV());
            AddFieldObject("OwnerGroupName", SchemaDataType.String.ToString(), FeatureUtil.GetStringSortWODefSearchAndMV());
            AddFieldObject("FilePathHash", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault());
            // From here on, most permission entries come in SID and user-name pairs for each Allow
            // or Deny action: Delete, FullControl, Modify, ReadExecute, List and Write. The
            // Execute pair appears further down, with an Allow pair only. Almost all of them share
            // the same string feature set.
            AddFieldObject("ReadAccessSID", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutDefaultSearchASort());
            // The user-name counterpart of ReadAccessSID uses a different feature getter from the
            // SID list it sits beside.
            AddFieldObject("ReadAccessUserName", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithMVDocPartial());
            AddFieldObject("DenyAccessSID", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutDefaultSearchASort());
            AddFieldObject("AllowDeleteSID", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutDefaultSearchASort());
            AddFieldObject("AllowDeleteUsername", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutDefaultSearchASort());
            AddFieldObject("DenyDeleteSID", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutDefaultSearchASort());
            AddFieldObject("DenyDeleteUsername", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutDefaultSearchASort());
            AddFieldObject("AllowFullControlSID", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutDefaultSearchASort());
            AddFieldObject("AlowFullControlUsername", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutDefaultSearchASort());
            AddFieldObject("DenyFullControlSID", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutDefaultSearchASort());
            AddFieldObject("DenyFullControlUsername", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutDefaultSearchASort());
            AddFieldObject("AllowModifySID", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutDefaultSearchASort());
            AddFieldObject("AllowModifyUsername", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutDefaultSearchASort());
            AddFieldObject("DenyModifySID", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutDefaultSearchASort());
            AddFieldObject("DenyModifyUsername", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutDefaultSearchASort());
            AddFieldObject("AllowReadExecuteSID", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutDefaultSearchASort());
            AddFieldObject("AllowReadExecuteUsername", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutDefaultSearchASort());
            AddFieldObject("DenyReadExecuteSID", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutDefaultSearchASort());
            AddFieldObject("DenyReadExecuteUsername", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutDefaultSearchASort());
            AddFieldObject("AllowListSID", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutDefaultSearchASort());
            AddFieldObject("AllowListUsername", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutDefaultSearchASort());
            AddFieldObject("DenyListSID", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutDefaultSearchASort());
            AddFieldObject("DenyListUsername", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutDefaultSearchASort());
            AddFieldObject("AllowWriteSID", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutDefaultSearchASort());
            AddFieldObject("AllowWriteUsername", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutDefaultSearchASort());
            AddFieldObject("DenyWriteSID", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutDefaultSearchASort());
            AddFieldObject("DenyWriteUsername", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutDefaultSearchASort());
            AddFieldObject("ChangeTimeAsInt", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault());
            AddFieldObject("NotQualifiedForArchiving", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericWithFacetAndStored());
            AddFieldObject("AllowExecuteSID", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutDefaultSearchASort());
            AddFieldObject("AllowExecuteUsername", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutDefaultSearchASort());
            AddFieldObject("AllowFullControlUsername", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutDefaultSearchASort());
            // Boolean fields here, like Hidden, IsProtected and IsEncrypted, are registered with a
            // numeric feature set rather than a string one.
            AddFieldObject("MountPoint", SchemaDataType.Boolean.ToString(), FeatureUtil.GetNumericWithFacetAndStored());
            AddFieldObject("SizeOnDisk", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericWithFacetAndStored());
            AddFieldObject("Tags", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefaultMV());
            AddFieldObject("Hidden", SchemaDataType.Boolean.ToString(), FeatureUtil.GetNumericWithFacetAndStored());
            AddFieldObject("FolderName", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());
            AddFieldObject("IsCompound", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault());
            AddFieldObject("CollectId", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault());
            AddFieldObject("CollectOffset", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault());
            // Extracted text is the only LongString field in this schema. It uses the lazy
            // long-string feature set.
            AddFieldObject("content", SchemaDataType.LongString.ToString(), FeatureUtil.GetLazyLongStringDefSearchMV());
            AddFieldObject("CAState", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault());
            AddFieldObject("CountryName", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());
            AddFieldObject("CountryCode", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());
            AddFieldObject("Department", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());
            AddFieldObject("IsProtected", SchemaDataType.Boolean.ToString(), FeatureUtil.GetNumericWithFacetAndStored());
            AddFieldObject("IsEncrypted", SchemaDataType.Boolean.ToString(), FeatureUtil.GetNumericWithFacetAndStored());
            // Uses GetUtcSecDate, unlike the other date fields, which use GetUtcMilliSecDate.
            AddFieldObject("ExpiryDate", SchemaDataType.UtcDate.ToString(), FeatureUtil.GetUtcSecDate());
            AddFieldObject("SensivityScore", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericWithFacetAndStored());
            AddFieldObject("TotalEntityCount", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericWithFacetAndStored());
            AddFieldObject("UniqueEntityCount", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault());
            AddFieldObject("OwnerLocation", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());
            AddFieldObject("SourceName", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());
            AddFieldObject("SourceId", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());
            // These three entries register name patterns ending in "*" rather than fixed names.
            // The Int and String level patterns use the same feature sets as comparable fixed
            // fields above.
            AddDynamicFieldObject("ILevel_*", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericWithFacetAndStored());
            AddDynamicFieldObject("SLevel_*", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());
            // The "ignored_" pattern gets its own string feature set, which no fixed field in this
            // schema uses.
            AddDynamicFieldObject("ignored_*", SchemaDataType.String.ToString(), FeatureUtil.GetStringMVWithoutSearchStored());
        }
    }
}
