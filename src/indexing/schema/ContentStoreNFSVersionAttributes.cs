/*
 * Declares the schema of the NFS version core as seven fields, each with a Solr data type and a
 * FeatureUtil feature set, and overrides the unique key with CVTurboGUIDKey. That key is the
 * destIdField that the NFS latest config's transaction processor, version processor and prune
 * handler write to, so renaming it means changing all of them.
 */
using System;
using CVInfoRetrievalService.DataContract;

namespace com.pelvevel.biz.indexing.schema
{
    public class ContentStoreNFSVersionAttributes: ContentStoreAttribute
    {
        public const String TYPE_NAME = "ContentStoreNFSVersion";

        public ContentStoreNFSVersionAttributes(biz.indexing.role.ContentStoreSchemaReq schemaReq) : base(schemaReq)
        {

        }

        protected override String GetUniqueKeyFieldName() {
            return "CVTurboGUIDKey";
        }

        protected override String GetTypeName() {
            return TYPE_NAME;
        }

        protected override void PopulateSchema() {
            // contentid is the only field marked required here; the version processor in the
            // latest config routes by it.
            AddFieldObject("contentid", datacontract.SchemaDataType.String.ToString(), FeatureUtil.GetRequiredField());
            AddFieldObject("ContainsExtent", datacontract.SchemaDataType.Boolean.ToString(), FeatureUtil.GetNumericDefault());
            AddFieldObject("ExtentSize", datacontract.SchemaDataType.Long.ToString(), FeatureUtil.GetNumericWithFacetAndStored());
            AddFieldObject("LinkTarget", datacontract.SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());
            AddFieldObject("DateDeletedHighPrec", datacontract.SchemaDataType.Long.ToString(), FeatureUtil.GetNumericWithFacetAndStored());
            AddFieldObject("VtimeSec", datacontract.SchemaDataType.UtcDate.ToString(), FeatureUtil.GetUtcSecDate());
            AddFieldObject("XtndAttrs", datacontract.SchemaDataType.Binary.ToString(), FeatureUtil.GetStored());
        }
    }
}
