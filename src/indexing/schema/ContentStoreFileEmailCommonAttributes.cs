/*
 * Declares a fixed field list for the schema type named ContentStoreFileEmailCommon. It overrides
 * two hooks of ContentStoreAttribute: GetTypeName supplies the constant name, and PopulateSchema
 * registers each field through the inherited AddFieldObject with a name, the string form of a
 * SchemaDataType member and a FeatureUtil setting.
 */
using com.pelvevel.biz.indexing.datacontract;
using com.pelvevel.biz.indexing.role;
using System;

namespace com.pelvevel.biz.indexing.schema
{
    /// <summary>
    /// Schema for ContentStore FileEmailCommon attributes.
    /// </summary>
    public class ContentStoreFileEmailCommonAttributes : ContentStoreAttribute
    {
        /// <summary>
        /// Returned by GetTypeName, and public so other code can name this schema type without an
        /// instance.
        /// </summary>
        public const string TYPE_NAME = "ContentStoreFileEmailCommon";

        public ContentStoreFileEmailCommonAttributes(ContentStoreSchemaReq schemaReq) : base(schemaReq)
        {
        }
        protected override string GetTypeName()
        {
            return TYPE_NAME;
        }

        /// <summary>
        /// All fields pass null and 1 as their last two arguments, and each field's FeatureUtil
        /// setting follows its data type, so ModifiedTime pairs UtcDate with GetUtcMilliSecDate.
        /// </summary>
        protected override void PopulateSchema()
        {
            AddFieldObject("DocumentType", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("Size", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("ItemState", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
            AddFieldObject("ModifiedTime", SchemaDataType.UtcDate.ToString(), FeatureUtil.GetUtcMilliSecDate(), null, 1);
            AddFieldObject("Err", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored(), null, 1);
            AddFieldObject("ErrorNumber", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored(), null, 1);
            AddFieldObject("body", SchemaDataType.LongString.ToString(), FeatureUtil.GetLazyLongStringDefSearch(), null, 1);
            AddFieldObject("Location", SchemaDataType.Location.ToString(), FeatureUtil.GetLocationType(), null, 1);
            AddFieldObject("Origination", SchemaDataType.Location.ToString(), FeatureUtil.GetLocationType(), null, 1);
            AddFieldObject("CAState", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault(), null, 1);
        }
    }
}
