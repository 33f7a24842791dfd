using System;
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class EDiscoveryBrowseDetailInput
    {
        public EDiscoveryBrowseAppsInfo apps;
        public string path;
        public string protocol;
        public string showNetworkDrive;
        public string showNetworkDriveFieldSpecified;
        public string user;
        public int clientGroupId;
        public int clientID;
    }
}
