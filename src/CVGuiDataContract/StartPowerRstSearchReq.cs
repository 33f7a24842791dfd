/*
 * Specifies a restore search: source and destination clients, destination path, backupset, app
 * type, search id, time range, network credentials, deleted-file switch, two expiration dates kept
 * as strings, and 64-bit extended options.
 */
namespace CVGuiDataContract
{
    public class StartPowerRstSearchReq
    {
        public string JobExpirationDate;
        public int appType;
        public int backupSetId;
        public int destClientId;
        public string destPath;
        public string netUserName;
        public string netUserPswd;
        public bool restoreDeletedFiles;
        public int searchId;
        public int srcClientId;
        public TimeRange timeRange;
        public string userName;
        public string LHJobExpirationDate;
        public long extendedOpts;
    }
}
