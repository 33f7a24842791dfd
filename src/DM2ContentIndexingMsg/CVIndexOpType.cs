/*
 * Index operations; DELETE is 0 and the default.
 */
namespace DM2ContentIndexingMsg
{
    public enum CVIndexOpType
    {
        DELETE,
        OP_SOFT_DELETE_ITEM_BY_QUERY
    }
}
