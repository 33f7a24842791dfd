/*
 * Pairs a SharePoint backup set type with its Office 365 properties.
 */
namespace AppMsg
{
    public class SharepointBackupSetProps
    {
        public SharepointBackupSetType sharepointBackupSetType;
        public SPOffice365BackupSetProp spOffice365BackupSetProp;
    }
}
