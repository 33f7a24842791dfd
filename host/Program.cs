using System;
using System.IO;
using System.Threading;
using CV.WebServer.Services;
using DM2WebLib;
using IndexServerStandIn;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.Ediscovery;
using DM2WebDB.CommServ;

namespace com.pelvevel.biz.host
{
    /// <summary>
    /// The start of the web back end: sets up logging and settings, loads the stand-ins' data and
    /// serves the jobs on 127.0.0.1 at the port the settings name until it is stopped.
    /// </summary>
    public static class Program
    {
        public static IndexServer IndexServer;

        [System.Runtime.InteropServices.DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        public static WebServiceHost Start()
        {
            GlobalInitializer.Initialize("DM2Web", dmConf.GetSetting("InstanceName", "Instance001"), false);
            string dataFolder = dmConf.GetFolderSetting("DataFolder", "stubs/data");
            WebSessionInfoServiceImpl.LoadUsers(Path.Combine(dataFolder, "users.xml"));
            DM2WebDB.WebDbStore.Load(dataFolder);
            lock (StaticEventUtilities.LockDcubeEventHandler)
                StaticEventUtilities.DcubeEventHandler = DcubeEvents.Handle;
            if (IndexServer == null)
            {
                IndexServer = new IndexServer(int.Parse(dmConf.GetSetting("IndexServerPort", "20000")));
                IndexServer.Start();
            }
            int port = int.Parse(dmConf.GetSetting("WebServicePort", "8405"));
            // The stand-ins of outside programs: the recall's archive folder, the host the zip program calls back and the zip program where the code starts it.
            Environment.SetEnvironmentVariable("ArchiveFolder", dmConf.GetFolderSetting("ArchiveFolder", Path.Combine(dataFolder, "archive")));
            Environment.SetEnvironmentVariable("WebServiceURL", "http://127.0.0.1:" + port);
            Environment.SetEnvironmentVariable("WebServiceAuthtoken", dmConf.GetSetting("WebServiceAuthtoken", ""));
            if (!OperatingSystem.IsWindows())
                setenv("ArchiveFolder", Environment.GetEnvironmentVariable("ArchiveFolder"), 1); // the native recall stand-in reads the process environment
            if (!OperatingSystem.IsWindows())
                File.Copy(Path.Combine(AppContext.BaseDirectory, "Dm2ZipFiles.py"), Directory.CreateDirectory(dmConf.getGalaxyHomeDir() + "\\Base").FullName + "\\Dm2ZipFiles.exe", true);
            // Blank stand-ins of the product files the code copies from GalaxyHome (the crawler package's), laid out there from the data folder.
            string galaxyHome = Path.Combine(dataFolder, "GalaxyHome");
            foreach (string file in OperatingSystem.IsWindows() || !Directory.Exists(galaxyHome) ? new string[0] : Directory.GetFiles(galaxyHome, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(dmConf.getGalaxyHomeDir(), Path.GetRelativePath(galaxyHome, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
            WebServiceHost host = new WebServiceHost(port, Routes.Table);
            host.Start();
            GlobalInitializer.getLogger().DebugLvl("Program:Start", 1, "Serving {0} routes on 127.0.0.1:{1}", Routes.Table.Count, port);
            return host;
        }

        public static void Main(string[] args)
        {
            using (WebServiceHost host = Start())
            {
                ManualResetEvent stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                Console.WriteLine("Serving on 127.0.0.1:" + dmConf.GetSetting("WebServicePort", "8405") + "; Ctrl+C stops.");
                stop.WaitOne();
            }
        }
    }
}
