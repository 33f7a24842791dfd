/*
 * Asks for users and groups for sharing one entity, given by id and type, on behalf of a user
 * GUID.
 */
namespace DM2ContentIndexingDataContract
{
    public class GetUserAndGroupListForSharingReq
    {
        public int entityId;
        public DM2EntityType entityType;
        public string userGuid;
    }
}
