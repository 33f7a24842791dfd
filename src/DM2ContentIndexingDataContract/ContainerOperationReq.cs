/*
 * Asks for one operation on a container, naming its entity type, originating site, the common
 * operation type and a user GUID.
 */
namespace DM2ContentIndexingDataContract
{
    public class ContainerOperationReq
    {
        public Container container;
        public DM2EntityType entityType;
        public SiteMode fromSite;
        public CommonDataContract.OperationType operationType;
        public string userGuid;
    }
}
