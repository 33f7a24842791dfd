// Stand-in for the native wrapper that connects a UNC share with credentials (Windows networking,
// not on this machine): the share is taken as a folder this machine reaches as it is, and a path
// that does not exist fails as the native connect would.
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
            if (!Directory.Exists(networkName) && !File.Exists(networkName))
                throw new Win32Exception(ERROR_BAD_NETPATH, "The network path was not found: " + networkName);
        }

        public void Dispose()
        {
        }
    }
}
