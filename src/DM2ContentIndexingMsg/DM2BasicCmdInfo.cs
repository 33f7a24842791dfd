/*
 * Holds the details shared by the insert, info and edit messages and by view lists: command and
 * task ids, name, creator and modifier GUIDs and names, retention period and schedule options.
 */
namespace DM2ContentIndexingMsg
{
    public class DM2BasicCmdInfo
    {
        public int cmdid;
        public string createdByGuid;
        public string createdByName;
        public string modifiedByGuid;
        public string modifiedByName;
        public string name;
        public int retentionPeriod;
        public DM2ScheduleOptions scheduleOptions;
        public int taskId;
    }
}
