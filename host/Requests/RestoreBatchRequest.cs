using DM2ContentIndexingDataContract;

namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of RestoreAll.restoreAll (request, forceAll) and BatchSubmission: the items, their review set, the restore type and where a download goes.</summary>
    public class RestoreBatchRequest
    {
        public RestoreAllReq request;
        public GResultItems restoreItems;
        public Container container;
        public int restoreType;
        public string downLoadDesc;
        public Container downloadContainer;
        public bool forceAll;
        public eGroupingField grouping;
        public ERetrieveAllContext eContext;
    }
}
