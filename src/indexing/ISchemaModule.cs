/*
 * Schema and config edit contract. Each method takes a request plus a JObject of additional info
 * and returns a SchemaError.
 */
using com.pelvevel.biz.indexing.datacontract;
using CVInfoRetrievalService.DataContract;
using Newtonsoft.Json.Linq;
namespace com.pelvevel.biz.indexing
{
    public interface ISchemaModule
    {
        SchemaError SchemaEdit(SchemaRequest schRequest, JObject addtionalInfo);
        SchemaError ConfigEdit(ConfigRequestWrapper configRequest, JObject addtionalInfo);
    }
}
