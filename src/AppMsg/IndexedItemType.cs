namespace AppMsg
{
    public enum IndexedItemType
    {
        ITEM_MESSAGE
    }
}
