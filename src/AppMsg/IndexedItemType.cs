/*
 * Item type enum whose only member, ITEM_MESSAGE, is 2, so 0 has no name.
 */
namespace AppMsg
{
    public enum IndexedItemType
    {
        ITEM_MESSAGE = 2
    }
}
