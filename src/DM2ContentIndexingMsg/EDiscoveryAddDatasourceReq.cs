/*
 * Holds what adding data sources needs: two cloud ids, the index server client, inventory data
 * source and project ids, the project name, and the data source detail.
 */
namespace DM2ContentIndexingMsg
{
    public class EDiscoveryAddDatasourceReq
    {
        public int caCloudId;
        public int cloudId;
        public EDiscoveryGenericDatasource datasourceDetail;
        public int indexServerClientId;
        public int inventoryDsId;
        public int projectId;
        public string projectName;
    }
}
