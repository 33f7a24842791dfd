/*
 * One admin preference: name, value, view id, creator and modifier with their times as longs, and
 * the users it targets by guid and by UserInformation.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class AdminPreferenceValue
    {
        public string createdBy;
        public long createTime;
        public string modifiedBy;
        public long modifiedTime;
        public List<string> userGUIDs;
        public List<UserInformation> userInfoList;
        public string userPrefName;
        public string userPrefValue;
        public string viewId;
    }
}
