namespace IndexingMsg
{
    public enum ItemType
    {
        Item_File = 1,
        Item_Folder = 2
    }
}
