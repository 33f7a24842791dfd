namespace AppMsg
{
    public enum DataType
    {
        DATATYPE_FILE,
        DATATYPE_FOLDER,
        DOCUMENT_FOLDER,
        DT_FILE,
        DT_FOLDER,
        DT_SPITEM,
        DT_SPSITE,
        DT_SPSite,
        MAILBOX,
        OBJECT_DATA,
        eBrowse
    }
}
