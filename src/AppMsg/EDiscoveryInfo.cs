using System.Collections.Generic;

namespace AppMsg
{
    public class EDiscoveryInfo
    {
        public int numberOfCustodians;
        public CvEntitiesMsg.SEADataSourceEntity federatedDataSource;
        public ListOperationType dataSourcesOperationType;
        public List<CvEntitiesMsg.SEADataSourceEntity> dataSources;
    }
}
