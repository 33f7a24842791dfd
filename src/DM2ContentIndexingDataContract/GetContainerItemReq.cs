/*
 * Asks for a container's items: the container operation, an entity id, a filter, the entity type
 * to act on and paging data.
 */
namespace DM2ContentIndexingDataContract
{
    public class GetContainerItemReq
    {
        public ContainerOperationReq containerOpReq;
        public string entityId;
        public AdvancedFilter filter;
        public DM2EntityType operateOnEntityType;
        public PagingData pagingData;
    }
}
