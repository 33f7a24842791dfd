/*
 * Merges the schemas of a federated search's data sources into one. Source ids come from each
 * search info's handlers, or from the info itself when it has none, with duplicates removed. Each
 * source's schema is fetched with the instance's userId and retrieve flags, and its static and
 * dynamic fields are appended when their names are new. The response holds one collection with the
 * merged schema, or only the first error met.
 */
using System.Collections.Generic;
using System.Linq;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.sea
{
    /// <summary>
    /// Schema of a federated search: the fields of all its data sources, each field name once (first source wins).
    /// </summary>
    public class FederatedSchema
    {
        public int userId;
        public bool retrieveDynamicField;
        public bool retrieveInternalCopyField;

        public GetCollectionsResp getfederatedSchema(DCubeDataContract.FederatedSearchInfos response)
        {
            GetCollectionsResp resp = new GetCollectionsResp();
            // An error code above zero stops the merge before any schema is fetched; a null
            // response falls through and yields an empty schema.
            if (response?.error != null && response.error.errorCode > 0)
            {
                resp.error = response.error;
                return resp;
            }
            CVSchema schema = new CVSchema { schemaFields = new List<CVSchemaField>(), dynSchemaFields = new List<CVSchemaField>() };
            // Distinct fetches a shared source once: an info with handlers [3, 5] and an info
            // without handlers whose id is 5 give 3 and 5. A null or empty handler list falls back
            // to the info's own dataSourceId.
            IEnumerable<int> dataSourceIds = (response?.federatedSearchInfos ?? new List<DCubeDataContract.FederatedSearchInfo>())
                .SelectMany(info => info.handlerInfos?.Count > 0 ? info.handlerInfos.Select(handler => handler.dataSourceId) : new[] { info.dataSourceId })
                .Distinct();
            SchemaConfigHandler schemaHandler = new SchemaConfigHandler();
            foreach (int dataSourceId in dataSourceIds)
            {
                GetCollectionsResp dsResp = schemaHandler.GetSchemaFieldForDataSource(userId, dataSourceId, retrieveDynamicField, retrieveInternalCopyField);
                // One failing source aborts the whole merge: the fields gathered so far are
                // dropped and only that error is returned.
                if (dsResp?.error != null && dsResp.error.errorCode > 0)
                {
                    resp.error = dsResp.error;
                    return resp;
                }
                // A response without collections gives a null schema, which AddMissing treats as
                // no fields, so that source adds nothing.
                CVSchema dsSchema = dsResp?.collections?.FirstOrDefault()?.schema;
                AddMissing(schema.schemaFields, dsSchema?.schemaFields);
                AddMissing(schema.dynSchemaFields, dsSchema?.dynSchemaFields);
            }
            resp.collections = new List<SECollectionInfo> { new SECollectionInfo { schema = schema } };
            return resp;
        }

        private static void AddMissing(List<CVSchemaField> into, List<CVSchemaField> fields)
        {
            // First seen wins and order is kept: sources with [id, name] and then [name, size]
            // give [id, name, size]. Names compare case-sensitively, so Name and name both stay;
            // null input adds nothing.
            into.AddRange((fields ?? new List<CVSchemaField>()).Where(field => !into.Exists(have => have.fieldName == field.fieldName)));
        }
    }
}
