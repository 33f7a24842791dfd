/*
 * One node within a cloud: the cloud's id, names, server type, status and role ids sit beside the
 * node's own client id and names, host, base port and status, plus the pool client id.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class AnalyticsNodeInfo
    {
        public int cloudID;
        public string engineName;
        public CloudServerType serverType;
        public int indexServerClientId;
        public string internalCloudName;
        public int indexSrvPoolClientId;
        public OperationStatus cloudStatus;
        public List<int> rolesInfo;
        public string cIServerURL;
        public int clientId;
        public string clientName;
        public int basePort;
        public string hostName;
        public OperationStatus nodeStatus;
        public string clientMangledName;
    }
}
