/*
 * Pairs one Error with a long count of pending items.
 */
namespace DM2ContentIndexingMsg
{
    public class PostProcessDownloadResp
    {
        public Error error;
        public long pendingItemsCount;
    }
}
