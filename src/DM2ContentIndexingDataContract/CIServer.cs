/*
 * Describes an index server: host name, base port, URL and context, the owning client and cloud
 * id, a unity flag, and server and search provider types taken from other namespaces.
 */
namespace DM2ContentIndexingDataContract
{
    public class CIServer
    {
        public int basePort;
        public string cIServerURL;
        public int clientId;
        public string clientName;
        public int cloudID;
        public string context;
        public string hostName;
        public bool isUnity;
        public global::AppMsg.CloudServerType serverType;
        public global::DM2ContentIndexingMsg.SearchProvider type;
    }
}
