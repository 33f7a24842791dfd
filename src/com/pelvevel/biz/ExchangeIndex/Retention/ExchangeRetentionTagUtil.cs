namespace com.pelvevel.biz.com.pelvevel.biz.ExchangeIndex.Retention
{
    using System.Collections.Generic;
    using DM2WebLib.DM2Cache;

    /// <summary>
    /// Details of Exchange retention tags, from the map that populateAllExchangeRetentionTagsDetails
    /// leaves in the general cache (tag id to details).
    /// </summary>
    public static class ExchangeRetentionTagUtil
    {
        public const string TAG_DETAILS_CACHE_KEY = "ExchangeRetentionTagsDetails";

        /// <summary>Null when the tag is not known.</summary>
        public static DM2ContentIndexingMsg.RetentionTagInfo GetTagInfo(string tagId)
        {
            Dictionary<string, DM2ContentIndexingMsg.RetentionTagInfo> details = CacheImpl.Get(TAG_DETAILS_CACHE_KEY, CacheImpl.CacheEntity.GENERAL) as Dictionary<string, DM2ContentIndexingMsg.RetentionTagInfo>;
            DM2ContentIndexingMsg.RetentionTagInfo info = null;
            if (details != null && tagId != null)
            {
                details.TryGetValue(tagId, out info);
            }
            return info;
        }
    }
}
