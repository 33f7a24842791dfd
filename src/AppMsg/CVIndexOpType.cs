namespace AppMsg
{
    public enum CVIndexOpType
    {
        DELETE,
        OP_SOFT_DELETE_ITEM_BY_QUERY
    }
}
