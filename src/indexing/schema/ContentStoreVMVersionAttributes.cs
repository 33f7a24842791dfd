/*
 * Defines the schema of the VM version core. Its unique key is CVTurboGUIDKey, the field named as
 * destIdField by the version processor in ContentStoreVMConfigAttributes. It adds a single
 * required string field, contentid.
 */
using com.pelvevel.biz.indexing.datacontract;
using com.pelvevel.biz.indexing.role;

namespace com.pelvevel.biz.indexing.schema
{
    public class ContentStoreVMVersionAttributes : ContentStoreAttribute
    {
        public const string TYPE_NAME = "ContentStoreVMVersionAttributes";
        public ContentStoreVMVersionAttributes(ContentStoreSchemaReq schemaReq) : base(schemaReq)
        {

        }

        protected override string GetTypeName()
        {
            return TYPE_NAME;
        }

        protected override string GetUniqueKeyFieldName()
        {
            return "CVTurboGUIDKey";
        }
        protected override void PopulateSchema()
        {
            AddFieldObject("contentid", SchemaDataType.String.ToString(), FeatureUtil.GetRequiredField());
        }
    }
}
