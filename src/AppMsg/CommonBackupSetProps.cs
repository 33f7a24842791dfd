namespace AppMsg
{
    /// <summary>
    /// Two flags: whether it is the default backup set and whether archiving is enabled.
    /// </summary>
    public class CommonBackupSetProps
    {
        public bool isDefaultBackupSet;
        public bool isArchivingEnabled;
    }
}
