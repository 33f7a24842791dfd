/*
 * File data is 0 and directory data is 1, so unset values read as file data.
 */
namespace IndexingMsg
{
    public enum EDataType
    {
        FileData = 0,
        DirectoryData = 1
    }
}
