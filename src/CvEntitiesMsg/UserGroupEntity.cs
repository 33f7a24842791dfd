/*
 * Identifies a user group by type, id and name.
 */
namespace CvEntitiesMsg
{
    public class UserGroupEntity
    {
        public EntityType _type_;
        public int userGroupId;
        public string userGroupName;
    }
}
