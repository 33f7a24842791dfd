/*
 * Role schema contract in which Init takes request info and the other methods return the schema
 * request and the config changes for before and after the schema change.
 */
using com.pelvevel.biz.indexing.datacontract;
using com.pelvevel.biz.indexing.schema;
using CVInfoRetrievalService.DataContract;
namespace com.pelvevel.biz.indexing.role
{
    public interface IRoleBaseSchema
    {
        void Init(RoleSchemaReqInfo reqInfo);
        SchemaRequest GetSchemaRequest();
        ConfigRequestWrapper PreSchemaConfigChange();
        ConfigRequestWrapper PostSchemaConfigChange();
    }
}
