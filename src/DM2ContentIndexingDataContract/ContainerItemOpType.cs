namespace DM2ContentIndexingDataContract
{
    public enum ContainerItemOpType
    {
        UNKNOWN,
        ADDITEM,
        ADDTAG,
        DELETEITEM,
        DELETETAG,
        Hold,
        PATCH,
        Request,
        UPDATETAG,
        // The add of items is one value under these names too (the restore's review-set add, the default-set add, the bulk job's add; read as ADDITEM).
        ADD_ITEM = ADDITEM,
        AddItem = ADDITEM,
        CONTAINER_ITEM_ADD = ADDITEM
    }
}
