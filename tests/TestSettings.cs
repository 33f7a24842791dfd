using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using DM2WebLib;

namespace BackEnd.Tests
{
    /// <summary>
    /// Points the settings at a folder of the test's own: a free loopback port, a log folder and the
    /// stand-ins' data that ships beside the tests.
    /// </summary>
    public static class TestSettings
    {
        private static readonly object initLock = new object();
        private static string folder;

        public static string Folder
        {
            get
            {
                lock (initLock)
                {
                    if (folder == null)
                    {
                        folder = Path.Combine(Path.GetTempPath(), "backend-tests-" + Guid.NewGuid().ToString("N"));
                        Directory.CreateDirectory(folder);
                        string settings = Path.Combine(folder, dmConf.SettingsFileName);
                        File.WriteAllText(settings,
                            "<settings>" +
                            "<add key=\"WebServicePort\" value=\"" + FreePort() + "\" />" +
                            "<add key=\"IndexServerPort\" value=\"" + FreeInstancePort() + "\" />" +
                            "<add key=\"WebServiceAuthtoken\" value=\"QSDK tok-admin-1\" />" +
                            "<add key=\"LogFolder\" value=\"logs\" />" +
                            "<add key=\"DebugLevel\" value=\"5\" />" +
                            "<add key=\"ClientName\" value=\"webserver\" />" +
                            "<add key=\"DataFolder\" value=\"" + Path.Combine(AppContext.BaseDirectory, "stubs", "data") + "\" />" +
                            "</settings>");
                        dmConf.Load(settings);
                    }
                    return folder;
                }
            }
        }

        /// <summary>A free port 20002-20999: an index server of instance InstanceNNN (not the first, Instance001) listens on 20NNN (CloudUtils.IndexServerConfigure).</summary>
        public static int FreeInstancePort()
        {
            // Counts up from 20002 and returns the first port a loopback listener can bind; a
            // SocketException means the port is taken, so the next one is tried.
            for (int port = 20002; ; port++)
            {
                try
                {
                    TcpListener probe = new TcpListener(IPAddress.Loopback, port);
                    probe.Start();
                    probe.Stop();
                    return port;
                }
                catch (SocketException)
                {
                }
            }
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint after
            // Start.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
