/*
 * Lists data type codes where several names share one value, such as DATATYPE_FILE and DT_FILE,
 * both 1.
 */
namespace AppMsg
{
    public enum DataType
    {
        DATATYPE_FILE = 1,
        DT_FILE = 1,
        OBJECT_DATA = 2,
        eBrowse = 3,
        DATATYPE_FOLDER = 4,
        DT_FOLDER = 4,
        MAILBOX = 5,
        DT_SPSITE = 9,
        DT_SPSite = DT_SPSITE,
        DT_SPITEM = 10
    }
}
