/*
 * Carries the UserInfo entries whose properties are to be updated.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class UpdateUserPropertiesRequest
    {
        public List<UserInfo> users;
    }
}
