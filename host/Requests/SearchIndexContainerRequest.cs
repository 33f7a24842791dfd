namespace com.pelvevel.biz.host
{
    /// <summary>The argument of ReviewSetIndexStore.DeleteItems and Commit: the review set.</summary>
    public class SearchIndexContainerRequest
    {
        public DM2ContentIndexingDataContract.Container container;
    }
}
