/*
 * Whether to get all collections; NO, value 0, is its single member.
 */
namespace com.pelvevel.biz.indexing
{
    public enum GetAllCollections
    {
        NO = 0
    }
}
