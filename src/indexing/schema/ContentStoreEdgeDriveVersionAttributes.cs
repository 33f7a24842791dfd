using System;
using com.pelvevel.biz.indexing.datacontract;
using com.pelvevel.biz.indexing.role;

namespace com.pelvevel.biz.indexing.schema
{
    /// <summary>
    /// Schema object, will contain name and type of schema objects
    /// </summary>
    public class ContentStoreEdgeDriveVersionAttributes : ContentStoreAttribute
    {
        public const string TYPE_NAME = "ContentStoreEdgeDriveVersion";

        /// <summary>
        /// Parameterised Constructor
        /// </summary>
        /// <param name="schemaReq">Schema request object containing values received from UI</param>
        public ContentStoreEdgeDriveVersionAttributes(ContentStoreSchemaReq schemaReq) : base(schemaReq)
        {
        }

        /// <summary>
        /// Documents are keyed on CVTurboGUID rather than on the base class default.
        /// </summary>
        protected override string GetUniqueKeyFieldName()
        {
            return "CVTurboGUID";
        }

        protected override string GetTypeName()
        {
            return TYPE_NAME;
        }

        /// <summary>
        /// Adds only contentid as a required string field, and every other field comes from the
        /// base schema.
        /// </summary>
        protected override void PopulateSchema()
        {
            AddFieldObject("contentid", SchemaDataType.String.ToString(), FeatureUtil.GetRequiredField());
        }
    }
}
