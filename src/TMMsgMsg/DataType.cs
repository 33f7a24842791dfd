namespace TMMsgMsg
{
    public enum DataType
    {
        FILESYSTEM = 0,
        ALL_FILES = 1,
        BACKUP_DATA = 2
    }
}
