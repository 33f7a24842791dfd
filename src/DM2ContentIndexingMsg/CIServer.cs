/*
 * Describes one search server: URL, host, ports, client, cloud and data source ids, collections,
 * credentials, schema version, multi-node settings, and server and provider types. Clone makes a
 * copy whose fields can be reassigned without touching the original.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class CIServer
    {
        public int basePort;
        public int ccn;
        public string cIServerURL;
        public int clientId;
        public string clientName;
        public int cloudID;
        public List<string> collections;
        public string context;
        public UserInfo credentials;
        public int dataSourceId;
        public string engineID;
        public string engineName;
        public string entityGUID;
        public global::CvEntitiesMsg.EntityType entityType;
        public string hostName;
        public int indexServerClientId;
        public string internalCloudName;
        public bool isDefaultCIServer;
        public bool isMultiNodeDataSource;
        public bool isUnity;
        public int multiNodeDataSourceId;
        public int recoveryPointId;
        public int schemaVersion;
        public global::AppMsg.CloudServerType serverType;
        public SearchProvider type;
        public string version;

        public CIServer Clone()
        {
            // MemberwiseClone is shallow: the copy shares the collections list and the credentials
            // object, so changing their contents shows in both, while reassigning a field does
            // not.
            return (CIServer)MemberwiseClone();
        }
    }
}
