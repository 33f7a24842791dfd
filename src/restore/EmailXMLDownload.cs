using DM2ContentIndexingDataContract;
using DM2WebLib;
using LegacyGlobalInitializer = com.pelvevel.biz.legacy.GlobalInitializer;

namespace com.pelvevel.biz.restore
{
    /// <summary>
    /// Download status checks for the e-mail downloads of one user.
    /// </summary>
    public class EmailXMLDownload : DownLoad
    {
        private readonly EvDebugDM2Wrapper _logger = LegacyGlobalInitializer.getLogger();

        public EmailXMLDownload(string userGUID)
        {
            UserGUID = userGUID;
        }

        protected string UserGUID { get; }

        protected EvDebugDM2Wrapper Logger { get { return _logger; } }

        /// <summary>
        /// Creating while the zip process of the download still runs, otherwise the default status
        /// that marks the download as failed.
        /// </summary>
        protected EJobStatus RunningZip(string processName, string downloadId)
        {
            int procId;
            if (IsProcessRunning(processName, downloadId, out procId))
            {
                Logger.DebugLvl("EmailXMLDownload:RunningZip", 5, "{0} is running with process id [{1}] for download [{2}]", processName, procId, downloadId);
                return EJobStatus.Creating;
            }
            return default(EJobStatus);
        }
    }
}
