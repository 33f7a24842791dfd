/*
 * Declares two errors, valued 0 and 1 in declaration order.
 */
namespace com.pelvevel.biz.search
{
    public enum DM2Error
    {
        CLOUD_INDEX_NOT_FOUND,
        CLOUD_MODE_IMPORT_NOT_SUPPORTED
    }
}
