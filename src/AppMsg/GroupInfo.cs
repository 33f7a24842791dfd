/*
 * Describes a user group with its users and a list operation type for them.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class GroupInfo
    {
        public CvEntitiesMsg.UserGroupEntity userGroupEntity;
        public ListOperationType usersOperationType;
        public List<CvEntitiesMsg.UserEntity> users;
    }
}
