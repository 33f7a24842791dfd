/*
 * An app type id with its group name and resource key and flags for email, file, offline and
 * online kinds.
 */
namespace DM2ContentIndexingMsg
{
    public class AppTypeInfo
    {
        public int appTypeId;
        public string groupName;
        public string groupNameResourceKey;
        public bool isEmailAppType;
        public bool isFileAppType;
        public bool isOfflineAppType;
        public bool isOnlineAppType;
    }
}
