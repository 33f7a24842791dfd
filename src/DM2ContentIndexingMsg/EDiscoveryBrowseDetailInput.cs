/*
 * Describes what to browse: client and client group ids, a path, a protocol string, app info and a
 * user, plus a network-drive flag and its separate specified flag.
 */
namespace DM2ContentIndexingMsg
{
    public class EDiscoveryBrowseDetailInput
    {
        public EDiscoveryBrowseAppsInfo apps;
        public int clientGroupId;
        public int clientID;
        public string path;
        public string protocol;
        public bool showNetworkDrive;
        public bool showNetworkDriveFieldSpecified;
        public EDiscoveryBrowseUser user;
    }
}
