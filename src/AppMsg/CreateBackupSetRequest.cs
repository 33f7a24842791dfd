namespace AppMsg
{
    /// <summary>
    /// Request whose only field is the backup set info.
    /// </summary>
    public class CreateBackupSetRequest
    {
        public BackupSetInfo backupSetInfo;
    }
}
