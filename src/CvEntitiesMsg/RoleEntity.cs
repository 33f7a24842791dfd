/*
 * Identifies a role by type, id and name.
 */
namespace CvEntitiesMsg
{
    public class RoleEntity
    {
        public EntityType _type_;
        public int roleId;
        public string roleName;
    }
}
