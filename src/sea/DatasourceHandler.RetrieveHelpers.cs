using System.Collections.Generic;
using System.Linq;
using DM2ContentIndexingMsg;
using DM2WebLib.Utils;

namespace com.pelvevel.biz.sea
{
    public partial class DatasourceHandler
    {
        /// <summary>
        /// Sets each collection's schema from its first data source; a V2 call also brings the dynamic fields.
        /// </summary>
        private void SetSchemaForDatasources(IEnumerable<SECollectionInfo> collections, int userId, GetCollectionsResp resp, bool isV2 = false)
        {
            SchemaConfigHandler schemaHandler = new SchemaConfigHandler();
            foreach (SECollectionInfo collection in collections)
            {
                GetCollectionsResp schemaResp = schemaHandler.GetSchemaFieldForDataSource(userId, collection.datasources[0].datasourceId, isV2);
                if (schemaResp?.error != null && schemaResp.error.errorCode > 0)
                {
                    LogUtil.getLogger().DebugLvl("DatasourceHandler:SetSchemaForDatasources", 2, "No schema for data source [{0}]: {1}",
                        collection.datasources[0].datasourceId, schemaResp.error.errLogMessage);
                    continue;
                }
                // Both groups of the caller run in parallel on the same response.
                lock (resp)
                {
                    collection.schema = schemaResp?.collections?.FirstOrDefault()?.schema;
                }
            }
        }

        /// <summary>
        /// Adds the stored SQL server version of the first data source to its returned properties when it is not there yet.
        /// </summary>
        private void RetrieveSqlVersionForDataSource(GetCollectionsResp resp)
        {
            SEDataSource ds = resp.collections[0].datasources[0];
            ds.properties = ds.properties ?? new List<SEProperty>();
            if (ds.properties.Exists(prop => prop.propertyName == SqlVersionProperty))
            {
                return;
            }
            string version = GetDataSourceProperty(ds.datasourceId, SqlVersionProperty);
            if (!string.IsNullOrEmpty(version))
            {
                ds.properties.Add(new SEProperty { propertyName = SqlVersionProperty, propertyValue = version });
            }
        }

        private const string SqlVersionProperty = "sqlversion";

        /// <summary>
        /// GetDataSources' names for MassageSEProperty (generic only to stand beside the one of the same parameter types):
        /// the schema goes to the GUI as JSON with its secrets decoded for edit, which is the reverse massage.
        /// </summary>
        public static void MassageSEProperty<T>(T collectionResp, bool guiSchemaToJson, bool isEdit) where T : GetCollectionsResp
        {
            MassageSEProperty(collectionResp, isDeMassage: guiSchemaToJson, isEdit: isEdit);
        }
    }
}
