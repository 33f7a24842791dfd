using com.pelvevel.biz.indexing.datacontract;
using com.pelvevel.biz.indexing.role;

namespace com.pelvevel.biz.indexing.schema
{
    /// <summary>
    /// Cloud PaaS Workload Attributes.
    /// </summary>
    public class ContentStoreCloudPaaSAttributes : ContentStoreAttribute
    {
        public const string TYPE_NAME = "ContentStoreCloudPaaS";

        /// <summary>
        /// Cloud PaaS Workload attributes, which extends CCS Pipeline content store.
        /// </summary>
        /// <param name="schemaReq">Schema request.</param>
        public ContentStoreCloudPaaSAttributes(ContentStoreSchemaReq schemaReq)
            : base(schemaReq)
        {
        }

        /// <summary>
        /// Get the content store type name.
        /// </summary>
        /// <returns>The Content Store type.</returns>
        protected override string GetTypeName()
        {
            return TYPE_NAME;
        }

        /// <summary>
        /// Key will be the field name CVTurboGUIDKey set in the schema.
        /// </summary>
        /// <returns>The field which will be the ID in the target.</returns>
        protected override string GetUniqueKeyFieldName()
        {
            // This name must match a field the schema holds; here it is not added in
            // PopulateSchema, so the base class is expected to supply it.
            return "CVTurboGUIDKey";
        }

        /// <summary>
        /// Populate schema with content store fields and workload fields.
        /// </summary>
        protected override void PopulateSchema()
        {
            // BackupStatus is an Int with the numeric set, so it can be faceted and shown but has
            // no Sorting flag.
            AddFieldObject("BackupStatus", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault());
            AddFieldObject("BackupTag", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault());
            // Every OCID field uses GetGuidType, which is searchable and facetable but not shown
            // in results, while the paired name field uses GetStringDefault and is shown.
            AddFieldObject("BackupTagOCID", SchemaDataType.String.ToString(), FeatureUtil.GetGuidType());
            // These Boolean fields reuse the numeric set; the flags do not depend on the data type
            // passed next to them.
            AddFieldObject("IsExternal", SchemaDataType.Boolean.ToString(), FeatureUtil.GetNumericDefault());
            AddFieldObject("KeepForever", SchemaDataType.Boolean.ToString(), FeatureUtil.GetNumericDefault());
            AddFieldObject("LocalCopy", SchemaDataType.Boolean.ToString(), FeatureUtil.GetNumericDefault());
            AddFieldObject("ServiceName", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault());
            AddFieldObject("ServiceOCID", SchemaDataType.String.ToString(), FeatureUtil.GetGuidType());
            // CreatedBy and IdentityDomain use the GUID set, so they can be searched and faceted
            // but are not returned in results.
            AddFieldObject("CreatedBy", SchemaDataType.String.ToString(), FeatureUtil.GetGuidType());
            AddFieldObject("IdentityDomain", SchemaDataType.String.ToString(), FeatureUtil.GetGuidType());
            AddFieldObject("CompartmentName", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault());
            AddFieldObject("CompartmentOCID", SchemaDataType.String.ToString(), FeatureUtil.GetGuidType());
            AddFieldObject("DBSystemName", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault());
            AddFieldObject("DBSystemOCID", SchemaDataType.String.ToString(), FeatureUtil.GetGuidType());
            AddFieldObject("DBHomeName", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault());
            AddFieldObject("DBHomeOCID", SchemaDataType.String.ToString(), FeatureUtil.GetGuidType());
            AddFieldObject("DBNodeName", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault());
            AddFieldObject("DBNodeOCID", SchemaDataType.String.ToString(), FeatureUtil.GetGuidType());
            AddFieldObject("Region", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault());
            // LongString fields carry no FacetOrExport, so Description and MetaInfo cannot be
            // faceted or sorted; they are only searched and shown.
            AddFieldObject("Description", SchemaDataType.LongString.ToString(), FeatureUtil.GetLongString());
            AddFieldObject("MetaInfo", SchemaDataType.LongString.ToString(), FeatureUtil.GetLongString());
        }

    }

}
