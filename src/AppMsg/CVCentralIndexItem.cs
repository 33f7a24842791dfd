/*
 * One index item as plain public fields: guid with parent, version and external guids, name,
 * current and old paths, times kept as strings, integer and string flags, a pass-down flag, and
 * NameValueMaps for current and old properties.
 */
namespace AppMsg
{
    public class CVCentralIndexItem
    {
        public string guid;
        public string parentGuid;
        public string versionGuid;
        public string name;
        public string itemPath;
        public string oldPath;
        public string cloudItemId;
        public string groupId;
        public string creationTime;
        public string modifiedTime;
        public string categoryTag;
        public int datatype;
        public string cvflags;
        public string processingInfo;
        public string idxItemXML;
        public int indexingFlag;
        public int specialFlags;
        public int tranClientId;
        public PassDownFlag passDownFlag;
        public NameValueMaps customProperties;
        public NameValueMaps oldProperties;
        public string externalGuid;
        public string searchGroupFilter;
    }
}
