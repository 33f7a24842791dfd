/*
 * One external message type, with value zero.
 */
namespace com.pelvevel.biz.Ediscovery
{
    public enum MessageTypeV4External
    {
        SCAN_FOLDERS_FAIL_WITH_DATASOURCE
    }
}
