/*
 * Declares the schema of the file-system index-log core as four fields: a GUID-typed IdxStream, a
 * stored IdxLog string, a facetable stored IdxIsPlayed boolean and a stored host name string. Each
 * field's feature set comes from FeatureUtil, and datacontract.SchemaDataType supplies its type
 * name.
 */
using CVInfoRetrievalService.DataContract;
using System;

namespace com.pelvevel.biz.indexing.schema
{
    public class ContentStoreFsIdxLogsAttributes : ContentStoreAttribute
    {
        public const String TYPE_NAME = "ContentStoreFsIdxLogs";

        public ContentStoreFsIdxLogsAttributes(biz.indexing.role.ContentStoreSchemaReq schemaReq) : base(schemaReq)
        {

        }

        protected override String GetTypeName()
        {
            return TYPE_NAME;
        }


        protected override void PopulateSchema()
        {
            AddFieldObject("IdxStream", datacontract.SchemaDataType.String.ToString(), FeatureUtil.GetGuidType());
            AddFieldObject("IdxLog", datacontract.SchemaDataType.String.ToString(), FeatureUtil.GetStored());
            AddFieldObject("IdxIsPlayed", datacontract.SchemaDataType.Boolean.ToString(), FeatureUtil.GetNumericWithFacetAndStored());
            AddFieldObject("IdxLogHostNameMangled", datacontract.SchemaDataType.String.ToString(), FeatureUtil.GetStored());
        }
    }
}
