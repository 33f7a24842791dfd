/*
 * Describes one download: its ids, container, destination path, description, times kept as
 * strings, size in KB, file type, restore job, retention days, integer status, success and total
 * item counts, and the user's GUID and name.
 */
namespace DM2ContentIndexingDataContract
{
    public class GDownLoadItem
    {
        public int attribute;
        public string containerID;
        public string createTime;
        public string description;
        public string destinationPath;
        public string downLoadID;
        public string downLoadSetID;
        public string downloadTime;
        public long fileSizeKB;
        public int fileType;
        public int restoreJobID;
        public int retentionDays;
        public int status;
        public int successItemsCount;
        public int totalItemsCount;
        public string userGUID;
        public string userName;
    }
}
