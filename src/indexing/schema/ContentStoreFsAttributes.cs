/*
 * Defines the index schema for the file system content store type, ContentStoreFS. PopulateSchema
 * registers sixteen fields through AddFieldObject, and each field pairs a SchemaDataType with a
 * feature set from FeatureUtil. There is no unique key override here, so the key field is whatever
 * the ContentStoreAttribute base supplies.
 */
using System;
using CVInfoRetrievalService.DataContract;
using com.pelvevel.biz.indexing.role;
using com.pelvevel.biz.indexing.datacontract;

namespace com.pelvevel.biz.indexing.schema
{
    public class ContentStoreFsAttributes : ContentStoreAttribute
    {
        public const string TYPE_NAME = "ContentStoreFS";
        public ContentStoreFsAttributes(ContentStoreSchemaReq schemaReq) : base(schemaReq)
        {
        }

        protected override string GetTypeName()
        {
            return TYPE_NAME;
        }

        /// <summary>
        /// Method to generate schema fields for Universal Metadata Type
        /// </summary>
        protected override void PopulateSchema()
        {
            // Only IdxMetaData uses LongString with the stored-only feature set; the three string
            // fields that follow it use the GUID feature set.
            AddFieldObject("IdxMetaData", SchemaDataType.LongString.ToString(), FeatureUtil.GetStored());
            AddFieldObject("IdxViewId", SchemaDataType.String.ToString(), FeatureUtil.GetGuidType());
            AddFieldObject("IdxFlags", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault());
            AddFieldObject("IdxComponentId", SchemaDataType.String.ToString(), FeatureUtil.GetGuidType());
            // All seven Boolean flags use the numeric feature set with faceting and storage, while
            // the Int flag and job type fields use the numeric default.
            AddFieldObject("IdxIsPseudo", SchemaDataType.Boolean.ToString(), FeatureUtil.GetNumericWithFacetAndStored());
            AddFieldObject("IdxInfoType", SchemaDataType.String.ToString(), FeatureUtil.GetGuidType());
            AddFieldObject("IdxJobType", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault());
            AddFieldObject("IdxIsValidSystemState", SchemaDataType.Boolean.ToString(), FeatureUtil.GetNumericWithFacetAndStored());
            AddFieldObject("IdxIsFullSystemState", SchemaDataType.Boolean.ToString(), FeatureUtil.GetNumericWithFacetAndStored());
            AddFieldObject("IdxIsIncrSystemState", SchemaDataType.Boolean.ToString(), FeatureUtil.GetNumericWithFacetAndStored());
            AddFieldObject("IdxIsJobCommitted", SchemaDataType.Boolean.ToString(), FeatureUtil.GetNumericWithFacetAndStored());
            AddFieldObject("IdxIsSystemStateJob", SchemaDataType.Boolean.ToString(), FeatureUtil.GetNumericWithFacetAndStored());
            AddFieldObject("IdxIsAged", SchemaDataType.Boolean.ToString(), FeatureUtil.GetNumericWithFacetAndStored());
            AddFieldObject("IdxJobFlags", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault());
            AddFieldObject("IdxArchiveFileFlags", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault());
            // The creation time is stored as an Int, not a date type, and it is the one Int field
            // that gets the facet-and-stored features.
            AddFieldObject("IdxArchiveFileCreationTime", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericWithFacetAndStored());
        }
    }
}
