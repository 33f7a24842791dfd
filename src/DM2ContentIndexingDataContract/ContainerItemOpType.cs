namespace DM2ContentIndexingDataContract
{
    public enum ContainerItemOpType
    {
        UNKNOWN,
        ADDITEM,
        ADDTAG,
        ADD_ITEM,
        AddItem,
        CONTAINER_ITEM_ADD,
        DELETEITEM,
        DELETETAG,
        Hold,
        PATCH,
        Request,
        UPDATETAG
    }
}
