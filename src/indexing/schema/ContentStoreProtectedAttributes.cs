/*
 * Declares the field list for the schema type named ContentStoreProtected, using the same two
 * ContentStoreAttribute hooks that GetTypeName and PopulateSchema override. PopulateSchema makes
 * one AddFieldObject call per field in a fixed order, each with a name, the string form of a
 * SchemaDataType member, a FeatureUtil setting, null and 1. The fields cover archive file
 * placement, client and application identity, backup and job times and ids, stub details and
 * indexing status.
 */
using com.pelvevel.biz.indexing.datacontract;
using com.pelvevel.biz.indexing.role;
using System;

namespace com.pelvevel.biz.indexing.schema
{
    /// <summary>
    /// Schema for ContentStore Protected attributes.
    /// </summary>
    public class ContentStoreProtectedAttributes : ContentStoreAttribute
    {
        /// <summary>
        /// Name returned by GetTypeName, kept as a public constant so callers can refer to this
        /// schema type without building an instance.
        /// </summary>
        public const string TYPE_NAME = "ContentStoreProtected";

        /// <summary>
        /// The request is handed unchanged to the base class, and this class keeps no state of its
        /// own.
        /// </summary>
        public ContentStoreProtectedAttributes(ContentStoreSchemaReq schemaReq) : base(schemaReq)
        {
        }
        protected override string GetTypeName()
        {
            return TYPE_NAME;
        }

        /// <summary>
        /// Three long fields, AchiveFileId, ArchiveFileOffset and JobId, take
        /// GetNumericDefaultInPlaceUpdate, while every other numeric field in this list uses
        /// GetNumericDefault.
        /// </summary>
        protected override void PopulateSchema()
        {
            AddFieldObject("AchiveFileId", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefaultInPlaceUpdate(), null, 1);
            AddFieldObject("ArchiveFileGroup", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("ArchiveFileOffset", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefaultInPlaceUpdate(), null, 1);
            AddFieldObject("ArchiveFileLength", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("CommcellNumber", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("ClientId", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            // ClientName and PreviewPath are the only string fields here that use
            // GetStringSortWODefSearchAndMV, and every GUID-valued string field uses GetGuidType.
            AddFieldObject("ClientName", SchemaDataType.String.ToString(), FeatureUtil.GetStringSortWODefSearchAndMV(), null, 1);
            AddFieldObject("ClientGUID", SchemaDataType.String.ToString(), FeatureUtil.GetGuidType(), null, 1);
            // Every UtcDate field in this list, BackupStartDay included, uses GetUtcMilliSecDate
            // as its feature setting.
            AddFieldObject("BackupStartTime", SchemaDataType.UtcDate.ToString(), FeatureUtil.GetUtcMilliSecDate(), null, 1);
            AddFieldObject("BackupStartDay", SchemaDataType.UtcDate.ToString(), FeatureUtil.GetUtcMilliSecDate(), null, 1);
            AddFieldObject("BackupEndTime", SchemaDataType.UtcDate.ToString(), FeatureUtil.GetUtcMilliSecDate(), null, 1);
            AddFieldObject("AppType", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("ApplicationId", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("ApplicationGUID", SchemaDataType.String.ToString(), FeatureUtil.GetGuidType(), null, 1);
            AddFieldObject("SourceApplicationGUID", SchemaDataType.String.ToString(), FeatureUtil.GetGuidType(), null, 1);
            AddFieldObject("BackupSetGUID", SchemaDataType.String.ToString(), FeatureUtil.GetGuidType(), null, 1);
            AddFieldObject("ArchiveFileGroup", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("BackupJobId", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            // JobId is the only job id field given the in-place update setting, and BackupJobId,
            // RetentionJobId and the other job ids keep the plain numeric default.
            AddFieldObject("JobId", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefaultInPlaceUpdate(), null, 1);
            AddFieldObject("CIJobId", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("RetentionJobId", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("SpaceReclamationJobId", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("CVTurboGUID", SchemaDataType.String.ToString(), FeatureUtil.GetGuidType(), null, 1);
            AddFieldObject("ParentGUID", SchemaDataType.String.ToString(), FeatureUtil.GetGuidType(), null, 1);
            AddFieldObject("CVObjectGUID", SchemaDataType.String.ToString(), FeatureUtil.GetGuidType(), null, 1);
            // IsStub is declared as an Int, unlike the flag fields further down that use the
            // Boolean data type.
            AddFieldObject("IsStub", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("StubAFileId", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("StubAFileOffset", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("StubBackupTime", SchemaDataType.UtcDate.ToString(), FeatureUtil.GetUtcMilliSecDate(), null, 1);
            AddFieldObject("StubContentIndexTime", SchemaDataType.UtcDate.ToString(), FeatureUtil.GetUtcMilliSecDate(), null, 1);
            AddFieldObject("DataGUID", SchemaDataType.String.ToString(), FeatureUtil.GetGuidType(), null, 1);
            // These Boolean fields take GetNumericDefault as their feature setting, as the Int and
            // Long fields do.
            AddFieldObject("IsVisible", SchemaDataType.Boolean.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("ExtractedAt", SchemaDataType.UtcDate.ToString(), FeatureUtil.GetUtcMilliSecDate(), null, 1);
            AddFieldObject("PreviewPath", SchemaDataType.String.ToString(), FeatureUtil.GetStringSortWODefSearchAndMV(), null, 1);
            AddFieldObject("IsPruned", SchemaDataType.Boolean.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("IsContentIndexed", SchemaDataType.Boolean.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            // The status and id fields from here to the end are plain numeric fields with no
            // in-place update setting.
            AddFieldObject("ContentIndexingStatus", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("CMStatus", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("IndexCopyJobId", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("IndexCopyJobTime", SchemaDataType.UtcDate.ToString(), FeatureUtil.GetUtcMilliSecDate(), null, 1);
            AddFieldObject("IndexCopySrcAppId", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("CMDefinitionId", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
        }
    }
}
