namespace IdxMetadataMsg
{
    public enum ExchMigrated
    {
        MAILBOX_MOVE = 1,
        COPIED_STUB_CORRECTION = 2
    }
}
