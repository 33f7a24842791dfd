namespace DM2ContentIndexingDataContract
{
    public class GetUserAndGroupListForSharingReq
    {
        public DM2EntityType entityType;
        public string userGuid;
    }
}
