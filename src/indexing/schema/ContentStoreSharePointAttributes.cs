/*
 * Declares the SharePoint content store schema on top of the file-system attribute class.
 * PopulateSchema pairs each SharePoint field with a data type and a FeatureUtil feature set. It
 * does not call base.PopulateSchema, so this method itself adds only the eighteen fields listed.
 */
using System;
using com.pelvevel.biz.indexing.datacontract;
using com.pelvevel.biz.indexing.role;

namespace com.pelvevel.biz.indexing.schema
{
    public class ContentStoreSharePointAttributes : ContentStoreFsAttributes
    {
        public const string TYPE_NAME = "ContentStoreSharePoint";

        public ContentStoreSharePointAttributes(ContentStoreSchemaReq iSchemaInfo) : base(iSchemaInfo)
        {
        }

        protected override string GetTypeName()
        {
            return TYPE_NAME;
        }        

        // Add additional SharePoint specific attributes
        protected override void PopulateSchema()
        {
            // The numeric default features are used for the Int and Float fields and also for the
            // Boolean fields IsLatestVersion and HasAltPath.
            this.AddFieldObject("ObjectType", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault());
            // ChangeToken, ExportObjectMetadata and ACLInfo get only the stored feature set.
            this.AddFieldObject("ChangeToken", SchemaDataType.String.ToString(), FeatureUtil.GetStored());
            this.AddFieldObject("SPTitle", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault());
            this.AddFieldObject("Version", SchemaDataType.Float.ToString(), FeatureUtil.GetNumericDefault());
            this.AddFieldObject("IsLatestVersion", SchemaDataType.Boolean.ToString(), FeatureUtil.GetNumericDefault());
            this.AddFieldObject("SPObjectID", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault());
            this.AddFieldObject("Server", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault());
            this.AddFieldObject("SiteDBName", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault());            
            // Description is a LongString with long-string features, while ExportObjectMetadata,
            // also a LongString, is stored only.
            this.AddFieldObject("Description", SchemaDataType.LongString.ToString(), FeatureUtil.GetLongString());
            this.AddFieldObject("HasAltPath", SchemaDataType.Boolean.ToString(), FeatureUtil.GetNumericDefault());
            this.AddFieldObject("ExportObjectMetadata", SchemaDataType.LongString.ToString(), FeatureUtil.GetStored());
            this.AddFieldObject("TypeName", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault());
            this.AddFieldObject("UserName", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault());
            this.AddFieldObject("WebApplicationID", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault());
            // DirPath uses the path string type instead of the string default.
            this.AddFieldObject("DirPath", SchemaDataType.String.ToString(), FeatureUtil.GetPathStringType());
            this.AddFieldObject("ACLInfo", SchemaDataType.String.ToString(), FeatureUtil.GetStored());
            // Both GUID fields, for web and site collection, use the GUID type.
            this.AddFieldObject("SPWebGUID", SchemaDataType.String.ToString(), FeatureUtil.GetGuidType());
            this.AddFieldObject("SPSiteCollectionGUID", SchemaDataType.String.ToString(), FeatureUtil.GetGuidType());
        }
    }
}
