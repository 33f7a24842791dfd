/*
 * Declares CSDB_OFFSETS = 0, the default, and INDEX_OFFSETS = 1.
 */
namespace com.pelvevel.biz.search
{
    public enum EDMResultSetOperation
    {
        CSDB_OFFSETS,
        INDEX_OFFSETS
    }
}
