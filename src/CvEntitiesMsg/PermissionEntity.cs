/*
 * Identifies a permission by type and an unsigned id.
 */
namespace CvEntitiesMsg
{
    public class PermissionEntity
    {
        public EntityType _type_;
        public uint permissionId;
    }
}
