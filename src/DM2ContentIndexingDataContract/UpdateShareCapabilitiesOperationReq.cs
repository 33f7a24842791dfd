namespace DM2ContentIndexingDataContract
{
    public class UpdateShareCapabilitiesOperationReq
    {
        public string entityId;
        public DM2EntityType entityType;
        public ShareUserAndGroupCapabilityList shareUserAndGroupCapabilityList;
        public string userGuid;
    }
}
