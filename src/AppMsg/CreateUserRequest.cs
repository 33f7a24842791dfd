using System.Collections.Generic;

namespace AppMsg
{
    /// <summary>
    /// Request whose only field is a list of UserInfo entries.
    /// </summary>
    public class CreateUserRequest
    {
        public List<UserInfo> users;
    }
}
