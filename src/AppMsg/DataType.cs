namespace AppMsg
{
    public enum DataType
    {
        DATATYPE_FILE = 1,
        DATATYPE_FOLDER = 4
    }
}
