/*
 * Asks for all users and groups for an entity type and a user.
 */
namespace DM2ContentIndexingDataContract
{
    public class GetAllUserAndGroupListReq
    {
        public DM2EntityType entityType;
        public UserInfo user;
    }
}
