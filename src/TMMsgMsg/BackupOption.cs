/*
 * Backup options: the level plus media and Exchange one-pass settings.
 */
namespace TMMsgMsg
{
    public class BackupOption
    {
        public BackupLevel backupLevel;
        public MediaBkpOption mediaOpt;
        public ExchangeOnePassBkpOption exchOnePassOptions;
    }
}
