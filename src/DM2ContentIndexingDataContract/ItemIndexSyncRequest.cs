/*
 * Wraps result items with a retrieve-all context and three flags. There is no parameterless
 * constructor, so every instance is built through a constructor that takes the items.
 */
namespace DM2ContentIndexingDataContract
{
    public class ItemIndexSyncRequest
    {
        public GResultItems items;
        public ERetrieveAllContext context;
        public bool markNonRestorableData;
        public bool bForceSyncOffset;
        public bool skipIndexingLookup;

        /// <summary>
        /// Sets only items; context stays C_CONTAINER, the zero value that also equals Review_Set,
        /// and every flag stays false.
        /// </summary>
        public ItemIndexSyncRequest(GResultItems items)
        {
            this.items = items;
        }

        /// <summary>
        /// Chains to the one-argument constructor for items, then assigns the four remaining
        /// fields.
        /// </summary>
        public ItemIndexSyncRequest(GResultItems items, ERetrieveAllContext context, bool markNonRestorableData, bool bForceSyncOffset, bool skipIndexingLookup)
            : this(items)
        {
            this.context = context;
            this.markNonRestorableData = markNonRestorableData;
            this.bForceSyncOffset = bForceSyncOffset;
            this.skipIndexingLookup = skipIndexingLookup;
        }
    }
}
