/*
 * Declares a small schema of application and backup metadata: the type name plus six fields
 * registered in PopulateSchema.
 */
using System;
using com.pelvevel.biz.indexing.datacontract;
using com.pelvevel.biz.indexing.role;
using CV.Web.Misc;

namespace com.pelvevel.biz.indexing.schema
{
    /// <summary>
    /// Unlike the email and file schemas, this type's name constant ends in "Attributes", matching
    /// the class name.
    /// </summary>
    public class ContentStoreMetaInfoAttributes : ContentStoreAttribute
    {
        public const String TYPE_NAME = "ContentStoreMetaInfoAttributes";

        public ContentStoreMetaInfoAttributes(ContentStoreSchemaReq schemaReq) : base(schemaReq) { }

        protected override string GetTypeName()
        {
            return TYPE_NAME;
        }

        /// <summary>
        /// Four numeric or GUID identifiers, one Long timestamp-like value, and a LongString
        /// holding DBPropertyXML with the plain long-string feature set.
        /// </summary>
        protected override void PopulateSchema()
        {
            AddFieldObject("ApplicationId", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault());
            AddFieldObject("ApplicationGUID", SchemaDataType.String.ToString(), FeatureUtil.GetGuidType());
            AddFieldObject("BackupSetGUID", SchemaDataType.String.ToString(), FeatureUtil.GetGuidType());
            AddFieldObject("CompletedJobId", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault());
            AddFieldObject("LogAfileCtime", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault());
            AddFieldObject("DBPropertyXML", SchemaDataType.LongString.ToString(), FeatureUtil.GetLongString());
        }
    }
}
