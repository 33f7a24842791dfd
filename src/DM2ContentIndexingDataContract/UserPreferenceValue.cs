/*
 * One stored user preference: name, value, setting, view name, owning user, and last modified time
 * as a long.
 */
namespace DM2ContentIndexingDataContract
{
    public class UserPreferenceValue
    {
        public long lastModifiedTime;
        public string prefName;
        public string prefValue;
        public string setting;
        public string userGUID;
        public string userName;
        public string viewName;
    }
}
