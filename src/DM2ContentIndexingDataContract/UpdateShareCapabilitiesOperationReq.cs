/*
 * Sets share capabilities for one entity, given by id and DM2EntityType, on behalf of a user guid.
 */
namespace DM2ContentIndexingDataContract
{
    public class UpdateShareCapabilitiesOperationReq
    {
        public int entityId;
        public DM2EntityType entityType;
        public ShareUserAndGroupCapabilityList shareUserAndGroupCapabilityList;
        public string userGuid;
    }
}
