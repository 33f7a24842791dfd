namespace IndexingMsg
{
    public enum EDataType
    {
        FileData = 1,
        DirectoryData = 2
    }
}
