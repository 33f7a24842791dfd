/*
 * Summary of one profile task: its id, summary text, start date as a long, type, status and user.
 */
namespace WebReportMsg
{
    public class ProfileTaskInfo
    {
        public int taskId;
        public string summary;
        public long startDate;
        public ProfileTaskType taskType;
        public ProfileTaskStatus status;
        public CvEntitiesMsg.UserEntity user;
    }
}
