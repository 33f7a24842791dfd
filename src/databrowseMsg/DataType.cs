namespace databrowseMsg
{
    public enum DataType
    {
        DT_FILE = 1,
        DT_FOLDER = 2,
        MAILBOX = 3,
        OBJECT_DATA = 4,
        DT_SPSITE = 5,
        DT_SPSite = 5,
        DT_SPITEM = 6,
        EXCHANGE_EDGE_DRIVE = 7
    }
}
