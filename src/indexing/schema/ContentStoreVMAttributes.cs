/*
 * Declares the schema fields for VM content store documents through the shared attribute base.
 * PopulateSchema adds numeric, string and GUID fields for each VM and picks a FeatureUtil feature
 * set for each field according to how it is used.
 */
using System;
using com.pelvevel.biz.indexing.datacontract;
using com.pelvevel.biz.indexing.role;

namespace com.pelvevel.biz.indexing.schema
{
    public class ContentStoreVMAttributes : ContentStoreAttribute
    {
        public const string TYPE_NAME = "ContentStoreVMAttributes";

        public ContentStoreVMAttributes(ContentStoreSchemaReq schemaReq) : base(schemaReq)
        {
        }

               
        protected override String GetTypeName()
        {
            return TYPE_NAME;
        }

        protected override void PopulateSchema()
        {
            // Ticks is the only field with facet and stored numeric features; the client and
            // application ids below use plain Int defaults.
            this.AddFieldObject("Ticks", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericWithFacetAndStored());            
            this.AddFieldObject("VSAClientId", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault());
            this.AddFieldObject("VSAApplicationId", SchemaDataType.Int.ToString(), FeatureUtil.GetNumericDefault());
            this.AddFieldObject("VMName", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault());
            this.AddFieldObject("VMHypervisor", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault());
            // VMUniqueIdentifier uses the GUID type, unlike the other string fields.
            this.AddFieldObject("VMUniqueIdentifier", SchemaDataType.String.ToString(), FeatureUtil.GetGuidType());
            this.AddFieldObject("VMClientName", SchemaDataType.String.ToString(), FeatureUtil.GetStringDefault());
            // The descriptive VM properties from VMDataCenter through VMVersion share the DocA
            // stored string features.
            this.AddFieldObject("VMDataCenter", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());
            this.AddFieldObject("VMCluster", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());
            this.AddFieldObject("VMHost", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());
            this.AddFieldObject("VMHostVersion", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());
            this.AddFieldObject("VMOperatingSystem", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());
            this.AddFieldObject("VMShape", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());
            this.AddFieldObject("VMToolsVersion", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());
            this.AddFieldObject("VMVersion", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());
            // Byte sizes are Long because Int cannot go past 2,147,483,647, about 2 GB.
            this.AddFieldObject("VMProvisionedSizeInBytes", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault());
            this.AddFieldObject("VMUsedSizeInBytes", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault());
            this.AddFieldObject("VMGuestSizeInBytes", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault());
            this.AddFieldObject("VMGuestSizeInBytes", SchemaDataType.Long.ToString(), FeatureUtil.GetNumericDefault());
            // VMDataStore and VMGuestHostName are the only fields using the
            // GetStringWithMVDocPartial features.
            this.AddFieldObject("VMDataStore", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithMVDocPartial());
            this.AddFieldObject("VMGuestHostName", SchemaDataType.String.ToString(), FeatureUtil.GetStringWithMVDocPartial());
            // Foreign Key reference to Docs-a collection
            this.AddFieldObject("VMDetailsDocId", SchemaDataType.String.ToString(), FeatureUtil.GetStringDocAStored());

        }

    }
}
