/*
 * Content-indexing constants: the indexing cluster kinds, where CTREE_SERVER is the only one.
 */
namespace com.pelvevel.biz.cloud
{
    public static class DM2ContentIndexingConstants
    {
        public enum IndexingClusterType
        {
            CTREE_SERVER
        }
    }
}
