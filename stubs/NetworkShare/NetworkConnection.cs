// Stand-in for the native wrapper that connects a UNC share with credentials (Windows networking,
// not on this machine): a share \\host\share is the folder host/share of this machine, as
// ShareCollection reads a host, and a path that does not exist fails as the native connect would.
using System;
using System.ComponentModel;
using System.IO;
using System.Net;

namespace DM2WebLib.UnManagedWrappers
{
    public class NetworkConnection : IDisposable
    {
        private const int ERROR_BAD_NETPATH = 53;

        public NetworkConnection(string networkName, NetworkCredential credentials)
        {
            string folder = LocalFolder(networkName);
            if (!Directory.Exists(folder) && !File.Exists(folder))
                throw new Win32Exception(ERROR_BAD_NETPATH, "The network path was not found: " + networkName);
        }

        /// <summary>The folder of this machine a share path \\host\share\... names.</summary>
        public static string LocalFolder(string networkName)
        {
            return networkName.TrimStart('\\').Replace('\\', '/');
        }

        public void Dispose()
        {
        }
    }
}
