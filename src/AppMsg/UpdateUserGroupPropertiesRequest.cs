/*
 * Carries the GroupInfo entries whose properties are to be updated.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class UpdateUserGroupPropertiesRequest
    {
        public List<GroupInfo> groups;
    }
}
