/*
 * Two migration kinds, 0 and 1, with 0 as the default.
 */
namespace IdxMetadataMsg
{
    public enum ExchMigrated
    {
        MAILBOX_MOVE = 0,
        COPIED_STUB_CORRECTION = 1
    }
}
