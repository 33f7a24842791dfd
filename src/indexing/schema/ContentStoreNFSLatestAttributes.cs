/*
 * Declares the schema of the NFS latest core as eight fields, each with a Solr data type and a
 * feature set from FeatureUtil. Two of them are read by the NFS latest config: VtimeSec is the
 * prune handler's ticks field and VersionTime its extent index time field.
 */
using System;
using CVInfoRetrievalService.DataContract;

namespace com.pelvevel.biz.indexing.schema
{
    public class ContentStoreNFSLatestAttributes : ContentStoreAttribute
    {
        public const String TYPE_NAME = "ContentStoreNFSLatest";

        public ContentStoreNFSLatestAttributes(biz.indexing.role.ContentStoreSchemaReq schemaReq) : base(schemaReq)
        {

        }

        protected override String GetTypeName() {
            return TYPE_NAME;
        }

        protected override void PopulateSchema()
        {
            AddFieldObject("EntityMode", datacontract.SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());
            AddFieldObject("VersionTime", datacontract.SchemaDataType.Long.ToString(), FeatureUtil.GetNumericWithFacetAndStored());
            // FileChangeTime gets millisecond date features while VtimeSec gets second-precision
            // ones, though both are UtcDate.
            AddFieldObject("FileChangeTime", datacontract.SchemaDataType.UtcDate.ToString(), FeatureUtil.GetUtcMilliSecDate());
            AddFieldObject("ExtentSize", datacontract.SchemaDataType.Long.ToString(), FeatureUtil.GetNumericWithFacetAndStored());
            AddFieldObject("LinkTarget", datacontract.SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());
            AddFieldObject("DateDeletedHighPrec", datacontract.SchemaDataType.Long.ToString(), FeatureUtil.GetNumericWithFacetAndStored());
            AddFieldObject("VtimeSec", datacontract.SchemaDataType.UtcDate.ToString(), FeatureUtil.GetUtcSecDate());
            // XtndAttrs is binary and only stored.
            AddFieldObject("XtndAttrs", datacontract.SchemaDataType.Binary.ToString(), FeatureUtil.GetStored());
        }
    }
}
