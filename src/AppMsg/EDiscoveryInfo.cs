/*
 * Gathers an eDiscovery client's settings: custodian count, federated, inventory and listed data
 * sources with a list operation type, plan, content analyzer cloud, index server, owners, security
 * associations and user capabilities. The fields are independent; nothing in this class ties one
 * to another.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class EDiscoveryInfo
    {
        public int numberOfCustodians;
        public CvEntitiesMsg.SEADataSourceEntity federatedDataSource;
        public ListOperationType dataSourcesOperationType;
        public List<CvEntitiesMsg.SEADataSourceEntity> dataSources;
        public CvEntitiesMsg.SEADataSourceEntity inventoryDataSource;
        public CvEntitiesMsg.PlanEntity plan;
        public CvEntitiesMsg.SearchCloudEntity contentAnalyzerCloud;
        public CvEntitiesMsg.ClientEntity indexServer;
        public ClientOwners clientOwners;
        public SecurityAssociationForEntityList securityAssociations;
        public List<UserCapability> userCapabilities;
    }
}
