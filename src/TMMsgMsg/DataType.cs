namespace TMMsgMsg
{
    public enum DataType
    {
        FILESYSTEM = 1,
        ALL_FILES = 2,
        BACKUP_DATA = 3
    }
}
