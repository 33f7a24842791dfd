using DM2ContentIndexingDataContract;

namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of Restore.addRestoreItems and restoreByGResultItem: the selection, its review set, whether to index it.</summary>
    public class RestoreItemsRequest
    {
        public AddRetrieveItemsReq request;
        public GResultItems restoreItems;
        public Container container;
        public bool addToIndex;
    }
}
