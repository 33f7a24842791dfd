// Stand-in for the management server's power-restore request, which its scheduler takes.
namespace DM2WebDB
{
    public class StartPowerRstSearchReq
    {
        public int appType;
        public int backupSetId;
        public uint srcClientId;
        public uint destClientId;
        public string destPath;
        public string extendedOpts;
        public string netUserName;
        public string netUserPswd;
        public uint searchId;
        public string userName;
        public uint CopyPrecedence;
        public bool ConvertToPDF;
        public StartRestoreReq restoreReq;
        public DM2ContentIndexingDataContract.DownloadOptions DownloadOptions;
    }
}
