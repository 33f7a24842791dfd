namespace AppMsg
{
    public enum DataType
    {
        DATATYPE_FILE = 1,
        OBJECT_DATA = 2,
        DATATYPE_FOLDER = 4,
        MAILBOX = 5
    }
}
