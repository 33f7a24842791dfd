/*
 * Backup set types; SHAREPOINT_BACKUPSET_EXCHANGEMESSAGES is 0, the default.
 */
namespace AppMsg
{
    public enum SharepointBackupSetType
    {
        SHAREPOINT_BACKUPSET_EXCHANGEMESSAGES,
        cvSharepointBackupSetType_SharepointOnline
    }
}
