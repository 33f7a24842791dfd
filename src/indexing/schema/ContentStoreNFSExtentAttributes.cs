/*
 * Declares the schema fields for the NFS extent content store through the shared attribute base,
 * with its own unique-key field and type name.
 */
using System;
using com.pelvevel.biz.indexing.datacontract;
using com.pelvevel.biz.indexing.role;

namespace com.pelvevel.biz.indexing.schema
{
    public class ContentStoreNFSExtentAttributes : ContentStoreAttribute
    {
        public const string TYPE_NAME = "ContentStoreNFSExtent";

        public ContentStoreNFSExtentAttributes(ContentStoreSchemaReq schemaReq) : base(schemaReq)
        {
        }

        /// <summary>
        /// Overrides the base unique key, so extent documents are keyed on this field instead of
        /// whatever the base returns.
        /// </summary>
        protected override string GetUniqueKeyFieldName()
        {
            return "CVTurboGUIDKey";
        }

        protected override String GetTypeName()
        {
            return TYPE_NAME;
        }

        protected override void PopulateSchema()
        {
            // VersionTime, ExtentNumber and DateDeletedHighPrec are Long with facet and stored
            // features; only VtimeSec uses the UTC-date type and the UTC-seconds date feature.
            this.AddFieldObject("VersionTime", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericWithFacetAndStored());
            this.AddFieldObject("VtimeSec", SchemaDataType.UtcDate.ToString(), FeatureUtil.GetUtcSecDate());
            this.AddFieldObject("ExtentNumber", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericWithFacetAndStored());
            this.AddFieldObject("DateDeletedHighPrec", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericWithFacetAndStored());
        }
    }
}
