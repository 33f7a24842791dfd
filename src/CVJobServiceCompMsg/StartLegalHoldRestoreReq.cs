/*
 * Requests a legal-hold restore into a destination client and path, with unsigned backupset and
 * client ids, container, download and user ids, and 64-bit extended options.
 */
namespace CVJobServiceCompMsg
{
    public class StartLegalHoldRestoreReq
    {
        public uint backupsetId;
        public string containerId;
        public uint destClientId;
        public long extendedOpts;
        public string downloadId;
        public string userId;
        public string destPath;
    }
}
