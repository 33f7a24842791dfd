using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class SEDataSource
    {
        public string actualCoreName;
        public int clientId;
        public int cloudID;
        public int coreId;
        public List<global::CvEntitiesMsg.ClientEntity> accessNodes;
        public int attribute;
        public SEConnectionProperty connectionProperty;
        public int datasourceId;
        public string datasourceName;
        public SEDSType datasourceType;
        public string description;
        public string displayName;
        public string infoMsg;
        public List<SEProperty> properties;
        public SESchedule schedule;
        public SEDSStatus status;
        public int userId;
    }
}
