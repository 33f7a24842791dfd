/*
 * File is 0 and folder is 1, so unset values read as file.
 */
namespace IndexingMsg
{
    public enum ItemType
    {
        Item_File = 0,
        Item_Folder = 1
    }
}
