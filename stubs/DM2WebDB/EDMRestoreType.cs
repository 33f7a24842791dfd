// Stand-in for the management server's restore types.
namespace DM2WebDB
{
    public enum EDMRestoreType
    {
        NORMAL_RESTORE,
        RESTORE_TO_FOLDER,
        DOWNLOAD,
        EXPORT_SET,
        RESTORE_ITEM_TO_INBOX,
        RESTORE_TO_FILE,
        RESTORE_TO_MAILBOX
    }
}
