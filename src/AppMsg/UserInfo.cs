/*
 * Describes a user to update: entity, email, password bytes, an enable switch, a list of
 * associated user groups, and two ListOperationType fields named for the user groups and the
 * external user groups.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class UserInfo
    {
        public CvEntitiesMsg.UserEntity userEntity;
        public string email;
        public byte[] password;
        public bool enableUser;
        public ListOperationType associatedUserGroupsOperationType;
        public ListOperationType associatedExternalUserGroupsOperationType;
        public List<CvEntitiesMsg.UserGroupEntity> associatedUserGroups;
    }
}
