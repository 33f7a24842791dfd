/*
 * Gathers ids, names, type, description and an access node ClientEntity list for one data source,
 * with an SEProperty list. It nests SEConnectionProperty, SESchedule and SEDSStatus, so one object
 * carries connection, schedule and status together.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class SEDataSource
    {
        public List<global::CvEntitiesMsg.ClientEntity> accessNodes;
        public string actualCoreName;
        public int attribute;
        public int clientId;
        public int cloudID;
        public SEConnectionProperty connectionProperty;
        public int coreId;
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
