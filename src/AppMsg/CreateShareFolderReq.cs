namespace AppMsg
{
    /// <summary>
    /// Share folder request giving client id, user, requestor email and path.
    /// </summary>
    public class CreateShareFolderReq
    {
        public int clientId;
        public CvEntitiesMsg.UserEntity user;
        public string requestorEmailId;
        public string path;
    }
}
