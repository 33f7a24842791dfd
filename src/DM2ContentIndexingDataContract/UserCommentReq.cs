/*
 * One user comment: its text, its own and parent comment ids, container, result set and session
 * ids, author guid and name, and create and modified times as longs.
 */
namespace DM2ContentIndexingDataContract
{
    public class UserCommentReq
    {
        public string comment;
        public string commentID;
        public string containerID;
        public long createTime;
        public long modifiedTime;
        public string parentCommentID;
        public string resultSetID;
        public string sessionID;
        public string userGUID;
        public string userName;
    }
}
