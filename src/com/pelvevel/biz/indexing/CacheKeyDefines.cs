/*
 * Holds one cache key string constant whose value equals its own name.
 */
namespace com.pelvevel.biz.com.pelvevel.biz.indexing
{
    public static class CacheKeyDefines
    {
        public const string SHARD_SOLR_URLS_FOR_MULTINODEDSID = "SHARD_SOLR_URLS_FOR_MULTINODEDSID";
    }
}
