/*
 * Names the download center operations: import, delete and full import.
 */
namespace com.pelvevel.biz.downloadCenter
{
    public enum DcOperationType
    {
        Import,
        Delete,
        FullImport
    }
}
