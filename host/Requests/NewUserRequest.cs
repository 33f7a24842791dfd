namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of utils.CreateUser, createSAMLUser and AddUserIntoUserGroup (TokenHelper reads the caller's token); the call's result and the user it made come back in it.</summary>
    public class NewUserRequest
    {
        public string emailId;
        public string domainName;
        public int domainId;
        public string userGuid;
        public string username;
        public int userId;
        public int userGroupId;
        public int result;
        public string errorString;
    }
}
