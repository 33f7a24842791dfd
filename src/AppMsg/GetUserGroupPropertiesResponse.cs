/*
 * Returns the matching user groups as a list of group infos.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class GetUserGroupPropertiesResponse
    {
        public List<GroupInfo> userGroups;
    }
}
