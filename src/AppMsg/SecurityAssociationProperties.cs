/*
 * Describes a security association: allow switch, role, category permission, permissions and
 * creator association.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class SecurityAssociationProperties
    {
        public bool isAllowed;
        public CvEntitiesMsg.RoleEntity role;
        public RoleCategoryPermission categoryPermission;
        public List<CvEntitiesMsg.PermissionEntity> permissions;
        public bool isCreatorAssociation;
        /// <summary>
        /// A stored flag, not computed from isCreatorAssociation, so it must be set separately.
        /// </summary>
        public bool isisCreatorAssociationSet;
    }
}
