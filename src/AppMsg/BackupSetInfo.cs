namespace AppMsg
{
    /// <summary>
    /// Backup set entity with SharePoint-specific and common property groups beside it.
    /// </summary>
    public class BackupSetInfo
    {
        public CvEntitiesMsg.BackupSetEntity backupSetEntity;
        public SharepointBackupSetProps sharepointBackupSet;
        public CommonBackupSetProps commonBackupSet;
    }
}
