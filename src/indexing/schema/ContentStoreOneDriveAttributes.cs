/*
 * Registers the OneDrive content store type name with the shared attribute base; it keeps the base
 * unique key.
 */
using com.pelvevel.biz.indexing.datacontract;
using com.pelvevel.biz.indexing.role;

namespace com.pelvevel.biz.indexing.schema
{
    public class ContentStoreOneDriveAttributes : ContentStoreAttribute
    {
        public const string TYPE_NAME = "ContentStoreOneDrive";

        public ContentStoreOneDriveAttributes(ContentStoreSchemaReq schemaReq) : base(schemaReq)
        {
        }

        protected override string GetTypeName()
        {
            return TYPE_NAME;
        }

        /// <summary>
        /// Left empty, so this type adds no schema fields of its own.
        /// </summary>
        protected override void PopulateSchema()
        {
        }

    }
}
